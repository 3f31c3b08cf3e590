using System;
using System.Globalization;

namespace Tvt.Util
{
	/// <summary>
	/// Return-code lists: comma-separated numbers; failure masks may also be written in hex (0x...).
	/// </summary>
	public static class StringUtilities
	{
		public static bool ValidateReturnCode(string rc)
		{
			return ParseList(rc, false) != null;
		}

		public static long[] ExtractDataFromRCString(string rc)
		{
			return ParseList(rc, false) ?? new long[0];
		}

		public static bool ValidateRCfailure(string rcFailure)
		{
			return ParseList(rcFailure, true) != null;
		}

		public static long[] ExtractDataFromRCFailureString(string rcFailure)
		{
			return ParseList(rcFailure, true) ?? new long[0];
		}

		/// <summary>
		/// The numbers of the list, or null when it is empty or holds anything else.
		/// </summary>
		private static long[] ParseList(string list, bool allowHex)
		{
			if (string.IsNullOrEmpty(list) || list.Trim().Length == 0)
				return null;
			string[] parts = list.Split(',');
			long[] values = new long[parts.Length];
			for (int i = 0; i < parts.Length; i++) {
				string part = parts[i].Trim();
				bool ok;
				if (allowHex && part.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
					ok = long.TryParse(part.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out values[i]);
				else
					ok = long.TryParse(part, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out values[i]);
				if (!ok)
					return null;
			}
			return values;
		}
	}
}
