using System;
using System.Runtime.InteropServices;

namespace libCUrlSharp.PInvoke.Structures
{
    /// <summary>
    /// one node of libcurl's struct curl_slist
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class curl_slist
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string data;
        public IntPtr next;
    }
}
