// Stand-in for Windows' signature check (the trust provider behind Evritra.CertificateValidation):
// it does not check signatures; a file that exists is trusted and a missing one is not.
using System.IO;

namespace Evritra.CertificateValidation
{
	/// <summary>
	/// Result of a signature check; 0 (Trusted) is the only good value.
	/// </summary>
	public enum TrustStatus { Trusted = 0, NotTrusted = 1 }

	public static class FileValidator
	{
		public static TrustStatus GetTrustStatus(string path)
		{
			return File.Exists(path) ? TrustStatus.Trusted : TrustStatus.NotTrusted;
		}
	}
}
