// Stand-in for the add-in host launcher of the voice add-in library: the host program it starts (the
// translator) is not part of this product, so the launch is only written to the trace log.
using System.Diagnostics;

namespace Evritra.Voice.Addin.Utilities
{
    public static class AddinHostConfigUtil
    {
        public static void LaunchAddinHost(string arguments)
        {
            Trace.WriteLine("LaunchAddinHost " + arguments);
        }
    }
}
