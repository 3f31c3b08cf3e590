/*
 * Gives managed names to the numbers that libcurl uses across its C interface: call results,
 * curl_easy_setopt option identifiers, curl_global_init flags and conditional-request modes.
 * NativeMethods declares its imports with these enums, so each value crosses to or from native
 * code as its raw number, and the names exist only on the managed side. For that reason every
 * member carries an explicit value: a name tied to the wrong number would make setopt set a
 * different option, or report an error under the wrong name.
 */
using System;

namespace libCUrlSharp.PInvoke
{
    /// <summary>
    /// libcurl's enumerations with the numbers of curl/curl.h
    /// </summary>
    public class Enums
    {
        /// <summary>
        /// result of a libcurl call
        /// </summary>
        public enum CURLcode
        {
            /// <summary>
            /// This is the only success value; any other result of setopt or perform means the call
            /// failed.
            /// </summary>
            CURLE_OK = 0,
            CURLE_UNSUPPORTED_PROTOCOL = 1,
            CURLE_FAILED_INIT = 2,
            CURLE_URL_MALFORMAT = 3,
            CURLE_NOT_BUILT_IN = 4,
            CURLE_COULDNT_RESOLVE_PROXY = 5,
            CURLE_COULDNT_RESOLVE_HOST = 6,
            CURLE_COULDNT_CONNECT = 7,
            CURLE_WEIRD_SERVER_REPLY = 8,
            CURLE_REMOTE_ACCESS_DENIED = 9,
            CURLE_FTP_ACCEPT_FAILED = 10,
            CURLE_FTP_WEIRD_PASS_REPLY = 11,
            CURLE_FTP_ACCEPT_TIMEOUT = 12,
            CURLE_FTP_WEIRD_PASV_REPLY = 13,
            CURLE_FTP_WEIRD_227_FORMAT = 14,
            CURLE_FTP_CANT_GET_HOST = 15,
            CURLE_HTTP2 = 16,
            CURLE_FTP_COULDNT_SET_TYPE = 17,
            CURLE_PARTIAL_FILE = 18,
            CURLE_FTP_COULDNT_RETR_FILE = 19,
            /// <summary>
            /// The OBSOLETE members keep numbers that libcurl no longer returns, so that the later
            /// codes still line up with their native values.
            /// </summary>
            CURLE_OBSOLETE20 = 20,
            CURLE_QUOTE_ERROR = 21,
            CURLE_HTTP_RETURNED_ERROR = 22,
            /// <summary>
            /// libcurl gives this when the write callback reports taking fewer bytes than it was
            /// handed.
            /// </summary>
            CURLE_WRITE_ERROR = 23,
            CURLE_OBSOLETE24 = 24,
            CURLE_UPLOAD_FAILED = 25,
            CURLE_READ_ERROR = 26,
            CURLE_OUT_OF_MEMORY = 27,
            CURLE_OPERATION_TIMEDOUT = 28,
            CURLE_OBSOLETE29 = 29,
            CURLE_FTP_PORT_FAILED = 30,
            CURLE_FTP_COULDNT_USE_REST = 31,
            CURLE_OBSOLETE32 = 32,
            CURLE_RANGE_ERROR = 33,
            CURLE_HTTP_POST_ERROR = 34,
            CURLE_SSL_CONNECT_ERROR = 35,
            CURLE_BAD_DOWNLOAD_RESUME = 36,
            CURLE_FILE_COULDNT_READ_FILE = 37,
            CURLE_LDAP_CANNOT_BIND = 38,
            CURLE_LDAP_SEARCH_FAILED = 39,
            CURLE_OBSOLETE40 = 40,
            CURLE_FUNCTION_NOT_FOUND = 41,
            /// <summary>
            /// This is what perform returns when the progress callback answers non-zero and so
            /// stops the transfer.
            /// </summary>
            CURLE_ABORTED_BY_CALLBACK = 42,
            CURLE_BAD_FUNCTION_ARGUMENT = 43,
            CURLE_OBSOLETE44 = 44,
            CURLE_INTERFACE_FAILED = 45,
            CURLE_OBSOLETE46 = 46,
            CURLE_TOO_MANY_REDIRECTS = 47,
            CURLE_UNKNOWN_OPTION = 48,
            CURLE_SETOPT_OPTION_SYNTAX = 49,
            CURLE_OBSOLETE50 = 50,
            CURLE_OBSOLETE51 = 51,
            CURLE_GOT_NOTHING = 52,
            CURLE_SSL_ENGINE_NOTFOUND = 53,
            CURLE_SSL_ENGINE_SETFAILED = 54,
            CURLE_SEND_ERROR = 55,
            CURLE_RECV_ERROR = 56,
            CURLE_OBSOLETE57 = 57,
            CURLE_SSL_CERTPROBLEM = 58,
            CURLE_SSL_CIPHER = 59,
            CURLE_PEER_FAILED_VERIFICATION = 60,
            CURLE_BAD_CONTENT_ENCODING = 61,
            CURLE_OBSOLETE62 = 62,
            CURLE_FILESIZE_EXCEEDED = 63,
            CURLE_USE_SSL_FAILED = 64,
            CURLE_SEND_FAIL_REWIND = 65,
            CURLE_SSL_ENGINE_INITFAILED = 66,
            CURLE_LOGIN_DENIED = 67,
            CURLE_TFTP_NOTFOUND = 68,
            CURLE_TFTP_PERM = 69,
            CURLE_REMOTE_DISK_FULL = 70,
            CURLE_TFTP_ILLEGAL = 71,
            CURLE_TFTP_UNKNOWNID = 72,
            CURLE_REMOTE_FILE_EXISTS = 73,
            CURLE_TFTP_NOSUCHUSER = 74,
            CURLE_OBSOLETE75 = 75,
            CURLE_OBSOLETE76 = 76,
            CURLE_SSL_CACERT_BADFILE = 77,
            CURLE_REMOTE_FILE_NOT_FOUND = 78,
            CURLE_SSH = 79,
            CURLE_SSL_SHUTDOWN_FAILED = 80,
            CURLE_AGAIN = 81,
            CURLE_SSL_CRL_BADFILE = 82,
            CURLE_SSL_ISSUER_ERROR = 83,
            CURLE_FTP_PRET_FAILED = 84,
            CURLE_RTSP_CSEQ_ERROR = 85,
            CURLE_RTSP_SESSION_ERROR = 86,
            CURLE_FTP_BAD_FILE_LIST = 87,
            CURLE_CHUNK_FAILED = 88,
            CURLE_NO_CONNECTION_AVAILABLE = 89,
            CURLE_SSL_PINNEDPUBKEYNOTMATCH = 90,
            CURLE_SSL_INVALIDCERTSTATUS = 91,
            CURLE_HTTP2_STREAM = 92,
            CURLE_RECURSIVE_API_CALL = 93,
            CURLE_AUTH_ERROR = 94,
            CURLE_HTTP3 = 95,
            CURLE_QUIC_CONNECT_ERROR = 96,
            CURLE_PROXY = 97,
            CURLE_SSL_CLIENTCERT = 98,
            CURLE_UNRECOVERABLE_POLL = 99,
        }

        /// <summary>
        /// options for curl_easy_setopt: type base (0 long, 10000 pointer, 20000 function) plus number
        /// </summary>
        public enum CURLoption
        {
            /// <summary>
            /// The value is the type base plus the option number; for example, the URL is a pointer
            /// option, so 10000 + 2 = 10002, which means it must go through the string overload.
            /// </summary>
            CURLOPT_URL = 10002,
            CURLOPT_PROXY = 10004,
            CURLOPT_PROXYUSERPWD = 10006,
            /// <summary>
            /// This is 20000 + 11, a function option, so it is set through the curl_write_callback
            /// overload; HEADERFUNCTION below takes the same delegate type.
            /// </summary>
            CURLOPT_WRITEFUNCTION = 20011,
            /// <summary>
            /// This pointer option takes the head of a list built with curl_slist_append, passed as
            /// an IntPtr.
            /// </summary>
            CURLOPT_HTTPHEADER = 10023,
            /// <summary>
            /// This is a long option with no base added; its value is one of the curl_TimeCond
            /// members, and TIMEVALUE (34) supplies the time to compare against.
            /// </summary>
            CURLOPT_TIMECONDITION = 33,
            CURLOPT_TIMEVALUE = 34,
            CURLOPT_VERBOSE = 41,
            CURLOPT_NOPROGRESS = 43,
            /// <summary>
            /// A non-zero long turns the request into HEAD: headers are fetched and the body is
            /// skipped.
            /// </summary>
            CURLOPT_NOBODY = 44,
            CURLOPT_FOLLOWLOCATION = 52,
            CURLOPT_PROXYPORT = 59,
            CURLOPT_HTTPPROXYTUNNEL = 61,
            CURLOPT_CAINFO = 10065,
            CURLOPT_MAXREDIRS = 68,
            CURLOPT_HEADERFUNCTION = 20079,
            CURLOPT_ACCEPT_ENCODING = 10102,
            /// <summary>
            /// libcurl calls this function only while NOPROGRESS (43) is set to 0.
            /// </summary>
            CURLOPT_XFERINFOFUNCTION = 20219,
        }

        /// <summary>
        /// flags for curl_global_init
        /// </summary>
        [Flags]
        public enum CURLInitflags : long
        {
            /// <summary>
            /// These are bit flags: for example, ALL is 3, which is SSL (1) combined with WIN32
            /// (2), and DEFAULT is the same value.
            /// </summary>
            CURL_GLOBAL_NOTHING = 0,
            CURL_GLOBAL_SSL = 1,
            CURL_GLOBAL_WIN32 = 2,
            CURL_GLOBAL_ALL = 3,
            CURL_GLOBAL_DEFAULT = CURL_GLOBAL_ALL,
        }

        /// <summary>
        /// values of CURLOPT_TIMECONDITION (passed as a C long)
        /// </summary>
        public enum curl_TimeCond : long
        {
            /// <summary>
            /// NONE sends no condition; IFMODSINCE asks the server to send the body only if it
            /// changed after the given time.
            /// </summary>
            CURL_TIMECOND_NONE = 0,
            CURL_TIMECOND_IFMODSINCE = 1,
            CURL_TIMECOND_IFUNMODSINCE = 2,
            CURL_TIMECOND_LASTMOD = 3,
        }
    }
}
