using System.Windows;

namespace BraveVel.Views
{
    /// <summary>
    /// The settings window over SettingViewModel; SettingViewModel finds it by its name.
    /// </summary>
    public partial class AIRecordSettingWindow : Window
    {
        public AIRecordSettingWindow()
        {
            InitializeComponent();
            Name = "AIRecordSettingWindow";
            DataContext = new SettingViewModel { VersionNum = Version.Instance.GetVersion() };
        }
    }
}
