using System.Collections.Generic;

namespace Tvsu.Environment
{
	/// <summary>
	/// Settings and state shared by the download and install engine.
	/// </summary>
	public class EnvironmentManager
	{
		public static EnvironmentManager Instance = new EnvironmentManager();

		/// <summary>
		/// ids of the updates whose package failed the signature check
		/// </summary>
		public static List<string> UpdatesSignatureFailed = new List<string>();

		/// <summary>
		/// the server domains the downloads trust
		/// </summary>
		public string[] Domains { get; set; }

		/// <summary>
		/// how often a failed download is tried again
		/// </summary>
		public int RetryLimit { get; set; }

		/// <summary>
		/// minutes to wait before a download is tried again
		/// </summary>
		public int RetryWaitTime { get; set; }

		public EnvironmentManager()
		{
			Domains = new string[0];
			RetryLimit = 3;
			RetryWaitTime = 1;
		}
	}
}
