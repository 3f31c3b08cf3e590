using System;
using System.IO;
using Xunit;

namespace BraveVel.Tests
{
    /// <summary>
    /// Points the program's settings, temp and storage folders at a fresh folder before anything
    /// reads them (they are read once per process), so the tests share one throw-away root.
    /// </summary>
    public static class TestEnv
    {
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "bravevel-tests-" + Guid.NewGuid().ToString("N"));

        static TestEnv()
        {
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, "data"));
            Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(Home, "tmp"));
            Directory.CreateDirectory(Path.Combine(Home, "tmp"));
            FileUtil.SetRootFolder(Path.Combine(Home, "Recordings"));
        }

        public static void Init()
        {
        }
    }

    [CollectionDefinition("program state", DisableParallelization = true)]
    public class ProgramState
    {
    }
}
