// Stand-in for ScreenRecorderLib, the native screen recorder (no served package; Windows' capture APIs are not
// here). It records nothing: it writes the output file it is given when stopped and raises the status,
// complete and failed events as the real recorder does. The options are accepted and not used.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace ScreenRecorderLib
{
    public enum RecorderStatus { Idle, Recording, Paused, Finishing }
    public enum LogLevel { Trace, Debug, Info, Warn, Error }
    public enum ImageFormat { PNG, JPEG, TIFF, BMP }
    public enum MouseDetectionMode { Polling, Hook }
    public enum AudioBitrate { bitrate_96kbps, bitrate_128kbps, bitrate_160kbps, bitrate_192kbps }
    public enum AudioChannels { Mono, Stereo }
    public enum RecorderMode { Video, Slideshow, Screenshot }

    public class RecordingCompleteEventArgs : EventArgs
    {
        public string FilePath { get; set; }
    }

    public class RecordingFailedEventArgs : EventArgs
    {
        public string Error { get; set; }
    }

    public class RecordingStatusEventArgs : EventArgs
    {
        public RecorderStatus Status { get; set; }
    }

    public class LogOptions
    {
        public LogLevel LogSeverityLevel { get; set; }
        public string LogFilePath { get; set; }
        public bool IsLogEnabled { get; set; }
    }

    public class SnapshotOptions
    {
        public bool SnapshotsWithVideo { get; set; }
        public int SnapshotsIntervalMillis { get; set; }
        public ImageFormat SnapshotFormat { get; set; }
        public string SnapshotsDirectory { get; set; }
    }

    public abstract class RecordingOverlayBase { }

    public class OverLayOptions
    {
        public List<RecordingOverlayBase> Overlays { get; set; }
    }

    public class MouseOptions
    {
        public bool IsMousePointerEnabled { get; set; }
        public bool IsMouseClicksDetected { get; set; }
        public string MouseLeftClickDetectionColor { get; set; }
        public string MouseRightClickDetectionColor { get; set; }
        public int MouseClickDetectionRadius { get; set; }
        public int MouseClickDetectionDuration { get; set; }
        public MouseDetectionMode MouseClickDetectionMode { get; set; }
    }

    public class AudioOptions
    {
        public AudioBitrate Bitrate { get; set; }
        public AudioChannels Channels { get; set; }
        public bool IsAudioEnabled { get; set; }
        public bool IsOutputDeviceEnabled { get; set; }
        public string AudioOutputDevice { get; set; }
        public float OutputVolume { get; set; }
        public bool IsInputDeviceEnabled { get; set; }
        public string AudioInputDevice { get; set; }
        public float InputVolume { get; set; }
    }

    public class OutputOptions
    {
        public RecorderMode RecorderMode { get; set; }
    }

    public abstract class RecordingSourceBase { }

    public class DisplayRecordingSource : RecordingSourceBase
    {
        public string DeviceName { get; private set; }

        public DisplayRecordingSource(string deviceName)
        {
            DeviceName = deviceName;
        }
    }

    public class SourceOptions
    {
        public List<RecordingSourceBase> RecordingSources { get; set; }
    }

    public class VideoEncoderOptions
    {
        public int Framerate { get; set; }
        public bool IsFixedFramerate { get; set; }
        public bool IsFragmentedMp4Enabled { get; set; }
        public bool IsThrottlingDisabled { get; set; }
        public bool IsHardwareEncodingEnabled { get; set; }
        public bool IsLowLatencyEnabled { get; set; }
        public bool IsMp4FastStartEnabled { get; set; }
    }

    public class RecorderOptions
    {
        public LogOptions LogOptions { get; set; }
        public SnapshotOptions SnapshotOptions { get; set; }
        public OverLayOptions OverlayOptions { get; set; }
        public MouseOptions MouseOptions { get; set; }
        public AudioOptions AudioOptions { get; set; }
        public OutputOptions OutputOptions { get; set; }
        public SourceOptions SourceOptions { get; set; }
        public VideoEncoderOptions VideoEncoderOptions { get; set; }
    }

    public class Recorder : IDisposable
    {
        private string mPath;

        public event EventHandler<RecordingCompleteEventArgs> OnRecordingComplete;
        public event EventHandler<RecordingFailedEventArgs> OnRecordingFailed;
        public event EventHandler<RecordingStatusEventArgs> OnStatusChanged;

        public static Recorder CreateRecorder(RecorderOptions options)
        {
            return new Recorder();
        }

        /// <summary>
        /// Windows keeps the window out of captures; there is no capture here.
        /// </summary>
        public static void SetExcludeFromCapture(IntPtr hwnd, bool isExcluded)
        {
        }

        public void Record(string path)
        {
            mPath = path;
            SetStatus(RecorderStatus.Recording);
        }

        public void Pause()
        {
            SetStatus(RecorderStatus.Paused);
        }

        public void Resume()
        {
            SetStatus(RecorderStatus.Recording);
        }

        /// <summary>
        /// Finishes in the background: writes the output file, then reports complete, or failed
        /// with the error's HRESULT when the file can't be written.
        /// </summary>
        public void Stop()
        {
            SetStatus(RecorderStatus.Finishing);
            Task.Run(() =>
            {
                try
                {
                    // This writes a zero-byte file, whereas ScreenRecorderLib writes the encoded
                    // recording at this point.
                    File.WriteAllBytes(mPath, new byte[0]);
                    SetStatus(RecorderStatus.Idle);
                    OnRecordingComplete?.Invoke(this, new RecordingCompleteEventArgs { FilePath = mPath });
                }
                catch (Exception e)
                {
                    SetStatus(RecorderStatus.Idle);
                    OnRecordingFailed?.Invoke(this, new RecordingFailedEventArgs { Error = string.Format("{0} (0x{1:X8})", e.Message, e.HResult) });
                }
            });
        }

        /// <summary>
        /// This does nothing, whereas ScreenRecorderLib's Dispose releases the native recorder.
        /// </summary>
        public void Dispose()
        {
        }

        private void SetStatus(RecorderStatus status)
        {
            OnStatusChanged?.Invoke(this, new RecordingStatusEventArgs { Status = status });
        }
    }
}
