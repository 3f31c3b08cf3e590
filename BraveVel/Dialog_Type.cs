/*
 * Declares a factory delegate that takes no arguments and returns a Visual, plus a list of dialog
 * kinds.
 */
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;

namespace BraveVel
{
    public delegate Visual CreateContentFunction();
    public enum Dialog_Type
    {        
        Confirm,
        Error,
        Warning,
        BalanceAlarmReminder,
        Reconnection,
        BalanceAlarmReminderForOffline,
        Connection,
        Translate_LangGap,
        Waitting,
        ClientRestart,
        UWPUpgrade,
        EditorSave
    }
}
