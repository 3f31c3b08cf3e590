/*
 * Main window of the app: it switches its content area between a recording view (ScreenSetting)
 * and a playback view (RecordPlayer), and reacts to history-list events and command-line
 * arguments. The parameterless constructor builds the view model, subscribes to static
 * ScreenSetting and HistoryItemViewModel events and lays out the UI; the argument constructor then
 * applies launch arguments. Later arguments arrive as WM_COPYDATA messages holding a JSON list and
 * take the same HandleCommandlineArgs path with hasInstance true. DataModel.isRecording records
 * which view is active, and isLeftPanelClicked stops automatic reopening of the history pane once
 * the user has toggled it.
 */
using Evritra.Voice.Addin.Utilities;
using BraveVel.Views;
using Microsoft.Toolkit.Uwp.Notifications;
using NAudio.Wave;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.IsolatedStorage;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace BraveVel
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : Window
    {
        private static readonly string TAG = "MainWindow";
        /// <summary>
        /// Win32 message id checked in WindowProc; its payload is turned into text by
        /// NativeHelper.PraseMessage and then parsed as JSON.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;
        private MainWindowViewModel DataModel;
        private RecordWindow m_recordWindow;
        /// <summary>
        /// Set by the history delete event and read and cleared by the next selection change, so a
        /// selection caused by deleting does not raise ETitleChangedConfirmed.
        /// </summary>
        private bool isDeleting;
        /// <summary>
        /// Set by either pane toggle handler; nothing in this class resets it, so after the first
        /// toggle ShowWindow and TabBtnPlaying leave the pane as the user left it.
        /// </summary>
        private bool isLeftPanelClicked;
        /// <summary>
        /// Created lazily by the argument constructor or TabBtnRecording and reused after that.
        /// </summary>
        private ScreenSetting m_screenSetting;
        /// <summary>
        /// Created lazily by TabBtnPlaying; the selection and reload handlers use it without a null
        /// check.
        /// </summary>
        private RecordPlayer m_recordPlayer;
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowDisplayAffinity", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        private static extern bool SetWindowDisplayAffinity(IntPtr hwnd, uint affinity);
        /// <summary>
        /// Static event raised when leaving playback for the recording view, and on a history
        /// selection change while playback is active and no delete is pending.
        /// </summary>
        public delegate void TitleChangedConfirmed();
        public static event TitleChangedConfirmed ETitleChangedConfirmed;

        /// <summary>
        /// Runs LoadDataSync, so DataModel, the event subscriptions and the initial layout exist
        /// before any argument handling.
        /// </summary>
        public MainWindow()
        {
            Logger.Debug(TAG, "Init");
            InitializeComponent();
            LoadDataSync();
            Logger.Debug(TAG, "Init Finished");
        }

        /// <summary>
        /// Goes through the same path as the close button, so the cleanup in OnClosed still runs.
        /// </summary>
        private void OOBEMainWindow_EAppShutDown()
        {
            CloseBtn_Click(null, null);
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        /// <summary>
        /// Closes the record window, disposes the recording and data-collection singletons, then
        /// shuts down the whole application, not just this window.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (m_recordWindow != null)
            {
                m_recordWindow.Close();
            }
            RecordingManager.Instance.Dispose();
            DataCollector.Instance.Uninit();
            base.OnClosed(e);
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// this() runs first, so the UI is ready. hasInstance false makes HandleCommandlineArgs
        /// reset both auto flags before applying the arguments. For example, "-autoRecord" "1"
        /// makes GetAutoRecord true: recording starts at once and the window is kept out of the
        /// taskbar.
        /// </summary>
        public MainWindow(List<CommandLineData> args) : this()
        {
            HandleCommandlineArgs(args, false);
            if (Helper.Instance.GetAutoRecord())
            {
                if (m_screenSetting == null)
                {
                    m_screenSetting = new ScreenSetting();
                }
                m_screenSetting.StartRecordAuto(null, null);
            }
            ShowInTaskbar = !Helper.Instance.GetAutoRecord();
        }

        /// <summary>
        /// The background only changes while playback is active, because the recording view always
        /// uses 0xFFFFFF. m_screenSetting must already exist. A record window that is invisible
        /// (Opacity 0) is replaced by a new instance; a visible one is kept.
        /// </summary>
        public void HighContrastSwitch()
        {

            if (!DataModel.isRecording)
            {
                if (SystemParameters.HighContrast)
                {
                    DataModel.bgColor = 0x000000;
                }
                else
                {
                    DataModel.bgColor = 0x33CCFF;
                }
            }
            m_screenSetting.HighContrastSwitch();
            if (m_recordWindow != null && m_recordWindow.Opacity == 0)
            {
                m_recordWindow.Close();
                m_recordWindow = new RecordWindow(this);
            }
        }

        /// <summary>
        /// Deferred form of LoadDataSync: the view model and UI are built in a queued dispatcher
        /// action, so DataModel stays unset until that action runs. Only the window-state event is
        /// subscribed at once.
        /// </summary>
        public void LoadDataAsync()
        {

            ScreenSetting.EWindowStateChange += ScreenSetting_EWindowStateChange;
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    DataModel = new MainWindowViewModel();
                    InitUI();
                    HistoryItemViewModel.EHistorySelectedChange += new HistoryItemViewModel.HistorySelectedChange(HistoryItemViewModel_EHistorySelectedChange);
                    HistoryItemViewModel.EHistoryNull += new HistoryItemViewModel.HistoryNull(HistoryItemViewModel_EHistoryNull);
                    HistoryItemViewModel.EHistoryRecordFail += HistoryItemViewModel_EHistoryRecordFail;
                    HistoryItemViewModel.EHistoryItemDelete += HistoryItemDeleteHandler;
                    HistoryItemViewModel.EHistoryUpdateFinished += HistoryItemViewModel_EHistoryUpdateFinished;
                    this.DataContext = DataModel;
                    Helper.Instance.SetWindow(this);
                })); ;
        }

        /// <summary>
        /// Marshalled to the UI thread. The window is shown first unless auto-close is on, and the
        /// error dialog is modal. In auto-close mode the method returns after the dialog and leaves
        /// the recording cover unchanged.
        /// </summary>
        private void HistoryItemViewModel_EHistoryRecordFail(string errMsg)
        {
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    if (!Helper.Instance.GetAutoClose())
                    {
                        ShowWindow();
                    }
                    RecordErrorWindow customDialog = new RecordErrorWindow(errMsg);
                    customDialog.ShowDialog();
                    if (Helper.Instance.GetAutoClose())
                    {
                        return;
                    }
                    DataModel.showRecordingCover = false;
                }));
        }

        /// <summary>
        /// Clears the loading flag that InitUI sets when history is non-empty.
        /// </summary>
        private void HistoryItemViewModel_EHistoryUpdateFinished()
        {
            DataModel.isListPageLoading = false;
        }

        /// <summary>
        /// DataModel is created before InitUI because InitUI writes to it. The subscriptions are on
        /// static events, so each call adds another set of handlers.
        /// </summary>
        public void LoadDataSync()
        {
            DataModel = new MainWindowViewModel();
            ScreenSetting.EWindowStateChange += ScreenSetting_EWindowStateChange;
            HistoryItemViewModel.EHistorySelectedChange += new HistoryItemViewModel.HistorySelectedChange(HistoryItemViewModel_EHistorySelectedChange);
            HistoryItemViewModel.EHistoryRecordFail += HistoryItemViewModel_EHistoryRecordFail;
            HistoryItemViewModel.EHistoryNull += new HistoryItemViewModel.HistoryNull(HistoryItemViewModel_EHistoryNull);
            HistoryItemViewModel.EHistoryItemDelete += HistoryItemDeleteHandler;
            HistoryItemViewModel.EHistoryUpdateFinished += HistoryItemViewModel_EHistoryUpdateFinished;
            HistoryItemViewModel.EHistorySelectedReload += HistoryItemViewModel_EHistorySelectedReload;
            InitUI();
            this.DataContext = DataModel;
            Helper.Instance.SetWindow(this);
        }

        /// <summary>
        /// Auto-close mode never brings anything forward. While the window is hidden, the record
        /// window's bar is activated instead. Setting Topmost true and then false raises the window
        /// in z-order without leaving it always-on-top.
        /// </summary>
        private void BringFront()
        {
            if (Helper.Instance.GetAutoClose())
            {
                return;
            }
            if (!IsVisible)
            {
                if (m_recordWindow != null)
                {
                    m_recordWindow.ActivateBar();
                }
                return;
            }
            Show();
            if (WindowState == System.Windows.WindowState.Minimized)
            {
                WindowState = System.Windows.WindowState.Normal;
            }
            this.Activate();
            Topmost = true;
            Topmost = false;
            this.Focus();
        }

        /// <summary>
        /// With hasInstance false (first launch), both auto flags are reset and then set from the
        /// arguments. With true (arguments forwarded by WM_COPYDATA), the flags are parsed into
        /// locals only. A value above 0 means on, zero or a non-number means off, and a missing
        /// value leaves the local false. An empty list only brings the window forward.
        /// </summary>
        private void HandleCommandlineArgs(List<CommandLineData> args, bool hasInstance)
        {
            bool bIsAutoStartRecord = false;
            bool bIsAutoShutDown = false;
            if (!hasInstance)
            {
                Helper.Instance.SetAutoRecord(false);
                Helper.Instance.SetAutoClose(false);
            }
            if (args == null || args.Count == 0)
            {
                Logger.Debug(TAG, "HandleCommandlineArgs", "No CommandLineArgs found");
                BringFront();
                return;
            }
            foreach (CommandLineData arg in args)
            {
                if (string.IsNullOrEmpty(arg.Key))
                {
                    continue;
                }
                if (arg.Key.Equals("-theme", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(arg.Value) || !Enum.TryParse(arg.Value, true, out ThemeType theme))
                    {
                        continue;
                    }
                }
                else if (arg.Key.Equals("-savePath", StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(arg.Value))
                    {
                        Logger.Debug(TAG, arg.Value);
                    }
                }
                else if (arg.Key.Equals("-foreground", StringComparison.OrdinalIgnoreCase))
                {
                    BringFront();
                }
                else if (arg.Key.Equals("-autoClose", StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(arg.Value))
                    {
                        if (int.TryParse(arg.Value, out int result))
                        {
                            bIsAutoShutDown = (result > 0) ? true : false;
                        }
                        else
                        {
                            bIsAutoShutDown = false;
                        }
                    }
                    if (!hasInstance)
                    {
                        Helper.Instance.SetAutoClose(bIsAutoShutDown);
                    }
                }
                else if (arg.Key.Equals("-autoRecord", StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(arg.Value))
                    {
                        if (int.TryParse(arg.Value, out int result))
                        {
                            bIsAutoStartRecord = (result > 0) ? true : false;
                        }
                        else
                        {
                            bIsAutoStartRecord = false;
                        }
                    }
                    if (!hasInstance)
                    {
                        Helper.Instance.SetAutoRecord(bIsAutoStartRecord);
                    }
                }
            }
            // Example: a forwarded message with "-autoRecord" "1" and "-autoClose" "1", while the
            // running instance is in auto-close mode, stops the recording. StopRecord runs on a
            // thread-pool thread, so WindowProc returns without waiting for it.
            if (hasInstance && bIsAutoShutDown && bIsAutoStartRecord && Helper.Instance.GetAutoClose())
            {
                Task.Run(() =>
                {
                    m_recordWindow.StopRecord();
                });
            }
        }

        /// <summary>
        /// The native handle first exists here, so the message hook is attached at this point.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource source = HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            source?.AddHook(WindowProc);
        }

        /// <summary>
        /// An empty payload, an empty or null list, or a parse failure only brings the window
        /// forward. The method always returns zero and leaves handled false, so WPF keeps
        /// processing every message.
        /// </summary>
        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_COPYDATA)
            {
                string text = NativeHelper.PraseMessage(lParam);
                Logger.Debug(TAG, "WindowProc. Receive WM_COPYDATA = " + text,"");
                if (string.IsNullOrEmpty(text))
                {
                    BringFront();
                    return IntPtr.Zero;
                }
                try
                {
                    List<CommandLineData> list = JsonConvert.DeserializeObject<List<CommandLineData>>(text);
                    if (list == null || list.Count == 0)
                    {
                        BringFront();
                        return IntPtr.Zero;
                    }
                    HandleCommandlineArgs(list, true);
                }
                catch (Exception ex)
                {
                    Logger.Debug(TAG, ex.Message);
                    BringFront();
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Reloads the file currently open in the player; m_recordPlayer must already exist.
        /// </summary>
        private void HistoryItemViewModel_EHistorySelectedReload()
        {
            Logger.Debug(TAG, "ReLoadCurrentFile");
            m_recordPlayer.ReLoadCurrentFile();
        }

        /// <summary>
        /// When the history becomes empty, the window falls back to the recording view.
        /// </summary>
        private void HistoryItemViewModel_EHistoryNull()
        {
            TabBtnRecording();
        }

        /// <summary>
        /// m_recordWindow must exist; WindowInteropHelper needs a window instance.
        /// </summary>
        public void SetExcludeWindow()
        {
            RecorderLibWrapper.SetExcludeWindow(new System.Windows.Interop.WindowInteropHelper(m_recordWindow).Handle);
        }

        /// <summary>
        /// Always shows the recording view with the cover on and the window in the taskbar. The
        /// history pane is opened unless the user has toggled it before.
        /// </summary>
        public void ShowWindow()
        {
            DataModel.showRecordingCover = true;
            if (!isLeftPanelClicked)
            {
                DataModel.IsShowLeftPane = true;
                LeftPane.Visibility = Visibility.Visible;
                mainback.Width = 870;
                DataModel.showLeftPanelTip = Resource.StringResources.HistoryListShow;
            }
            TabBtnRecording();
            ShowInTaskbar = true;
            Show();
        }

        /// <summary>
        /// With isPlay true, switches to playback, unless auto-close is on, in which case nothing
        /// happens. With isPlay false, only the startup location is set, and the window is shown
        /// only when auto-record is off; during auto-record it stays hidden.
        /// </summary>
        public void ShowWindow(bool isPlay)
        {
            if (isPlay)
            {
                if (Helper.Instance.GetAutoClose())
                {
                    return;
                }
                DataModel.showRecordingCover = true;
                if (!isLeftPanelClicked)
                {
                    DataModel.IsShowLeftPane = true;
                    LeftPane.Visibility = Visibility.Visible;
                    mainback.Width = 870;
                    DataModel.showLeftPanelTip = Resource.StringResources.HistoryListShow;
                }
                TabBtnPlaying();
            }
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (isPlay || !Helper.Instance.GetAutoRecord())
            {
                ShowInTaskbar = true;
                Show();
            }
        }

        /// <summary>
        /// The content width pairs 870 (pane shown) and 660 (pane hidden) are used by every pane
        /// toggle in this class. isListPageLoading stays true until EHistoryUpdateFinished arrives.
        /// </summary>
        private void InitUI()
        {
            if (HistoryManager.Instance.HistoryList != null && HistoryManager.Instance.HistoryList.Count > 0)
            {
                DataModel.IsShowLeftPane = true;
                LeftPane.Visibility = Visibility.Visible;
                mainback.Width = 870;
                DataModel.showLeftPanelTip = Resource.StringResources.HistoryListShow;
                DataModel.isListPageLoading = true;
            }
            else
            {
                DataModel.IsShowLeftPane = false;
                LeftPane.Visibility = Visibility.Collapsed;
                mainback.Width = 660;
                DataModel.showLeftPanelTip = Resource.StringResources.HistoryListHide;
            }
            HisListView.Content = new HistoryItemView();
            TabBtnRecording();
            this.Title = Helper.Instance.GetTitle();
            AppTitle.Text = Resource.StringResources.AppTitle_PCM;
        }

        /// <summary>
        /// DataModel.isRecording marks the recording view as active. If it already is, only the
        /// page-show statistic is reported. Otherwise the title event fires, the content is swapped
        /// and the background is set to white.
        /// </summary>
        private void TabBtnRecording()
        {
            if (DataModel.isRecording)
            {
                DataCollector.Instance.CreatePageShow();
                return;
            }
            if (ETitleChangedConfirmed != null)
            {
                ETitleChangedConfirmed();
                Logger.Debug(TAG, "TabBtnRecording, ETitleChangedConfirmed");
            }
            if (m_screenSetting == null)
            {
                m_screenSetting = new ScreenSetting();
            }
            ContentControl.Content = m_screenSetting;
            DataModel.isRecording = true;
            DataModel.autoLabel = Resource.StringResources.ScreenRecordCreating;
            DataModel.bgColor = 0xFFFFFF;
            DataCollector.Instance.CreatePageShow();
        }

        /// <summary>
        /// Does nothing while playback is already active. The content swap runs through the
        /// dispatcher with Invoke, which waits for it to finish. A collapsed window is shown again,
        /// with the pane reopened unless the user toggled it.
        /// </summary>
        private void TabBtnPlaying()
        {
            if (!DataModel.isRecording)
            {
                return;
            }
            DataModel.isRecording = false;
            DataModel.autoLabel = Resource.StringResources.ScreenRecordNewTask;
            if (SystemParameters.HighContrast)
            {
                DataModel.bgColor = 0x000000;
            }
            else
            {
                DataModel.bgColor = 0x33CCFF;
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (m_recordPlayer == null)
                {
                    m_recordPlayer = new RecordPlayer();
                }
                ContentControl.Content = m_recordPlayer;
                if (this.Visibility == Visibility.Collapsed)
                {
                    if (!isLeftPanelClicked)
                    {
                        DataModel.IsShowLeftPane = true;
                        LeftPane.Visibility = Visibility.Visible;
                        mainback.Width = 870;
                        DataModel.showLeftPanelTip = Resource.StringResources.HistoryListShow;
                    }
                    this.Show();
                }
            }));
        }

        /// <summary>
        /// Consumed by the next HistoryItemViewModel_EHistorySelectedChange.
        /// </summary>
        private void HistoryItemDeleteHandler()
        {
            isDeleting = true;
        }

        /// <summary>
        /// isDeleting is read before it is cleared, so only the first selection after a delete
        /// skips the title event. TabBtnPlaying must run before LoadFile because it creates
        /// m_recordPlayer on first use.
        /// </summary>
        private void HistoryItemViewModel_EHistorySelectedChange(HistoryProperty obj)
        {
            DataModel.showRecordingCover = false;
            if (!DataModel.isRecording && !isDeleting)
            {
                Logger.Debug(TAG, "ETitleChangedConfirmed due to HistorySelectedChange");
                if (ETitleChangedConfirmed != null)
                {
                    ETitleChangedConfirmed();
                }
            }
            isDeleting = false;
            TabBtnPlaying();
            m_recordPlayer.LoadFile(obj, false);
            DataCollector.Instance.HistoryViewRec(obj.HasTranscription, obj.HasTranslation);
        }

        /// <summary>
        /// Only a hide request is acted on; false is ignored. The record window is created once and
        /// reused.
        /// </summary>
        private void ScreenSetting_EWindowStateChange(bool hidden)
        {
            if (hidden)
            {
                this.Hide();
                if (m_recordWindow == null)
                {
                    m_recordWindow = new RecordWindow(this);
                }
                Logger.Debug(TAG, "Show RecordWindow");
                m_recordWindow.ShowWindow();
            }
        }
        private void Tab_Click(object sender, RoutedEventArgs e)
        {
            TabBtnRecording();
        }

        private void TranscribeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.Debug("window", "TranscribeWindow_Loaded");
        }

        private void window_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Modal settings dialog owned by this window.
        /// </summary>
        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            new AIRecordSettingWindow { Owner = this }.ShowDialog();
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Any state other than Normal, including Minimized, goes to Normal.
        /// </summary>
        private void MaxBtn_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == System.Windows.WindowState.Normal)
            {
                WindowState = System.Windows.WindowState.Maximized;
            }
            else
            {
                WindowState = System.Windows.WindowState.Normal;
            }
        }

        /// <summary>
        /// GetPosition gives coordinates relative to each bar, so the 0-to-ActualWidth and
        /// 0-to-ActualHeight tests hit-test the title bar and the top bar. Dragging starts only
        /// while the left button is held inside one of them.
        /// </summary>
        private void Window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Point titleBarPosition = e.GetPosition(this.AppTitleBar);
            System.Windows.Point topBarPosition = e.GetPosition(this.AppTopBar);

            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed
                && ((titleBarPosition.X >= 0 && titleBarPosition.X < AppTitleBar.ActualWidth
                    && titleBarPosition.Y >= 0 && titleBarPosition.Y < AppTitleBar.ActualHeight)
                    ||(topBarPosition.X >= 0 && topBarPosition.X < AppTopBar.ActualWidth
                    && topBarPosition.Y >= 0 && topBarPosition.Y < AppTopBar.ActualHeight)))
            {
                DragMove();
            }
        }

        /// <summary>
        /// The mouse toggle swaps pane visibility, content width and tip text together, and records
        /// the user's choice.
        /// </summary>
        private void chk_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            isLeftPanelClicked = true;
            if (LeftPane.Visibility == Visibility.Visible)
            {
                mainback.Width = 660;
                LeftPane.Visibility = Visibility.Collapsed;
                DataModel.showLeftPanelTip = Resource.StringResources.HistoryListHide;
            }
            else
            {
                mainback.Width = 870;
                LeftPane.Visibility = Visibility.Visible;
                DataModel.showLeftPanelTip = Resource.StringResources.HistoryListShow;
            }
        }

        /// <summary>
        /// Any key release marks the pane as user-controlled, even if it is not Space. Space flips
        /// the checkbox and the pane by hand and marks the event handled.
        /// </summary>
        private void chk_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            isLeftPanelClicked = true;
            CheckBox chk = sender as CheckBox;
            if (chk == null)
            {
                return;
            }
            if (e.Key == System.Windows.Input.Key.Space)
            {
                chk.IsChecked = !chk.IsChecked;

                if (LeftPane.Visibility == Visibility.Visible)
                {
                    LeftPane.Visibility = Visibility.Collapsed;
                    mainback.Width = 660;
                    DataModel.showLeftPanelTip = Resource.StringResources.HistoryListHide;
                }
                else
                {
                    LeftPane.Visibility = Visibility.Visible;
                    mainback.Width = 870;
                    DataModel.showLeftPanelTip = Resource.StringResources.HistoryListShow;
                }

                e.Handled = true;
            }
        }
    }
}
