/*
 * Fetches a list of files with libcurl, using one handle per request that Open builds with the
 * user agent and proxy. StartDownloadProcess downloads the files in list order and stops at the
 * first failure, which Translate turns into the exception the engine acts on. The handle in flight
 * is kept in curl so Cancel can stop it, and the cancel flag also blocks later files.
 */
using System;
using System.Collections.Generic;
using System.Net;
using libCUrlSharp.PInvoke;
using libCUrlSharp.Wrapper.EasyInterface;
using libCUrlSharp.Wrapper.Exceptions;
using libCUrlSharp.Wrapper.Structures;
using Tvt.ConnectionSettings;
using Tvt.FileDownloader;
using Tvt.Util.Log;

namespace Tvsu.FileDownloader
{
	/// <summary>
	/// Downloads files over libcurl: size by HEAD, then each file into its bean's local path.
	/// </summary>
	public class HttpsFileDownloader
	{
		private readonly List<FileToDownloadBean> files;
		private downloadedSizeDelegate sizeDelegate;
		private CurlEasyHttp curl;
		/// <summary>
		/// Once set, it stays set: every later transfer and every failure is treated as cancelled.
		/// </summary>
		private bool cancel;

		public Logger Logger { get; set; }
		public Tvsu.ConnectionSettings.ConnectionSettings ConnectionSettingsHandler { get; set; }
		public string[] Certificates { get; set; }
		public string UserAgent { get; set; }

		/// <summary>
		/// the proxy to go through; null connects directly
		/// </summary>
		public WebProxy Proxy { get; set; }

		public HttpsFileDownloader(List<FileToDownloadBean> filesToDownload)
		{
			files = filesToDownload;
		}

		public void SetDownloadSizeDelegate(downloadedSizeDelegate downloadedDelegate)
		{
			sizeDelegate = downloadedDelegate;
		}

		/// <summary>
		/// The Content-Length that a HEAD request answers, 0 when there is none.
		/// </summary>
		public long GetFileSize(string url)
		{
			using (CurlEasyHttp http = Open())
			{
				try {
					http.HeadRequest(url);
				} catch (Exception e) {
					throw Translate(e);
				} finally {
					// Clearing curl after the request means a later Cancel finds no handle to
					// stop.
					curl = null;
				}
				return http.ContentLength;
			}
		}

		public void StartDownloadProcess()
		{
			foreach (FileToDownloadBean bean in files)
			{
				using (CurlEasyHttp http = Open())
				{
					// Checking the flag on each progress report stops the transfer from inside, in
					// addition to Cancel setting the stored handle.
					http.SetDownloadSizeCallback(size => {
						if (cancel)
							http.Cancel = true;
						if (sizeDelegate != null)
							sizeDelegate(size);
					});
					try {
						// A cancel between files ends the loop before the next transfer starts,
						// and Translate then wraps it as a cancellation.
						if (cancel)
							throw new OperationCanceledException();
						http.Download(bean.ServerPath, bean.LocalPath);
					} catch (Exception e) {
						throw Translate(e);
					} finally {
						curl = null;
					}
				}
			}
		}

		public void Cancel()
		{
			// This takes the same lock as Open's store of curl, so the flag and the handle are set
			// together.
			lock (this) {
				cancel = true;
				if (curl != null)
					curl.Cancel = true;
			}
		}

		private CurlEasyHttp Open()
		{
			CurlEasyHttp http = new CurlEasyHttp();
			if (!string.IsNullOrEmpty(UserAgent)) {
				CurlSlist headers = new CurlSlist();
				headers.Append("User-Agent: " + UserAgent);
				http.RequestHearders = headers;
			}
			// Only the host and port are taken from the proxy address, and credentials are set
			// only when they are a NetworkCredential.
			if (Proxy != null) {
				http.ProxyHostAddress = Proxy.Address.Host;
				http.ProxyPort = Proxy.Address.Port;
				NetworkCredential credentials = Proxy.Credentials as NetworkCredential;
				if (credentials != null) {
					http.ProxyUsername = credentials.UserName;
					http.ProxyPassword = credentials.Password;
				}
			}
			lock (this)
				curl = http;
			return http;
		}

		/// <summary>
		/// Maps a libcurl failure to the exception the download engine acts on; others pass as they are.
		/// </summary>
		private Exception Translate(Exception e)
		{
			if (Logger != null)
				Logger.Log(Level.WARNING, "Transfer failed: " + e.Message);
			// This is checked first, so any failure after Cancel reports as a cancellation,
			// whatever its code.
			if (cancel)
				return new OperationCanceledException("The download was cancelled", e);

			CurlHttpException http = e as CurlHttpException;
			if (http != null) {
				// A 407 means the proxy wants authentication, and a 5xx such as 503 may pass on a
				// retry; any other status, such as 404, is returned unchanged.
				if (http.StatusCode == 407)
					return new ProxyAuthenticationException(e.Message);
				if (http.StatusCode >= 500)
					return new RetryDownloadException(e.Message, e);
				return e;
			}

			CurlopExcption op = e as CurlopExcption;
			if (op == null)
				return e;
			switch (op.Code) {
				case Enums.CURLcode.CURLE_COULDNT_RESOLVE_HOST:
				case Enums.CURLcode.CURLE_COULDNT_CONNECT:
					// With a proxy set, the connection goes to the proxy, so failing to resolve or
					// reach a host points at the proxy.
					if (Proxy != null)
						return new ProxyConnectionException(e.Message);
					return new ConnectException(e.Message);
				case Enums.CURLcode.CURLE_COULDNT_RESOLVE_PROXY:
				case Enums.CURLcode.CURLE_PROXY:
					return new ProxyConnectionException(e.Message);
				case Enums.CURLcode.CURLE_SSL_CONNECT_ERROR:
				case Enums.CURLcode.CURLE_PEER_FAILED_VERIFICATION:
				case Enums.CURLcode.CURLE_SSL_CACERT_BADFILE:
				case Enums.CURLcode.CURLE_SSL_CERTPROBLEM:
					return new CertificateValidationException(e.Message);
				// Broken or timed-out transfers count as worth retrying; codes not listed here
				// fall through unchanged.
				case Enums.CURLcode.CURLE_PARTIAL_FILE:
				case Enums.CURLcode.CURLE_RECV_ERROR:
				case Enums.CURLcode.CURLE_SEND_ERROR:
				case Enums.CURLcode.CURLE_GOT_NOTHING:
				case Enums.CURLcode.CURLE_OPERATION_TIMEDOUT:
					return new RetryDownloadException(e.Message, e);
			}
			return e;
		}
	}
}
