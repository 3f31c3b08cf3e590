/*
 * Provides a settings row with a description, an optional sub-description and one button, each
 * filled from a string dependency property. Non-null text is copied into the named elements, and
 * the sub-description also controls its own visibility and the description's margin. CommandName
 * holds a property name that becomes ContentBtn's Command binding path whenever the DataContext
 * changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BraveVel.Views
{
    /// <summary>
    /// SettingTextButton.xaml 的交互逻辑
    /// </summary>
    public partial class SettingTextButton : UserControl
    {
        public SettingTextButton()
        {
            InitializeComponent();
        }

        #region 设置界面文本描述
        /// <summary>
        /// Text shown in DescTBK; null values leave the current text.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty =
           DependencyProperty.Register("Description", typeof(string), typeof(SettingTextButton), new PropertyMetadata(null, OnDescriptionPropertyChanged));
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }
        private static void OnDescriptionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as SettingTextButton;
            if (obj == null)
            {
                return;
            }
            if (e.NewValue != null)
            {
                obj.DescTBK.Text = e.NewValue?.ToString();
            }
        }
        #endregion

        #region 设置界面文本描述
        /// <summary>
        /// Optional second line under the description.
        /// </summary>
        public static readonly DependencyProperty SubDescriptionProperty =
           DependencyProperty.Register("SubDescription", typeof(string), typeof(SettingTextButton), new PropertyMetadata(null, OnSubDescriptionPropertyChanged));
        public string SubDescription
        {
            get { return (string)GetValue(SubDescriptionProperty); }
            set { SetValue(SubDescriptionProperty, value); }
        }
        /// <summary>
        /// A non-null value shows SubDescTBK and sets DescTBK's margin to 20,27,20,5. Null
        /// collapses SubDescTBK but does not restore the earlier margin.
        /// </summary>
        private static void OnSubDescriptionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as SettingTextButton;
            if (obj == null)
            {
                return;
            }
            if (e.NewValue != null)
            {
                obj.SubDescTBK.Visibility = Visibility.Visible;
                obj.SubDescTBK.Text = e.NewValue?.ToString();
                obj.DescTBK.Margin = new Thickness(20, 27, 20, 5);
            }
            else
            {
                obj.SubDescTBK.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region 按钮显示内容
        /// <summary>
        /// Text shown as ContentBtn's content; null values are ignored.
        /// </summary>
        public static readonly DependencyProperty ButtonContentProperty =
           DependencyProperty.Register("ButtonContent", typeof(string), typeof(SettingTextButton), new PropertyMetadata(null, OnButtonContentPropertyChanged));
        public string ButtonContent
        {
            get { return (string)GetValue(ButtonContentProperty); }
            set { SetValue(ButtonContentProperty, value); }
        }
        private static void OnButtonContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as SettingTextButton;
            if (obj == null)
            {
                return;
            }
            if (e.NewValue != null)
            {
                obj.ContentBtn.Content = e.NewValue?.ToString();
            }
        }
        #endregion

        #region 获取数据对象中的Command对象
        /// <summary>
        /// Name of the data-context property bound to ContentBtn.Command; with no change callback,
        /// it is applied only on a DataContext change.
        /// </summary>
        public static readonly DependencyProperty CommandNameProperty =
           DependencyProperty.Register("CommandName", typeof(string), typeof(SettingTextButton), new PropertyMetadata(null));
        public string CommandName
        {
            get { return (string)GetValue(CommandNameProperty); }
            set { SetValue(CommandNameProperty, value); }
        }
        /// <summary>
        /// Builds the binding with the new context as an explicit source. A null context skips the
        /// step, so the previous binding remains.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                Binding bind = new Binding();
                bind.Source = e.NewValue;
                bind.Path = new PropertyPath(CommandName);
                BindingOperations.SetBinding(ContentBtn, Button.CommandProperty, bind);
            }
        }
        #endregion
    }
}
