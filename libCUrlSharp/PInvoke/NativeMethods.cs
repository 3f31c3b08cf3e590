/*
 * Declares libcurl's C entry points for the wrapper. curl_global_init must run before any handle
 * is made, and curl_global_cleanup must run after all handles are gone. Each handle comes from
 * curl_easy_init, is configured through the setopt overloads and is run by curl_easy_perform. The
 * handle is released with curl_easy_cleanup. Header lists built with curl_slist_append must be
 * freed with curl_slist_free_all once they are no longer in use.
 */
using System;
using System.Runtime.InteropServices;

namespace libCUrlSharp.PInvoke
{
    /// <summary>
    /// libcurl's C functions; values that C takes as long go as 64-bit
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The name has no extension, so the runtime probes for the platform's library file, such
        /// as libcurl.dll on Windows.
        /// </summary>
        private const string LIBCURL = "libcurl";

        [DllImport(LIBCURL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Enums.CURLcode curl_global_init(Enums.CURLInitflags flags);

        [DllImport(LIBCURL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void curl_global_cleanup();

        /// <summary>
        /// The returned handle belongs to the caller; it is IntPtr.Zero when creation fails.
        /// </summary>
        [DllImport(LIBCURL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr curl_easy_init();

        [DllImport(LIBCURL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void curl_easy_cleanup(IntPtr handle);

        /// <summary>
        /// Clears every option set on the handle while keeping the handle itself usable.
        /// </summary>
        [DllImport(LIBCURL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void curl_easy_reset(IntPtr handle);

        [DllImport(LIBCURL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Enums.CURLcode curl_easy_perform(IntPtr handle);

        [DllImport(LIBCURL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Enums.CURLcode curl_easy_setopt(IntPtr handle, Enums.CURLoption option, long value);

        /// <summary>
        /// an int value goes on as a C long; this overload also keeps a literal 0 from matching the enum overload
        /// </summary>
        internal static Enums.CURLcode curl_easy_setopt(IntPtr handle, Enums.CURLoption option, int value)
        {
            // For example, setting FOLLOWLOCATION with the literal 1 binds here and forwards 1L to
            // the native call.
            return curl_easy_setopt(handle, option, (long)value);
        }

        [DllImport(LIBCURL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Enums.CURLcode curl_easy_setopt(IntPtr handle, Enums.CURLoption option, [MarshalAs(UnmanagedType.LPStr)] string value);

        [DllImport(LIBCURL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Enums.CURLcode curl_easy_setopt(IntPtr handle, Enums.CURLoption option, IntPtr value);

        /// <summary>
        /// Only a function pointer reaches native code, so the caller must keep the delegate
        /// referenced for as long as libcurl may call it; otherwise the garbage collector can free
        /// it while a transfer is still running.
        /// </summary>
        [DllImport(LIBCURL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Enums.CURLcode curl_easy_setopt(IntPtr handle, Enums.CURLoption option, Callbacks.curl_write_callback value);

        [DllImport(LIBCURL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Enums.CURLcode curl_easy_setopt(IntPtr handle, Enums.CURLoption option, Callbacks.curl_xferinfo_callback value);

        [DllImport(LIBCURL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Enums.CURLcode curl_easy_setopt(IntPtr handle, Enums.CURLoption option, Enums.curl_TimeCond value);

        /// <summary>
        /// Passing IntPtr.Zero starts a new list; each call returns the new head, which must be
        /// kept for the next append and for freeing.
        /// </summary>
        [DllImport(LIBCURL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr curl_slist_append(IntPtr list, [MarshalAs(UnmanagedType.LPStr)] string data);

        [DllImport(LIBCURL, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void curl_slist_free_all(IntPtr list);
    }
}
