/*
 * Exercises HistoryManager against real files under the test root: storing a finished recording,
 * renaming, deleting, reloading after the files were changed outside the program, and loading a
 * damaged History.dat. Each test records through the shared RecordingProperty with a unique title,
 * then builds a new HistoryManager to see what was stored, since a new manager's HistoryList holds
 * the entries read back.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace BraveVel.Tests
{
    [Collection("program state")]
    public class HistoryTests
    {
        public HistoryTests()
        {
            TestEnv.Init();
        }

        /// <summary>
        /// A recording as RecordingManager finishes it: prepared, its file written, added to history.
        /// </summary>
        /// <summary>
        /// RecordingManager reuses one RecordingProperty for every recording.
        /// </summary>
        static readonly RecordingProperty Recorder = new RecordingProperty();

        /// <summary>
        /// Returns HistoryList[0], so it depends on AddHistory putting the newest entry first.
        /// </summary>
        static HistoryProperty Record(HistoryManager manager, string title)
        {
            // recordings started in the same second share a folder, so each test's gets its own second
            Thread.Sleep(1000 - DateTime.Now.Millisecond);
            var rp = Recorder;
            rp.PrepareRecording(title);
            // An enabled microphone is what FinishedRecordingLandsInHistoryFile expects to see as
            // HasAudio on the entry.
            rp.Microphone.IsEnabled = true;
            rp.Duration = TimeSpan.FromSeconds(42);
            rp.AddMark("mark of " + title);
            // The file has to exist at ResultPath before AddHistory, since the loaded entry is
            // expected to point at an existing video.
            File.WriteAllText(rp.ResultPath, "video");
            manager.AddHistory(rp);
            return manager.HistoryList[0];
        }

        /// <summary>
        /// Polls up to 100 times, 50 ms apart (about 5 s), then returns the condition's last value,
        /// so a timeout shows up as a failed Assert.True in the caller.
        /// </summary>
        static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
            return condition();
        }

        [Fact]
        public void FinishedRecordingLandsInHistoryFile()
        {
            var manager = new HistoryManager();
            string title = "lands " + Guid.NewGuid().ToString("N").Substring(0, 6);
            HistoryProperty item = Record(manager, title);
            Assert.Equal(title, item.Name);
            Assert.True(item.HasAudio);
            Assert.Equal(TranscribeStatus.NoTranscription, item.TranscriptionItem.Status);

            // A new manager reads the stored history, so this checks what was persisted rather
            // than the object kept in memory.
            HistoryProperty loaded = new HistoryManager().HistoryList.First(h => h.Name == title);
            Assert.Equal(item.VideoPath, loaded.VideoPath);
            Assert.True(File.Exists(loaded.VideoPath));
            Assert.Equal(TimeSpan.FromSeconds(42), loaded.Duration);
            Assert.Equal("mark of " + title, loaded.MarkList.Single().Message);

            // the next recording starts from a cleared property; the entry keeps its marks
            Record(manager, "next " + title);
            Assert.Equal("mark of " + title, item.MarkList.Single().Message);
        }

        [Fact]
        public void RenameMovesFilesAndIsStored()
        {
            var manager = new HistoryManager();
            HistoryProperty item = Record(manager, "before " + Guid.NewGuid().ToString("N").Substring(0, 6));
            string oldPath = item.VideoPath;
            string name = "after " + Guid.NewGuid().ToString("N").Substring(0, 6);
            manager.RenameHistory(item, name);
            Assert.False(File.Exists(oldPath));
            // The video file takes the new name and ends in .mp4, and the old path no longer
            // exists.
            Assert.Equal(name + ".mp4", Path.GetFileName(item.VideoPath));
            Assert.True(File.Exists(item.VideoPath));
            Assert.Contains(new HistoryManager().HistoryList, h => h.Name == name && h.VideoPath == item.VideoPath);
        }

        [Fact]
        public void DeleteRemovesEntryAndFolder()
        {
            var manager = new HistoryManager();
            HistoryProperty item = Record(manager, "gone " + Guid.NewGuid().ToString("N").Substring(0, 6));
            string folder = Path.GetDirectoryName(item.VideoPath);
            manager.DeleteHistory(item);
            Assert.DoesNotContain(item, manager.HistoryList);
            // The folder is polled for rather than checked once, allowing it to disappear some
            // time after DeleteHistory returns.
            Assert.True(WaitFor(() => !Directory.Exists(folder)));
            Assert.DoesNotContain(new HistoryManager().HistoryList, h => h.Name == item.Name);
        }

        [Fact]
        public void FileRenamedOutsideIsFoundAgainAndMissingOneDropped()
        {
            var manager = new HistoryManager();
            HistoryProperty renamed = Record(manager, "outside " + Guid.NewGuid().ToString("N").Substring(0, 6));
            HistoryProperty removed = Record(manager, "removed " + Guid.NewGuid().ToString("N").Substring(0, 6));
            // The file stays in its folder but gets a name that matches no entry; on reload the
            // entry is expected to be found again under "by hand", its new file name.
            string newPath = Path.Combine(Path.GetDirectoryName(renamed.VideoPath), "by hand.mp4");
            File.Move(renamed.VideoPath, newPath);
            File.Delete(removed.VideoPath);

            var reloaded = new HistoryManager().HistoryList;
            Assert.Contains(reloaded, h => h.Name == "by hand" && h.VideoPath == newPath);
            // The entry whose video was deleted is expected to be dropped when history is loaded
            // again.
            Assert.DoesNotContain(reloaded, h => h.Name == removed.Name);
        }

        [Fact]
        public void DamagedHistoryFileStartsEmpty()
        {
            var manager = new HistoryManager();
            Record(manager, "kept " + Guid.NewGuid().ToString("N").Substring(0, 6));
            string file = FileUtil.GetStorageFolder() + "History.dat";
            byte[] data = File.ReadAllBytes(file);
            // Flipping the last byte damages History.dat; the whole history is then expected to
            // load empty, not just the last entry.
            data[data.Length - 1] ^= 0xFF;
            File.WriteAllBytes(file, data);
            Assert.Empty(new HistoryManager().HistoryList);
        }
    }
}
