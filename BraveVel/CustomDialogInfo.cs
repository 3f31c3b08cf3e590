using System.Collections.Generic;

// <summary>
// Class Custom Dialog.
// </summary>
namespace BraveVel
{
    /// <summary>
    /// Plain data for a custom dialog; nothing is checked. Unset text is null and flags are false.
    /// LanguageList is a public field that starts empty, so callers can add to it without a null
    /// check, but it can be replaced, even with null.
    /// </summary>
    public class CustomDialogInfo
    {
        /// <summary>
        /// Gets or sets a value indicating whether is message show.
        /// </summary>
        public bool IsMessageShow { get; set; }

        /// <summary>
        /// Gets or sets confirm button text info.
        /// </summary>
       public string ConfirmBtnText { get; set; }

        /// <summary>
        /// Gets or sets promote the user to available.
        /// </summary>
        public string LanguageTip { get; set; }

        /// <summary>
        /// Gets or sets title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets a value indicating what scene the user's operation occurs in.
        /// </summary>
        public ViewType OwnerView { get; set; }

        /// <summary>
        /// LanguageList.
        /// </summary>
        public List<LanguageInfo> LanguageList = new List<LanguageInfo>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomDialogInfo"/> class.
        /// </summary>
        public CustomDialogInfo()
        {

        }
    }
}
