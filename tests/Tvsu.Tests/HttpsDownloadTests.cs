/*
 * Tests HttpsDownload against the local TestHttpServer. Serve picks a response by path: the full
 * payload, a 503 on /flaky while mFailuresLeft stays non-negative after its decrement, a slow
 * stream used for cancelling, or a 404. Each test builds a FileDownloadInfo with a fresh temp path
 * and either direct or proxy settings, then checks the final DlStatus, the file on disk, the
 * callbacks and the server's request count. The constructor changes retry settings on the
 * EnvironmentManager singleton, which is why the class joins the "engine settings" collection,
 * whose tests xUnit does not run in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Tests.Shared;
using Tvsu.Environment;
using Tvsu.FileDownloader;
using Tvt.ConnectionSettings;
using Tvt.FileDownloader;
using Xunit;

namespace Tvsu.Tests
{
    [Collection("engine settings")]
    public class HttpsDownloadTests
    {
        /// <summary>
        /// 80,000 bytes of a repeating pattern, compared byte for byte with the downloaded file.
        /// </summary>
        static readonly byte[] Payload = Enumerable.Range(0, 80000).Select(i => (byte)(i % 253)).ToArray();
        string mUserAgent;
        /// <summary>
        /// Number of 503 answers /flaky still gives. Interlocked.Decrement lets concurrent handler
        /// threads share the counter.
        /// </summary>
        int mFailuresLeft;

        public HttpsDownloadTests()
        {
            // A RetryLimit of 2 allows three requests in all, as FailingServerIsRetriedThenFails
            // counts. A zero wait keeps the retries fast.
            EnvironmentManager.Instance.RetryLimit = 2;
            EnvironmentManager.Instance.RetryWaitTime = 0;
        }

        void Serve(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            mUserAgent = ctx.Request.UserAgent;
            // The decrement runs before the check. With mFailuresLeft = 2 the first two calls see
            // 1 and 0 and get 503, and the third sees -1 and gets the payload.
            if (path == "/flaky" && Interlocked.Decrement(ref mFailuresLeft) >= 0)
                TestHttpServer.Write(ctx, "busy", 503);
            else if (path == "/file" || path == "/flaky")
                TestHttpServer.Write(ctx, Payload);
            else if (path == "/slow")
                TestHttpServer.WriteSlowly(ctx);
            else
                TestHttpServer.Write(ctx, "missing", 404);
        }

        static FileDownloadInfo Info(string url, long size = 0)
        {
            // A new directory per call keeps tests from finding each other's files. The directory
            // is not created here.
            string local = Path.Combine(Path.GetTempPath(), "tvsu-" + Guid.NewGuid().ToString("N"), "pkg.bin");
            return new FileDownloadInfo(new FileToDownloadBean { ServerPath = url, LocalPath = local, Size = size });
        }

        static ConnectionSettingsBean Direct()
        {
            return new ConnectionSettingsBean { ConnectionType = CONNECTION_TYPE.DIRECT };
        }

        [Fact]
        public void StartDownloadWritesFileAndReportsSizes()
        {
            using (var server = new TestHttpServer(Serve))
            {
                var info = Info(server.Url + "file");
                var sizes = new List<long>();
                new HttpsDownload(Direct()).StartDownload(info, sizes.Add);
                Assert.Equal(FileDownloadStatus.DownLoadFinished, info.DlStatus);
                Assert.Equal(Payload, File.ReadAllBytes(info.Bean.LocalPath));
                // The size callback is expected to report -999 first, before any data, and the
                // full length last.
                Assert.Equal(-999, sizes.First());
                Assert.Equal(Payload.Length, sizes.Last());
                // Serve records the User-Agent of the latest request, and the downloader is
                // expected to send "DriverUpdate".
                Assert.Equal("DriverUpdate", mUserAgent);
            }
        }

        [Fact]
        public void OKOStartDownloadSendsPercentagesForTheTask()
        {
            using (var server = new TestHttpServer(Serve))
            {
                var info = Info(server.Url + "file");
                var msgs = new List<DOWNLOAD_MSG_INFO>();
                // Every message must carry back the task number passed in, here 7.
                new HttpsDownload(Direct()).OKOStartDownload(info, (m, task) => { Assert.Equal(7u, task); msgs.Add(m); }, 7);
                Assert.Equal(FileDownloadStatus.DownLoadFinished, info.DlStatus);
                Assert.Equal(0u, msgs.First().iPercentage);
                Assert.Equal(DOWNLOAD_MSG_TYPE.DOWNLOAD_MSG_COMPLETE, msgs.Last().msg_type);
                Assert.Equal(100u, msgs.Last().iPercentage);
                Assert.Contains(msgs, m => m.msg_type == DOWNLOAD_MSG_TYPE.DOWNLOAD_MSG_PROGRESS && m.iPercentage == 100);
            }
        }

        [Fact]
        public void CompleteFileIsNotFetchedAgain()
        {
            using (var server = new TestHttpServer(Serve))
            {
                // The expected size equals the payload length and an identical file is already on
                // disk, so neither entry point should contact the server. StartDownload should
                // report only the size, and OKOStartDownload a single 100 percent message.
                var info = Info(server.Url + "file", Payload.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(info.Bean.LocalPath));
                File.WriteAllBytes(info.Bean.LocalPath, Payload);
                var sizes = new List<long>();
                new HttpsDownload(Direct()).StartDownload(info, sizes.Add);
                Assert.Equal(FileDownloadStatus.DownLoadFinished, info.DlStatus);
                Assert.Equal(new long[] { Payload.Length }, sizes);

                var msgs = new List<DOWNLOAD_MSG_INFO>();
                new HttpsDownload(Direct()).OKOStartDownload(info, (m, task) => msgs.Add(m), 1);
                Assert.Equal(100u, msgs.Single().iPercentage);
                Assert.Equal(0, server.Requests);
            }
        }

        [Fact]
        public void FailingServerIsRetriedThenFails()
        {
            using (var server = new TestHttpServer(Serve))
            {
                // 100 failures outlast all three allowed attempts, so the download ends Failed
                // after exactly 3 requests.
                mFailuresLeft = 100;
                var info = Info(server.Url + "flaky");
                new HttpsDownload(Direct()).StartDownload(info, null);
                Assert.Equal(FileDownloadStatus.Failed, info.DlStatus);
                Assert.Equal(3, server.Requests);

                // With two failures, the third and last allowed attempt succeeds.
                mFailuresLeft = 2;
                info = Info(server.Url + "flaky");
                new HttpsDownload(Direct()).StartDownload(info, null);
                Assert.Equal(FileDownloadStatus.DownLoadFinished, info.DlStatus);
            }
        }

        [Fact]
        public void HttpErrorEndsFailedWithoutRetry()
        {
            using (var server = new TestHttpServer(Serve))
            {
                var info = Info(server.Url + "missing");
                var msgs = new List<DOWNLOAD_MSG_INFO>();
                new HttpsDownload(Direct()).OKOStartDownload(info, (m, task) => msgs.Add(m), 2);
                Assert.Equal(FileDownloadStatus.Failed, info.DlStatus);
                // A 404 is not retried: one request and a single failure message.
                Assert.Equal(1, server.Requests);
                Assert.Equal(DOWNLOAD_MSG_TYPE.DOWNLOAD_MSG_FAILED, msgs.Single().msg_type);
            }
        }

        [Fact]
        public void CancelAbortsTheTransfer()
        {
            using (var server = new TestHttpServer(Serve))
            {
                var info = Info(server.Url + "slow");
                var download = new HttpsDownload(Direct());
                var msgs = new List<DOWNLOAD_MSG_INFO>();
                download.OKOStartDownload(info, (m, task) =>
                {
                    msgs.Add(m);
                    // Cancels from inside the progress callback once 1 percent has arrived. /slow
                    // takes over five seconds, so the transfer is still running, and the partial
                    // file must then be gone.
                    if (m.msg_type == DOWNLOAD_MSG_TYPE.DOWNLOAD_MSG_PROGRESS && m.iPercentage >= 1) download.Cancel();
                }, 3);
                Assert.Equal(FileDownloadStatus.Cancel, info.DlStatus);
                Assert.Equal(DOWNLOAD_MSG_TYPE.DOWNLOAD_MSG_Cancel, msgs.Last().msg_type);
                Assert.False(File.Exists(info.Bean.LocalPath));
            }
        }

        [Fact]
        public void ProxyFromConnectionSettingsIsUsed()
        {
            using (var server = new TestHttpServer(Serve))
            using (var proxy = new TestProxy("user", "secret"))
            {
                // The proxy requires user and secret. After a tunnelled download it must have
                // logged at least one CONNECT.
                var bean = new ConnectionSettingsBean { ConnectionType = CONNECTION_TYPE.PROXY, HostAddress = "127.0.0.1", HostPort = proxy.Port, NeedsAuthentication = true, User = "user", Password = "secret" };
                var info = Info(server.Url + "file");
                new HttpsDownload(bean).StartDownload(info, null);
                Assert.Equal(FileDownloadStatus.DownLoadFinished, info.DlStatus);
                Assert.NotEmpty(proxy.Connects);

                bean.Password = "wrong";
                // A wrong password makes the proxy answer 407, which is expected to surface as
                // ProxyAuthenticationException.
                Assert.Throws<ProxyAuthenticationException>(() => new HttpsDownload(bean).StartDownload(Info(server.Url + "file"), null));
                // With the user cleared, and then with the SCKSW connection type, the download is
                // expected to throw ConnectException instead.
                bean.User = null;
                Assert.Throws<ConnectException>(() => new HttpsDownload(bean).StartDownload(Info(server.Url + "file"), null));
                bean.ConnectionType = CONNECTION_TYPE.SCKSW;
                Assert.Throws<ConnectException>(() => new HttpsDownload(bean).StartDownload(Info(server.Url + "file"), null));
            }
        }

        [Fact]
        public void UnreachableServerThrowsConnectException()
        {
            // Nothing listens on a FreePort port, so the connection is refused, and DlStatus must
            // still end as Failed.
            var info = Info("http://127.0.0.1:" + TestHttpServer.FreePort() + "/file");
            Assert.Throws<ConnectException>(() => new HttpsDownload(Direct()).StartDownload(info, null));
            Assert.Equal(FileDownloadStatus.Failed, info.DlStatus);
        }
    }
}
