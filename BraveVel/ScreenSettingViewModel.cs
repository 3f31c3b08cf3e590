/*
 * Backs a screen-recording settings view with bindable state: the output file name and its prefix,
 * a list of screen thumbnails with the chosen one, input and output audio device lists with their
 * selections, per-device volume, mute and visibility flags, and a notification banner. Each
 * property setter stores the value and then calls NotifyPropertyChanged with the property's own
 * name, so a binding updates only if that string matches exactly. Setters never compare old and
 * new values or check ranges, so every assignment notifies. A few members are plain fields or
 * auto-properties that never notify, and the three ObservableCollection fields start empty rather
 * than null.
 */
using static BraveVel.Utilities.AudioUtil;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace BraveVel
{
    public class ScreenSettingViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Set without checks; this setter does not update isFileNameError, which is a separate
        /// flag.
        /// </summary>
        private string mRecordFileName;
        public string recordFileName
        {
            get
            {
                return mRecordFileName;
            }
            set
            {
                mRecordFileName = value;
                NotifyPropertyChanged("recordFileName");
            }
        }

        /// <summary>
        /// Kept apart from recordFileName, and no setter here joins the two or keeps them in step.
        /// </summary>
        private string mRecordFilePreName;
        public string recordFilePreName
        {
            get
            {
                return mRecordFilePreName;
            }
            set
            {
                mRecordFilePreName = value;

                NotifyPropertyChanged("recordFilePreName");
            }
        }

        /// <summary>
        /// An auto-property, so it is null until assigned and replacing it raises no notification;
        /// it needs to be set before the view binds to it.
        /// </summary>
        public ICommand SwitchClickCommand { get; set; }

        /// <summary>
        /// Its backing field is declared further down with an empty collection, so this getter
        /// returns an empty list rather than null until it is replaced. Assigning a new collection
        /// notifies, while adding or removing items is reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<ScreenShotViewModel> screenShotList
        {
            get
            {
                return mScreenShotList;
            }
            set
            {
                mScreenShotList = value;
                NotifyPropertyChanged("screenShotList");
            }
        }
        /// <summary>
        /// Holds an image path for the microphone; nothing here ties it to isMicEnabled or
        /// isMicMute, so those values have to be changed together elsewhere.
        /// </summary>
        private string mMicEnableImg;
        public string micEnableImg
        {
            get
            {
                return mMicEnableImg;
            }
            set
            {
                mMicEnableImg = value;
                NotifyPropertyChanged("micEnableImg");
            }
        }

        private string mSpeakerEnableImg;
        public string speakerEnableImg
        {
            get
            {
                return mSpeakerEnableImg;
            }
            set
            {
                mSpeakerEnableImg = value;
                NotifyPropertyChanged("speakerEnableImg");
            }
        }

        private bool mIsFileNameError;
        public bool isFileNameError
        {
            get
            {
                return mIsFileNameError;
            }
            set
            {
                mIsFileNameError = value;
                NotifyPropertyChanged("isFileNameError");
            }
        }

        /// <summary>
        /// Starts false, as do the visibility and mute flags below, because bool fields default to
        /// false.
        /// </summary>
        private bool mIsMicEnabled;
        public bool isMicEnabled
        {
            get
            {
                return mIsMicEnabled;
            }
            set
            {
                mIsMicEnabled = value;
                NotifyPropertyChanged("isMicEnabled");
            }
        }

        private bool mIsMicVisible;
        public bool isMicVisible
        {
            get
            {
                return mIsMicVisible;
            }
            set
            {
                mIsMicVisible = value;
                NotifyPropertyChanged("isMicVisible");
            }
        }

        private bool mIsSpeakerVisible;
        public bool isSpeakerVisible
        {
            get
            {
                return mIsSpeakerVisible;
            }
            set
            {
                mIsSpeakerVisible = value;
                NotifyPropertyChanged("isSpeakerVisible");
            }
        }

        private bool mIsSpeakerEnabled;
        public bool isSpeakerEnabled
        {
            get
            {
                return mIsSpeakerEnabled;
            }
            set
            {
                mIsSpeakerEnabled = value;
                NotifyPropertyChanged("isSpeakerEnabled");
            }
        }



        private bool mIsSpeakerMute;
        public bool isSpeakerMute
        {
            get
            {
                return mIsSpeakerMute;
            }
            set
            {
                mIsSpeakerMute = value;
                NotifyPropertyChanged("isSpeakerMute");
            }
        }


        private bool mIsMicMute;
        public bool isMicMute
        {
            get
            {
                return mIsMicMute;
            }
            set
            {
                mIsMicMute = value;
                NotifyPropertyChanged("isMicMute");
            }
        }

        /// <summary>
        /// Stored as given with no clamping, and the separate micVolumeFactor list is neither read
        /// nor updated here.
        /// </summary>
        private int mMicVolume;
        public int micVolume
        {
            get
            {
                return mMicVolume;
            }
            set
            {
                mMicVolume = value;
                NotifyPropertyChanged("micVolume");
            }
        }

        /// <summary>
        /// Replacing the brush notifies, but changing a property of the same brush instance does
        /// not go through this setter.
        /// </summary>
        private System.Windows.Media.SolidColorBrush mMicFontColor;
        public System.Windows.Media.SolidColorBrush micFontColor
        {
            get
            {
                return mMicFontColor;
            }
            set
            {
                mMicFontColor = value;
                NotifyPropertyChanged("micFontColor");
            }
        }

        private System.Windows.Media.SolidColorBrush mSpeakerFontColor;
        public System.Windows.Media.SolidColorBrush speakerFontColor
        {
            get
            {
                return mSpeakerFontColor;
            }
            set
            {
                mSpeakerFontColor = value;
                NotifyPropertyChanged("speakerFontColor");
            }
        }
        private int mSpeakerVolume;
        public int speakerVolume
        {
            get
            {
                return mSpeakerVolume;
            }
            set
            {
                mSpeakerVolume = value;
                NotifyPropertyChanged("speakerVolume");
            }
        }

        private string mScreenName;
        public string screenName
        {
            get
            {
                return mScreenName;
            }
            set
            {
                mScreenName = value;

                NotifyPropertyChanged("screenName");
            }
        }
        /// <summary>
        /// Independent of screenShotList, so an empty list does not set this flag to true on its
        /// own.
        /// </summary>
        private bool mNoScreen;
        public bool noScreen
        {
            get
            {
                return mNoScreen;
            }
            set
            {
                mNoScreen = value;

                NotifyPropertyChanged("noScreen");
            }
        }


        /// <summary>
        /// A public field rather than a property, so writes to it raise no notification; it sits
        /// beside micSoundIndex, and nothing here copies one into the other.
        /// </summary>
        public int micSoundPreIndex;

        private int mMicSoundIndex;
        public int micSoundIndex
        {
            get
            {
                return mMicSoundIndex;
            }
            set
            {
                mMicSoundIndex = value;
                NotifyPropertyChanged("micSoundIndex");
            }
        }
        /// <summary>
        /// Stored without checking, and nothing here relates it to the device lists.
        /// </summary>
        private int mSpeakerSoundIndex;
        public int speakerSoundIndex
        {
            get
            {
                return mSpeakerSoundIndex;
            }
            set
            {
                mSpeakerSoundIndex = value;
                NotifyPropertyChanged("speakerSoundIndex");
            }
        }
        /// <summary>
        /// Returns the collection created with its backing field, so it starts empty rather than
        /// null; the backing fields for this list and outputDevList are declared further down.
        /// </summary>
        public ObservableCollection<AudioItem> inputDevList
        {
            get
            {
                return mInputDevList;
            }
            set
            {
                mInputDevList = value;
                NotifyPropertyChanged("inputDevList");
            }
        }
        public ObservableCollection<AudioItem> outputDevList
        {
            get
            {
                return mOutputDevList;
            }
            set
            {
                mOutputDevList = value;
                NotifyPropertyChanged("outputDevList");
            }
        }
        /// <summary>
        /// Both volume factor lists are auto-properties that start null and never notify, so any
        /// code that reads them needs them assigned first.
        /// </summary>
        public List<float> micVolumeFactor { get; set; }
        public List<float> speakerVolumeFactor { get; set; }

        /// <summary>
        /// Starts null; IsNotificationVisible is a separate flag, so showing a banner takes setting
        /// both.
        /// </summary>
        private NotificationInfo mNotification;
        public NotificationInfo Notification
        {
            get { return mNotification; }
            set
            {
                mNotification = value;
                NotifyPropertyChanged("Notification");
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

        /// <summary>
        /// Starts null and raises no notification when it is replaced or edited.
        /// </summary>
        public List<bool> screenVisibleList { get; set; }

        private ObservableCollection<ScreenShotViewModel> mScreenShotList = new ObservableCollection<ScreenShotViewModel>();

        /// <summary>
        /// Starts null; the setter does not check that the item is in screenShotList and does not
        /// change the item's own selected flag.
        /// </summary>
        private ScreenShotViewModel mSelectedScreen = null;
        public ScreenShotViewModel selectedScreen
        {
            get
            {
                return mSelectedScreen;
            }
            set
            {
                mSelectedScreen = value;
                NotifyPropertyChanged("selectedScreen");
            }
        }

        private ObservableCollection<AudioItem> mInputDevList = new ObservableCollection<AudioItem>();

        /// <summary>
        /// Both device selections start null, and they are not checked against inputDevList or
        /// outputDevList when set.
        /// </summary>
        private AudioItem mSelectedInputDev = null;
        public AudioItem selectedInputDev
        {
            get
            {
                return mSelectedInputDev;
            }
            set
            {
                mSelectedInputDev = value;
                NotifyPropertyChanged("selectedInputDev");
            }
        }
        private ObservableCollection<AudioItem> mOutputDevList = new ObservableCollection<AudioItem>();

        private AudioItem mSelectedOutputDev = null;
        public AudioItem selectedOutputDev
        {
            get
            {
                return mSelectedOutputDev;
            }
            set
            {
                mSelectedOutputDev = value;
                NotifyPropertyChanged("selectedOutputDev");
            }
        }

    }
}
