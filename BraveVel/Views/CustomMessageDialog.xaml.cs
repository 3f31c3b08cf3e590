/*
 * A modal message window shows the MessageDialogInfo it is given and closes by setting
 * DialogResult. The Button_Click, BuyServiceNow, WarningConfirmClick and LoginClick handlers set
 * it to true. The image button, cancel and close handlers set it to false. The constructor picks
 * the owner and startup location. SizeChanged then moves the window for bottom-right or coordinate
 * placement each time its size changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace BraveVel.Views
{
    /// <summary>
    /// CustomMessageDialog.xaml 的交互逻辑
    /// </summary>
    public partial class CustomMessageDialog : Window
    {
        /// <summary>
        /// Only CloseClick sets this, so after a false result the caller can tell the close button
        /// apart from cancel.
        /// </summary>
        public bool IsPressedClose = false;

        MessageDialogInfo _viewModel;
        internal CustomMessageDialog(MessageDialogInfo dataContext)
        {
            InitializeComponent();
            // Placement is computed in SizeChanged because the window's real Width and Height
            // exist only after layout; _viewModel is assigned below, before any layout pass runs.
            SizeChanged += CustomMessageDialog_SizeChanged;

            DataContext = dataContext;
            _viewModel = dataContext;

            // window position
            if (dataContext.OwnerView != ViewType.MainSetting)
            {
                // Dialogs for any view but the main-setting one are owned by the window Helper
                // returns and centred on it; the main-setting case has no owner and centres on the
                // screen.
                this.Owner = Helper.Instance.GetWindow();
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }            

            // Error and warning dialogs offer a single answer, so the cancel button is collapsed.
            if(dataContext.MessageDialogType == Dialog_Type.Error || dataContext.MessageDialogType == Dialog_Type.Warning)
            {
                CancelButton.Visibility = Visibility.Collapsed;
            }
        }

        private void CustomMessageDialog_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_viewModel.Placement == Placement.BottomRightScreen)
            {
                // Example: a 1920-pixel primary screen and a 400-pixel window give Left = 1505;
                // Top uses the work-area height, so the taskbar is excluded and a 15-pixel margin
                // stays.
                Left = SystemParameters.PrimaryScreenWidth - this.Width - 15;
                Top = SystemParameters.WorkArea.Height - this.Height - 15;
            }
            else if(_viewModel.Placement == Placement.Coord)
            {
                // Centres on CoordRect: a rect at Left 100 that is 600 wide and a 400-wide window
                // give Left = 100 + 100 = 200.
                Left = _viewModel.CoordRect.Left + (_viewModel.CoordRect.Width - this.Width) / 2;
                Top = _viewModel.CoordRect.Top + (_viewModel.CoordRect.Height - this.Height) / 2;
            }
           
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            IsPressedClose = true;
            DialogResult = false;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var dataModel = DataContext as MessageDialogInfo;
            if (dataModel == null) return;
            switch (dataModel.OwnerView)
            {
                default:
                    break;
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var dataModel = DataContext as MessageDialogInfo;
            if (dataModel == null) return;
            switch (dataModel.OwnerView)
            {
                default:
                    break;
            }
        }

        private void BuyServiceNow(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void WarningConfirmClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // While the window is active, mouse input goes to it and its child elements.
            Mouse.Capture(this, CaptureMode.SubTree);
        }

        private void LoginClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
