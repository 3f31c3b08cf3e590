/*
 * Recording is 0 here but 1 in RecordingStatus, so convert by name.
 */
using System.Windows;

namespace BraveVel
{
    public enum RecordState
    {
        Recording,
        RecordPaused
    }

}
