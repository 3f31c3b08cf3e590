/*
 * Fills the window's list with fixed pairs of library and licence, and closes when the button is
 * clicked.
 */
using System;
using System.Windows;

namespace BraveVel.Views
{
    /// <summary>
    /// Lists the open-source libraries the program ships with and their licences.
    /// </summary>
    public partial class SourceLibraryWindow : Window
    {
        public SourceLibraryWindow()
        {
            InitializeComponent();
            // Each Tuple gives the library name as Item1 and its licence as Item2; adding a
            // library means adding a pair here.
            LibraryList.ItemsSource = new[]
            {
                Tuple.Create("Newtonsoft.Json", "MIT License"),
                Tuple.Create("NAudio", "MIT License"),
                Tuple.Create("ScreenRecorderLib", "MIT License"),
                Tuple.Create("Windows API Code Pack", "Microsoft Public License"),
                Tuple.Create("Windows Community Toolkit Notifications", "MIT License"),
            };
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
