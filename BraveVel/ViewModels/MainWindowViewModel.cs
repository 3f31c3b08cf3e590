/*
 * Holds the main window's bindable state. Each setter stores the value and raises PropertyChanged
 * with the property's name on every set, even when the value is unchanged, so bindings refresh; no
 * code here links one property to another.
 */
namespace BraveVel
{
    /// <summary>
    /// State of the main window: which tab shows, its colours and the history pane.
    /// </summary>
    public class MainWindowViewModel : PropertyChangedBase
    {
        private bool mIsRecording;
        public bool isRecording
        {
            get { return mIsRecording; }
            set
            {
                mIsRecording = value;
                // The literal must match the property name exactly, since binding listeners
                // compare it; renaming a property means renaming its string too.
                NotifyPropertyChanged("isRecording");
            }
        }

        private int mBgColor;
        public int bgColor
        {
            get { return mBgColor; }
            set
            {
                mBgColor = value;
                NotifyPropertyChanged("bgColor");
            }
        }

        private bool mShowRecordingCover;
        public bool showRecordingCover
        {
            get { return mShowRecordingCover; }
            set
            {
                mShowRecordingCover = value;
                // Set and notified on its own; nothing here keeps it in step with isRecording.
                NotifyPropertyChanged("showRecordingCover");
            }
        }

        private bool mIsShowLeftPane;
        public bool IsShowLeftPane
        {
            get { return mIsShowLeftPane; }
            set
            {
                mIsShowLeftPane = value;
                NotifyPropertyChanged("IsShowLeftPane");
            }
        }

        private string mShowLeftPanelTip;
        public string showLeftPanelTip
        {
            get { return mShowLeftPanelTip; }
            set
            {
                mShowLeftPanelTip = value;
                NotifyPropertyChanged("showLeftPanelTip");
            }
        }

        private bool mIsListPageLoading;
        public bool isListPageLoading
        {
            get { return mIsListPageLoading; }
            set
            {
                mIsListPageLoading = value;
                // This has the same name as HistoryItemViewModel's isListPageLoading but is a
                // separate field, so setting one does not change the other.
                NotifyPropertyChanged("isListPageLoading");
            }
        }

        private string mAutoLabel;
        public string autoLabel
        {
            get { return mAutoLabel; }
            set
            {
                mAutoLabel = value;
                NotifyPropertyChanged("autoLabel");
            }
        }
    }
}
