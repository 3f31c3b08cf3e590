/*
 * Shows a title as read-only text that turns into an editable box when clicked. A left click on
 * tBlock hides it and shows tBox with a one-pixel border and the caret at the end. Enter or loss
 * of focus hides tBox again and raises AfterLostFocus. Every edit is copied into TitleContent and
 * raises TitleTextChanged, and setting TitleContent from outside fills both elements. While
 * loaded, the control also listens to MainWindow's static ETitleChangedConfirmed event to drop
 * back to display mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BraveVel.Views
{
    /// <summary>
    /// TextWithBlockCover.xaml 的交互逻辑
    /// </summary>
    public partial class TextWithBlockCover : UserControl
    {
        private readonly string TAG = "TextWithBlockCover";
        /// <summary>
        /// True between Loaded and Unloaded. The static-event handler checks it so that a control
        /// outside the visual tree does not touch its elements.
        /// </summary>
        private bool isLoaded;

        public event RoutedEventHandler TitleTextChanged
        {
            add { this.AddHandler(TitleTextChangedEvent, value); }
            remove { this.RemoveHandler(TitleTextChangedEvent, value); }
        }

        private void RaiseTextChangedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(TitleTextChangedEvent);
            this.RaiseEvent(args);
        }


        public event RoutedEventHandler AfterLostFocus
        {
            add { this.AddHandler(AfterLostFocusEvent, value); }
            remove { this.RemoveHandler(AfterLostFocusEvent, value); }
        }

        private void RaiseAfterLostFocusEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(AfterLostFocusEvent);
            this.RaiseEvent(args);
        }


        /// <summary>
        /// Both events bubble, so a parent element can handle them for any TextWithBlockCover
        /// inside it.
        /// </summary>
        public static readonly RoutedEvent TitleTextChangedEvent = EventManager.RegisterRoutedEvent("TitleTextChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextWithBlockCover));

        public static readonly RoutedEvent AfterLostFocusEvent = EventManager.RegisterRoutedEvent("AfterLostFocus", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextWithBlockCover));

        public string TitleContent
        {
            get { return (string)GetValue(TitleContentProperty); }
            set { SetValue(TitleContentProperty, value); }
        }
        public static readonly DependencyProperty TitleContentProperty = DependencyProperty.Register("TitleContent",
        typeof(string), typeof(TextWithBlockCover), new PropertyMetadata(null, OnTextPropertyChanged));

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TextWithBlockCover ctrlControl))
                return;
            // A null value is ignored, so both elements keep their last text rather than being
            // cleared.
            if (e.NewValue != null)
            {
                ctrlControl.tBlock.Text = e.NewValue?.ToString();
                ctrlControl.tBox.Text = e.NewValue?.ToString();
            }
        }

        public TextWithBlockCover()
        {
            InitializeComponent();
            // Removing before adding keeps one subscription per instance. Unloaded lets go of the
            // static event and Loaded takes it again.
            MainWindow.ETitleChangedConfirmed -= MainWindow_ETitleChangedConfirmed;
            MainWindow.ETitleChangedConfirmed += MainWindow_ETitleChangedConfirmed;
            tBlock.DataContext = this;
            tBox.DataContext = this;
            bd.BorderThickness = new Thickness(0);
        }

        private void MainWindow_ETitleChangedConfirmed()
        {
            // The visibility change is queued on the application dispatcher, so it runs on the UI
            // thread whichever thread raises the static event.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (isLoaded)
                    {
                        tBox.Visibility = Visibility.Hidden;
                        tBlock.Visibility = Visibility.Visible;
                    }
                    
                }
                catch (Exception exception)
                {
                    Logger.Error(TAG, exception.ToString());
                }
            }));
        }

        private void tBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The last assignment wins, so TitleContent ends up holding the box's text, which then
            // flows back through OnTextPropertyChanged to tBlock. TitleTextChanged is raised only
            // after that.
            TitleContent = tBlock.Text;
            TitleContent = tBox.Text;
            RaiseTextChangedEvent();
        }

        private void tBox_LostFocus(object sender, RoutedEventArgs e)
        {
            bd.BorderThickness = new Thickness(0);
            ConfirmTitleContent();
        }

        /// <summary>
        /// Shared by Enter and loss of focus. Listeners of AfterLostFocus are notified before the
        /// box is swapped back for the text block.
        /// </summary>
        private void ConfirmTitleContent()
        {
            RaiseAfterLostFocusEvent();
            bd.BorderBrush = Brushes.Transparent;
            tBox.Visibility = Visibility.Hidden;
            tBlock.Visibility = Visibility.Visible;
        }

        private void tBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetFocusTBox();
        }

        private void tBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ConfirmTitleContent();
            }
        }

        private void SetFocusTBox()
        {
            // The border shows only in edit mode; the constructor and LostFocus set it back to
            // zero.
            bd.BorderThickness = new Thickness(1);
            tBlock.Visibility = Visibility.Hidden;
            tBox.Visibility = Visibility.Visible;
            tBox.Focus();
            // Places the caret after the last character: for "abc" the index is 3, and for an
            // empty box it is 0.
            tBox.CaretIndex = tBox.Text.Length - 1 >= 0 ? tBox.Text.Length : 0;
        }

        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            isLoaded = true;
            MainWindow.ETitleChangedConfirmed -= MainWindow_ETitleChangedConfirmed;
            MainWindow.ETitleChangedConfirmed += MainWindow_ETitleChangedConfirmed;
        }

        private void TextBlock_Unloaded(object sender, RoutedEventArgs e)
        {
            isLoaded = false;
            MainWindow.ETitleChangedConfirmed -= MainWindow_ETitleChangedConfirmed;
        }
    }
}
