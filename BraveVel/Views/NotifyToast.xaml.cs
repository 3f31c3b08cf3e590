/*
 * A user control that only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

using Microsoft.Toolkit.Uwp.Notifications;

namespace BraveVel.Views
{
    public partial class NotifyToast : UserControl
    {
        public NotifyToast()
        {
            InitializeComponent();
        }
    }
}
