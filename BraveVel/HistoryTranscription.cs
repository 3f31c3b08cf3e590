/*
 * Takes one history item from its video to subtitle lines. It extracts an mp3 beside the video,
 * uploads it with a token header, stores the returned task id, polls the service until the result
 * arrives, and fills TranscriptionItem.Text from it. Every stage change goes through
 * StatusChanged, which reports to the owner with needStore true and returns false once deletion is
 * requested, so the worker stops. Upload and countdown ticks go through the progress methods with
 * needStore false, some from a timer thread, all locked on the item. Callers build an instance
 * with a handler, then call CreateTranscription or ContinueTranscribe once.
 */
using NAudio.Wave;
using Newtonsoft.Json;
using ScreenRecorderLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Timers;

namespace BraveVel
{
    /// <summary>
    /// Each instance drives one item through its statuses on a pool thread.
    /// </summary>
    public class HistoryTranscription
    {
        private static readonly string TAG = nameof(HistoryTranscription);

        public delegate void StatusChangedHandler(HistoryProperty history, bool needStore);
        private StatusChangedHandler mStatusChangedHandler;
        /// <summary>
        /// Set by CreateTranscription or ContinueTranscribe before the worker starts. It is also
        /// the lock object for every status and progress update.
        /// </summary>
        private HistoryProperty mHistoryItem;
        /// <summary>
        /// Taken just before the upload starts. Its elapsed time at 100% sets the pace of the
        /// estimated server-side progress.
        /// </summary>
        private DateTime mTimeStartUploading;
        /// <summary>
        /// Starts at 0 for each new instance, so upload ticks are reported only as the halved
        /// percentage rises.
        /// </summary>
        private int lastLoadingProgress;

        public void CreateTranscription(HistoryProperty item, String language)
        {
            // A new job clears flags and counters left from any earlier run, so old progress is
            // not shown for it.
            item.HasTranscription = false;
            item.HasTranslation = false;
            item.TranscriptionItem.LanguageSource = language;
            item.TranscriptionItem.ProgressUpload = 0;
            item.TranscriptionItem.TotalSecondTranscribe = 0;
            item.TranscriptionItem.LeftSecondTranscribe = 0;
            item.TranscriptionItem.ProgressTranslate = 0;

            // Must be set before StatusChanged, which locks and updates this field's item.
            mHistoryItem = item;

            // If the item is already being deleted, no task starts.
            if (!StatusChanged(TranscribeStatus.ReadyTranscribing))
            {
                return;
            }

            // The worker's result is discarded. This method returns as soon as ReadyTranscribing
            // is recorded.
            System.Threading.Tasks.Task.Run(() => { return TranscriptionTask(); });
        }

        /// <summary>
        /// Unlike CreateTranscription, nothing is reset. The worker picks its stage from the stored
        /// status, and this always returns true.
        /// </summary>
        public bool ContinueTranscribe(HistoryProperty item)
        {
            mHistoryItem = item;

            System.Threading.Tasks.Task.Run(() => { return TranscriptionTask(); });
            return true;
        }

        /// <summary>
        /// The caller gets no result. Only a "Y" status with a non-null res counts as a successful
        /// server delete.
        /// </summary>
        public async void DeleteTranscription(HistoryProperty item)
        {
            var paramList = new Dictionary<string, string>()
            {
                { "taskId", item.TranscriptionItem.TaskID },
            };
            var header = new Dictionary<string, string>()
            {
                { "tokenCUI", await HistoryAuth.Token()},
            };

            var responseStr = await new HttpUtil().GetAsync(Constants.TranscribeDeleteURL, paramList, header);
            var response = JsonUtil.ParseString<CommonResponse>(responseStr);
            if (response != null)
            {
                if ((String.Equals(response.status, "Y")) && (response.res != null))
                {
                    Logger.Debug(TAG, "Delete:taskId=" + response.res.taskId);
                    // After a successful delete, TranscriptionItem is null.
                    item.TranscriptionItem = null;
                }
            }
        }

        public HistoryTranscription(StatusChangedHandler statusHandler)
        {
            mStatusChangedHandler = statusHandler;
        }

        /// <summary>
        /// Without a handler no status reports go out; DeleteTranscription, which needs none, is
        /// the only call made on an instance built this way.
        /// </summary>
        public HistoryTranscription()
        {
            mStatusChangedHandler = null;
        }

        /// <summary>
        /// Each stage is chosen from the stored status, so a job resumed at startup continues where
        /// it stopped. StatusChanged returning false means deletion was requested, and the task
        /// stops.
        /// </summary>
        private bool TranscriptionTask()
        {
            // Repeats only when the audio file has disappeared before upload. For example,
            // GetAudioFinished with the mp3 deleted goes back to ReadyTranscribing, and the next
            // pass extracts it again.
            while (true)
            {
                if ((mHistoryItem.TranscriptionItem.Status >= TranscribeStatus.ReadyTranscribing) &&
                    (mHistoryItem.TranscriptionItem.Status < TranscribeStatus.UploadingAudio))
                {
                    Logger.Debug(TAG, "Getting mp3 file");
                    if (!StatusChanged(TranscribeStatus.GettingAudio))
                    {
                        return false;
                    }
                    // The mp3 sits beside the video with the same base name; for example, a.mp4
                    // gives a.mp3.
                    string audioPath = Path.ChangeExtension(mHistoryItem.VideoPath, "mp3");
                    if (!ExtractMP3File(mHistoryItem.VideoPath, audioPath))
                    {
                        StatusChanged(TranscribeStatus.GetAudioFailed);
                        return false;
                    }
                    // AudioPath is recorded only after a successful extraction, so the upload
                    // check and RenameFiles find a real file.
                    mHistoryItem.TranscriptionItem.AudioPath = audioPath;
                    if (!StatusChanged(TranscribeStatus.GetAudioFinished))
                    {
                        return false;
                    }
                }

                // TranscribeFailed re-enters the upload stage.
                if (!((mHistoryItem.TranscriptionItem.Status >= TranscribeStatus.GetAudioFinished) &&
                    (mHistoryItem.TranscriptionItem.Status < TranscribeStatus.UploadFinished) ||
                    (mHistoryItem.TranscriptionItem.Status == TranscribeStatus.TranscribeFailed)))
                {
                    // Statuses past the upload stage, such as UploadFinished or Transcribing after
                    // a restart, skip straight to polling.
                    break;
                }

                if (File.Exists(mHistoryItem.TranscriptionItem.AudioPath))
                {
                    Logger.Debug(TAG, "Uploading mp3 file");
                    if (!StatusChanged(TranscribeStatus.UploadingAudio))
                    {
                        return false;
                    }

                    var paramList = new Dictionary<string, string>()
                    {
                        { "period", mHistoryItem.Duration.TotalMilliseconds.ToString() },
                        { "language", mHistoryItem.TranscriptionItem.LanguageSource},
                    };

                    // Result blocks this pool thread until the token arrives.
                    var header = new Dictionary<string, string>()
                    {
                        { "tokenCUI", HistoryAuth.Token().Result},
                    };

                    mTimeStartUploading = DateTime.Now;

                    // Blocks until the server answers. Meanwhile UploadingProgress receives the
                    // local send percentage.
                    var responseStr = new HttpUtil().PostFileAsync(Constants.TranscribeNewURL, paramList, "file", mHistoryItem.TranscriptionItem.AudioPath, header, UploadingProgress).Result;
                    var response = JsonUtil.ParseString<CommonResponse>(responseStr);
                    if ((response != null) && (String.Equals(response.status, "Y")) && (response.res != null))
                    {
                        Logger.Debug(TAG, "Upload:taskId=" + response.res.taskId);
                        // TaskID is set before UploadFinished triggers a store, so the saved list
                        // holds it for resuming and for server-side deletion.
                        mHistoryItem.TranscriptionItem.TaskID = response.res.taskId;
                        if (!StatusChanged(TranscribeStatus.UploadFinished))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        StatusChanged(TranscribeStatus.UploadFailed);
                        return false;
                    }
                    // A successful upload leaves the loop and goes on to polling.
                    break;
                }

                // The audio file is gone, so the status goes back to ReadyTranscribing and the
                // loop extracts it again.
                Logger.Debug(TAG, "Audio file not exist, need extract again");
                if (!StatusChanged(TranscribeStatus.ReadyTranscribing))
                {
                    return false;
                }
            }

            // Resumed jobs with a stored TaskID start here without uploading again.
            if (mHistoryItem.TranscriptionItem.Status >= TranscribeStatus.UploadFinished &&
                (mHistoryItem.TranscriptionItem.Status < TranscribeStatus.TranscribeFinished))
            {
                Logger.Debug(TAG, "Check transcribe result");

                // Polling and the local countdown run only while this status holds.
                if (!StatusChanged(TranscribeStatus.Transcribing))
                {
                    return false;
                }

                var paramList = new Dictionary<string, string>()
                {
                    { "taskId", mHistoryItem.TranscriptionItem.TaskID },
                };

                var header = new Dictionary<string, string>()
                {
                    { "tokenCUI", HistoryAuth.Token().Result},
                };

                // Each pass polls once, then waits up to about 30 s counting down before the next
                // poll.
                while (true)
                {
                    var responseStr = new HttpUtil().GetAsync(Constants.TranscribeReadURL, paramList, header).Result;
                    var response = JsonUtil.ParseString<TaskCheckResponse>(responseStr);

                    // Server status 10 is treated as failure and 9 as completion. Any other value
                    // keeps polling.
                    if (response == null || !String.Equals(response.status, "Y") || (response.res == null) || (response.res.status == 10))
                    {
                        StatusChanged(TranscribeStatus.TranscribeCheckFailed);
                        return false;
                    }

                    if (response.res.status == 9)
                    {
                        // The parsed lines go into TranscriptionItem.Text and reach the history
                        // file through the store that TranscribeFinished triggers.
                        mHistoryItem.TranscriptionItem.TextPath = Path.ChangeExtension(mHistoryItem.VideoPath, "cc");
                        GenerateSubtitleFile(response.res.asrTxt, mHistoryItem.TranscriptionItem.TextPath);

                        TranscribeFinishedLocalProgress();
                        break;
                    }

                    // Checked here directly because progress ticks do not pass through
                    // StatusChanged.
                    if (mHistoryItem.TranscriptionItem.Status == TranscribeStatus.Deleting)
                    {
                        // Writing Deleted acknowledges the request just as StatusChanged does,
                        // ending the wait in HistoryManager.
                        mHistoryItem.TranscriptionItem.Status = TranscribeStatus.Deleted;
                        return false;
                    }

                    // The server's own numbers are reported first. The local countdown then
                    // continues from them.
                    TranscribeProgressChanged(response.res.totalSecond, response.res.leftSecond);
                    // Between polls, counts leftSecond down locally once per second for up to 30
                    // s. It stops early at zero or when the status leaves Transcribing.
                    TranscribingLocalProgress(30, response.res.totalSecond, response.res.leftSecond);
                }
            }

            return true;
        }

        private void GenerateSubtitleFile(String text, String path)
        {
            // bg and ed are millisecond strings; for example, "12345" becomes 12. Empty or
            // unreadable text gives no lines.
            ResText[] arrayText = JsonUtil.ParseString<ResText[]>(text) ?? new ResText[0];
            // The array holds one entry per parsed line. Translation stays null until a
            // translation fills it.
            mHistoryItem.TranscriptionItem.Text = new SubTitleText[arrayText.Length];
            for (int i = 0; i < arrayText.Length; i++)
            {
                mHistoryItem.TranscriptionItem.Text[i] = new SubTitleText();
                mHistoryItem.TranscriptionItem.Text[i].Begin = Convert.ToInt32(arrayText[i].bg) / 1000;
                mHistoryItem.TranscriptionItem.Text[i].End = Convert.ToInt32(arrayText[i].ed) / 1000;
                // Convert.ToInt32 turns a null speaker string into 0.
                mHistoryItem.TranscriptionItem.Text[i].Speaker = Convert.ToInt32(arrayText[i].speaker);
                mHistoryItem.TranscriptionItem.Text[i].Transcription = arrayText[i].onebest;
                mHistoryItem.TranscriptionItem.Text[i].Translation = null;
            }
        }

        /// <summary>
        /// Finishes the countdown before marking the job done; for example, left=4 reports 3, 2, 1.
        /// </summary>
        private void TranscribeFinishedLocalProgress()
        {
            int totalSecond = mHistoryItem.TranscriptionItem.TotalSecondTranscribe;
            // Starts one below the current value and stops at 1. With left at 0 or 1 there are no
            // ticks, and the job is marked finished at once.
            for (int i = mHistoryItem.TranscriptionItem.LeftSecondTranscribe - 1; i >= 1; --i)
            {
                TranscribeProgressChanged(totalSecond, i);
            }
            StatusChanged(TranscribeStatus.TranscribeFinished);
        }

        /// <summary>
        /// countSecond caps the wait between polls. With 30 the next poll comes after at most about
        /// 30 s.
        /// </summary>
        private void TranscribingLocalProgress(int countSecond, int totalSecond, int leftSecond)
        {
            for (int i = 0; i < countSecond; ++i)
            {
                // Checked before each sleep, so deletion or any other status ends the wait within
                // a second.
                if (mHistoryItem.TranscriptionItem.Status != TranscribeStatus.Transcribing)
                {
                    return;
                }

                System.Threading.Thread.Sleep(1 * 1000);
                leftSecond--;
                // For example, leftSecond 3 reports 2 and then 1, and returns after the third
                // second once it reaches 0.
                if (leftSecond > 0)
                {
                    TranscribeProgressChanged(totalSecond, leftSecond);
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The local upload fills 0 to 50 and is reported only when it increases. For example, 37%
        /// reports 18.
        /// </summary>
        private void UploadingProgress(int percentage)
        {
            int progress = percentage / 2;
            if (progress > lastLoadingProgress)
            {
                UploadProgressChanged(progress);
                lastLoadingProgress = progress;
            }
            // At 100% the local half is done, and a timer takes over the estimated server half.
            if (percentage == 100)
            {
                StartCloudUploadingProgress(DateTime.Now - mTimeStartUploading);
            }
        }

        /// <summary>
        /// The server-side half is estimated: one point per tick from 51 to 100 over 1.2 times the
        /// local upload time. For example, a 10 s upload gives 240 ms ticks, about 12 s in all. It
        /// stops at 100 or when the status leaves UploadingAudio.
        /// </summary>
        private void StartCloudUploadingProgress(TimeSpan time)
        {
            int progress = 50;
            // System.Timers.Timer raises Elapsed repeatedly on pool threads until stopped.
            // progress is shared through the closure.
            var t = new Timer();
            t.Elapsed += new ElapsedEventHandler((object sender, ElapsedEventArgs e) =>
            {
                progress++;
                UploadProgressChanged(progress);

                // The check follows the report, so 100 itself is reported before the timer stops.
                // A tick after the status has moved on is dropped by UploadProgressChanged.
                if ((mHistoryItem.TranscriptionItem.Status != TranscribeStatus.UploadingAudio)
                || (progress >= 100))
                {
                    t.Stop();
                }
            });

            t.Interval = (time.TotalMilliseconds * 1.2 / 50);
            t.Start();
        }

        private bool ExtractMP3File(String inputFile, String outputFile)
        {
            try
            {
                // An existing mp3 is reused, not re-encoded. 128000 is the bit rate in bits per
                // second.
                if (!File.Exists(outputFile))
                {
                    // Media Foundation decodes the audio track of the video file.
                    using (MediaFoundationReader reader = new MediaFoundationReader(inputFile))
                    {
                        MediaFoundationEncoder.EncodeToMp3(reader, outputFile, 128000);
                        reader.Dispose();
                    }
                }
                return true;
            }
            catch(Exception e)
            {
                Logger.Exception(TAG, e);
                // A partly written mp3 would be taken as whole by the next try.
                if (File.Exists(outputFile))
                {
                    File.Delete(outputFile);
                }
            }

            return false;
        }

        private bool StatusChanged(TranscribeStatus status)
        {
            // Locking on the item serializes status and progress updates from the worker and timer
            // threads.
            lock (mHistoryItem)
            {
                if ((mHistoryItem.TranscriptionItem.Status == TranscribeStatus.Deleted) ||
                    (mHistoryItem.TranscriptionItem.Status == TranscribeStatus.Deleting))
                {
                    Logger.Debug(TAG, "This item was deleted");
                    // Acknowledging deletion with Deleted ends the wait in
                    // HistoryManager.DeleteTranscription.
                    mHistoryItem.TranscriptionItem.Status = TranscribeStatus.Deleted;
                    return false;
                }

                // HasTranscription is set under the same lock as the status, so a stored snapshot
                // never shows TranscribeFinished without it.
                if (status == TranscribeStatus.TranscribeFinished)
                {
                    mHistoryItem.HasTranscription = true;
                }

                mHistoryItem.TranscriptionItem.Status = status;
                // The owner's callback runs while the item lock is held. For HistoryManager this
                // writes the whole list to disk.
                mStatusChangedHandler?.Invoke(mHistoryItem, true);

                return true;
            }
        }

        /// <summary>
        /// Called both from the upload progress callback and from the cloud progress timer thread.
        /// </summary>
        private void UploadProgressChanged(int progress)
        {
            lock (mHistoryItem)
            {
                // Late timer ticks are ignored once the upload stage has ended.
                if (mHistoryItem.TranscriptionItem.Status == TranscribeStatus.UploadingAudio)
                {
                    Logger.Debug(TAG, String.Format("UploadProgressChanged progress={0}", progress));
                    mHistoryItem.TranscriptionItem.ProgressUpload = progress;
                    mStatusChangedHandler?.Invoke(mHistoryItem, false);
                }
            }
        }

        /// <summary>
        /// Unlike the upload ticks, these are not filtered by status. The callers stop them
        /// themselves.
        /// </summary>
        private void TranscribeProgressChanged(int total, int left)
        {
            lock (mHistoryItem)
            {
                Logger.Debug(TAG, String.Format("TranscribeProgressChanged left={0}", left));
                mHistoryItem.TranscriptionItem.TotalSecondTranscribe = total;
                mHistoryItem.TranscriptionItem.LeftSecondTranscribe = left;
                mStatusChangedHandler?.Invoke(mHistoryItem, false);
            }
        }

        /// <summary>
        /// Property names mirror the JSON field names returned by the service.
        /// </summary>
        private class CommonResponse
        {
            public class Res
            {
                /// <summary>
                /// Read after an upload to store the new task and after a delete for logging.
                /// </summary>
                public String taskId { get; set; }
            }

            public String status { get; set; }
            public Res res { get; set; }
        }

        private class TaskCheckResponse
        {
            public class Res
            {
                /// <summary>
                /// Seconds of audio in the server's estimate. status 9 and 10 end polling, and any
                /// other value keeps it going.
                /// </summary>
                public int totalSecond { get; set; }
                public int leftSecond { get; set; }
                public int status { get; set; }
                /// <summary>
                /// Holds a JSON array as text, which GenerateSubtitleFile parses a second time into
                /// ResText entries.
                /// </summary>
                public String asrTxt { get; set; }
            }

            public String status { get; set; }
            public Res res { get; set; }
        }

        private class ResText
        {
            /// <summary>
            /// bg and ed are millisecond offsets as strings. onebest is the recognized text and
            /// speaker a numeric string.
            /// </summary>
            public String bg { get; set; }
            public String ed { get; set; }
            public String onebest { get; set; }
            public String speaker { get; set; }
        }
    }
}
