using System;

namespace BraveVel
{
    public class Version
    {
        public static Version Instance { get
            {
                lock (TAG)
                {
                    if (mInstance == null)
                    {
                        mInstance = new Version();
                    }
                }
                return mInstance;
             }
        }
        public Version() { }

        public string GetVersion() {
            return MajorVersion + MinorVersion;
        }
        private static readonly string TAG = "Version";
        private static Version mInstance = null;
        private static readonly string MajorVersion = "1.0.1";
        private static readonly string MinorVersion = ".39";
    }
}
