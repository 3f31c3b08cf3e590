/*
 * Window placement targets; the last three share names with Placement but not numeric values.
 */
using System.Windows;


namespace BraveVel
{
    public enum EM_Placement
    {
        Screen, //屏幕
        Ball, //悬浮球
        VoicePanel, //语音面板
        BottomRightScreen,
        Coord,
        CenterOwner
    }
}
