/*
 * Holds the settings and state of one recording: its status, audio source settings, capture
 * target, output paths, elapsed-time stopwatch and time marks. PrepareRecording must run before
 * each recording. It creates a timestamped folder, derives the paths, and clears the marks,
 * stopwatch and duration. Audio settings, status and VideoCaptureTarget carry over from the
 * previous recording.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace BraveVel
{
    public class RecordingProperty
    {
        private static readonly string TAG = "RecordingProperty";

        private RecordingStatus status;
        private readonly AudioDeviceProperty mSpeaker;
        private readonly AudioDeviceProperty mMicrophone;
        private DateTime mStartTime;
        private TimeSpan mDuration;
        private Stopwatch mTimeCounter;
        private string mTitle;
        private string mRecordingFolder;
        private string mResultFileName;
        private string mTempFileName;
        private List<RecordingMark> mRecordingMarkList = new List<RecordingMark>();

        /// <summary>
        /// Both audio devices start at volume 1.0 with an empty device id until a recording sets
        /// them.
        /// </summary>
        public RecordingProperty()
        {
            mSpeaker = new AudioDeviceProperty
            {
                Volume = 1.0f,
                DeviceId = string.Empty
            };

            mMicrophone = new AudioDeviceProperty
            {
                Volume = 1.0f,
                DeviceId = string.Empty
            };
            mTimeCounter = new Stopwatch();
        }

        public RecordingStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        public void PrepareRecording(string title)
        {
            mTitle = title;
            mStartTime = DateTime.Now;
            // The time part uses hyphens instead of colons, so the string can serve as a folder
            // name. Two recordings started within the same second share one folder.
            string timeString = mStartTime.ToString("yyyy-MM-dd HH-mm-ss");

            // The timestamp is appended to the storage folder string with no separator added.
            mRecordingFolder = FileUtil.GetStorageFolder() + timeString;
            System.IO.Directory.CreateDirectory(mRecordingFolder);

            // The title goes into both file names verbatim, and both files sit in the new folder.
            mResultFileName = mRecordingFolder + @"\" + title + ".mp4";
            mTempFileName = mRecordingFolder + @"\" + title + ".tmp";

            Logger.Debug(TAG, "PrepareRecording:" + mResultFileName);

            mRecordingMarkList.Clear();
            mTimeCounter.Reset();
            mDuration = TimeSpan.Zero;
        }

        public void AddMark(string message)
        {
            // The offset is whole seconds, rounded half to even by Math.Round. For example, 12.5 s
            // gives 12 and 12.6 s gives 13.
            int offset = (int)Math.Round(mTimeCounter.Elapsed.TotalSeconds);
            mRecordingMarkList.Add(
                new RecordingMark()
                {
                    Message = message,
                    Offset = offset
                });
        }

        public DateTime CreateTime
        {
            get
            {
                return mStartTime;
            }
        }

        public TimeSpan Duration
        {
            // This value is not read from the stopwatch. RecordingManager assigns it when a
            // recording finishes successfully.
            get
            {
                return mDuration;
            }
            set
            {
                mDuration = value;
            }
        }

        public Stopwatch TimeCounter
        {
            get
            {
                return mTimeCounter;
            }
        }

        public AudioDeviceProperty Speaker
        {
            get
            {
                return mSpeaker;
            }
        }

        public AudioDeviceProperty Microphone
        {
            get
            {
                return mMicrophone;
            }
        }

        public string VideoCaptureTarget
        {
            set;
            get;
        }

        public string Title
        {
            get
            {
                return mTitle;
            }
        }

        public string ResultPath
        {
            get
            {
                return mResultFileName;
            }
        }

        public string TempPath
        {
            get
            {
                return mTempFileName;
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, so PrepareRecording's Clear also empties any
        /// reference a caller still holds.
        /// </summary>
        public List<RecordingMark> RecordingMarkList
        {
            get
            {
                return mRecordingMarkList;
            }
        }
    }
}
