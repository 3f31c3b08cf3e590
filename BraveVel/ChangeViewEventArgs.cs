/*
 * Carries the parameters for a view switch or message dialog: source, target and owner view types,
 * dialog type, placement and coordinates, message and button texts, attached data, and
 * language-list options. In the shown code only SettingViewModel fills it, and its ShowDialog
 * copies the dialog fields into a MessageDialogInfo.
 */
using System.Collections.Generic;
using System.Windows;

namespace BraveVel
{
    public class ChangeViewEventArgs
    {
        public string Name { get; set; }

        public ViewType ToView { get; set; }

        public ViewType FromView { get; set; }

        public ViewType SettingSubView { get; set; }

        public ViewType Owner { get; set; }

        public EM_Placement Placement { get; set; }

        public Rect Coord { get;set;}

        public Dialog_Type MessageDialogType { get; set; }

        public object Sender { get; set; }

        public bool ShowToastForPrompt { get; set; } = false;

        public string Title { get; set; }

        public string MainMessage { get; set; }

        public string SubMessage { get; set; }

        public bool ShowCheckOption { get; set; }

        public object Data { get; set; }

        public string YesBtn_Text { get; set; }

        /// <summary>
        /// The No button defaults to the cancel text, so callers that set only YesBtn_Text, as
        /// every caller in SettingViewModel does, still get a label for it.
        /// </summary>
        public string NoBtn_Text { get; set; } = Resource.StringResources.Cancel;

        public bool IsStartTranslating { get; set; } = false;

        /// <summary>
        /// A public field rather than a property, so setting it raises no notification; it starts
        /// as an empty list, never null.
        /// </summary>
        public List<LanguageInfo> LanguageList = new List<LanguageInfo>();

        public bool IsShowMessage { get; set; } = false;

        public string LanguageTip { get; set; } = null;
    }
}
