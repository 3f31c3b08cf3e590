/*
 * Sends requests through one HttpClient shared by all instances. GetAsync builds an escaped query
 * string, PostAsync sends a JSON body and PostFileAsync a multipart form, and all three end in
 * SendAsync, which adds the caller's headers, waits for the response and logs and swallows any
 * failure. Callers therefore check for null instead of catching exceptions; a network failure and
 * a refused request both come back as null. ProgressFileContent streams the file in 64 KB blocks
 * and reports progress after each one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace BraveVel
{
    /// <summary>
    /// Requests to the online service. Each call answers the response body, or null when the
    /// request fails or the status is not a success.
    /// </summary>
    public class HttpUtil
    {
        private static readonly string TAG = "HttpUtil";
        /// <summary>
        /// One client for the whole program, shared by every HttpUtil.
        /// </summary>
        private static readonly HttpClient mClient = new HttpClient();

        public async Task<string> GetAsync(string url, Dictionary<string, string> paramList, Dictionary<string, string> headers)
        {
            // Keys and values are escaped and a null value becomes empty: q = "a b" and n = null
            // give "q=a%20b&n=".
            string query = string.Join("&", (paramList ?? new Dictionary<string, string>()).Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            // The query is joined with "&" when the url already holds "?", with "?" otherwise, and
            // not added at all when there are no parameters.
            string fullUrl = query.Length == 0 ? url : url + (url.Contains("?") ? "&" : "?") + query;
            return await SendAsync(new HttpRequestMessage(HttpMethod.Get, fullUrl), headers);
        }

        public async Task<string> PostAsync(string url, string jsonBody, Dictionary<string, string> headers)
        {
            // A null body is sent as empty text, labelled as UTF-8 JSON.
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(jsonBody ?? "", Encoding.UTF8, "application/json")
            };
            return await SendAsync(request, headers);
        }

        /// <summary>
        /// Posts the parameters and the file as multipart form data, reporting the share of the
        /// file sent in percent.
        /// </summary>
        public async Task<string> PostFileAsync(string url, Dictionary<string, string> paramList, string fileField, string filePath, Dictionary<string, string> headers, Action<int> progress)
        {
            try
            {
                MultipartFormDataContent content = new MultipartFormDataContent();
                foreach (var param in paramList ?? new Dictionary<string, string>())
                {
                    content.Add(new StringContent(param.Value ?? ""), param.Key);
                }
                // The file part follows all plain fields, under fileField and with the file's own
                // name.
                content.Add(new ProgressFileContent(filePath, progress), fileField, Path.GetFileName(filePath));
                // The file is opened only while the request is being sent, so reading it happens
                // inside SendAsync.
                return await SendAsync(new HttpRequestMessage(HttpMethod.Post, url) { Content = content }, headers);
            }
            catch (Exception e)
            {
                Logger.Error(TAG, "PostFileAsync: " + e.Message);
                return null;
            }
        }

        private async Task<string> SendAsync(HttpRequestMessage request, Dictionary<string, string> headers)
        {
            try
            {
                foreach (var header in headers ?? new Dictionary<string, string>())
                {
                    // Headers are added without parsing their values; one that doesn't belong on a
                    // request, such as a content header, is skipped instead of throwing.
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using (HttpResponseMessage response = await mClient.SendAsync(request).ConfigureAwait(false))
                {
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // Any status outside 200–299, such as 401 or 500, gives null, and only the
                    // code is logged, not the body.
                    if (!response.IsSuccessStatusCode)
                    {
                        Logger.Error(TAG, request.RequestUri + " answered " + (int)response.StatusCode);
                        return null;
                    }
                    return body;
                }
            }
            catch (Exception e)
            {
                Logger.Error(TAG, request.RequestUri + ": " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// A file's bytes as request content, telling the percentage sent after each block.
        /// </summary>
        private class ProgressFileContent : HttpContent
        {
            private readonly string mPath;
            private readonly Action<int> mProgress;

            public ProgressFileContent(string path, Action<int> progress)
            {
                mPath = path;
                mProgress = progress;
                Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            }

            /// <summary>
            /// Progress is the share sent so far: a 200 KB file reports 32, 64, 96 and 100 after
            /// its four blocks.
            /// </summary>
            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                using (FileStream file = File.OpenRead(mPath))
                {
                    byte[] buffer = new byte[64 * 1024];
                    long sent = 0;
                    int read;
                    while ((read = await file.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                    {
                        await stream.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                        sent += read;
                        // sent is a long, so the product with 100 does not overflow for large
                        // files before the division.
                        mProgress?.Invoke((int)(sent * 100 / file.Length));
                    }
                    // An empty file sends no block, so 100 is reported here to finish the
                    // progress.
                    if (file.Length == 0)
                    {
                        mProgress?.Invoke(100);
                    }
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                // Giving the length lets the request carry a Content-Length header instead of
                // being sent in chunks.
                length = new FileInfo(mPath).Length;
                return true;
            }
        }
    }
}
