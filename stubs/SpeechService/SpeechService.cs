// Stand-in for the online speech, translation and token service that the screen recorder's subtitles use. It
// is a plain stand-in, not a speech recogniser: it takes the uploaded file's text lines as the recognised
// speech, spread evenly over the period the upload names, and a translation is the text marked with the
// target language code. It issues tokens and refuses requests without a valid one.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace SpeechService
{
    public sealed class SpeechService : IDisposable
    {
        private class TranscribeTask
        {
            public string[] Lines;
            public long PeriodMs;
            public DateTime Uploaded;
        }

        private readonly HttpListener mListener = new HttpListener();
        private readonly ConcurrentDictionary<string, bool> mTokens = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, TranscribeTask> mTasks = new ConcurrentDictionary<string, TranscribeTask>();

        public string BaseUrl { get; private set; }

        /// <summary>
        /// while false, token requests are refused
        /// </summary>
        public bool IssueTokens { get; set; } = true;

        /// <summary>
        /// how long a transcription takes once uploaded
        /// </summary>
        public int ProcessingSeconds { get; set; } = 1;

        public ICollection<string> TaskIds { get { return mTasks.Keys; } }

        public SpeechService(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port + "/";
            mListener.Prefixes.Add(BaseUrl);
            mListener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8790;
            using (var service = new SpeechService(port))
            {
                Console.WriteLine("Speech service stand-in on " + service.BaseUrl + "; press Enter to stop.");
                Console.ReadLine();
            }
        }

        public void Dispose()
        {
            mListener.Close();
        }

        private void Listen()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = mListener.GetContext(); } catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            try
            {
                string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
                if (path == "/auth/token")
                {
                    if (!IssueTokens)
                    {
                        Answer(ctx, 403, new { status = "N" });
                        return;
                    }
                    string token = Guid.NewGuid().ToString("N");
                    mTokens[token] = true;
                    Answer(ctx, 200, new { status = "Y", res = new { token } });
                    return;
                }
                string bearer = ctx.Request.Headers["Authorization"];
                string given = ctx.Request.Headers["tokenCUI"] ?? (bearer != null && bearer.StartsWith("Bearer ") ? bearer.Substring(7) : null);
                if (given == null || !mTokens.ContainsKey(given))
                {
                    Answer(ctx, 401, new { status = "N" });
                    return;
                }
                switch (path)
                {
                    case "/transcribe/new": Upload(ctx); break;
                    case "/transcribe/read": Read(ctx); break;
                    case "/transcribe/delete": Delete(ctx); break;
                    case "/translate/text": Translate(ctx); break;
                    default: Answer(ctx, 404, new { status = "N" }); break;
                }
            }
            catch (Exception e)
            {
                Answer(ctx, 500, new { status = "N", error = e.Message });
            }
        }

        /// <summary>
        /// Multipart upload of file, period (milliseconds) and language; answers the new task's id.
        /// </summary>
        private void Upload(HttpListenerContext ctx)
        {
            Dictionary<string, byte[]> parts = ReadMultipart(ctx.Request);
            if (!parts.ContainsKey("file") || !parts.ContainsKey("period") || !parts.ContainsKey("language"))
            {
                Answer(ctx, 400, new { status = "N" });
                return;
            }
            string taskId = Guid.NewGuid().ToString("N");
            mTasks[taskId] = new TranscribeTask
            {
                Lines = Encoding.UTF8.GetString(parts["file"]).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries),
                PeriodMs = (long)double.Parse(Encoding.UTF8.GetString(parts["period"]), System.Globalization.CultureInfo.InvariantCulture),
                Uploaded = DateTime.UtcNow
            };
            Answer(ctx, 200, new { status = "Y", res = new { taskId } });
        }

        /// <summary>
        /// Progress while processing (status 4), then status 9 with the lines, or 10 when the file
        /// held no speech.
        /// </summary>
        private void Read(HttpListenerContext ctx)
        {
            TranscribeTask task;
            if (!mTasks.TryGetValue(ctx.Request.QueryString["taskId"] ?? "", out task))
            {
                Answer(ctx, 200, new { status = "N" });
                return;
            }
            int left = ProcessingSeconds - (int)(DateTime.UtcNow - task.Uploaded).TotalSeconds;
            if (task.Lines.Length == 0)
            {
                Answer(ctx, 200, new { status = "Y", res = new { totalSecond = ProcessingSeconds, leftSecond = 0, status = 10 } });
            }
            else if (left > 0)
            {
                Answer(ctx, 200, new { status = "Y", res = new { totalSecond = ProcessingSeconds, leftSecond = left, status = 4 } });
            }
            else
            {
                long step = task.PeriodMs / task.Lines.Length;
                var text = task.Lines.Select((line, i) => new { bg = (i * step).ToString(), ed = ((i + 1) * step).ToString(), onebest = line, speaker = "1" });
                Answer(ctx, 200, new { status = "Y", res = new { totalSecond = ProcessingSeconds, leftSecond = 0, status = 9, asrTxt = JsonConvert.SerializeObject(text) } });
            }
        }

        private void Delete(HttpListenerContext ctx)
        {
            string taskId = ctx.Request.QueryString["taskId"] ?? "";
            TranscribeTask task;
            if (mTasks.TryRemove(taskId, out task))
                Answer(ctx, 200, new { status = "Y", res = new { taskId } });
            else
                Answer(ctx, 200, new { status = "N" });
        }

        private void Translate(HttpListenerContext ctx)
        {
            JObject body = JObject.Parse(new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd());
            JToken payload = body.SelectToken("event.payload");
            string text = (string)payload?["text"];
            string target = (string)payload?.SelectToken("language.target");
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(target))
            {
                Answer(ctx, 400, new { status = "N" });
                return;
            }
            Answer(ctx, 200, new { directive = new { payload = new { targetText = "[" + target + "] " + text } } });
        }

        private static void Answer(HttpListenerContext ctx, int status, object body)
        {
            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        /// <summary>
        /// The named parts of a multipart/form-data body.
        /// </summary>
        private static Dictionary<string, byte[]> ReadMultipart(HttpListenerRequest request)
        {
            var parts = new Dictionary<string, byte[]>();
            string type = request.ContentType ?? "";
            int at = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (at < 0)
                return parts;
            byte[] boundary = Encoding.ASCII.GetBytes("--" + type.Substring(at + 9).Trim('"'));
            byte[] body;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            int start = IndexOf(body, boundary, 0);
            while (start >= 0)
            {
                int headerStart = start + boundary.Length + 2;
                int next = IndexOf(body, boundary, headerStart);
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headerStart);
                if (next < 0 || headerEnd < 0 || headerEnd > next)
                    break;
                string headers = Encoding.UTF8.GetString(body, headerStart, headerEnd - headerStart);
                int nameAt = headers.IndexOf("name=", StringComparison.OrdinalIgnoreCase);
                if (nameAt >= 0)
                {
                    string name = headers.Substring(nameAt + 5).Split(';', '\r', '\n')[0].Trim().Trim('"');
                    int dataStart = headerEnd + 4;
                    parts[name] = body.Skip(dataStart).Take(next - 2 - dataStart).ToArray();
                }
                start = next;
            }
            return parts;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }
    }
}
