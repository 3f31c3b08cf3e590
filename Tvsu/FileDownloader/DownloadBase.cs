using System;
using System.IO;
using System.Net;
using Tvt.ConnectionSettings;
using Tvt.Util.Log;
using Tvsu.Environment;

namespace Tvt.FileDownloader
{
	public enum DOWNLOADING_STATES { IDLE, DOWNLOADING }

	public enum FileDownloadStatus { NotStarted, Downloading, DownLoadFinished, NeedRetryAgain, Failed, Cancel }

	public enum DOWNLOAD_MSG_TYPE { DOWNLOAD_MSG_PROGRESS, DOWNLOAD_MSG_COMPLETE, DOWNLOAD_MSG_Cancel, DOWNLOAD_MSG_FAILED }

	/// <summary>
	/// A progress message for one download task: its kind and the percentage reached.
	/// </summary>
	public struct DOWNLOAD_MSG_INFO
	{
		public DOWNLOAD_MSG_TYPE msg_type;
		public uint iPercentage;
	}

	/// <summary>
	/// Receives -999 when the size is known, then the running byte count.
	/// </summary>
	public delegate void downloadingDelegate(long size);

	public delegate void okodownloadingDelegate(DOWNLOAD_MSG_INFO info, uint taskIndex);

	public interface IFileDownloadBase
	{
		void Init(FileDownloadInfo fileInfo);
		void StartDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate);
		void OKOStartDownload(FileDownloadInfo fileInfo, okodownloadingDelegate okodownDelegate, uint taskIdx);
		void Cancel();
	}

	/// <summary>
	/// A file to fetch: where it is on the server, where it goes and, where known, its size in bytes.
	/// </summary>
	public class FileToDownloadBean
	{
		public string ServerPath { get; set; }
		public string LocalPath { get; set; }
		public long Size { get; set; }
	}

	/// <summary>
	/// The state of one download.
	/// </summary>
	public class FileDownloadInfo
	{
		public FileToDownloadBean Bean { get; private set; }
		public FileDownloadStatus DlStatus { get; set; }
		public long DownloadSize { get; set; }
		public long TotalSize { get; set; }

		public FileDownloadInfo(FileToDownloadBean bean)
		{
			Bean = bean;
		}

		public void Begin()
		{
			DlStatus = FileDownloadStatus.Downloading;
		}

		/// <summary>
		/// A download that ends still running did not finish.
		/// </summary>
		public void End()
		{
			if (DlStatus == FileDownloadStatus.Downloading || DlStatus == FileDownloadStatus.NeedRetryAgain)
				DlStatus = FileDownloadStatus.Failed;
		}

		/// <summary>
		/// Ends the download and tells the task's delegate when it failed.
		/// </summary>
		public void OKOEnd(okodownloadingDelegate okodownDelegate, uint taskIndex)
		{
			End();
			if (DlStatus == FileDownloadStatus.Failed && okodownDelegate != null)
			{
				DOWNLOAD_MSG_INFO info = new DOWNLOAD_MSG_INFO();
				info.msg_type = DOWNLOAD_MSG_TYPE.DOWNLOAD_MSG_FAILED;
				okodownDelegate(info, taskIndex);
			}
		}
	}

	public class ConnectException : Exception
	{
		public ConnectException(string message) : base(message) { }
	}

	public class DownloadException : Exception
	{
		public DownloadException(string message) : base(message) { }
	}

	/// <summary>
	/// A transfer failed in a way worth trying again (a server error or a dropped connection).
	/// </summary>
	public class RetryDownloadException : Exception
	{
		public RetryDownloadException(string message, Exception inner) : base(message, inner) { }
	}

	/// <summary>
	/// What a download over the network shares: connection, cancel flag, retry settings, logger.
	/// </summary>
	public abstract class NetWorkDownloadBase
	{
		protected const int MINUTE = 60 * 1000;

		protected ConnectionSettingsBean connectionBean;
		protected bool cancel;
		protected int retryLimit;
		protected int retryWaitTime;
		protected LogWrapper logger = new LogWrapper("FileDownloader");
		protected EnvironmentManager em = EnvironmentManager.Instance;

		/// <summary>
		/// a request in progress through the framework's own client; this class's downloads leave it null
		/// </summary>
		protected WebRequest Request { get; set; }

		protected NetWorkDownloadBase()
		{
			retryLimit = em.RetryLimit;
			retryWaitTime = em.RetryWaitTime;
		}

		protected bool IsCancel(FileDownloadInfo fileInfo)
		{
			if (cancel)
				fileInfo.DlStatus = FileDownloadStatus.Cancel;
			return cancel;
		}

		/// <summary>
		/// A local file of the bean's size is complete: its size is taken as downloaded.
		/// </summary>
		protected bool IsAlreadyDownload(FileDownloadInfo fileInfo)
		{
			FileInfo local = new FileInfo(fileInfo.Bean.LocalPath);
			if (fileInfo.Bean.Size <= 0 || !local.Exists || local.Length != fileInfo.Bean.Size)
				return false;
			fileInfo.TotalSize = fileInfo.DownloadSize = local.Length;
			fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;
			return true;
		}
	}
}
