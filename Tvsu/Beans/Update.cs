namespace Tvsu.Beans
{
	/// <summary>
	/// Where an update's package comes from; a PRELOAD package already sits at its ServerURL.
	/// </summary>
	public enum RepositoryTypes { SERVER, PRELOAD }

	/// <summary>
	/// How an install's exit code is judged: against a list of success codes or of failure bit masks.
	/// </summary>
	public enum ReturnCodeType { SUCCESS_RC, FAILURE_RC }

	/// <summary>
	/// An update to install: its id, title, folders and package description.
	/// </summary>
	public class Update
	{
		public string Id { get; set; }
		public string Title { get; set; }
		public string LocalPath { get; set; }
		public string ServerURL { get; set; }
		public RepositoryTypes RepositoryType { get; set; }
		public Package Package { get; set; }

		/// <summary>
		/// The commands as the package describes them now.
		/// </summary>
		public InstallCommands GetInstallCommands
		{
			get {
				InstallCommands commands = new InstallCommands();
				if (Package.ExtractCommand != null)
					commands.ExtractCommand = Package.ExtractCommand.Command;
				InstallSection install = Package.Install;
				if (install.Cmdline != null && install.Cmdline.Length > 0)
					commands.InstallCommand = install.Cmdline[0].Commad;
				if (install.INFCmd != null && install.INFCmd.Length > 0)
					commands.InfFile = install.INFCmd[0].INFfile;
				commands.RC = install.RC;
				commands.RCfailure = install.RCfailure;
				commands.ReturnType = install.ReturnType;
				return commands;
			}
		}
	}

	public class InstallCommands
	{
		public string ExtractCommand { get; set; }
		public string InstallCommand { get; set; }
		public string InfFile { get; set; }
		public string RC { get; set; }
		public string RCfailure { get; set; }
		public ReturnCodeType ReturnType { get; set; }
	}

	public class Package
	{
		public ExtractCommand ExtractCommand { get; set; }
		public InstallSection Install { get; set; }
		public InstallSection ManualInstall { get; set; }
	}

	public class ExtractCommand
	{
		public string Command { get; set; }
	}

	/// <summary>
	/// An install (or manual install) section: its command lines, INF files and expected return codes.
	/// </summary>
	public class InstallSection
	{
		public CmdLine[] Cmdline { get; set; }
		public INFCmd[] INFCmd { get; set; }
		public string RC { get; set; }
		public string RCfailure { get; set; }
		public ReturnCodeType ReturnType { get; set; }
	}

	public class CmdLine
	{
		public string Commad { get; set; }
	}

	public class INFCmd
	{
		public string INFfile { get; set; }
	}
}
