/*
 * A two-command console front end to the update library. The download command wraps the URL and
 * target path in a FileDownloadInfo, runs HttpsDownload over a direct connection and reads the
 * result from the info's status. The install command builds an Update whose only install command
 * line is the given command and runs ShellInstaller on it. Both map success to exit code 0 and
 * failure to 1; bad arguments give 2.
 */
using System;
using System.IO;
using Tvsu.Beans;
using Tvsu.FileDownloader;
using Tvsu.GenericPackageInstaller;
using Tvt.ConnectionSettings;
using Tvt.FileDownloader;

namespace TvsuExample
{
    /// <summary>
    /// download URL [FILE]: fetches a file with HttpsDownload, printing its progress.
    /// install FOLDER COMMAND [RC]: installs the package in FOLDER by running COMMAND there
    /// (%PACKAGEPATH% stands for the folder) and judges its exit code against RC (default "0").
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length >= 2 && args[0] == "download")
                return Download(args[1], args.Length > 2 ? args[2] : Path.GetFullPath(Path.GetFileName(new Uri(args[1]).AbsolutePath)));
            if (args.Length >= 3 && args[0] == "install")
                return Install(Path.GetFullPath(args[1]), args[2], args.Length > 3 ? args[3] : "0");
            Console.Error.WriteLine("usage: TvsuExample.exe download URL [FILE] | install FOLDER COMMAND [RC]");
            return 2;
        }

        static int Download(string url, string file)
        {
            var info = new FileDownloadInfo(new FileToDownloadBean { ServerPath = url, LocalPath = file });
            var download = new HttpsDownload(new ConnectionSettingsBean { ConnectionType = CONNECTION_TYPE.DIRECT });
            try
            {
                // The progress callback prints each message's type and percentage as it arrives.
                download.OKOStartDownload(info, (msg, task) => Console.WriteLine(msg.msg_type + " " + msg.iPercentage + "%"), 1);
            }
            catch (Exception e)
            {
                // A thrown error only gets printed; the outcome is still decided from DlStatus
                // below.
                Console.WriteLine("error: " + e.Message);
            }
            Console.WriteLine(info.DlStatus + ": " + file);
            // Only DownLoadFinished counts as success; any other status, including one left by an
            // exception, gives exit code 1.
            return info.DlStatus == FileDownloadStatus.DownLoadFinished ? 0 : 1;
        }

        static int Install(string folder, string command, string rc)
        {
            // Id and Title are both the folder's last name, for example C:\pkgs\drv1 gives drv1.
            var update = new Update
            {
                Id = Path.GetFileName(folder),
                Title = Path.GetFileName(folder),
                LocalPath = folder,
                Package = new Package { Install = new InstallSection { Cmdline = new[] { new CmdLine { Commad = command } }, RC = rc } },
            };
            int returnCode = 0;
            // The installer's own exit code comes back through returnCode, while the bool says
            // whether the install counts as successful.
            bool ok = new ShellInstaller(update).InstallUpdate(ref returnCode);
            Console.WriteLine((ok ? "installed" : "failed") + ", return code " + returnCode);
            // The process exit code follows the bool, not the installer's return code.
            return ok ? 0 : 1;
        }
    }
}
