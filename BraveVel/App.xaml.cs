using Evritra.Voice.Addin.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;

namespace BraveVel
{
    /// <summary>
    /// Starts the program: a toast click is handled, the command line becomes CommandLineData, a
    /// second launch hands its options to the running window by WM_COPYDATA and exits, otherwise the
    /// theme, the screen thumbnails and the main window are set up.
    /// </summary>
    public partial class App : Application
    {
        private static readonly string TAG = "App";
        private const int WM_COPYDATA = 0x004A;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref NativeHelper.COPYDATASTRUCT lParam);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Logger.Debug(TAG, "Start " + string.Join(" ", e.Args));
            if (Utils.WasToastActivated())
            {
                return;
            }

            List<CommandLineData> args = ParseArgs(e.Args);
            IntPtr running = FindWindow(null, Helper.Instance.GetTitle());
            if (running != IntPtr.Zero)
            {
                SendArgs(running, JsonConvert.SerializeObject(args));
                Shutdown();
                return;
            }

            Helper.Instance.LoadTheme();
            Helper.Instance.SetScreenShot();
            SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;
            MainWindow window = new MainWindow(args);
            // The handle, with its title and WM_COPYDATA hook, exists even while auto-recording keeps
            // the window hidden, so a later launch finds it.
            new System.Windows.Interop.WindowInteropHelper(window).EnsureHandle();
            window.ShowWindow(false);
        }

        private void SystemParameters_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HighContrast")
            {
                Helper.Instance.OnHighContrastChanged();
            }
        }

        /// <summary>
        /// "-key value" pairs; a key followed by another key, or last, has no value.
        /// </summary>
        private static List<CommandLineData> ParseArgs(string[] args)
        {
            List<CommandLineData> list = new List<CommandLineData>();
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("-"))
                {
                    continue;
                }
                CommandLineData data = new CommandLineData { Key = args[i] };
                if (i + 1 < args.Length && !args[i + 1].StartsWith("-"))
                {
                    data.Value = args[++i];
                }
                list.Add(data);
            }
            return list;
        }

        private static void SendArgs(IntPtr hwnd, string text)
        {
            NativeHelper.COPYDATASTRUCT data = new NativeHelper.COPYDATASTRUCT
            {
                cbData = (text.Length + 1) * 2,
                lpData = Marshal.StringToHGlobalUni(text)
            };
            try
            {
                SendMessage(hwnd, WM_COPYDATA, IntPtr.Zero, ref data);
            }
            finally
            {
                Marshal.FreeHGlobal(data.lpData);
            }
        }
    }
}
