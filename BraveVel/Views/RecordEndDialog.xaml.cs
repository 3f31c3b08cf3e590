/*
 * A confirmation window returns true from the yes button. The cancel and close buttons return
 * false, and the close button also sets IsPressedClose so callers can tell the two apart. Each
 * choice is logged under TAG.
 */
using System.Windows;
using System.Windows.Controls;


namespace BraveVel.Views
{
    /// <summary>
    /// RecordEndDialog.xaml 的交互逻辑
    /// </summary>
    public partial class RecordEndDialog : Window
    {
        /// <summary>
        /// Set only by CloseClick; it stays false after cancel or yes.
        /// </summary>
        public bool IsPressedClose = false;

        private static readonly string TAG = "RecordEndDialog";

        public RecordEndDialog()
        {
            InitializeComponent();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            IsPressedClose = true;
            DialogResult = false;
            Logger.Debug(TAG, "Close Record End Dialog");
        }

        private void RecordEndCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Logger.Debug(TAG, "Cancel Record End Dialog");
        }

        private void RecordEndYesBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Logger.Debug(TAG, "Confirm Record End Dialog");
        }
    }
}
