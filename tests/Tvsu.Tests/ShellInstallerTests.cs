/*
 * Runs ShellInstaller against real shell scripts written to a fresh temp package folder. Script
 * writes an executable that appends its working directory and arguments to ran.txt and exits with
 * its first argument, so Ran shows which commands ran, where, and in what order. MakeUpdate wraps
 * one install command with its return-code list, an optional extract command and the return-code
 * type, and Install calls InstallUpdate and returns the code it reported. Tests read
 * EnvironmentManager.UpdatesSignatureFailed, so the class shares the "engine settings" collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using Tvsu.Beans;
using Tvsu.Environment;
using Tvsu.GenericPackageInstaller;
using Xunit;

namespace Tvsu.Tests
{
    [Collection("engine settings")]
    public class ShellInstallerTests
    {
        readonly string mDir = Path.Combine(Path.GetTempPath(), "tvsu-pkg-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// A script in the package folder that records its folder and arguments and exits with its first argument.
        /// </summary>
        string Script(string name)
        {
            Directory.CreateDirectory(mDir);
            string path = Path.Combine(mDir, name);
            // Run from mDir with arguments "3 quiet", the script appends mDir followed by " 3
            // quiet" and exits with 3.
            File.WriteAllText(path, "#!/bin/sh\necho \"$PWD $*\" >> \"" + mDir + "/ran.txt\"\nexit $1\n");
            // The script needs the execute bit so the installer can start it directly; the test
            // waits for chmod to finish.
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        string Ran()
        {
            string file = Path.Combine(mDir, "ran.txt");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        /// <summary>
        /// The same rc list fills both RC and RCfailure, so ReturnType alone decides how the exit
        /// code is judged.
        /// </summary>
        Update MakeUpdate(string install, string rc = "0", string extract = null, ReturnCodeType type = ReturnCodeType.SUCCESS_RC)
        {
            return new Update
            {
                Id = "UPD" + Guid.NewGuid().ToString("N"),
                Title = "test update",
                LocalPath = mDir,
                Package = new Package
                {
                    ExtractCommand = extract == null ? null : new ExtractCommand { Command = extract },
                    Install = new InstallSection { Cmdline = new[] { new CmdLine { Commad = install } }, RC = rc, RCfailure = rc, ReturnType = type },
                },
            };
        }

        static bool Install(Update update, out int rc)
        {
            rc = 0;
            return new ShellInstaller(update).InstallUpdate(ref rc);
        }

        [Fact]
        public void InstallRunsCommandInPackageFolderAndMatchesSuccessCodes()
        {
            Script("install.sh");
            int rc;
            // Success codes are a comma list and spaces are tolerated. %PACKAGEPATH% becomes the
            // package folder, which the recorded line also shows as the working directory.
            Assert.True(Install(MakeUpdate("%PACKAGEPATH%/install.sh 3 quiet", "0, 3"), out rc));
            Assert.Equal(3, rc);
            Assert.Equal(mDir + " 3 quiet\n", Ran());

            // Exit 1 is not in "0,3010". An unparsable entry such as x fails the check even for
            // exit 0.
            Assert.False(Install(MakeUpdate("%PACKAGEPATH%/install.sh 1", "0,3010"), out rc));
            Assert.Equal(1, rc);
            Assert.False(Install(MakeUpdate("%PACKAGEPATH%/install.sh 0", "0,x"), out rc));
        }

        [Fact]
        public void FailureMasksJudgeTheReturnCode()
        {
            Script("install.sh");
            int rc;
            // With FAILURE_RC the codes act as bit masks. 1 shares no bit with 2 or 4, so it
            // passes; 6 has bits 2 and 4 set, so it fails; an unreadable hex entry fails as well.
            Assert.True(Install(MakeUpdate("%PACKAGEPATH%/install.sh 1", "0x2,0x4", type: ReturnCodeType.FAILURE_RC), out rc));
            Assert.False(Install(MakeUpdate("%PACKAGEPATH%/install.sh 6", "0x2,8", type: ReturnCodeType.FAILURE_RC), out rc));
            Assert.False(Install(MakeUpdate("%PACKAGEPATH%/install.sh 0", "0xZ", type: ReturnCodeType.FAILURE_RC), out rc));

            // a command that cannot be started gives no return code to judge
            File.WriteAllText(Path.Combine(mDir, "plain.sh"), "exit 0\n");
            // plain.sh has neither a shebang nor the execute bit.
            Assert.False(Install(MakeUpdate("%PACKAGEPATH%/plain.sh", "0x2,0x4", type: ReturnCodeType.FAILURE_RC), out rc));
        }

        [Fact]
        public void UnsignedInstallerIsRefusedWith1000()
        {
            Directory.CreateDirectory(mDir);
            Update update = MakeUpdate("%PACKAGEPATH%/missing.sh 0");
            int rc;
            Assert.False(Install(update, out rc));
            // A missing installer fails the signature check: rc becomes 1000, the update id is
            // recorded in UpdatesSignatureFailed, and nothing runs.
            Assert.Equal(1000, rc);
            Assert.Contains(update.Id, EnvironmentManager.UpdatesSignatureFailed);
            Assert.Equal("", Ran());
        }

        [Fact]
        public void ExtractDirIsRewrittenToPackagePathThenInstallRuns()
        {
            string extractor = Script("extract.exe");
            Script("setup.sh");
            // The extractor's /DIR=C:/target and the ManualInstall path are expected to be
            // rewritten to %PACKAGEPATH%. The extractor and then setup.sh therefore both run from
            // the package folder, recorded in that order.
            Update update = MakeUpdate("C:/target/setup.sh 0", extract: extractor + " /DIR=C:/target /quiet");
            update.Package.ManualInstall = new InstallSection { Cmdline = new[] { new CmdLine { Commad = "C:/target/setup.sh" } } };
            int rc;
            Assert.True(Install(update, out rc));
            Assert.Equal(extractor + " /DIR=%PACKAGEPATH% /quiet", update.Package.ExtractCommand.Command);
            Assert.Equal("%PACKAGEPATH%/setup.sh", update.Package.ManualInstall.Cmdline[0].Commad);
            Assert.Equal(mDir + " /DIR=" + mDir + " /quiet\n" + mDir + " 0\n", Ran());
        }

        [Fact]
        public void PreloadSkipsExtractAndRunsFromServerUrl()
        {
            string extractor = Script("extract.exe");
            Script("setup.sh");
            Update update = MakeUpdate("%PACKAGEPATH%/setup.sh 0", extract: extractor + " /DIR=%PACKAGEPATH%");
            // For PRELOAD the extract step is skipped, and the recorded working directory is
            // ServerURL without its trailing slash.
            update.RepositoryType = RepositoryTypes.PRELOAD;
            update.ServerURL = Path.GetTempPath();
            int rc;
            Assert.True(Install(update, out rc));
            Assert.Equal(Path.GetTempPath().TrimEnd('/') + " 0\n", Ran());

            // a failing extractor signature stops before anything runs
            update.Package.ExtractCommand.Command = mDir + "/none.exe /DIR=%PACKAGEPATH%";
            Assert.False(Install(update, out rc));
            Assert.Contains(update.Id, EnvironmentManager.UpdatesSignatureFailed);
        }

        [Fact]
        public void CommandLineSplitKeepsQuotedPathWhole()
        {
            string dir = Path.Combine(mDir, "with space");
            Directory.CreateDirectory(dir);
            string script = Path.Combine(dir, "run.sh");
            File.WriteAllText(script, "#!/bin/sh\nexit $2\n");
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            int rc;
            // The quoted path containing a space stays one argument, so $1 is a and $2 is 5, and
            // exit code 5 matches.
            Assert.True(Install(MakeUpdate("\"%PACKAGEPATH%/with space/run.sh\" a 5", "5"), out rc));
            Assert.Equal(5, rc);
        }
    }
}
