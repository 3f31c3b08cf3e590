using System.Windows;

// <summary>
// Class Message Dialog.
// </summary>
namespace BraveVel
{
    /// <summary>
    /// Plain data for a message dialog; nothing is checked. Unset text is null, flags are false and
    /// each enum holds the value 0. Data is an object, so readers cast it to the type the sender
    /// stored. An unset CoordRect is default(Rect), at 0,0 with zero size, which is not Rect.Empty.
    /// </summary>
    public class MessageDialogInfo
    {
        /// <summary>
        /// Gets or sets the dialog's title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets dialog's main message.
        /// </summary>
        public string MainMessage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether enum message dialog type.
        /// </summary>
        public Dialog_Type MessageDialogType { get; set; }

        /// <summary>
        /// Gets or sets subtopic.
        /// </summary>
        public string Subtopic { get; set; }

        /// <summary>
        /// Gets or sets description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether need update extend check.
        /// </summary>
        public bool ShowAnyMoreCheck { get; set; }

        /// <summary>
        /// Gets or sets a value indicating what scene the user's operation occurs in.
        /// </summary>
        public ViewType OwnerView { get; set; }

        /// <summary>
        /// Gets or sets data.
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// Gets or sets yesbtntext.
        /// </summary>
        public string YesBtn_Text { get; set; }

        /// <summary>
        /// Gets or sets nobtntext.
        /// </summary>
        public string NoBtn_Text { get; set; }

        /// <summary>
        /// Gets or sets placement for finding location.
        /// </summary>
        public Placement Placement { get; set; }

        /// <summary>
        /// Gets or sets x and y value.
        /// </summary>
        public Rect CoordRect { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageDialogInfo"/> class.
        /// </summary>
        public MessageDialogInfo()
        {

        }
    }
}
