/*
 * Modal dialog that asks the user to pick a language from the list in CustomDialogInfo. The
 * constructor fills the combo box and preselects the first entry; Window_Loaded fills the texts,
 * and the selection handler keeps the chosen id and name up to date. ShowCustomDialog returns the
 * dialog result together with the chosen id.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BraveVel.Views
{
    /// <summary>
    /// Interaction logic for CustomDialog.xaml
    /// </summary>
    public partial class CustomDialog : Window
    {
        private CustomDialogInfo _dialogInfo;
        private string _language;
        private string _languageName;
        /// <summary>
        /// LanguageList must have at least one entry, because the first one is preselected. The
        /// owner comes from Helper's stored window.
        /// </summary>
        public CustomDialog(CustomDialogInfo dialogInfo)
        {
            InitializeComponent();
            _dialogInfo = dialogInfo;
            Owner = Helper.Instance.GetWindow();
            LanguageComboBox.ItemsSource = dialogInfo.LanguageList;
            LanguageComboBox.SelectedItem = dialogInfo.LanguageList[0];
            _language = ((LanguageInfo)LanguageComboBox.SelectedItem).Id;
            _languageName = ((LanguageInfo)LanguageComboBox.SelectedItem).Name;
        }

        public bool ShowCustomDialog(out string language)
        {
            // The confirm button sets DialogResult to true, which closes the modal dialog; the
            // close button sets it to false. language is the choice made in the dialog.
            bool result = (bool)ShowDialog();
            // The id is returned even when the dialog was cancelled, in which case it holds the
            // last selection.
            language = _language;
            return result;
        }
        public string GetLanguageName()
        {
            return _languageName;
        }

        public string GetLanguage()
        {
            return _language;
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it.
            DialogResult = true;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_dialogInfo != null)
            {
                TitleTBK.Text = _dialogInfo.Title;
                MessageTBK.Text = _dialogInfo.Message;
                LanguageText.Text = _dialogInfo.LanguageTip;
                ConfirmBtn.Content = _dialogInfo.ConfirmBtnText;
                MessagePanel.Visibility = _dialogInfo.IsMessageShow ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void LanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _language = ((LanguageInfo)LanguageComboBox.SelectedItem).Id;
            _languageName = ((LanguageInfo)LanguageComboBox.SelectedItem).Name;
        }

        /// <summary>
        /// Space opens the drop-down and Return closes it. Marking the event handled stops the
        /// ComboBox's own handling of these keys.
        /// </summary>
        private void LanguageComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox == null)
            {
                return;
            }
            if (e.Key == Key.Space)
            {
                comboBox.IsDropDownOpen = true;
                e.Handled = true;
            }
            if (e.Key == Key.Return)
            {
                comboBox.IsDropDownOpen = false;
                e.Handled = true;
            }
        }
    }
}
