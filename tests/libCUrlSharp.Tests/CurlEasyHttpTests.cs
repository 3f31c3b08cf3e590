/*
 * Drives CurlEasyHttp against TestHttpServer, a TestProxy and, for TLS, an openssl s_server,
 * checking status codes, headers, body text, files on disk and the exceptions thrown. Serve routes
 * by path to several responses: a fixed payload, an echo of the X-Test header, and a chain of 302
 * redirects counting down to "done". It also serves a gzip body, a conditional resource that can
 * answer 304, a slow stream, and a body whose one character arrives in two writes. CurlEasyHttp is
 * expected to raise CurlopExcption carrying a libcurl code for transfer errors, and
 * CurlHttpException carrying the status for HTTP errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using libCUrlSharp.PInvoke;
using libCUrlSharp.Wrapper.EasyInterface;
using libCUrlSharp.Wrapper.Exceptions;
using libCUrlSharp.Wrapper.Structures;
using Tests.Shared;
using Xunit;

namespace libCUrlSharp.Tests
{
    public class CurlEasyHttpTests
    {
        static readonly byte[] Payload = Enumerable.Range(0, 100000).Select(i => (byte)(i % 251)).ToArray();

        static void Serve(System.Net.HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            if (path == "/file")
                TestHttpServer.Write(ctx, Payload);
            else if (path == "/echo")
                TestHttpServer.Write(ctx, ctx.Request.Headers["X-Test"] ?? "none");
            else if (path.StartsWith("/r/"))
            {
                // /r/N redirects to /r/N-1 with a relative Location, so /r/3 takes three redirects
                // before reaching "done" at /r/0.
                int n = int.Parse(path.Substring(3));
                if (n == 0) { TestHttpServer.Write(ctx, "done"); return; }
                ctx.Response.StatusCode = 302;
                ctx.Response.RedirectLocation = "/r/" + (n - 1);
            }
            else if (path == "/gzip")
            {
                var ms = new MemoryStream();
                // leaveOpen keeps ms usable after the GZipStream is disposed, and disposing it
                // writes the gzip trailer. 10 is the byte length of "hello gzip".
                using (var gz = new GZipStream(ms, CompressionMode.Compress, true))
                    gz.Write(Encoding.UTF8.GetBytes("hello gzip"), 0, 10);
                ctx.Response.AddHeader("Content-Encoding", "gzip");
                TestHttpServer.Write(ctx, ms.ToArray());
            }
            else if (path == "/modified")
            {
                // the resource changed at 2020-01-01
                string since = ctx.Request.Headers["If-Modified-Since"];
                // A client date at or after the cutoff gets 304 with no body. An earlier date, or
                // no header, gets "new".
                if (since != null && DateTime.Parse(since).ToUniversalTime() >= new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc))
                    ctx.Response.StatusCode = 304;
                else
                    TestHttpServer.Write(ctx, "new");
            }
            else if (path == "/slow")
                TestHttpServer.WriteSlowly(ctx);
            else if (path == "/utf8")
            {
                // "é" as two chunks: its first byte, a pause, then its second byte
                ctx.Response.ContentLength64 = 2;
                ctx.Response.OutputStream.Write(new byte[] { 0xC3 }, 0, 1);
                // Flush sends the first byte before the pause, so the client receives it as a
                // separate chunk.
                ctx.Response.OutputStream.Flush();
                Thread.Sleep(300);
                ctx.Response.OutputStream.Write(new byte[] { 0xA9 }, 0, 1);
            }
            else
                TestHttpServer.Write(ctx, "missing", 404);
        }

        static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), "curl-" + Guid.NewGuid().ToString("N"), "out.bin");
        }

        [Fact]
        public void HeadRequestGivesStatusHeadersAndLength()
        {
            using (var server = new TestHttpServer(Serve))
            using (var curl = new CurlEasyHttp())
            {
                curl.HeadRequest(server.Url + "file");
                Assert.Equal(200, curl.StatusCode);
                Assert.Equal(Payload.Length, curl.ContentLength);
                Assert.True(curl.HeaderDict.ContainsKey("Content-Length"));
                // A HEAD response has no body, so ContentText stays null while ContentLength comes
                // from the header.
                Assert.Null(curl.ContentText);
            }
        }

        [Fact]
        public void DownloadIntoFileReportsRunningCounts()
        {
            string file = TempFile();
            var counts = new List<long>();
            using (var server = new TestHttpServer(Serve))
            using (var curl = new CurlEasyHttp())
            {
                curl.SetDownloadSizeCallback(counts.Add);
                curl.Download(server.Url + "file", file);
                Assert.Equal(Payload, File.ReadAllBytes(file));
                Assert.Equal(Payload.Length, counts.Last());
                // Sorting must leave the list unchanged, meaning the reported counts never
                // decrease.
                Assert.Equal(counts.OrderBy(c => c), counts);

                // a second download on the same handle counts from zero again
                counts.Clear();
                curl.Download(server.Url + "file", file);
                Assert.Equal(Payload.Length, counts.Last());
            }
        }

        [Fact]
        public void DownloadWithoutFileFillsContentText()
        {
            using (var server = new TestHttpServer(Serve))
            using (var curl = new CurlEasyHttp())
            {
                var headers = new CurlSlist();
                headers.Append("X-Test: abc");
                headers.Append("X-Other: 1");
                // Strings keeps the appended headers in the order they were added.
                Assert.Equal(new List<string> { "X-Test: abc", "X-Other: 1" }, headers.Strings);
                curl.RequestHearders = headers;
                curl.Download(server.Url + "echo");
                Assert.Equal("abc", curl.ContentText);

                // no custom headers: the list can be set to null, set again and disposed
                curl.RequestHearders = null;
                curl.Download(server.Url + "echo");
                Assert.Equal("none", curl.ContentText);
                curl.RequestHearders = null;

                // a character split between two chunks stays whole
                curl.Download(server.Url + "utf8");
                Assert.Equal("\u00e9", curl.ContentText);
            }
        }

        [Fact]
        public void RedirectsAreFollowedUpToMaxRedirects()
        {
            using (var server = new TestHttpServer(Serve))
            using (var curl = new CurlEasyHttp())
            {
                // With a limit of 3, r/3 needs exactly three redirects and succeeds, while r/4
                // needs four and fails with CURLE_TOO_MANY_REDIRECTS.
                curl.MaxRedirects = 3;
                curl.Download(server.Url + "r/3");
                Assert.Equal("done", curl.ContentText);
                Assert.Equal(200, curl.StatusCode);

                var e = Assert.Throws<CurlopExcption>(() => curl.Download(server.Url + "r/4"));
                Assert.Equal(Enums.CURLcode.CURLE_TOO_MANY_REDIRECTS, e.Code);
            }
        }

        [Fact]
        public void GzipIsDecompressedWhenAsked()
        {
            using (var server = new TestHttpServer(Serve))
            using (var curl = new CurlEasyHttp())
            {
                // The server always sends gzip; the decoded text is expected only with this flag
                // set.
                curl.AutomaticDecompression = true;
                curl.Download(server.Url + "gzip");
                Assert.Equal("hello gzip", curl.ContentText);
            }
        }

        [Fact]
        public void IfModifiedSinceGives304OnlyForALaterDate()
        {
            using (var server = new TestHttpServer(Serve))
            using (var curl = new CurlEasyHttp())
            {
                // IfModifiedSince takes seconds since the Unix epoch. A day after the server's
                // cutoff gives 304 with no body, and a day before it gives the body.
                curl.IfModifiedSince = (int)(new DateTime(2021, 1, 1) - new DateTime(1970, 1, 1)).TotalSeconds;
                curl.Download(server.Url + "modified");
                Assert.Equal(304, curl.StatusCode);
                Assert.Null(curl.ContentText);

                curl.IfModifiedSince = (int)(new DateTime(2019, 1, 1) - new DateTime(1970, 1, 1)).TotalSeconds;
                curl.Download(server.Url + "modified");
                Assert.Equal("new", curl.ContentText);
            }
        }

        [Fact]
        public void ProxySendsUserAndPassword()
        {
            using (var server = new TestHttpServer(Serve))
            using (var proxy = new TestProxy("user", "secret"))
            using (var curl = new CurlEasyHttp())
            {
                curl.ProxyHostAddress = "127.0.0.1";
                curl.ProxyPort = proxy.Port;
                curl.ProxyUsername = "user";
                curl.ProxyPassword = "secret";
                curl.Download(server.Url + "echo");
                Assert.Equal("none", curl.ContentText);
                Assert.Equal(200, curl.StatusCode);
                // Exactly one CONNECT reached the proxy for this download.
                Assert.Single(proxy.Connects);

                curl.ProxyPassword = "wrong";
                // The proxy's 407 surfaces as CurlHttpException carrying that status, not as a
                // libcurl error code.
                Assert.Equal(407, Assert.Throws<CurlHttpException>(() => curl.Download(server.Url + "echo")).StatusCode);
            }
        }

        [Fact]
        public void HttpErrorThrowsAndRemovesFile()
        {
            string file = TempFile();
            using (var server = new TestHttpServer(Serve))
            using (var curl = new CurlEasyHttp())
            {
                var e = Assert.Throws<CurlHttpException>(() => curl.Download(server.Url + "nothing", file));
                Assert.Equal(404, e.StatusCode);
                // The output file must not remain after an HTTP error.
                Assert.False(File.Exists(file));
                Assert.Throws<CurlHttpException>(() => curl.HeadRequest(server.Url + "nothing"));
            }
        }

        [Fact]
        public void UnreachablePortThrowsCurlError()
        {
            using (var curl = new CurlEasyHttp())
            {
                // Nothing listens on a FreePort port, so the connect is refused.
                var e = Assert.Throws<CurlopExcption>(() => curl.HeadRequest("http://127.0.0.1:" + TestHttpServer.FreePort() + "/"));
                Assert.Equal(Enums.CURLcode.CURLE_COULDNT_CONNECT, e.Code);
            }
        }

        [Fact]
        public void CancelAbortsTransfer()
        {
            string file = TempFile();
            using (var server = new TestHttpServer(Serve))
            using (var curl = new CurlEasyHttp())
            {
                // Sets Cancel from the size callback once more than 100,000 bytes have arrived.
                // /slow sends 16 MiB over several seconds, so the transfer is still running when
                // it is aborted.
                curl.SetDownloadSizeCallback(size => { if (size > 100000) curl.Cancel = true; });
                var e = Assert.Throws<CurlopExcption>(() => curl.Download(server.Url + "slow", file));
                Assert.Equal(Enums.CURLcode.CURLE_ABORTED_BY_CALLBACK, e.Code);
                Assert.False(File.Exists(file));
            }
        }

        [Fact]
        public void CertificateBundleIsUsedForHttps()
        {
            string dir = Path.Combine(Path.GetTempPath(), "curl-tls-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "page.txt"), "secure");
            Run(dir, "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 1 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1").WaitForExit();
            int port = TestHttpServer.FreePort();
            // s_server -WWW serves files relative to its working directory, so page.txt is
            // reachable as /page.txt.
            using (Process tls = Run(dir, "s_server -quiet -WWW -accept 127.0.0.1:" + port + " -cert cert.pem -key key.pem"))
            using (var curl = new CurlEasyHttp())
            {
                // Killing s_server in finally stops it outliving a failed assertion.
                try
                {
                    string url = "https://127.0.0.1:" + port + "/page.txt";
                    // Polls up to 50 times, 100 ms apart (about 5 s), until s_server accepts
                    // connections.
                    for (int i = 0; i < 50 && !Connectable(port); i++) Thread.Sleep(100);
                    // Without a bundle the self-signed certificate fails verification; with
                    // cert.pem as the bundle, the same URL succeeds.
                    Assert.Throws<CurlopExcption>(() => curl.Download(url));
                    curl.CertificateBunddle = Path.Combine(dir, "cert.pem");
                    curl.Download(url);
                    Assert.Contains("secure", curl.ContentText);
                }
                finally { tls.Kill(); }
            }
        }

        static Process Run(string dir, string args)
        {
            // Output and errors are redirected so openssl's messages stay out of the test output.
            return Process.Start(new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        }

        static bool Connectable(int port)
        {
            // Returns true once a TCP connect succeeds, and closes that connection straight away.
            try { using (new System.Net.Sockets.TcpClient("127.0.0.1", port)) return true; } catch { return false; }
        }
    }
}
