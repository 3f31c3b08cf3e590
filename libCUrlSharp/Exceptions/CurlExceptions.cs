using System;
using libCUrlSharp.PInvoke;

namespace libCUrlSharp.Wrapper.Exceptions
{
    /// <summary>
    /// a libcurl call returned an error code
    /// </summary>
    public class CurlopExcption : Exception
    {
        public Enums.CURLcode Code { get; private set; }

        public CurlopExcption(Enums.CURLcode code) : base("libcurl error " + (int)code + ": " + code)
        {
            Code = code;
        }
    }

    /// <summary>
    /// the server answered with an HTTP status of 400 or more
    /// </summary>
    public class CurlHttpException : Exception
    {
        public int StatusCode { get; private set; }

        public CurlHttpException(int statusCode) : base("HTTP error " + statusCode)
        {
            StatusCode = statusCode;
        }
    }
}
