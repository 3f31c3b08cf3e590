/*
 * Covers Settings across a simulated restart and after damage to Settings.dat, FileUtil's folder
 * checks, the UserExperienceAllowed switch that controls usage logging, and how the first-run view
 * model picks a language from the area. Restart clears the private static mConfigObj by reflection
 * so that the next Settings.Get reads the file again.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace BraveVel.Tests
{
    [Collection("program state")]
    public class SettingsTests
    {
        public SettingsTests()
        {
            TestEnv.Init();
        }

        /// <summary>
        /// The store is read once per run; clearing what it read makes the next call read the file
        /// again, as a new start of the program does.
        /// </summary>
        static void Restart()
        {
            // The field is found by name, so if it is renamed GetField returns null and SetValue
            // throws NullReferenceException.
            typeof(Settings).GetField("mConfigObj", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void ValuesSurviveARestartAndADamagedFileStartsEmpty()
        {
            Settings.Set("TestText", "abc");
            Settings.Set("TestNumber", 7);
            Restart();
            Assert.Equal("abc", Settings.Get("TestText", "none"));
            Assert.Equal(7, Settings.Get("TestNumber", 0));
            // A key that was never set gives back the default passed in.
            Assert.True(Settings.Get("TestMissing", true));

            string file = Path.Combine(FileUtil.GetSettingsFolder(), "Settings.dat");
            byte[] data = File.ReadAllBytes(file);
            // Flipping the first byte damages Settings.dat; after the restart the earlier value is
            // gone and the default comes back.
            data[0] ^= 0xFF;
            File.WriteAllBytes(file, data);
            Restart();
            Assert.Equal("none", Settings.Get("TestText", "none"));
            // Sets the root folder back to the one TestEnv chose, so later tests in the shared
            // collection still store under the throw-away root.
            FileUtil.SetRootFolder(Path.Combine(TestEnv.Home, "Recordings"));
        }

        [Fact]
        public void FolderChecks()
        {
            Assert.EndsWith(Path.DirectorySeparatorChar.ToString(), FileUtil.GetStorageFolder());
            Assert.StartsWith(FileUtil.GetRootFolder(), FileUtil.GetStorageFolder());
            Assert.True(FileUtil.CheckRootFolder(TestEnv.Home));
            // "/" plus 169 characters is 170 in all and passes, while 171 fails on the next line,
            // so the length limit is 170.
            Assert.True(FileUtil.CheckRootFolder("/" + new string('a', 169)));
            Assert.False(FileUtil.CheckRootFolder("/" + new string('a', 170)));
            // A path that is only whitespace is rejected.
            Assert.False(FileUtil.CheckRootFolder(" "));
            Assert.True(FileUtil.HasOperationPermission(TestEnv.Home));
            Assert.False(FileUtil.HasOperationPermission(Path.Combine(TestEnv.Home, "missing")));
        }

        [Fact]
        public void UsageEventsAreLoggedOnlyWhileAllowed()
        {
            // A fresh marker keeps log lines from earlier tests or runs from matching.
            string marker = Guid.NewGuid().ToString("N");
            Settings.Set("UserExperienceAllowed", true);
            DataCollector.Instance.HistoryStartTranscribe(marker + "-on");
            Settings.Set("UserExperienceAllowed", false);
            DataCollector.Instance.HistoryStartTranscribe(marker + "-off");
            // Logging is switched back on so that tests run afterwards start with it allowed.
            Settings.Set("UserExperienceAllowed", true);
            string log = File.ReadAllText(Logger.LogPath);
            Assert.Contains("Event HistoryStartTranscribe: " + marker + "-on", log);
            Assert.DoesNotContain(marker + "-off", log);
        }

        [Fact]
        public void AreaChoosesItsLanguages()
        {
            var vm = new OOBEViewModel();
            // The default area gives zh-CN and sets IsCN.
            Assert.Equal("zh-CN", vm.CurrentLang.Item1);
            Assert.True(vm.IsCN);
            vm.CurrentArea = Tuple.Create("na", "North America");
            // Switching the area to "na" changes the language to en-US and clears IsCN; switching
            // back to "cn" restores zh-CN.
            Assert.Equal("en-US", vm.CurrentLang.Item1);
            Assert.False(vm.IsCN);
            vm.CurrentArea = Tuple.Create("cn", "China");
            Assert.Equal("zh-CN", vm.CurrentLang.Item1);
        }
    }
}
