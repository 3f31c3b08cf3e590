using System;
using System.IO;
using Tvsu.Beans;
using Tvt.Util;
using Tvt.Util.Log;

namespace Tvsu.GenericPackageInstaller{
	/// <summary>
	/// What the package installers share: the update, the command being run, progress and the
	/// helpers to split, find and extract.
	/// </summary>
	public abstract class GenericPackageInstaller {
		protected const string FILE_NOT_FOUND = "File not found";

		protected Update update;
		protected LogWrapper logger = new LogWrapper("PackageInstaller");
		protected string cmd = "";
		protected string args = "";
		protected int progress;

		protected GenericPackageInstaller(Update update) {
			this.update = update;
			PathExpander.PackagePath = update.LocalPath;
		}

		public abstract bool InstallUpdate(ref int iReturnCode);

		/// <summary>
		/// Splits a command line into the executable and its arguments; a quoted executable may hold spaces.
		/// </summary>
		protected void GetCmdArgs(string commandLine, ref string command, ref string arguments) {
			string line = (commandLine ?? "").Trim();
			int end;
			if (line.StartsWith("\"")) {
				end = line.IndexOf('"', 1);
				if (end < 0)
					end = line.Length;
				command = line.Substring(1, end - 1);
				arguments = end < line.Length ? line.Substring(end + 1).Trim() : "";
			} else {
				end = line.IndexOf(' ');
				command = end < 0 ? line : line.Substring(0, end);
				arguments = end < 0 ? "" : line.Substring(end + 1).Trim();
			}
		}

		protected bool FileExist(string path) {
			return File.Exists(path);
		}

		/// <summary>
		/// Runs the extract command in the package's folder; an empty command extracts nothing.
		/// </summary>
		protected int ExtractFiles(string extractCommand) {
			if (string.IsNullOrEmpty(extractCommand))
				return 0;
			string extractor = "", extractArgs = "";
			GetCmdArgs(PathExpander.getExpandedPath(extractCommand, true), ref extractor, ref extractArgs);
			progress = 25;
			int rc = Tvsu.Engine.WindowsServiceInstaller.ExecuteShell(update.LocalPath, extractor, extractArgs);
			logger.Logger.Log(Level.INFO, "Extract of " + update.Title + " returned " + rc);
			return rc;
		}
	}
}
