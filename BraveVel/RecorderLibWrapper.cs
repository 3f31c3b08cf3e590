/*
 * Runs one ScreenRecorderLib capture at a time for RecordingManager. StartMonitorCapture stores
 * the RecordingProperty and finish handler, releases any earlier recorder, builds options from the
 * property, subscribes to the recorder's events and starts writing to the property's temp path.
 * Pause, Resume and Stop pass straight to the current recorder. The library's complete and failed
 * events both end in the single FinishHandler, and its status events start or stop the property's
 * stopwatch.
 */
using ScreenRecorderLib;
using System;
using System.Collections.Generic;

namespace BraveVel
{
    /// <summary>
    /// Adapts ScreenRecorderLib to RecordingManager, reporting completion or failure through one
    /// handler.
    /// </summary>
    public class RecorderLibWrapper
    {
        private static readonly string TAG = "RecorderLibWrapper";
        /// <summary>
        /// Null until the first StartMonitorCapture, so Pause, Resume, Stop and Dispose do nothing
        /// before then; each start replaces it with a new recorder.
        /// </summary>
        private Recorder mRecorder = null;
        /// <summary>
        /// On success the handler gets the output path and a null error; on failure it gets a null
        /// path and the library's error text.
        /// </summary>
        public delegate void FinishHandler(object sender, bool success, string filePath, string error);
        private FinishHandler mFinishHandler;
        /// <summary>
        /// Read by OnStatusChanged, so it is assigned before Record is called and the first status
        /// event finds the right stopwatch.
        /// </summary>
        private RecordingProperty mRecordingProperty;

        public RecorderLibWrapper()
        {

        }

        /// <summary>
        /// Record returns while capture is still running. The result arrives later through
        /// OnRecordingComplete or OnRecordingFailed.
        /// </summary>
        public void StartMonitorCapture(RecordingProperty rp, FinishHandler handler)
        {
            Logger.Debug(TAG, "Start");
            mRecordingProperty = rp;
            mFinishHandler = handler;
            // The recorder of the previous recording, which has finished, is released first.
            mRecorder?.Dispose();
            // Options are built from rp's values at this moment, so changes to rp's audio settings
            // after this call do not reach the running recorder.
            mRecorder = Recorder.CreateRecorder(GetRecorderOptions(rp));
            // All three handlers are attached before Record, so no early status or failure event
            // is missed.
            mRecorder.OnRecordingComplete += OnRecordingComplete;
            mRecorder.OnRecordingFailed += OnRecordingFailed;
            mRecorder.OnStatusChanged += OnStatusChanged;
            // Output goes to rp.TempPath, a .tmp name in the recording folder; on success
            // RecordingManager moves it to the result path.
            mRecorder.Record(rp.TempPath);
            Logger.Debug(TAG, "Start Return");
        }

        public void Pause()
        {
            Logger.Debug(TAG, "Pause");
            mRecorder?.Pause();
            Logger.Debug(TAG, "Pause Return");
        }

        public void Resume()
        {
            Logger.Debug(TAG, "Resume");
            mRecorder?.Resume();
            Logger.Debug(TAG, "Resume Return");
        }

        public void Stop()
        {
            Logger.Debug(TAG, "Stop");
            mRecorder?.Stop();
            Logger.Debug(TAG, "Stop Return");
        }

        /// <summary>
        /// Releases the recorder of the latest recording, if one was ever created.
        /// </summary>
        public void Dispose()
        {
            mRecorder?.Dispose();
        }

        /// <summary>
        /// Keeps the given window out of every capture.
        /// </summary>
        public static void SetExcludeWindow(IntPtr hwnd)
        {
            // Static, so it acts on the window itself and does not need a recorder instance.
            Recorder.SetExcludeFromCapture(hwnd, true);
        }

        private void OnRecordingComplete(object sender, RecordingCompleteEventArgs e)
        {
            Logger.Debug(TAG, "OnRecordingComplete " + e.FilePath);
            // The library's own file path is passed through, though RecordingManager works from
            // the property's paths.
            mFinishHandler?.Invoke(sender, true, e.FilePath, null);
        }

        private void OnRecordingFailed(object sender, RecordingFailedEventArgs e)
        {
            Logger.Error(TAG, "OnRecordingFailed " + e.Error);
            mFinishHandler?.Invoke(sender, false, null, e.Error);
        }
        /// <summary>
        /// The stopwatch runs only while the library reports Recording, so pauses are left out of
        /// Duration and mark offsets.
        /// </summary>
        private void OnStatusChanged(object sender, RecordingStatusEventArgs e)
        {
            Logger.Debug(TAG, $"OnStatusChanged {e.Status}.");
            // Any status other than Recording stops the stopwatch, which keeps its elapsed time,
            // so a resume continues from it. For example, 10 s recording, a 5 s pause, then 4 s
            // recording gives 14 s elapsed.
            if (e.Status == RecorderStatus.Recording)
            {
                mRecordingProperty.TimeCounter.Start();
            }
            else
            {
                mRecordingProperty.TimeCounter.Stop();
            }
        }

        /// <summary>
        /// Captures one display at up to 8 frames per second, variable rate, software encoding.
        /// Audio is on if either device is enabled. Snapshots are off, and click colours are unused
        /// because click detection is off.
        /// </summary>
        private RecorderOptions GetRecorderOptions(RecordingProperty rp)
        {
            // The audio settings are copied per device, so a speaker that is on with the
            // microphone off gives audio enabled, the output device on with its id and volume, and
            // the input device off.
            RecorderOptions options = new RecorderOptions
            {
                LogOptions = new LogOptions
                {
                    LogSeverityLevel = LogLevel.Debug,
                    LogFilePath = FileUtil.GetTmpFolder() + @"\" + "ScreenRecorderLib.log",
                    IsLogEnabled = false
                },

                SnapshotOptions = new SnapshotOptions
                {
                    SnapshotsWithVideo = false,
                    SnapshotsIntervalMillis = 1000,
                    SnapshotFormat = ImageFormat.JPEG,
                    SnapshotsDirectory = "",
                },
                OverlayOptions = new OverLayOptions
                {
                    Overlays = new List<RecordingOverlayBase> { }
                },

                MouseOptions = new MouseOptions
                {
                    IsMousePointerEnabled = true,
                    IsMouseClicksDetected = false,
                    MouseLeftClickDetectionColor = "#FFFF00",
                    MouseRightClickDetectionColor = "#FFFF00",
                    MouseClickDetectionRadius = 30,
                    MouseClickDetectionDuration = 100,
                    MouseClickDetectionMode = MouseDetectionMode.Hook
                },
                AudioOptions = new AudioOptions
                {
                    Bitrate = AudioBitrate.bitrate_128kbps,
                    Channels = AudioChannels.Stereo,
                    IsAudioEnabled = rp.Speaker.IsEnabled || rp.Microphone.IsEnabled,
                    IsOutputDeviceEnabled = rp.Speaker.IsEnabled,
                    AudioOutputDevice = rp.Speaker.DeviceId,
                    OutputVolume = rp.Speaker.Volume,
                    IsInputDeviceEnabled = rp.Microphone.IsEnabled,
                    AudioInputDevice = rp.Microphone.DeviceId,
                    InputVolume = rp.Microphone.Volume
                },
                OutputOptions = new OutputOptions
                {
                    RecorderMode = RecorderMode.Video
                },
                SourceOptions = new SourceOptions
                {
                    RecordingSources = new List<RecordingSourceBase> { new DisplayRecordingSource(rp.VideoCaptureTarget) }
                },
                VideoEncoderOptions = new VideoEncoderOptions
                {
                    Framerate = 8,
                    IsFixedFramerate = false,
                    IsFragmentedMp4Enabled = false,
                    IsThrottlingDisabled = false,
                    IsHardwareEncodingEnabled = false,
                    IsLowLatencyEnabled = false,
                    IsMp4FastStartEnabled = false
                }
            };

            return options;
        }
    }
}
