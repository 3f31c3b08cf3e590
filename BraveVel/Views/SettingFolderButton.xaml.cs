/*
 * Provides a settings row with a description text block, a path button and an edit button, each
 * filled from a string dependency property. Change callbacks copy non-null values into the named
 * elements, so setting a property back to null leaves the old text showing. The two command-name
 * properties hold property names, not commands. When the DataContext changes, each name becomes
 * the binding path for one button's Command on the new context, so the names must be set before
 * the context arrives.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BraveVel.Views
{
    /// <summary>
    /// SettingFolderButton.xaml 的交互逻辑
    /// </summary>
    public partial class SettingFolderButton : UserControl
    {
        public SettingFolderButton()
        {
            InitializeComponent();
        }

        #region 设置界面文本描述
        /// <summary>
        /// Text shown in DescTBK; the default value is null.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty =
           DependencyProperty.Register("Description", typeof(string), typeof(SettingFolderButton), new PropertyMetadata(null, OnDescriptionPropertyChanged));
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }
        /// <summary>
        /// Shared by all instances, so it casts the sender and ignores anything that is not a
        /// SettingFolderButton; a null value leaves DescTBK unchanged.
        /// </summary>
        private static void OnDescriptionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as SettingFolderButton;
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

        #region 按钮显示内容
        /// <summary>
        /// Text shown as PathBtn's content; null values are ignored by the callback.
        /// </summary>
        public static readonly DependencyProperty FolderPathProperty =
           DependencyProperty.Register("FolderPath", typeof(string), typeof(SettingFolderButton), new PropertyMetadata(null, OnFolderPathPropertyChanged));
        public string FolderPath
        {
            get { return (string)GetValue(FolderPathProperty); }
            set { SetValue(FolderPathProperty, value); }
        }
        private static void OnFolderPathPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as SettingFolderButton;
            if (obj == null)
            {
                return;
            }
            if (e.NewValue != null)
            {
                obj.PathBtn.Content = e.NewValue?.ToString();
            }
        }
        #endregion

        //编辑按钮显示内容
        #region 编辑按钮显示内容
        public static readonly DependencyProperty EditButtonContentProperty =
           DependencyProperty.Register("EditButtonContent", typeof(string), typeof(SettingFolderButton), new PropertyMetadata(null, OnEditButtonContentPropertyChanged));
        /// <summary>
        /// Text shown as EditBtn's content; as with the other texts, null keeps the previous
        /// content.
        /// </summary>
        public string EditButtonContent
        {
            get { return (string)GetValue(EditButtonContentProperty); }
            set { SetValue(EditButtonContentProperty, value); }
        }
        private static void OnEditButtonContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as SettingFolderButton;
            if (obj == null)
            {
                return;
            }
            if (e.NewValue != null)
            {
                obj.EditBtn.Content = e.NewValue?.ToString();
            }
        }
        #endregion

        #region 获取数据对象中的Command对象
        /// <summary>
        /// Name of the data-context property bound to PathBtn.Command; it has no change callback,
        /// so a later change takes effect only on the next DataContext change.
        /// </summary>
        public static readonly DependencyProperty PathCommandNameProperty =
           DependencyProperty.Register("PathCommandName", typeof(string), typeof(SettingFolderButton), new PropertyMetadata(null));
        public string PathCommandName
        {
            get { return (string)GetValue(PathCommandNameProperty); }
            set { SetValue(PathCommandNameProperty, value); }
        }

        public static readonly DependencyProperty EditCommandNameProperty =
          DependencyProperty.Register("EditCommandName", typeof(string), typeof(SettingFolderButton), new PropertyMetadata(null));
        public string EditCommandName
        {
            get { return (string)GetValue(EditCommandNameProperty); }
            set { SetValue(EditCommandNameProperty, value); }
        }


        /// <summary>
        /// Binds both buttons with the new context as an explicit source. A null context skips the
        /// step, so the previous bindings stay in place. An empty or unmatched name gives a binding
        /// that resolves to no command.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                Binding bindPathCommand = new Binding();
                bindPathCommand.Source = e.NewValue;
                bindPathCommand.Path = new PropertyPath(PathCommandName);
                BindingOperations.SetBinding(PathBtn, Button.CommandProperty, bindPathCommand);

                Binding bindEditCommand = new Binding();
                bindEditCommand.Source = e.NewValue;
                bindEditCommand.Path = new PropertyPath(EditCommandName);
                BindingOperations.SetBinding(EditBtn, Button.CommandProperty, bindEditCommand);
            }
        }
        #endregion
    }
}
