/*
 * Serializable records for the history file: an entry for each recording, its transcription state,
 * its subtitle lines and its recording marks. Paths are stored relative to the storage folder and
 * rebuilt on each read. Name, HasTranscription and HasTranslation raise PropertyChanged, so views
 * bound to them can refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BraveVel
{
    [Serializable]
    public class HistoryProperty : INotifyPropertyChanged
    {
        /// <summary>
        /// The event's backing field is not serialized, so subscribers are never written into the
        /// history file and the event starts empty after loading.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string mName;
        private bool mHasTranscription;
        private bool mHasTranslation;
        private string mVideoPath;

        public string Name
        {
            get
            {
                return mName;
            }

            set
            {
                mName = value;
                NotifyPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Stored relative to the storage folder and turned back into a full path on every read.
        /// The setter cuts the folder's length off the front without checking the prefix. For
        /// example, with the folder "D:\Store\", the value "D:\Store\rec\a.mp4" is stored as
        /// "rec\a.mp4". A value shorter than the folder makes Substring throw.
        /// </summary>
        public string VideoPath
        {
            get
            {
                return FileUtil.GetStorageFolder() + mVideoPath;
            }

            set
            {
                mVideoPath = value.Substring(FileUtil.GetStorageFolder().Length);
            }
        }

        /// <summary>
        /// Set from the video file when the entry is added, and compared with file creation times
        /// to find a renamed video.
        /// </summary>
        public DateTime CreateTime { get; set; }

        public TimeSpan Duration { get; set; }

        public List<RecordingMark> MarkList { get; set; }

        /// <summary>
        /// CreateTime, Duration, MarkList and HasAudio change silently, because unlike the
        /// properties above and below they raise no PropertyChanged.
        /// </summary>
        public bool HasAudio { get; set; }

        public bool HasTranscription
        {
            get
            {
                return mHasTranscription;
            }

            set
            {
                mHasTranscription = value;
                NotifyPropertyChanged(nameof(HasTranscription));
            }
        }

        public bool HasTranslation
        {
            get
            {
                return mHasTranslation;
            }

            set
            {
                mHasTranslation = value;
                NotifyPropertyChanged(nameof(HasTranslation));
            }
        }

        public TranscriptionItem TranscriptionItem { get; set; }
    }

    [Serializable]
    public class TranscriptionItem
    {
        private string mAudioPath;
        private string mTextPath;

        /// <summary>
        /// The numeric order matters, because HistoryManager decides which jobs to resume by
        /// comparing Status values with &lt; and &gt;.
        /// </summary>
        public TranscribeStatus Status { get; set; }
        public int ProgressUpload { get; set; }
        public int TotalSecondTranscribe { get; set; }
        public int LeftSecondTranscribe { get; set; }
        public int ProgressTranslate { get; set; }
        public string LanguageSource { get; set; }
        public string LanguageTarget { get; set; }

        /// <summary>
        /// AudioPath and TextPath use the same relative-path scheme as HistoryProperty.VideoPath,
        /// so each expects a full path that starts with the storage folder.
        /// </summary>
        public string AudioPath
        {
            get
            {
                return FileUtil.GetStorageFolder() + mAudioPath;
            }

            set
            {
                mAudioPath = value.Substring(FileUtil.GetStorageFolder().Length);
            }
        }

        public string TaskID { get; set; }

        public string TextPath
        {
            get
            {
                return FileUtil.GetStorageFolder() + mTextPath;
            }

            set
            {
                mTextPath = value.Substring(FileUtil.GetStorageFolder().Length);
            }
        }

        public SubTitleText[] Text { get; set; }
    }

    [Serializable]
    public class SubTitleText
    {
        public int Begin { get; set; }
        public int End { get; set; }
        public int Speaker { get; set; }
        public string Transcription { get; set; }
        public string Translation { get; set; }
    }

    [Serializable]
    public class RecordingMark
    {
        public string Message { get; set; }
        public int Offset { get; set; }
    }
}
