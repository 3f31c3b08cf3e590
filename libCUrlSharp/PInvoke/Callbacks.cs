using System;
using System.Runtime.InteropServices;

namespace libCUrlSharp.PInvoke
{
    /// <summary>
    /// libcurl's callback types
    /// </summary>
    public class Callbacks
    {
        /// <summary>
        /// CURLOPT_WRITEFUNCTION and CURLOPT_HEADERFUNCTION; returns the bytes taken
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int curl_write_callback(IntPtr buffer, int size, int nitems, IntPtr outstream);

        /// <summary>
        /// CURLOPT_XFERINFOFUNCTION; a non-zero return aborts the transfer
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int curl_xferinfo_callback(IntPtr clientp, long dltotal, long dlnow, long ultotal, long ulnow);
    }
}
