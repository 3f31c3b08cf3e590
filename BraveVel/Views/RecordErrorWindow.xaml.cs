/*
 * An error window turns a raw error-code string into a localised message and binds it through its
 * view model. The single button closes the window with a true result.
 */
using System.Windows;
using System.Windows.Controls;

namespace BraveVel.Views
{
    /// <summary>
    /// RecordErrorWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RecordErrorWindow : Window
    {
        private const string e_outOfMemory = "0x8007000E";
        private const string e_diskFull = "0x80070070";
        private RecordErrorWindowViewModel DataModel = new RecordErrorWindowViewModel();

        public RecordErrorWindow(string errorMsg)
        {
            InitializeComponent();
            // The match is an exact string comparison: "0x80070070" gives the disk-full text, and
            // any other string, including null, gives the default message.
            if(e_outOfMemory ==  errorMsg)
            {
                DataModel.errorMessage = Resource.StringResources.E_OUTOFMEMORY;
            }
            else if(e_diskFull == errorMsg)
            {
                DataModel.errorMessage = Resource.StringResources.E_DISKFULL;
            }
            else
            {
                DataModel.errorMessage = Resource.StringResources.E_DEFAULT;
            }
            // DataContext is set after the message is chosen, so the first binding already shows
            // it.
            DataContext = DataModel;
        }

        private void RecordEndYesBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
