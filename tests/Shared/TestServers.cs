/*
 * Provides loopback servers for tests. The first is an HTTP server whose accept thread hands each
 * request to a caller-supplied handler on the thread pool. The second is a CONNECT proxy that can
 * check Basic credentials before it tunnels bytes to the requested host. Both start listening in
 * their constructors and run background threads, so Dispose only stops the listener and each
 * accept loop ends when its blocking accept call throws. Tests read Requests and Connects
 * afterwards: Requests is bumped with Interlocked and Connects is written under a lock, because
 * connections are served concurrently.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests.Shared
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 and a free port, answering each request with the handler.
    /// </summary>
    public sealed class TestHttpServer : IDisposable
    {
        readonly HttpListener mListener = new HttpListener();
        public string Url { get; private set; }
        /// <summary>
        /// Counts each accepted context before its handler is queued, so once a client has its
        /// response this count already includes that request, even if its handler threw.
        /// </summary>
        public int Requests;

        public TestHttpServer(Action<HttpListenerContext> handler)
        {
            // HttpListener prefixes must end in a slash. FreePort supplies a port the OS reported
            // as unused a moment earlier.
            Url = "http://127.0.0.1:" + FreePort() + "/";
            mListener.Prefixes.Add(Url);
            mListener.Start();
            new Thread(() =>
            {
                while (mListener.IsListening)
                {
                    HttpListenerContext ctx;
                    // GetContext throws once Dispose closes the listener, and that ends this
                    // thread.
                    try { ctx = mListener.GetContext(); } catch { return; }
                    Interlocked.Increment(ref Requests);
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        // Exceptions, including those from a client that already hung up, are
                        // swallowed so that one request cannot stop the accept thread.
                        try { handler(ctx); ctx.Response.Close(); } catch { }
                    });
                }
            }) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            // Port 0 asks the OS for an ephemeral port. Reading it back and then stopping the
            // listener leaves a number with nothing bound to it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static void Write(HttpListenerContext ctx, byte[] body, int status = 200)
        {
            ctx.Response.StatusCode = status;
            // Content-Length is set even for HEAD, so a client learns the size without receiving a
            // body.
            ctx.Response.ContentLength64 = body.Length;
            if (ctx.Request.HttpMethod != "HEAD")
                ctx.Response.OutputStream.Write(body, 0, body.Length);
        }

        public static void Write(HttpListenerContext ctx, string body, int status = 200)
        {
            Write(ctx, Encoding.UTF8.GetBytes(body), status);
        }

        /// <summary>
        /// 16 MiB in 16 KiB blocks, 5 ms apart, for a transfer that is still running when cancelled.
        /// </summary>
        public static void WriteSlowly(HttpListenerContext ctx)
        {
            // 1 << 24 is 16,777,216 bytes, which is 1024 blocks of 16,384, so the declared length
            // matches what the loop writes; at 5 ms a block the transfer lasts over five seconds.
            ctx.Response.ContentLength64 = 1 << 24;
            var chunk = new byte[16384];
            for (int i = 0; i < 1024; i++) { ctx.Response.OutputStream.Write(chunk, 0, chunk.Length); Thread.Sleep(5); }
        }

        public void Dispose()
        {
            // Closing the listener makes GetContext throw in the accept thread, which ends it.
            mListener.Close();
        }
    }

    /// <summary>
    /// A CONNECT proxy on 127.0.0.1; with a user it answers 407 unless Basic credentials match.
    /// </summary>
    public sealed class TestProxy : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS choose; the constructor reads the chosen port back into Port.
        /// </summary>
        readonly TcpListener mListener = new TcpListener(IPAddress.Loopback, 0);
        public int Port { get; private set; }
        /// <summary>
        /// Holds the host:port targets of CONNECT requests that passed the credential check. Lock
        /// on the list when reading it while connections may still be running.
        /// </summary>
        public readonly List<string> Connects = new List<string>();

        public TestProxy(string user = null, string password = null)
        {
            mListener.Start();
            Port = ((IPEndPoint)mListener.LocalEndpoint).Port;
            // Null means no check. Otherwise this is the exact header value a client must send:
            // for "user" and "secret" it is "Basic " followed by the base64 of "user:secret".
            string expected = user == null ? null : "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + password));
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    // AcceptTcpClient throws after Dispose stops the listener; each client is then
                    // served on its own thread.
                    try { client = mListener.AcceptTcpClient(); } catch { return; }
                    new Thread(() => Serve(client, expected)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        void Serve(TcpClient client, string expected)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                string target = null, auth = null, line;
                // Reads header lines up to the blank line. ReadLine also returns "" at end of
                // stream, so a client that closes early still ends the loop.
                while ((line = ReadLine(stream)) != "")
                {
                    if (line.StartsWith("CONNECT ")) target = line.Split(' ')[1];
                    // 20 is the length of "Proxy-Authorization:". The trimmed remainder is
                    // compared as one string with the expected value.
                    if (line.StartsWith("Proxy-Authorization:", StringComparison.OrdinalIgnoreCase)) auth = line.Substring(20).Trim();
                }
                if (expected != null && auth != expected)
                {
                    // Sends a 407 with a Basic challenge and an empty body; the using block then
                    // closes the connection.
                    Send(stream, "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"t\"\r\nContent-Length: 0\r\n\r\n");
                    return;
                }
                lock (Connects) Connects.Add(target);
                string[] hp = target.Split(':');
                using (var server = new TcpClient(hp[0], int.Parse(hp[1])))
                {
                    Send(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                    NetworkStream up = server.GetStream();
                    // Copies server to client on a second thread while this thread copies client
                    // to server. When the upstream side ends, closing the client also ends the
                    // copy below.
                    var back = new Thread(() => { try { up.CopyTo(stream); } catch { } client.Close(); }) { IsBackground = true };
                    back.Start();
                    try { stream.CopyTo(up); } catch { }
                    // Waits at most five seconds for the reverse copy before both connections are
                    // disposed.
                    back.Join(5000);
                }
            }
        }

        static string ReadLine(NetworkStream stream)
        {
            var sb = new StringBuilder();
            int b;
            // Reads one byte at a time so that no bytes after the headers are consumed, because
            // the tunnel later copies them unchanged. \r is dropped, and \n or end of stream ends
            // the line.
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                if (b != '\r') sb.Append((char)b);
            return sb.ToString();
        }

        static void Send(NetworkStream stream, string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            stream.Write(data, 0, data.Length);
        }

        public void Dispose()
        {
            mListener.Stop();
        }
    }
}
