using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Tests.Shared;
using Xunit;

namespace BraveVel.Tests
{
    [Collection("program state")]
    public class TranscriptionTests : IDisposable
    {
        readonly SpeechService.SpeechService mService = new SpeechService.SpeechService(TestHttpServer.FreePort());
        readonly List<TranscribeStatus> mStatuses = new List<TranscribeStatus>();

        public TranscriptionTests()
        {
            TestEnv.Init();
            // Set for each test so that HistoryManager talks to this test's service and not to one
            // already disposed.
            Constants.ServiceBaseUrl = mService.BaseUrl;
        }

        public void Dispose()
        {
            mService.Dispose();
        }

        /// <summary>
        /// A recording in history with its audio beside the video (the stand-in reads its lines as speech).
        /// </summary>
        HistoryProperty Recording(params string[] speech)
        {
            string name = "talk " + Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = FileUtil.GetStorageFolder() + name;
            Directory.CreateDirectory(folder);
            var item = new HistoryProperty
            {
                Name = name,
                VideoPath = Path.Combine(folder, name + ".mp4"),
                Duration = TimeSpan.FromSeconds(30),
                HasAudio = true,
                TranscriptionItem = new TranscriptionItem { Status = TranscribeStatus.NoTranscription }
            };
            File.WriteAllText(item.VideoPath, "video");
            File.WriteAllLines(Path.ChangeExtension(item.VideoPath, "mp3"), speech);
            HistoryManager.Instance.HistoryList.Insert(0, item);
            // The lock is there because the callback can be called from worker threads. A status
            // is added only when it differs from the last one, so repeated reports collapse and
            // the exact sequence can be compared.
            HistoryManager.Instance.SetMonitorItem(item, h => { lock (mStatuses) if (mStatuses.LastOrDefault() != h.TranscriptionItem.Status) mStatuses.Add(h.TranscriptionItem.Status); });
            return item;
        }

        static void WaitFor(HistoryProperty item, TranscribeStatus status)
        {
            // Polls up to 200 times, 50 ms apart (about 10 s). The ?. guards a TranscriptionItem
            // that is null.
            for (int i = 0; i < 200 && item.TranscriptionItem?.Status != status; i++) Thread.Sleep(50);
            Assert.Equal(status, item.TranscriptionItem?.Status);
        }

        [Fact]
        public void TranscribeThenTranslateStoresTheLines()
        {
            HistoryProperty item = Recording("hello there", "second line", "goodbye");
            Assert.True(HistoryManager.Instance.StartTranscribe(item, "English"));
            WaitFor(item, TranscribeStatus.TranscribeFinished);
            Assert.Equal(new[] { TranscribeStatus.ReadyTranscribing, TranscribeStatus.GettingAudio, TranscribeStatus.GetAudioFinished,
                TranscribeStatus.UploadingAudio, TranscribeStatus.UploadFinished, TranscribeStatus.Transcribing, TranscribeStatus.TranscribeFinished },
                mStatuses.ToArray());
            Assert.True(item.HasTranscription);

            SubTitleText[] stored = new HistoryManager().HistoryList.First(h => h.Name == item.Name).TranscriptionItem.Text;
            Assert.Equal(new[] { "hello there", "second line", "goodbye" }, stored.Select(t => t.Transcription));
            Assert.Equal(new[] { 0, 10, 20 }, stored.Select(t => t.Begin));

            HistoryManager.Instance.StartTranslate(item, "Japanese");
            WaitFor(item, TranscribeStatus.TranslateFinished);
            Assert.Equal(new[] { "[ja] hello there", "[ja] second line", "[ja] goodbye" }, item.TranscriptionItem.Text.Select(t => t.Translation));
            Assert.True(item.HasTranslation);
        }

        [Fact]
        public void RefusedTokenFailsUploadAndRetryResumes()
        {
            HistoryProperty item = Recording("only line");
            mService.IssueTokens = false;
            HistoryManager.Instance.StartTranscribe(item, "English");
            // With tokens refused, the upload request is rejected and the status stops at
            // UploadFailed.
            WaitFor(item, TranscribeStatus.UploadFailed);

            mService.IssueTokens = true;
            // Once tokens are issued again, a retry carries the same entry through to
            // TranscribeFinished.
            HistoryManager.Instance.RetryTranscribe(item);
            WaitFor(item, TranscribeStatus.TranscribeFinished);
            Assert.Equal("only line", item.TranscriptionItem.Text.Single().Transcription);

            mService.IssueTokens = false;
            HistoryManager.Instance.StartTranslate(item, "Korean");
            WaitFor(item, TranscribeStatus.TranslateFailed);
            HistoryManager.Instance.CancelTranslate(item);
            // Cancelling a failed translation returns the entry to TranscribeFinished and keeps
            // the transcription.
            Assert.Equal(TranscribeStatus.TranscribeFinished, item.TranscriptionItem.Status);
        }

        [Fact]
        public void FailedTaskEndsCheckFailedAndCancelResets()
        {
            HistoryProperty item = Recording();
            HistoryManager.Instance.StartTranscribe(item, "Chinese");
            WaitFor(item, TranscribeStatus.TranscribeCheckFailed);
            HistoryManager.Instance.CancelTranscribe(item);
            Assert.Equal(TranscribeStatus.NoTranscription, item.TranscriptionItem.Status);
        }

        [Fact]
        public void DeletingAnEntryDeletesItsTask()
        {
            HistoryProperty item = Recording("to be deleted");
            HistoryManager.Instance.StartTranscribe(item, "English");
            WaitFor(item, TranscribeStatus.TranscribeFinished);
            string taskId = item.TranscriptionItem.TaskID;
            Assert.Contains(taskId, mService.TaskIds);

            HistoryManager.Instance.DeleteHistory(item);
            // The remote task is removed some time after DeleteHistory returns, so its id is
            // polled for up to about 5 s.
            for (int i = 0; i < 100 && mService.TaskIds.Contains(taskId); i++) Thread.Sleep(50);
            Assert.DoesNotContain(taskId, mService.TaskIds);
        }
    }
}
