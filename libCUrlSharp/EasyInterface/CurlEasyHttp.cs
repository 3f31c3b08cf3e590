using libCUrlSharp.PInvoke;
using libCUrlSharp.PInvoke.Structures;
using libCUrlSharp.Wrapper.Exceptions;
using libCUrlSharp.Wrapper.Structures;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace libCUrlSharp.Wrapper.EasyInterface
{
    /// <summary>
    /// HTTP-Protokoll mit libcurl
    /// </summary>
    public class CurlEasyHttp : IDisposable
    {
        #region ~internal used members~
        /// <summary>
        /// global libcurl initializer
        /// </summary>
        internal static CurlGlobalInitializer initializer = new CurlGlobalInitializer();

        /// <summary>
        /// globale Initialisierung von libcurl
        /// </summary>
        internal class CurlGlobalInitializer
        {
            internal CurlGlobalInitializer()
            {
                // Runs once per AppDomain through the static field; global cleanup only happens
                // when this object is finalized.
                NativeMethods.curl_global_init(Enums.CURLInitflags.CURL_GLOBAL_ALL);
            }

            ~CurlGlobalInitializer()
            {
                NativeMethods.curl_global_cleanup();
            }
        }

        /// <summary>
        /// libcurl-callback für die darstellung des status des eigentlichen Downloads
        /// </summary>
        private Callbacks.curl_xferinfo_callback m_libcurl_xfer_callback;
        /// <summary>
        /// libcurl-callback für das empfangen des Inhalts einer HTTP-Antwort
        /// </summary>
        private Callbacks.curl_write_callback m_libcurl_write_callback;

        /// <summary>
        /// libcurl-callback für das empfangen der Antwort-Header
        /// </summary>
        private Callbacks.curl_write_callback m_libcurl_header_callback;
        #endregion
        #region ~external members~
        /// <summary>
        /// HTTP-Forwards (moved) automatic
        /// </summary>
        public bool AlowAutoRedirect { get; set; }
        /// <summary>
        /// Decompress automatic after download identifies with content encoding header
        /// </summary>
        public bool AutomaticDecompression { get;  set; }
        /// <summary>
        /// Maximum HTTP-Forwards
        /// </summary>
        public int MaxRedirects { get; set; }
        /// <summary>
        /// Enable/Disable libcurl's verbose output
        /// </summary>
        public bool Verbose{ get; set; }

        public CurlSlist RequestHearders
        {
            get
            {
                return _requestHeaders;
            }

            set
            {
                // The replaced list is disposed here, so callers must not use it after assigning a
                // new one; null sends no custom headers.
                if (_requestHeaders != null)
                    _requestHeaders.Dispose();
                _requestHeaders = value;
            }
        }

        /// <summary>
        /// CertificateBundle of curl server certificate authority
        /// </summary>
        public string CertificateBunddle { get; set; }
        /// <summary>
        /// Proxy Hostaddress in form 'host:port'
        /// </summary>
        public string ProxyHostAddress { get; set; }
        /// <summary>
        /// Proxy Port or use ProxyHostAddress syntax 'hostname:port'
        /// </summary>
        public int ProxyPort { get; set; }
        /// <summary>
        /// Proxy Username
        /// </summary>
        public string ProxyUsername { get; set; }
        /// <summary>
        /// Proxy Password
        /// </summary>
        public string ProxyPassword { get; set; }
     
        /// <summary>
        /// Total expected Byte to download
        /// </summary>
        public Int64 TotalBytes { get; private set; }
        /// <summary>
        /// Total Recieved Bytes
        /// </summary>
        public Int64 DownloadedBytes { get; private set; }
        /// <summary>
        /// Contentplain text (indepent from transfertencoding in http)
        /// if httprequest was not head and no file was given
        /// </summary>
        public string ContentText { get; private set; }
        /// <summary>
        /// HTTP-Statusscode
        /// </summary>
        public int StatusCode { get; private set; }
        /// <summary>
        /// Contentlength Header value
        /// </summary>
        public Int64 ContentLength
        {
            get
            {
                Int64 len = 0;
                string value;
                // Returns 0 when the header is missing or not a number.
                if (HeaderDict != null && HeaderDict.TryGetValue("Content-Length", out value))
                    Int64.TryParse(value, out len);
                return len;
            }
        }
        /// <summary>
        /// Http Header-Fields
        /// </summary>
        public Dictionary<string, string> HeaderDict { get; private set; }
        /// <summary>
        /// abort an existing download
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// Date-Value for modified since request and ResponseCode:304 (if not modified after the date given)
        /// </summary>
        public int IfModifiedSince { get; set; }
        #endregion

        #region ~inernal used members2~
        /// <summary>
        /// libcurl-easy handle
        /// </summary>
        IntPtr m_easyHandle = IntPtr.Zero;
        CurlSlist _requestHeaders = new CurlSlist();
        private downloadedSizeDelegate downloadedDelegate;
        private FileStream m_fileStream;
        private MemoryStream m_content;
        private long downloadSize;
        #endregion

        #region ~Constructors::Destructor~
        /// <summary>
        /// Default-Constructor
        /// </summary>
        /// <exception cref="System.NullReferenceException">if initialisation of libcurl failed</exception>
        public CurlEasyHttp()
        {
            m_easyHandle = NativeMethods.curl_easy_init();
            Console.WriteLine(m_easyHandle);
            // Construction fails when libcurl cannot create an easy handle.
            if (m_easyHandle == IntPtr.Zero)
                throw new NullReferenceException("Internal easy handle Initialize failed");

            //our default values
            AlowAutoRedirect = true;
            MaxRedirects = 10;
            Verbose = false;
            AutomaticDecompression = false;

            //the libcurl database should be at program-folder
            CertificateBunddle = Path.Combine(Path.GetDirectoryName(Assembly.GetAssembly(GetType()).Location), "curl-ca-bundle.crt");
            
            //register libcurl-callbacks
            m_libcurl_xfer_callback = _Curl_XferCallback;
            // These delegates are kept in fields so they stay alive while libcurl holds their
            // function pointers; a delegate created only for the setopt call could be collected
            // during a transfer.
            m_libcurl_write_callback = _Curl_WriteCallback;
            m_libcurl_header_callback = _Curl_HeaderCallback;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~CurlEasyHttp()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region ~methods~

        /// <summary>
        /// specify the calback-method for buffered download at download-process
        /// </summary>
        /// <param name="downloadedDg"></param>
        public void SetDownloadSizeCallback(downloadedSizeDelegate downloadedDg)
        {
            downloadedDelegate = downloadedDg;
        }
        /// <summary>
        /// assersion-methode for libcurl-statuscodes
        /// </summary>
        /// <param name="opCode">libcurl-result</param>
        private void EnsureOpSucceed(Enums.CURLcode opCode)
        {
            if (opCode != Enums.CURLcode.CURLE_OK)
                throw new CurlopExcption(opCode);
        }

        /// <summary>
        /// set the libcurl-options to http-standard
        /// </summary>
        private void InitializeOptions()
        {
            //previous requests memeber must be clened
            if (m_fileStream != null)
            {
                m_fileStream.Dispose();
                m_fileStream = null;
            }
            // Per-request results are cleared before the options so values of the previous call do
            // not leak into this one.
            Cancel = false;
            // Resetting the counter makes the first header line of the next response be read as
            // the status line.
            _headerline = 0;
            StatusCode = 0;
            ContentText = null;
            m_content = new MemoryStream();
            TotalBytes = 0;
            DownloadedBytes = 0;
            downloadSize = 0;
            if (HeaderDict != null)
                HeaderDict.Clear();
            else
                HeaderDict = new Dictionary<string, string>();

            //after reset many options are disabled
            PInvoke.NativeMethods.curl_easy_reset(m_easyHandle);

            //register progress and file-result callback all time
            EnsureOpSucceed(PInvoke.NativeMethods.curl_easy_setopt(m_easyHandle, Enums.CURLoption.CURLOPT_NOPROGRESS, 0));
            EnsureOpSucceed(PInvoke.NativeMethods.curl_easy_setopt(m_easyHandle, Enums.CURLoption.CURLOPT_XFERINFOFUNCTION, m_libcurl_xfer_callback));
            EnsureOpSucceed(PInvoke.NativeMethods.curl_easy_setopt(m_easyHandle, Enums.CURLoption.CURLOPT_WRITEFUNCTION, m_libcurl_write_callback));
            EnsureOpSucceed(PInvoke.NativeMethods.curl_easy_setopt(m_easyHandle, Enums.CURLoption.CURLOPT_HEADERFUNCTION, m_libcurl_header_callback));

            //we have the SSL-cert bundle
            EnsureOpSucceed(PInvoke.NativeMethods.curl_easy_setopt(m_easyHandle, PInvoke.Enums.CURLoption.CURLOPT_CAINFO, CertificateBunddle));
            //verbose output
            EnsureOpSucceed(PInvoke.NativeMethods.curl_easy_setopt(m_easyHandle, PInvoke.Enums.CURLoption.CURLOPT_VERBOSE, Verbose ? 1 : 0));
            //use automatic forwards
            EnsureOpSucceed(PInvoke.NativeMethods.curl_easy_setopt(m_easyHandle, PInvoke.Enums.CURLoption.CURLOPT_FOLLOWLOCATION, AlowAutoRedirect ? 1 : 0));
            //max redirects
            EnsureOpSucceed(PInvoke.NativeMethods.curl_easy_setopt(m_easyHandle, PInvoke.Enums.CURLoption.CURLOPT_MAXREDIRS, MaxRedirects));
            
            //use compression automatically
            if (AutomaticDecompression)
                EnsureOpSucceed(PInvoke.NativeMethods.curl_easy_setopt(m_easyHandle, PInvoke.Enums.CURLoption.CURLOPT_ACCEPT_ENCODING, "gzip, deflate"));

            //optional custom reqeust-header
            if (_requestHeaders != null)
                EnsureOpSucceed(PInvoke.NativeMethods.curl_easy_setopt(m_easyHandle, PInvoke.Enums.CURLoption.CURLOPT_HTTPHEADER, _requestHeaders.Handle));

            //use proxy
            if (ProxyHostAddress != null)
            {
                // Tunnels the request through the proxy with CONNECT.
                EnsureOpSucceed(NativeMethods.curl_easy_setopt(m_easyHandle, Enums.CURLoption.CURLOPT_HTTPPROXYTUNNEL, 1));
                EnsureOpSucceed(NativeMethods.curl_easy_setopt(m_easyHandle, Enums.CURLoption.CURLOPT_PROXY, ProxyHostAddress));
                // A port written inside ProxyHostAddress takes precedence over this value.
                EnsureOpSucceed(NativeMethods.curl_easy_setopt(m_easyHandle, Enums.CURLoption.CURLOPT_PROXYPORT, ProxyPort));
                if (ProxyUsername != null)
                {
                    // libcurl expects "user:password"; a null password gives "user:".
                    EnsureOpSucceed(NativeMethods.curl_easy_setopt(m_easyHandle, Enums.CURLoption.CURLOPT_PROXYUSERPWD, ProxyUsername + ":" + ProxyPassword));
                }
            }

            //if requested
            if(IfModifiedSince != 0)
            {
                // Seconds since the Unix epoch; 0 means no condition is sent. A 304 answer is
                // below 400, so it is not treated as an error.
                EnsureOpSucceed(NativeMethods.curl_easy_setopt(m_easyHandle, Enums.CURLoption.CURLOPT_TIMEVALUE, IfModifiedSince));
                EnsureOpSucceed(NativeMethods.curl_easy_setopt(m_easyHandle, Enums.CURLoption.CURLOPT_TIMECONDITION, Enums.curl_TimeCond.CURL_TIMECOND_IFMODSINCE));
            }
        }

        void EnsureHttpStatus(int statusCode)
        {
            if (statusCode >= 400)
                throw new CurlHttpException(statusCode);
        }

        /// <summary>
        /// make an http-header request
        /// </summary>
        /// <param name="strUrl">uri of remote http-resource</param>
        /// <exception cref="libCUrlSharp.Wrapper.Exceptions.CurlopExcption">if curl-error occours</exception>
        public void HeadRequest(string strUrl)
        {
            InitializeOptions();
            // Sends a HEAD request; only the header callback runs, filling StatusCode and
            // HeaderDict.
            EnsureOpSucceed(NativeMethods.curl_easy_setopt(m_easyHandle, Enums.CURLoption.CURLOPT_NOBODY, 1));
            EnsureOpSucceed(NativeMethods.curl_easy_setopt(m_easyHandle, Enums.CURLoption.CURLOPT_URL, strUrl));
            // The header callback aborts on an error status, so the status is checked before the
            // libcurl result.
            Enums.CURLcode code = NativeMethods.curl_easy_perform(m_easyHandle);
            EnsureHttpStatus(StatusCode);
            EnsureOpSucceed(code);
        }

        /// <summary>
        /// make a http-request with saving result to file
        /// </summary>
        /// <param name="strUrl">uri of remote http-resource</param>
        /// <param name="strFilepath">(optional) file for stroe Result</param>
        /// <exception cref="libCUrlSharp.Wrapper.Exceptions.CurlopExcption">if curl-error occours</exception>
        public void Download(string strUrl, string strFilepath = null)
        {
            InitializeOptions();
            EnsureOpSucceed(NativeMethods.curl_easy_setopt(m_easyHandle, PInvoke.Enums.CURLoption.CURLOPT_URL, strUrl));

            if (strFilepath != null)
            {
                // The parent folder is created only for a new file; FileMode.Create truncates an
                // existing one.
                if (!File.Exists(strFilepath))
                    Directory.CreateDirectory(Directory.GetParent(strFilepath).FullName);

                m_fileStream = new FileStream(strFilepath, FileMode.Create, FileAccess.Write, FileShare.Write);
            }                                                                                            

            PInvoke.Enums.CURLcode code = NativeMethods.curl_easy_perform(m_easyHandle);
            // The body is decoded once it is whole, so a character split between two chunks
            // stays one character.
            if (m_content.Length > 0)
                ContentText = Encoding.UTF8.GetString(m_content.ToArray());
            // The stream is closed before the result is checked so the file is flushed either way
            // and File.Delete below can remove it.
            if (m_fileStream != null)
            {
                m_fileStream.Dispose();
                m_fileStream = null;
            }

            if (code != Enums.CURLcode.CURLE_OK)
            {
                // Any failed transfer removes the partly written file.
                if (strFilepath != null)
                    File.Delete(strFilepath);
                // StatusCode is checked first because an abort from the header callback on an
                // error status arrives here as a write error.
                if (StatusCode >= 400)
                    throw new CurlHttpException(StatusCode);
                throw new CurlopExcption(code);
            }
        }

        /// <summary>
        /// handle release
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            lock (this)
            {
                // The easy handle is freed only on an explicit Dispose, not from the finalizer.
                if (disposing && m_easyHandle != IntPtr.Zero)
                {
                   
                    NativeMethods.curl_easy_cleanup(m_easyHandle);
                    m_easyHandle = IntPtr.Zero;
                }

                if (_requestHeaders != null && _requestHeaders.Handle != IntPtr.Zero)
                {
                    _requestHeaders.Dispose();
                }

                if (m_fileStream != null)
                {
                    m_fileStream.Dispose();
                    m_fileStream = null;
                }
            }
        }
        #endregion

        #region ~callbacks~

        int _headerline;
        /// <summary>
        /// Zugriff auf die Headerdaten der Http-Antwort
        /// </summary>
        /// <param name="pBuffer"></param>
        /// <param name="size"></param>
        /// <param name="nitems"></param>
        /// <param name="outstream"></param>
        /// <returns>Hier wird die Größe der Bytes für den Header gezählt. wird diese nicht zurückgegeben erfolgt ein Fehlercode CURLE_WRITE_ERROR</returns>
        private int _Curl_HeaderCallback(IntPtr pBuffer, int size, int nitems, IntPtr outstream)
        {
            byte[] _buffer = new byte[size * nitems];
            // The native buffer is valid only during the callback, so it is copied before
            // decoding.
            Marshal.Copy(pBuffer, _buffer, 0, size * nitems);

            //line is "VERSION STATUSCODE REASON_PHRASE\r\n", means if _headerline==0 we have the http status and the response version
            string _data = Encoding.UTF8.GetString(_buffer);
            if (_headerline++ == 0 || _data.StartsWith("HTTP/"))
            {
                // Each response (after a redirect or a proxy's CONNECT answer too) starts with its
                // status line, e.g. "HTTP/1.1 404 Not Found\r\n" splits into "HTTP/1.1", "404",
                // ... and gives 404; the headers of an earlier response are dropped.
                HeaderDict.Clear();
                StatusCode = int.Parse(_data.Split(' ')[1]);
            }
            else //line is "header:value\r\n"
            {
                // Split at the first colon only, so values containing colons, like "Date: Mon, 01
                // Jan 10:00:00", stay whole; lines without a colon, such as the empty end line,
                // are skipped.
                string[] _header = _data.Split(":".ToCharArray(), 2);
                // Only the first value of a repeated header is kept. Keys keep the server's
                // spelling, and the default comparer is case-sensitive.
                if (_header.Length == 2 && !HeaderDict.ContainsKey(_header[0].Trim()))
                    HeaderDict.Add(_header[0].Trim(), _header[1].Trim());
            }

            //curl does actually dont break if statuscode >=400
            if ( StatusCode < 400)
                return size * nitems; //done! otherwise error CURLE_WRITE_ERROR
            else
                return 0;
        }

        /// <summary>
        /// Empfang der Body-Daten einer HTTP-Antwort
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="size"></param>
        /// <param name="nitems"></param>
        /// <param name="outstream"></param>
        /// <returns>Hier wird die Größe der Bytes im Body-Konten gezählt. wird diese nicht zurückgegeben erfolgt ein Fehlercode CURLE_WRITE_ERROR</returns>
        private int _Curl_WriteCallback(IntPtr buffer, int size, int nitems, IntPtr outstream)
        {
            byte[] buff = new byte[size * nitems];
            Marshal.Copy(buffer, buff, 0, size * nitems);
            if (m_fileStream == null)
            {
                // Without a file the body collects in memory; Download turns it into ContentText,
                // which stays null when no body came.
                m_content.Write(buff, 0, size * nitems);
            }
            else//however if we have a file then use it..
            {
                m_fileStream.Write(buff, 0, size * nitems);

                // Running sum of bytes written to the file, e.g. chunks of 16384 and 8000 report
                // 16384 and then 24384.
                downloadSize += size * nitems;
                if(downloadedDelegate!=null)
                    downloadedDelegate(downloadSize);
            }
            
            return size * nitems; //done! otherwise error CURLE_WRITE_ERROR
        }

        /// <summary>
        /// fortschrittsinformationen über einen laufen Download.
        /// wenn dltotal>0 ist dann ist eine Größe des zu Herunterladendne Datenumfangs bekannt
        /// </summary>
        /// <param name="clientp"></param>
        /// <param name="dltotal"></param>
        /// <param name="dlnow"></param>
        /// <param name="ultotal"></param>
        /// <param name="ulnow"></param>
        /// <returns>wird 1 zurückgegeben, so wird die übertragung abgebrochen. wird 0 zurückgegeben erfolgt eine Fortsetzung</returns>
        private int _Curl_XferCallback(IntPtr clientp, long dltotal, long dlnow, long ultotal, long ulnow)
        {
            // Values are taken only once data has arrived; dltotal stays 0 while the size is
            // unknown.
            if (dlnow > 0)
            {
                TotalBytes = dltotal;
                DownloadedBytes = dlnow;
            }
            // A non-zero return makes libcurl abort the transfer; Cancel is reset to false at the
            // start of each request.
            return Cancel ? 1:0;
        }

        #endregion
    }
}
