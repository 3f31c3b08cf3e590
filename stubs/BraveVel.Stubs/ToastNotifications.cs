// Stand-in for Microsoft.Toolkit.Uwp.Notifications (the served package needs a Windows SDK package that is
// not served, and there is no Windows notification centre here). A toast is built with its arguments and
// text and written to the trace log instead of being shown; nothing activates it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    /// <summary>
    /// Toast arguments, written as "key=value;key=value".
    /// </summary>
    public class ToastArguments
    {
        private readonly Dictionary<string, string> mValues = new Dictionary<string, string>();

        public static ToastArguments Parse(string text)
        {
            ToastArguments args = new ToastArguments();
            foreach (string pair in (text ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int split = pair.IndexOf('=');
                args.mValues[split < 0 ? pair : pair.Substring(0, split)] = split < 0 ? null : pair.Substring(split + 1);
            }
            return args;
        }

        public ToastArguments Add(string key, string value)
        {
            mValues[key] = value;
            return this;
        }

        public string Get(string key)
        {
            return mValues[key];
        }

        public int GetInt(string key)
        {
            return int.Parse(Get(key));
        }

        public override string ToString()
        {
            return string.Join(";", mValues.Select(p => p.Value == null ? p.Key : p.Key + "=" + p.Value));
        }
    }

    public class ToastNotificationActivatedEventArgsCompat : EventArgs
    {
        public string Argument { get; set; }
    }

    public delegate void OnActivated(ToastNotificationActivatedEventArgsCompat e);

    public static class ToastNotificationManagerCompat
    {
        public static event OnActivated OnActivated;

        /// <summary>
        /// Windows starts a process for a toast click with this argument.
        /// </summary>
        public static bool WasCurrentProcessToastActivated()
        {
            return Environment.GetCommandLineArgs().Contains("-ToastActivated");
        }
    }

    public class ToastContentBuilder
    {
        private readonly ToastArguments mArguments = new ToastArguments();
        private readonly List<string> mTexts = new List<string>();

        public ToastContentBuilder AddArgument(string key, string value)
        {
            mArguments.Add(key, value);
            return this;
        }

        public ToastContentBuilder AddArgument(string key, int value)
        {
            return AddArgument(key, value.ToString());
        }

        public ToastContentBuilder AddText(string text)
        {
            mTexts.Add(text);
            return this;
        }

        public void Show()
        {
            Trace.WriteLine("Toast [" + mArguments + "] " + string.Join(" | ", mTexts));
        }
    }
}
