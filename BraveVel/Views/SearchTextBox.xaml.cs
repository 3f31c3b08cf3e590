/*
 * A user control that pairs InputBox with LabelBlock: the LabelText dependency property feeds the
 * label, and the label is hidden once InputBox holds text.
 */
using System.Windows;
using System.Windows.Controls;

namespace BraveVel.Views
{
    /// <summary>
    /// A text box that shows LabelText as a placeholder while it is empty.
    /// </summary>
    public partial class SearchTextBox : UserControl
    {
        /// <summary>
        /// The default is null, and the change callback copies each new value into LabelBlock, so a
        /// LabelText set in XAML or by binding appears at once.
        /// </summary>
        public static readonly DependencyProperty LabelTextProperty =
            DependencyProperty.Register("LabelText", typeof(string), typeof(SearchTextBox), new PropertyMetadata(null, OnLabelTextChanged));

        public SearchTextBox()
        {
            InitializeComponent();
        }

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        public string Text
        {
            get { return InputBox.Text; }
            set { InputBox.Text = value; }
        }

        public void Clear()
        {
            InputBox.Clear();
        }

        private static void OnLabelTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SearchTextBox)d).LabelBlock.Text = e.NewValue as string;
        }

        private void InputBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Hidden rather than Collapsed keeps the label's layout space; the label shows only
            // while the length is 0, so a single character hides it.
            LabelBlock.Visibility = InputBox.Text.Length == 0 ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
