// Stand-in for the WindowsAPICodePack shell property read: Windows' shell property system is not here, so
// no media property can be read and reading one throws, as the shell does for a file it can't describe.
using System;

namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    public enum PropertyDescriptionFormatOptions { None = 0 }

    public class ShellProperty<T>
    {
        private readonly string mPath;

        internal ShellProperty(string path)
        {
            mPath = path;
        }

        public string FormatForDisplay(PropertyDescriptionFormatOptions format)
        {
            throw new PlatformNotSupportedException("The shell property system can't describe " + mPath);
        }
    }
}

namespace Microsoft.WindowsAPICodePack.Shell
{
    using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

    public class ShellObject : IDisposable
    {
        public ShellProperties Properties { get; private set; }

        public static ShellObject FromParsingName(string parsingName)
        {
            return new ShellObject { Properties = new ShellProperties(parsingName) };
        }

        public void Dispose()
        {
        }
    }

    public class ShellProperties
    {
        public SystemProperties System { get; private set; }

        internal ShellProperties(string path)
        {
            System = new SystemProperties { Media = new MediaProperties { Duration = new ShellProperty<ulong?>(path) } };
        }

        public class SystemProperties
        {
            public MediaProperties Media { get; internal set; }
        }

        public class MediaProperties
        {
            public ShellProperty<ulong?> Duration { get; internal set; }
        }
    }
}
