/*
 * Downloads one file over HTTPS through an HttpsFileDownloader, with retries, an optional proxy
 * built from the connection settings, and progress reported through one of two delegate styles.
 * StartDownload and OKOStartDownload set the shared state (delegates, task index, cancel flag,
 * DOWNLOADING state), then loop over single attempts until one ends with a status other than
 * NeedRetryAgain or the retry limit is used. Each attempt builds a fresh downloader, reads the
 * remote size into totalSize and runs the transfer. OnDownloadedSizeCallback turns byte counts
 * into progress messages, and Cancel, which may be called from another thread, stops the current
 * downloader and reports the last percentage.
 */
using System;
using System.Net;
using System.Collections.Generic;
using Tvt.Util.Log;

using Tvt.ConnectionSettings;

using Tvt.FileDownloader;




namespace Tvsu.FileDownloader
{
	/// <summary>
	/// 基于libCUrl 下载文件
	/// </summary>
	public class HttpsDownload : NetWorkDownloadBase, IFileDownloadBase
	{

		#region Private member
		/// <summary>
		/// Replaced by a new instance on every attempt; kept in a field so Cancel can reach the
		/// transfer that is running.
		/// </summary>
		private HttpsFileDownloader httpsFiledownloader = null;
		/// <summary>
		/// Set to DOWNLOADING under the lock when a start method begins and back to IDLE in its
		/// finally block; Cancel does nothing unless it reads DOWNLOADING.
		/// </summary>
		private DOWNLOADING_STATES downloadingstates = DOWNLOADING_STATES.IDLE;
		/// <summary>
		/// Stored so OnDownloadedSizeCallback can pass raw byte counts on; the callback uses
		/// whichever of the two delegates is non-null.
		/// </summary>
		private downloadingDelegate downloadingDelegate;
		private okodownloadingDelegate okoDownloadDelegate;
		/// <summary>
		/// Filled by GetFileSize on each attempt and used as the divisor for percentages; a value
		/// of zero or less stops percentage messages.
		/// </summary>
		private long totalSize;
		private uint taskIndex;
		/// <summary>
		/// Last percentage sent by the callback, reused as the percentage in the Cancel message.
		/// </summary>
		private uint currentprogress;
		#endregion
		#region Construction function

		public HttpsDownload(ConnectionSettingsBean hConectBean)
		{	
			// Read again by GetProxy on every attempt, so a change to this bean affects the next
			// attempt.
			connectionBean = hConectBean;
		}	

		#endregion

		/// <summary>
		/// Returns null for a direct connection; SOCKS settings and a proxy with no host address
		/// are rejected with ConnectException.
		/// </summary>
		private WebProxy GetProxy(ConnectionSettingsBean connBean){
			WebProxy hProxy=null;
			
			NetworkCredential hCredentials=null;

			// DIRECT is tested first, so proxy fields on a direct bean are ignored; any type other
			// than DIRECT or SCKSW is treated as an HTTP proxy.
			if(connBean.ConnectionType == CONNECTION_TYPE.DIRECT){
				
				logger.Info("Connection type set to DIRECT in ConnectionSettingsBean");
				
				return null;
				
			}else if(connBean.ConnectionType==CONNECTION_TYPE.SCKSW){
								
				Logger.Info("Unexpected error, you shouldn't have a Socks proxy configuration when using a DirectFileDownloader instance.");
				throw new ConnectException("Can't use this implementation to connect with a Socks proxy");
			}else if(connBean.HostAddress != null){
				logger.Info("The proxy server is-> " + connBean.HostAddress);
				
				// Port 0 means none was configured, so the proxy's default port is used.
				if(connBean.HostPort != 0){
				
					logger.Info("The host port is-> " + connBean.HostPort);
				
					// For example HostAddress "proxy" with HostPort 8080 gives a WebProxy for
					// proxy:8080.
					hProxy = new WebProxy(connBean.HostAddress,connBean.HostPort);
				}else{
					hProxy = new WebProxy(connBean.HostAddress);
				}
					
				// Credentials are attached only when the bean asks for authentication; otherwise
				// the proxy is used without them.
				if(connBean.NeedsAuthentication){

					logger.Info("The proxy server requires authentication");
					
					if(connBean.User != null){

						if (connBean.Password!=null){

							logger.Info("Password set to connect to the proxy server");
							
							hCredentials = connBean.NetworkCredential(connBean.User,connBean.Password);
						
						}else{
							logger.Info("No password set to connect to the proxy server");
							
							// A user with no password is sent with an empty password rather than
							// being refused.
							hCredentials = connBean.NetworkCredential(connBean.User,"");

						}

						hProxy.Credentials = hCredentials;

					}else{
					
						logger.Info("Authentication required but not User was provided");
						throw new Tvt.FileDownloader.ConnectException("Authentication required but not User was provided");
					}
				}
			}else{
				
				logger.Info("The connection type was to a proxy server but not HostAddress was provided");
				throw new Tvt.FileDownloader.ConnectException("The connection type was to a proxy server but not HostAddress was provided");
			}

			return hProxy;

		}

		public void Cancel()
		{
			// Cancelling is only acted on while a download runs; the cancel flag is set under the
			// same lock that StartDownload uses.
			if( downloadingstates == DOWNLOADING_STATES.DOWNLOADING) {
				lock(this){
					cancel = true;
					if(httpsFiledownloader != null) {
						// Stops the running transfer first, then sends a Cancel message carrying
						// the last percentage; only the task-indexed delegate is told, the plain
						// delegate gets no cancel notice.
						httpsFiledownloader.Cancel();
						DOWNLOAD_MSG_INFO info = new DOWNLOAD_MSG_INFO();
						info.msg_type = DOWNLOAD_MSG_TYPE.DOWNLOAD_MSG_Cancel;
						info.iPercentage = currentprogress;
						if (okoDownloadDelegate != null)
							okoDownloadDelegate(info, taskIndex);
					}
				}
			}
		}

		public void Init( FileDownloadInfo fileInfo )
		{
			try {
				// A file already downloaded skips Begin entirely.
				if (IsAlreadyDownload(fileInfo))
					return ;
	
				fileInfo.Begin();
				
				if (IsCancel(fileInfo))
				return ;
			}
			catch(Exception e) {
				// Errors from the checks or from Begin reach the caller of Init, which here is the
				// attempt method's catch block.
				throw e;
			}
		}

		public  void  StartDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
		{
			// The delegate is stored before the Request check, so even a call that returns at once
			// replaces the previous delegate.
			downloadingDelegate = downDelegate;
			// Returns at once without downloading when Request is already set.
			if(Request != null)
				return ;
			lock(this) {
				// Clears any cancel left from an earlier run before the state becomes DOWNLOADING.
				cancel = false;
				downloadingstates = DOWNLOADING_STATES.DOWNLOADING;
			}
			
			try {
				//down with retry running.
				int retryNum = 0;

				// Only NeedRetryAgain triggers another attempt; any other status ends the loop.
				// Once retryLimit retries are used the status becomes Failed.
				do
				{
					if (IsCancel(fileInfo)) 
						return ; 
					// Each attempt reports its outcome only through fileInfo.DlStatus; only the
					// exception types it rethrows reach the catch block below.
					doDownloadByHttps( fileInfo , downDelegate );
					if (IsCancel(fileInfo)) 
						return ; 
					
					if( fileInfo.DlStatus== FileDownloadStatus.NeedRetryAgain ) {
						// With retryLimit 2, three attempts ending in NeedRetryAgain give retryNum
						// 1, 2 and 3, and the third sets Failed, so at most retryLimit + 1
						// attempts run.
						retryNum ++;
						
						if(retryNum <= retryLimit) {
							// The logged attempt number is retryNum - 1, so the first retry logs
							// attempt #0.
							Logger.Info("Failed request in attempt #"+(retryNum-1).ToString()+", wait for "+retryWaitTime+" seconds."); 					
							// The wait is retryWaitTime multiplied by MINUTE, while the log line
							// calls it seconds.
							System.Threading.Thread.Sleep(retryWaitTime*MINUTE);
						} 
						else {
							fileInfo.DlStatus = FileDownloadStatus.Failed;
							break;
						}
						
						if (IsCancel(fileInfo)) 
						return ; 
								
					} 
					else 
						break;
				}while(retryNum <= retryLimit);
			}
			catch (Exception e){
				// A thread abort is recorded as Cancel rather than Failed, so aborting the thread
				// reads as a user cancel.
				if(e is System.Threading.ThreadAbortException)
					fileInfo.DlStatus = FileDownloadStatus.Cancel;
				else
					fileInfo.DlStatus = FileDownloadStatus.Failed;

				// The exception is logged with the server path and then rethrown to the caller
				// after the finally block runs.
				Logger.Info("An exception ocurred while downloading " + fileInfo.Bean.ServerPath + "\n\tStatus set to FAILED", e);

				throw e;
			}
			finally {
				// End runs on every exit path, including the early returns on cancel, and the
				// state returns to IDLE so a later Cancel does nothing.
				if(fileInfo != null)
					fileInfo.End();
				lock(this){
					downloadingstates = DOWNLOADING_STATES.IDLE;
				}
			}
			
		}

		/// <summary>
		/// Same retry flow as StartDownload, but progress goes to the task-indexed delegate and the
		/// end notice uses OKOEnd.
		/// </summary>
		public  void  OKOStartDownload(FileDownloadInfo fileInfo, okodownloadingDelegate okodownDelegate, uint taskIdx)
		{
			// Both values are kept in fields because OnDownloadedSizeCallback and Cancel read them
			// rather than receiving them as arguments.
			okoDownloadDelegate = okodownDelegate;
			taskIndex = taskIdx;

			if(Request != null)
				return ;
			lock(this) {
				cancel = false;
				downloadingstates = DOWNLOADING_STATES.DOWNLOADING;
			}
			
			try {
				int retryNum = 0;

                do
                {
                    if (IsCancel(fileInfo))
                        return;
                    OKOdoDownloadByHttps(fileInfo, okodownDelegate, taskIndex);
                    if (IsCancel(fileInfo))
                        return;

                    if (fileInfo.DlStatus == FileDownloadStatus.NeedRetryAgain)
                    {
                        retryNum++;

                        if (retryNum <= retryLimit)
                        {
                            Logger.Info("Failed request in attempt #" + (retryNum - 1).ToString() + ", wait for " + retryWaitTime + " seconds. taskIndex:" + taskIndex.ToString());
                            System.Threading.Thread.Sleep(retryWaitTime * MINUTE);
                        }
                        else
                        {
                            fileInfo.DlStatus = FileDownloadStatus.Failed;
                            break;
                        }

                        if (IsCancel(fileInfo))
                            return;
                    }
                    else
                        break;
                } while (retryNum <= retryLimit);
			}
			catch (Exception e){
				if(e is System.Threading.ThreadAbortException)
					fileInfo.DlStatus = FileDownloadStatus.Cancel;
				else
					fileInfo.DlStatus = FileDownloadStatus.Failed;
				
				Logger.Info("An exception ocurred while downloading " + fileInfo.Bean.ServerPath +" taskIndex:"+ taskIndex.ToString() +"\n\tStatus set to FAILED", e);

				throw e;
			}
			finally {
				if(fileInfo != null)
					fileInfo.OKOEnd(okodownDelegate, taskIndex);
				lock(this){
					downloadingstates = DOWNLOADING_STATES.IDLE;
				}
			}
			
		}
		
		/** 
		  * @brief Download file with https protocol. 
		  */ 
		private void doDownloadByHttps(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)	{	

			try{
				//check file is already exist
				Init(fileInfo);
 
				// When the file is already present the plain delegate gets the stored DownloadSize
				// once and no request is made.
				if (IsAlreadyDownload(fileInfo)) {
					if (downDelegate != null)
						downDelegate(fileInfo.DownloadSize);
					return;
				}
				
				if (IsCancel(fileInfo))
					return ;

				List<FileToDownloadBean> fileToDown = new List<FileToDownloadBean>();

				if(!fileToDown.Contains(fileInfo.Bean))
					fileToDown.Add(fileInfo.Bean);

				// The list holds only this file's bean, so each downloader transfers a single
				// file.
				httpsFiledownloader = new HttpsFileDownloader(fileToDown);

				// Byte counts from the transfer come back through OnDownloadedSizeCallback, which
				// also serves the task-indexed path.
				httpsFiledownloader.SetDownloadSizeDelegate(OnDownloadedSizeCallback);

				httpsFiledownloader.Logger			 = logger.Logger;

				httpsFiledownloader.ConnectionSettingsHandler = new Tvsu.ConnectionSettings.ConnectionSettings();
				// GetProxy can throw ConnectException here; the catch below marks the status
				// Failed and rethrows it as a new ConnectException carrying only the message.
				httpsFiledownloader.Proxy = GetProxy(connectionBean);

				try {
					// A failure reading these two values is logged as SEVERE and the download goes
					// on without them.
					httpsFiledownloader.Certificates = em.Domains;
					
					httpsFiledownloader.UserAgent = "DriverUpdate";

				}catch(Exception hException) {
					logger.Logger.Log(Level.SEVERE, "An error ocurred while getting values from the Environment Manager. The default values will be used for the downloads", hException);
				}

				// A size of zero or less makes the method return without downloading and without
				// changing DlStatus.
				totalSize = httpsFiledownloader.GetFileSize(fileInfo.Bean.ServerPath);

				if (totalSize > 0) {
					//progress maybe > totalsize
					fileInfo.DownloadSize = 0;
					// The plain delegate receives -999 here, after DownloadSize is reset to zero
					// and before any real size arrives.
					if (downDelegate != null)
						downDelegate(-999);
				}
				else
					return ;
				
			    if (IsCancel(fileInfo))
					return ;
			
				httpsFiledownloader.StartDownloadProcess();
				
			    // DownLoadFinished is set only when StartDownloadProcess returns without throwing.
			    fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;
				
			}
			catch(Exception he){
			    // RetryDownloadException maps to NeedRetryAgain, which is what makes the start
			    // loop try again; every other exception maps to Failed. An exception matching none
			    // of the types checked below is not rethrown, so the caller learns of it only
			    // through DlStatus.
			    fileInfo.DlStatus = he is RetryDownloadException ? FileDownloadStatus.NeedRetryAgain : FileDownloadStatus.Failed;
                if (he is ConnectException) {
					throw new ConnectException(he.Message);
				}
				if (he is DownloadException) {
					throw he;
				}

                if (he is Tvt.ConnectionSettings.ProxyAuthenticationException || he is ProxyAuthenticationCanceledException)
                {
                    throw he;
                }
                if (he is SocksConnectionException || he is ProxyConnectionException || he is CertificateValidationException)
                {
                    throw he;
                }
			}

		}
		
		/** 
		  * @brief Download file with https protocol and report progress with the task index. 
		  */ 
		private void OKOdoDownloadByHttps(FileDownloadInfo fileInfo, okodownloadingDelegate okodownDelegate, uint taskIndex)	{	
			try{
				//check file is already exist
				Init(fileInfo);
 
				// An already downloaded file gets one progress message from the stored sizes, for
				// example 300 of 1200 bytes gives 25.
				if (IsAlreadyDownload(fileInfo)) {
					if (okodownDelegate != null) {
						DOWNLOAD_MSG_INFO info = new DOWNLOAD_MSG_INFO();
						info.msg_type = DOWNLOAD_MSG_TYPE.DOWNLOAD_MSG_PROGRESS;
						// Divides by TotalSize, so a zero total would throw here.
						info.iPercentage = (uint) ((fileInfo.DownloadSize * 100) / fileInfo.TotalSize);
						
						okodownDelegate(info, taskIndex);
					}
					return;
				}
				
				if (IsCancel(fileInfo))
					return ;

				string url = fileInfo.Bean.ServerPath;
				
				List<FileToDownloadBean> fileToDown = new List<FileToDownloadBean>();

				if(!fileToDown.Contains(fileInfo.Bean))
					fileToDown.Add(fileInfo.Bean);

				httpsFiledownloader = new HttpsFileDownloader(fileToDown);

				httpsFiledownloader.SetDownloadSizeDelegate(OnDownloadedSizeCallback);

				httpsFiledownloader.Logger			 = logger.Logger;

				httpsFiledownloader.ConnectionSettingsHandler = new Tvsu.ConnectionSettings.ConnectionSettings();
				httpsFiledownloader.Proxy = GetProxy(connectionBean);

				try {
					httpsFiledownloader.Certificates = em.Domains;
					
					httpsFiledownloader.UserAgent = "DriverUpdate";

				}catch(Exception hException) {
					logger.Logger.Log(Level.SEVERE, "An error ocurred while getting values from the Environment Manager. The default values will be used for the downloads", hException);
				}

				totalSize = httpsFiledownloader.GetFileSize(url);

				// A 0% progress message marks the start of the transfer; a size of zero or less
				// ends the attempt with no message and DlStatus unchanged.
				if (totalSize > 0) {
					fileInfo.DownloadSize = 0;
					DOWNLOAD_MSG_INFO info = new DOWNLOAD_MSG_INFO();
					info.msg_type = DOWNLOAD_MSG_TYPE.DOWNLOAD_MSG_PROGRESS;
					info.iPercentage = 0;
						
					if (okodownDelegate != null) {
						okodownDelegate(info, taskIndex);
					}
				}
				else
					return ;
				
			    if (IsCancel(fileInfo))
					return ;
			
				httpsFiledownloader.StartDownloadProcess();
				
				// Marks the full size as downloaded once the transfer returns, instead of relying
				// on the last callback.
				fileInfo.DownloadSize = totalSize;
				
				DOWNLOAD_MSG_INFO info2 = new DOWNLOAD_MSG_INFO();
				info2.msg_type = DOWNLOAD_MSG_TYPE.DOWNLOAD_MSG_COMPLETE;
				info2.iPercentage = 100;
					
				// The status is set before the COMPLETE message, so a listener reacting to that
				// message already sees DownLoadFinished.
				fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;

				if (okodownDelegate != null) {
					okodownDelegate(info2, taskIndex);
				}
				
			}
			catch(Exception he){
			    fileInfo.DlStatus = he is RetryDownloadException ? FileDownloadStatus.NeedRetryAgain : FileDownloadStatus.Failed;
                if (he is ConnectException) {
					throw new ConnectException(he.Message);
				}
				if (he is DownloadException) {
					throw he;
				}
                if (he is Tvt.ConnectionSettings.ProxyAuthenticationException || he is ProxyAuthenticationCanceledException)
                {
                    throw he;
                }
                if (he is SocksConnectionException || he is ProxyConnectionException || he is CertificateValidationException)
                {
                    throw he;
                }
			}

		}
		/// <summary>
		/// libcurl 下载大小回调，回调会调用多次
		/// </summary>
		private void OnDownloadedSizeCallback(long size) {
			// Sizes of zero or less are dropped. The plain delegate gets the raw byte count; the
			// task-indexed delegate gets a percentage only when totalSize is known.
			if(size > 0)
			{
				if (downloadingDelegate != null)
					downloadingDelegate(size);
				if (okoDownloadDelegate != null) {
					DOWNLOAD_MSG_INFO info = new DOWNLOAD_MSG_INFO();
						info.msg_type = DOWNLOAD_MSG_TYPE.DOWNLOAD_MSG_PROGRESS;
					if(totalSize > 0)
					{
						// For example size 512 with totalSize 2048 gives 512 * 100 / 2048 = 25 by
						// integer division, which is also kept for Cancel.
						info.iPercentage = (uint) (size * 100 / totalSize);
						currentprogress = info.iPercentage;
						okoDownloadDelegate(info, taskIndex);
					}
				}
			}
		}
		

	}	
}
