using System;
using System.Net;

namespace Tvt.ConnectionSettings
{
	/// <summary>
	/// How downloads reach the server: directly, through an HTTP proxy or through a SOCKS proxy.
	/// </summary>
	public enum CONNECTION_TYPE { DIRECT, PROXY, SCKSW }

	/// <summary>
	/// The connection settings a caller configures; a port of 0 means none was given.
	/// </summary>
	public class ConnectionSettingsBean
	{
		public CONNECTION_TYPE ConnectionType { get; set; }
		public string HostAddress { get; set; }
		public int HostPort { get; set; }
		public bool NeedsAuthentication { get; set; }
		public string User { get; set; }
		public string Password { get; set; }

		public NetworkCredential NetworkCredential(string user, string password)
		{
			return new NetworkCredential(user, password);
		}
	}

	public class ProxyAuthenticationException : Exception
	{
		public ProxyAuthenticationException(string message) : base(message) { }
	}

	public class ProxyAuthenticationCanceledException : Exception
	{
		public ProxyAuthenticationCanceledException(string message) : base(message) { }
	}

	public class SocksConnectionException : Exception
	{
		public SocksConnectionException(string message) : base(message) { }
	}

	public class ProxyConnectionException : Exception
	{
		public ProxyConnectionException(string message) : base(message) { }
	}

	public class CertificateValidationException : Exception
	{
		public CertificateValidationException(string message) : base(message) { }
	}
}

namespace Tvsu.ConnectionSettings
{
	/// <summary>
	/// The connection settings handler handed to a downloader; the proxy itself comes from the
	/// caller's ConnectionSettingsBean.
	/// </summary>
	public class ConnectionSettings
	{
	}
}
