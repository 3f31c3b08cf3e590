/*
 * Recording states with Idle as zero, so an unset value reads Idle.
 */
namespace BraveVel
{
    public enum RecordingStatus
    {
        Idle,
        Recording,
        Paused,
        Finishing
    }

}
