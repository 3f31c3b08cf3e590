/*
 * Checks that deleting from the history list view model moves the selection to a neighbour and
 * clears it after the last delete. Three entries a, b, c are deleted in turn while the view
 * model's static events are hooked to count deletions and empties and record each name shown. The
 * handlers are unhooked in finally because the events are static and would otherwise keep firing
 * in later tests that share the "program state" collection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace BraveVel.Tests
{
    [Collection("program state")]
    public class HistoryListTests
    {
        public HistoryListTests()
        {
            TestEnv.Init();
        }

        /// <summary>
        /// Builds each entry from a real video file so that deleting it has files to remove. The
        /// path joins GetStorageFolder() and the name with no separator, so it depends on the
        /// storage folder ending in one, which SettingsTests checks.
        /// </summary>
        static HistoryProperty Entry(string name)
        {
            string path = Path.Combine(FileUtil.GetStorageFolder() + name, name + ".mp4");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "video");
            return new HistoryProperty { Name = name, VideoPath = path, TranscriptionItem = new TranscriptionItem() };
        }

        [Fact]
        public void DeleteShowsANeighbourThenTellsTheListIsEmpty()
        {
            var shown = new List<string>();
            int emptied = 0, deleted = 0;
            HistoryItemViewModel.HistorySelectedChange onSelect = item => shown.Add(item.Name);
            HistoryItemViewModel.HistoryNull onNull = () => emptied++;
            var entries = new List<HistoryProperty> { Entry("a"), Entry("b"), Entry("c") };
            // The entries also go into the shared HistoryManager singleton, because the onDelete
            // check below counts them there.
            HistoryManager.Instance.HistoryList.AddRange(entries);
            // the player lets go of an entry's files on this event, so it comes while the entry is still in history
            HistoryItemViewModel.HistoryItemDelete onDelete = () => Assert.Equal(3 - deleted++, entries.Count(HistoryManager.Instance.HistoryList.Contains));
            HistoryItemViewModel.EHistorySelectedChange += onSelect;
            HistoryItemViewModel.EHistoryNull += onNull;
            HistoryItemViewModel.EHistoryItemDelete += onDelete;
            try
            {
                var vm = new HistoryItemViewModel();
                vm.InitList(entries);
                vm.NavDetailCommand.Execute(vm.HistoryItemList[1]);
                Assert.Equal("b", vm.SelectedMeetingItem.Name);

                // Deleting b from a, b, c leaves a, c, and c, now at b's index, is shown.
                vm.DeleteCommand.Execute(vm.HistoryItemList[1]);
                Assert.Equal("c", vm.SelectedMeetingItem.Name);
                // c was the last entry, so the one before it, a, is expected to be shown.
                vm.DeleteCommand.Execute(vm.HistoryItemList[1]);
                Assert.Equal("a", vm.SelectedMeetingItem.Name);
                // Deleting the only entry left clears the selection and raises the empty event
                // once.
                vm.DeleteCommand.Execute(vm.HistoryItemList[0]);
                Assert.Null(vm.SelectedMeetingItem);
                Assert.Equal(new[] { "b", "c", "a" }, shown);
                // Three deletions means the onDelete check ran each time and saw 3, 2 and then 1
                // of the entries still in history.
                Assert.Equal(3, deleted);
                Assert.Equal(1, emptied);
            }
            finally
            {
                HistoryItemViewModel.EHistorySelectedChange -= onSelect;
                HistoryItemViewModel.EHistoryNull -= onNull;
                HistoryItemViewModel.EHistoryItemDelete -= onDelete;
            }
        }
    }
}
