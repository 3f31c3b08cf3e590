/*
 * Every part of the player panel is a property for the view to bind to; each setter stores the
 * value and raises PropertyChanged with the property's name, even when the value is unchanged. The
 * names given to NotifyPropertyChanged are string literals that have to match the property names
 * exactly, lower-case first letters included, or a binding to that property is not refreshed.
 * GetSubTitle turns a recording's transcription into SubTitleLine rows for TranslateItems.
 * Replacing TranslateItems raises a change, while adding or removing lines is reported by the
 * collection itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace BraveVel
{
    /// <summary>
    /// One subtitle line as the player lists it.
    /// </summary>
    public class SubTitleLine
    {
        /// <summary>
        /// Start of the line in whole seconds; Time shows the same value as hh:mm:ss.
        /// </summary>
        public int Begin { get; set; }
        public string Time { get; set; }
        public string Transcription { get; set; }
        public string Translation { get; set; }
        /// <summary>
        /// SubTitleLine raises no change events, so a view showing this or any other of its values
        /// is updated only when the line object is replaced.
        /// </summary>
        public bool HasTranslation { get { return !string.IsNullOrEmpty(Translation); } }
    }

    /// <summary>
    /// The player panel: the recording shown, playback state, subtitle lines and the state of the
    /// subtitle and translation controls.
    /// </summary>
    public class HistoryEditViewModel : PropertyChangedBase
    {

        /// <summary>
        /// Setting the shown recording changes no other property here; title, path and lines are
        /// set on their own.
        /// </summary>
        private HistoryProperty mCurrentItem;
        public HistoryProperty CurrentItem
        {
            get { return mCurrentItem; }
            set
            {
                mCurrentItem = value;
                NotifyPropertyChanged("CurrentItem");
            }
        }

        private string mTitle;
        public string Title
        {
            get { return mTitle; }
            set
            {
                mTitle = value;
                NotifyPropertyChanged("Title");
            }
        }

        private string mFileName;
        public string FileName
        {
            get { return mFileName; }
            set
            {
                mFileName = value;
                NotifyPropertyChanged("FileName");
            }
        }

        private string mVideoPath;
        public string VideoPath
        {
            get { return mVideoPath; }
            set
            {
                mVideoPath = value;
                NotifyPropertyChanged("VideoPath");
            }
        }

        /// <summary>
        /// Starts at 00:00:00, while TotalTime starts as --:--:-- until a duration is set.
        /// </summary>
        private string mCurrentTime = "00:00:00";
        public string CurrentTime
        {
            get { return mCurrentTime; }
            set
            {
                mCurrentTime = value;
                NotifyPropertyChanged("CurrentTime");
            }
        }

        private string mTotalTime = "--:--:--";
        public string TotalTime
        {
            get { return mTotalTime; }
            set
            {
                mTotalTime = value;
                NotifyPropertyChanged("TotalTime");
            }
        }

        /// <summary>
        /// Nothing here keeps SliderValue and CurrentTime in step; each is set separately.
        /// </summary>
        private double mSliderValue;
        public double SliderValue
        {
            get { return mSliderValue; }
            set
            {
                mSliderValue = value;
                NotifyPropertyChanged("SliderValue");
            }
        }

        /// <summary>
        /// Starts as an empty collection, so bindings have a list before any recording is loaded.
        /// </summary>
        private ObservableCollection<SubTitleLine> mTranslateItems = new ObservableCollection<SubTitleLine>();
        public ObservableCollection<SubTitleLine> TranslateItems
        {
            get { return mTranslateItems; }
            set
            {
                mTranslateItems = value;
                NotifyPropertyChanged("TranslateItems");
            }
        }

        /// <summary>
        /// May still hold a line from an earlier collection after TranslateItems is replaced;
        /// nothing here clears it.
        /// </summary>
        private SubTitleLine mSelectedItem;
        public SubTitleLine SelectedItem
        {
            get { return mSelectedItem; }
            set
            {
                mSelectedItem = value;
                NotifyPropertyChanged("SelectedItem");
            }
        }

        private bool mIsNetworkError;
        public bool IsNetworkError
        {
            get { return mIsNetworkError; }
            set
            {
                mIsNetworkError = value;
                NotifyPropertyChanged("IsNetworkError");
            }
        }

        private bool mIsNotificationVisible;
        public bool IsNotificationVisible
        {
            get { return mIsNotificationVisible; }
            set
            {
                mIsNotificationVisible = value;
                NotifyPropertyChanged("IsNotificationVisible");
            }
        }

        private bool mIsTransNotificationVisible;
        public bool IsTransNotificationVisible
        {
            get { return mIsTransNotificationVisible; }
            set
            {
                mIsTransNotificationVisible = value;
                NotifyPropertyChanged("IsTransNotificationVisible");
            }
        }

        private string mAlertText;
        public string alertText
        {
            get { return mAlertText; }
            set
            {
                mAlertText = value;
                NotifyPropertyChanged("alertText");
            }
        }

        private bool mCanOperate;
        public bool canOperate
        {
            get { return mCanOperate; }
            set
            {
                mCanOperate = value;
                NotifyPropertyChanged("canOperate");
            }
        }

        private bool mCreateSubTitle;
        public bool createSubTitle
        {
            get { return mCreateSubTitle; }
            set
            {
                mCreateSubTitle = value;
                NotifyPropertyChanged("createSubTitle");
            }
        }

        private bool mHasAudio;
        public bool hasAudio
        {
            get { return mHasAudio; }
            set
            {
                mHasAudio = value;
                NotifyPropertyChanged("hasAudio");
            }
        }

        private bool mHasProgressBar;
        public bool hasProgressBar
        {
            get { return mHasProgressBar; }
            set
            {
                mHasProgressBar = value;
                NotifyPropertyChanged("hasProgressBar");
            }
        }

        private bool mHasSubTitle;
        public bool hasSubTitle
        {
            get { return mHasSubTitle; }
            set
            {
                mHasSubTitle = value;
                NotifyPropertyChanged("hasSubTitle");
            }
        }

        private bool mIsFileExist;
        public bool isFileExist
        {
            get { return mIsFileExist; }
            set
            {
                mIsFileExist = value;
                NotifyPropertyChanged("isFileExist");
            }
        }

        private bool mIsMute;
        public bool isMute
        {
            get { return mIsMute; }
            set
            {
                mIsMute = value;
                NotifyPropertyChanged("isMute");
            }
        }

        /// <summary>
        /// An int and not a bool; nothing in this class gives its values a meaning.
        /// </summary>
        private int mIsPlay;
        public int isPlay
        {
            get { return mIsPlay; }
            set
            {
                mIsPlay = value;
                NotifyPropertyChanged("isPlay");
            }
        }

        private bool mIsProgressUnknown;
        public bool isProgressUnknown
        {
            get { return mIsProgressUnknown; }
            set
            {
                mIsProgressUnknown = value;
                NotifyPropertyChanged("isProgressUnknown");
            }
        }

        private bool mIsTextChanged;
        public bool isTextChanged
        {
            get { return mIsTextChanged; }
            set
            {
                mIsTextChanged = value;
                NotifyPropertyChanged("isTextChanged");
            }
        }

        private SolidColorBrush mProgressTipColor;
        public SolidColorBrush progressTipColor
        {
            get { return mProgressTipColor; }
            set
            {
                mProgressTipColor = value;
                NotifyPropertyChanged("progressTipColor");
            }
        }

        private string mProgressTips;
        public string progressTips
        {
            get { return mProgressTips; }
            set
            {
                mProgressTips = value;
                NotifyPropertyChanged("progressTips");
            }
        }

        private int mProgressValue;
        public int progressValue
        {
            get { return mProgressValue; }
            set
            {
                mProgressValue = value;
                NotifyPropertyChanged("progressValue");
            }
        }

        /// <summary>
        /// The subtitle lines of the entry's transcription, each with its start time.
        /// </summary>
        public ObservableCollection<SubTitleLine> GetSubTitle(HistoryProperty item)
        {
            ObservableCollection<SubTitleLine> lines = new ObservableCollection<SubTitleLine>();
            // A null entry, a missing transcription or a missing text list all give an empty
            // collection instead of an exception.
            if (item?.TranscriptionItem?.Text == null)
            {
                return lines;
            }
            foreach (SubTitleText text in item.TranscriptionItem.Text)
            {
                // Begin counts seconds, so 3725 is shown as "01:02:05"; Translation is copied from
                // the transcription, so HasTranslation is true only for lines that already carry
                // one.
                lines.Add(new SubTitleLine
                {
                    Begin = text.Begin,
                    Time = TimeSpan.FromSeconds(text.Begin).ToString(@"hh\:mm\:ss"),
                    Transcription = text.Transcription,
                    Translation = text.Translation
                });
            }
            // A new collection on each call, not yet placed in TranslateItems.
            return lines;
        }
    }
}
