using System;
using System.Runtime.InteropServices;

namespace Evritra.Voice.Addin.Utilities
{
    /// <summary>
    /// One command line option: "-key value" gives Key "-key" and Value "value".
    /// </summary>
    public class CommandLineData
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public static class NativeHelper
    {
        /// <summary>
        /// what a WM_COPYDATA message's lParam points at
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// Reads the UTF-16 text that a WM_COPYDATA message's COPYDATASTRUCT carries; null when it
        /// carries none.
        /// </summary>
        public static string PraseMessage(IntPtr lParam)
        {
            if (lParam == IntPtr.Zero)
            {
                return null;
            }
            COPYDATASTRUCT data = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
            if (data.lpData == IntPtr.Zero || data.cbData <= 0)
            {
                return null;
            }
            return Marshal.PtrToStringUni(data.lpData, data.cbData / 2).TrimEnd('\0');
        }
    }
}
