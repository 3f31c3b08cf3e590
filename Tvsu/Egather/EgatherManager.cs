using System;
using System.Runtime.InteropServices;

namespace Tvsu.Egather
{
	/// <summary>
	/// The gathered hardware facts the engine reads: the CPU's architecture and address width.
	/// </summary>
	public class EgatherParser
	{
		public string CPUArchitecture { get; set; }
		public string CPUAddressWidth { get; set; }
	}

	/// <summary>
	/// Gathers the facts of the running machine.
	/// </summary>
	public static class EgatherManager
	{
		public static EgatherParser Egather
		{
			get {
				EgatherParser parser = new EgatherParser();
				parser.CPUArchitecture = RuntimeInformation.OSArchitecture.ToString().ToLower();
				parser.CPUAddressWidth = System.Environment.Is64BitOperatingSystem ? "64" : "32";
				return parser;
			}
		}
	}
}
