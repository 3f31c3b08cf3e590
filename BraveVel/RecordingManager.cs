/*
 * Drives a screen and audio recording through RecorderLibWrapper, reusing one RecordingProperty
 * across all recordings. Status moves from Idle to Recording, switches between Recording and
 * Paused, and goes through Finishing back to Idle when the wrapper calls FinishRecording. Each
 * public control method checks the current status and returns false when the call does not fit. On
 * success the temporary path is moved to the result path and the recording is added to
 * HistoryManager before the caller's FinishHandler runs.
 */
using System;
using System.IO;
using BraveVel.Utilities;

namespace BraveVel
{
    public class RecordingManager
    {
        private static readonly string TAG = "RecordingManager";
        private static RecordingManager mInstance = null;
        private readonly RecordingProperty mRecordProperty;
        private readonly RecorderLibWrapper mRecorderLibWrapper;

        public delegate void FinishHandler(RecordingProperty rp, int errorNo, string errorMsg);
        private FinishHandler mFinishHandler;

        public static RecordingManager Instance
        {
            get
            {
                // Creates the shared instance lazily under a lock, so concurrent first calls
                // through this property get the same object.
                lock (TAG)
                {
                    if (mInstance == null)
                    {
                        mInstance = new RecordingManager();
                    }
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Finishing counts as recording too, since every status other than Idle returns true.
        /// </summary>
        public bool IsRecording()
        {
            if (mRecordProperty.Status == RecordingStatus.Idle)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public RecordingManager()
        {
            mRecordProperty = new RecordingProperty();
            mRecorderLibWrapper = new RecorderLibWrapper();
        }

        public void Dispose()
        {
            mRecorderLibWrapper?.Dispose();
        }

        /// <summary>
        /// Starts only from Idle, and display must be non-null because its Tag is read. A null
        /// microphone or speaker disables that source, while its earlier volume and device id stay
        /// in the property.
        /// </summary>
        public bool StartRecording(string title, DisplayUtil.DisplayItem display, AudioUtil.AudioItem microphone, AudioUtil.AudioItem speaker, FinishHandler handler)
        {
            if (mRecordProperty.Status == RecordingStatus.Idle)
            {
                mRecordProperty.PrepareRecording(title);
                mRecordProperty.VideoCaptureTarget = display.Tag;
                if (microphone != null)
                {
                    mRecordProperty.Microphone.IsEnabled = true;
                    mRecordProperty.Microphone.Volume = microphone.Volume;
                    mRecordProperty.Microphone.DeviceId = microphone.Tag;
                }
                else
                {
                    mRecordProperty.Microphone.IsEnabled = false;
                }

                if (speaker != null)
                {
                    mRecordProperty.Speaker.IsEnabled = true;
                    mRecordProperty.Speaker.Volume = speaker.Volume;
                    mRecordProperty.Speaker.DeviceId = speaker.Tag;
                }
                else
                {
                    mRecordProperty.Speaker.IsEnabled = false;
                }

                mFinishHandler = handler;
                // Status is set before capture starts, so a second StartRecording is refused while
                // the wrapper runs.
                mRecordProperty.Status = RecordingStatus.Recording;
                mRecorderLibWrapper.StartMonitorCapture(mRecordProperty, new RecorderLibWrapper.FinishHandler(FinishRecording));

                return true;
            }
            else
            {
                return false;
            }
        }

        public bool StopRecording()
        {
            if ((mRecordProperty.Status == RecordingStatus.Recording) || (mRecordProperty.Status == RecordingStatus.Paused))
            {
                // Stop leaves the status unchanged. It stays Recording or Paused until the wrapper
                // calls FinishRecording, so calling again before then reaches the wrapper again.
                mRecorderLibWrapper.Stop();
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool PauseRecording()
        {
            if (mRecordProperty.Status == RecordingStatus.Recording)
            {
                mRecorderLibWrapper.Pause();
                mRecordProperty.Status = RecordingStatus.Paused;
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool ResumeRecording()
        {
            if (mRecordProperty.Status == RecordingStatus.Paused)
            {
                mRecorderLibWrapper.Resume();
                mRecordProperty.Status = RecordingStatus.Recording;
                return true;
            }
            else
            {
                return false;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                // Reads the shared stopwatch, which PrepareRecording resets for each recording.
                return mRecordProperty.TimeCounter.Elapsed;
            }
        }

        /// <summary>
        /// Marks the recording in progress at its current recorded time.
        /// </summary>
        public void AddMark(string message)
        {
            mRecordProperty.AddMark(message);
        }

        public static void SetExcludeWindow(IntPtr hwnd)
        {
            RecorderLibWrapper.SetExcludeWindow(hwnd);
        }

        /// <summary>
        /// Callback from the wrapper. errorNo is 0 on success and 1 on failure, and error is passed
        /// through unchanged.
        /// </summary>
        private void FinishRecording(object sender, bool success, string filePath, string error)
        {
            int errorNo = 0;

            mRecordProperty.Status = RecordingStatus.Finishing;
            if (success)
            {
                // Duration is copied from the stopwatch before the move and the history entry, so
                // the stored item carries it.
                mRecordProperty.Duration = Duration;
                // If this move or AddHistory throws, the status stays Finishing, and the handler
                // is not invoked.
                Directory.Move(mRecordProperty.TempPath, mRecordProperty.ResultPath);
                HistoryManager.Instance.AddHistory(mRecordProperty);
            }
            else
            {
                errorNo = 1;
            }    
 
            mRecordProperty.Status= RecordingStatus.Idle;
            // The handler receives the shared RecordingProperty, which the next StartRecording
            // will reset.
            mFinishHandler?.Invoke(mRecordProperty, errorNo, error);
            return;
        }
    }
}
