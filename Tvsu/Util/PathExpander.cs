using System;
using System.Text.RegularExpressions;

namespace Tvt.Util
{
	/// <summary>
	/// Expands %PACKAGEPATH% to the folder of the package being installed and, when asked, the
	/// environment's %VARIABLES%.
	/// </summary>
	public static class PathExpander
	{
		public const string PACKAGEPATH = "%PACKAGEPATH%";

		/// <summary>
		/// the folder of the package being installed
		/// </summary>
		public static string PackagePath { get; set; }

		public static string getExpandedPath(string path, bool expandEnvironment)
		{
			if (path == null)
				return null;
			string expanded = Regex.Replace(path, Regex.Escape(PACKAGEPATH), (PackagePath ?? "").Replace("$", "$$"), RegexOptions.IgnoreCase);
			return expandEnvironment ? System.Environment.ExpandEnvironmentVariables(expanded) : expanded;
		}
	}
}
