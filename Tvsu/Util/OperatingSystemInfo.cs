/*
 * Reads the OS version data once, on the first call of any accessor, and serves all later calls
 * from that cached struct. On Windows NT, ntdll's RtlGetVersion fills it. Elsewhere, only the
 * major and minor numbers come from Environment.OSVersion.
 */
using System;
using System.Runtime.InteropServices;

namespace Tvt.Util
{
	/// <summary>
	/// The running OS's version, product type and suite mask. Windows answers them itself; elsewhere
	/// the version is the kernel's, the product type 1 (a workstation) and the suite mask 0.
	/// </summary>
	public static class OperatingSystemInfo
	{
		/// <summary>
		/// Field order, sizes and the Unicode char set must match the native OSVERSIONINFOEXW,
		/// because RtlGetVersion writes into it by offset; szCSDVersion is 128 UTF-16 characters
		/// held inline.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct OSVERSIONINFOEX
		{
			public int dwOSVersionInfoSize;
			public int dwMajorVersion;
			public int dwMinorVersion;
			public int dwBuildNumber;
			public int dwPlatformId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string szCSDVersion;
			public ushort wServicePackMajor;
			public ushort wServicePackMinor;
			public ushort wSuiteMask;
			public byte wProductType;
			public byte wReserved;
		}

		[DllImport("ntdll.dll")]
		private static extern int RtlGetVersion(ref OSVERSIONINFOEX versionInfo);

		/// <summary>
		/// In Lazy's default mode, Read runs at most once, even when several threads ask at the
		/// same time.
		/// </summary>
		private static readonly Lazy<OSVERSIONINFOEX> info = new Lazy<OSVERSIONINFOEX>(Read);

		private static OSVERSIONINFOEX Read()
		{
			OSVERSIONINFOEX version = new OSVERSIONINFOEX();
			if (System.Environment.OSVersion.Platform == PlatformID.Win32NT) {
				// The size must be set before the call, because RtlGetVersion reads it to tell the
				// plain struct from the extended one.
				version.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
				RtlGetVersion(ref version);
			} else {
				version.dwMajorVersion = System.Environment.OSVersion.Version.Major;
				version.dwMinorVersion = System.Environment.OSVersion.Version.Minor;
				version.wProductType = 1;
			}
			return version;
		}

		public static int OSMajorVersion() { return info.Value.dwMajorVersion; }

		public static int OSMinorVersion() { return info.Value.dwMinorVersion; }

		public static int OSSuiteMask() { return info.Value.wSuiteMask; }

		public static int OSProductType() { return info.Value.wProductType; }
	}
}
