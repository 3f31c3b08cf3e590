/*
 * Wraps a pointer to a native libcurl string list: Append grows it with curl_slist_append, Strings
 * reads it by walking the linked nodes, and Dispose or the finalizer frees it once with
 * curl_slist_free_all and zeroes the handle.
 */
using System;
using System.Collections.Generic;
using libCUrlSharp.PInvoke;
using System.Runtime.InteropServices;

namespace libCUrlSharp.Wrapper.Structures
{
    public class CurlSlist : IDisposable
    {
        internal IntPtr Handle { get; private set; }
        public CurlSlist()
        {
            Handle = IntPtr.Zero;
        }

        /// <summary>
        /// The given pointer is owned from now on and freed on dispose.
        /// </summary>
        public CurlSlist(IntPtr handle)
        {
            Handle = handle;
        }

        ~CurlSlist()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            lock (this)
            {
                if (Handle!=IntPtr.Zero)
                {
                    NativeMethods.curl_slist_free_all(Handle);
                    Handle = IntPtr.Zero;
                }
            }
        }

        public List<string> Strings
        {
            get
            {
                // An empty list gives null, not an empty List.
                if (Handle == IntPtr.Zero) return null;

                PInvoke.Structures.curl_slist slist= new PInvoke.Structures.curl_slist();
                Marshal.PtrToStructure(Handle, slist);
                

                List<string> ret = new List<string>();
                ret.Add(slist.data);
                while (slist.next != IntPtr.Zero)
                {
                    // One managed node is reused, so each step overwrites the previous node's data
                    // and next.
                    Marshal.PtrToStructure(slist.next, slist);
                    ret.Add(slist.data);
                }
                return ret;
            }
        }

        public void Append(string str)
        {
            // The result is stored because the first append creates the list.
            Handle=NativeMethods.curl_slist_append(Handle, str);
        }
    }
}
