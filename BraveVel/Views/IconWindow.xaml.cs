/*
 * A small topmost window floats near the bottom-right of the work area. It can be dragged with the
 * left button. Clicking it hides it and asks the parent RecordWindow to restore itself.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace BraveVel.Views
{
    /// <summary>
    /// IconWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IconWindow
    {
        private RecordWindow m_parent;
        public IconWindow(RecordWindow parent)
        {
            InitializeComponent();
            m_parent = parent;
            // Offsets of 63 and 65 pixels from the work area's right and bottom edges.
            this.Left = System.Windows.SystemParameters.WorkArea.Width - this.Width - 63;
            this.Top = System.Windows.SystemParameters.WorkArea.Height - this.Height - 65;
            Topmost = true;
        }

        private void IconWindowBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Hide();
            // With no parent, the icon only hides.
            m_parent?.RestoreWindow();
            
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
    }
}
