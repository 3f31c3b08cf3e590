/*
 * Types shaped for native interop: a config struct laid out byte for byte, a key/value pointer
 * pair and an error-code callback.
 */
using System;
using System.Runtime.InteropServices;

namespace Evvirio
{
    /// <summary>
    /// Pack = 1 removes padding; each ByValTStr field is an inline UTF-16 buffer of SizeConst
    /// characters, terminator included, so longer strings are cut.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct EVVIRIO_CONFIG
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string AppToken;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string AppVersionName;
        public uint AppVersionCode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string CacheDir;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Channel;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string ProxyServer;
        public bool CustomProxy;
        public int LogLevel;
        public uint CacheMaxSize;
    };

    public struct ParamPair
    {
        public IntPtr Key;
        public IntPtr Value;
    };

    public delegate void TRACKEVENT_CALLBACK(int errorCode);
}
