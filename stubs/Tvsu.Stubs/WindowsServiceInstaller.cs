// Stand-in for the background Windows service that runs install commands: it runs the command
// itself, in the given folder, and returns its exit code.
using System.Diagnostics;

namespace Tvsu.Engine
{
	public static class WindowsServiceInstaller
	{
		public static int ExecuteShell(string folder, string cmd, string args)
		{
			ProcessStartInfo info = new ProcessStartInfo(cmd, args ?? "");
			info.WorkingDirectory = folder;
			info.UseShellExecute = false;
			using (Process process = Process.Start(info))
			{
				process.WaitForExit();
				return process.ExitCode;
			}
		}
	}
}
