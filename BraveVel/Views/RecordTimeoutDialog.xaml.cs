using System.Windows;

namespace BraveVel.Views
{
    /// <summary>
    /// Tells that the two-hour limit stopped the recording.
    /// </summary>
    public partial class RecordTimeoutDialog : Window
    {
        public RecordTimeoutDialog()
        {
            InitializeComponent();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
