/*
 * Drives a small always-on-top recording bar: it counts unpaused seconds while a recording runs,
 * lets the user pause, resume, mark and stop it, and collapses its control strip after three
 * seconds without the pointer. The constructor reads the window's extended style once, and InitUI
 * resets the view model; in auto-close mode InitUI also disables the drag thumb and turns on
 * click-through. ShowWindow must be called to place the bar and start both timers, and the
 * one-second timer ends the recording at maxDuration. The isRecording flag is shared by the click
 * handlers to decide between pausing, resuming and leaving a paused recording alone.
 */
using Evritra.Voice.Addin.Utilities;
using BraveVel.Resource;
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace BraveVel.Views
{
    /// <summary>
    /// Interaction logic for RecordWindow.xaml
    /// </summary>
    public partial class RecordWindow : Window
    {
        /// <summary>
        /// Bound as DataContext; InitUI replaces its mark and time lists on every call, so data
        /// from an earlier recording is dropped.
        /// </summary>
        private ScreenRecordViewModel DataModel { get; set; }

        private readonly string TAG = "RecordWindow";
        /// <summary>
        /// Owner window, told to exclude this bar after it is shown and shown again when a
        /// recording ends from here.
        /// </summary>
        private MainWindow m_parent = null;
        /// <summary>
        /// Win32 extended-style bit that SetWindowClickThrough ORs into the baseline style read by
        /// the constructor.
        /// </summary>
        private readonly uint WS_EX_TRANSPARENT = 0x00000020;
        private readonly int GWL_EXSTYLE = (-20);

        /// <summary>
        /// Ticks once a second to advance timeOffset; it is stopped on pause, on end and when
        /// ERecordFinished is raised, so paused time is never counted.
        /// </summary>
        private DispatcherTimer mRecordTimer = null;
        /// <summary>
        /// Used as a one-shot: HideTimerHandler stops it after collapsing the bar, and mouse leave,
        /// ShowWindow, RestoreWindow and ActivateBar rearm it.
        /// </summary>
        private DispatcherTimer mHideTimer = null;
        /// <summary>
        /// Elapsed seconds counted by ticks rather than read from a clock; it is reset in the
        /// constructor and in ShowWindow and reported when the recording stops.
        /// </summary>
        private int timeOffset = 0;
        /// <summary>
        /// Limit in seconds (7200 = two hours), compared with &gt;= in RecordTimerHandler.
        /// </summary>
        private int maxDuration = 7200;
        /// <summary>
        /// Set while the thumb is dragged so the mouse-up or Space that ends a drag does not also
        /// open the bar; both handlers clear it afterwards.
        /// </summary>
        private bool isDrag = false;
        private bool isRecording = true;

        private uint defaultValue;
        private const string defaultTime = "00:00:00";

        /// <summary>
        /// Both imports are only used with GWL_EXSTYLE in this class.
        /// </summary>
        [DllImport("user32")]
        private static extern uint SetWindowLong(IntPtr hwnd, int nIndex, uint dwNewLong);

        [DllImport("user32")]
        private static extern uint GetWindowLong(IntPtr hwnd, int nIndex);

        public RecordWindow(MainWindow parent)
        {
            InitializeComponent();

            // Reads the extended style once, before any click-through change, so
            // SetWindowClickThrough can always rebuild from this baseline instead of stacking
            // flags. The native window is created here, before it is first shown, so the style
            // and the later click-through calls have a handle.
            var windowHwnd = new WindowInteropHelper(this).EnsureHandle();
            defaultValue = GetWindowLong(windowHwnd, GWL_EXSTYLE);

            m_parent = parent;

            DataModel = new ScreenRecordViewModel();
            // InitUI runs before DataContext is assigned, so the bindings first read already-reset
            // values.
            InitUI();
            DataContext = DataModel;

            timeOffset = 0;
            isRecording = true;

            // Removing before adding keeps a single subscription for this window if this code runs
            // again.
            ScreenSetting.ERecordFinished -= ScreenSetting_ERecordFinished;
            ScreenSetting.ERecordFinished += ScreenSetting_ERecordFinished;

            this.MouseEnter -= RecordWindow_MouseEnter;
            this.MouseEnter += RecordWindow_MouseEnter;

            this.MouseLeave -= RecordWindow_MouseLeave;
            this.MouseLeave += RecordWindow_MouseLeave;

            // Both timers are created stopped; ShowWindow is what starts them.
            this.mRecordTimer = new DispatcherTimer();
            this.mRecordTimer.Tick += new EventHandler(RecordTimerHandler);
            this.mRecordTimer.Interval = TimeSpan.FromSeconds(1);

            this.mHideTimer = new DispatcherTimer();
            this.mHideTimer.Tick += new EventHandler(HideTimerHandler);
            this.mHideTimer.Interval = TimeSpan.FromSeconds(3);
        }

        /// <summary>
        /// UI properties are changed inside Dispatcher.Invoke, which blocks the caller until they
        /// are set; Opacity 0 plus Hidden is the state that ShowWindow and RestoreWindow undo.
        /// </summary>
        private void ScreenSetting_ERecordFinished(RecordingProperty rp, int errNo, string errMsg)
        {
            mRecordTimer.Stop();
            isRecording = false;
            mHideTimer.Stop();

            Application.Current.Dispatcher.Invoke(() =>
            {
                Opacity = 0;
                Visibility = Visibility.Hidden;
            });
        }

        private void RecordWindow_MouseLeave(object sender, MouseEventArgs e)
        {
            // Only a visible window rearms auto-hide, so the pointer leaving a hidden bar does
            // nothing.
            if (Visibility == Visibility.Visible)
            {
                mHideTimer.Start();
            }
        }

        private void RecordWindow_MouseEnter(object sender, MouseEventArgs e)
        {
            mHideTimer.Stop();
        }

        //初始化界面
        public void InitUI()
        {
            TransBtn.Visibility = Visibility.Hidden;

            DataModel.thumbLeft = 75;

            // isPlay is 0 while counting and 1 while paused or stopped, as set by the handlers
            // below.
            DataModel.isPlay = 0;
            if (!Helper.Instance.GetAutoClose())
            {
                DataModel.isRecordBarVisible = true;
            }
            else
            {
                DataModel.isRecordBarVisible = false;
            }
            DataModel.isMarkVisible = false;

            DataModel.recordTime = defaultTime;

            DataModel.markList = new System.Collections.Generic.List<string>();
            DataModel.timeList = new System.Collections.Generic.List<int>();

            // Nothing in this class calls SetWindowClickThrough(false), so in auto-close mode the
            // window stays click-through for its lifetime.
            if (Helper.Instance.GetAutoClose())
            {
                RecordThumb.IsEnabled = false;
                SetWindowClickThrough(true);
            }
        }

        /// <summary>
        /// Always builds from defaultValue, so repeated calls never stack flags and false restores
        /// the exact baseline. From another thread the same work is queued with BeginInvoke, so the
        /// style may change after this method returns.
        /// </summary>
        private void SetWindowClickThrough(bool isThrough)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // Nonzero here because the constructor already forced creation with EnsureHandle.
                IntPtr handle = new WindowInteropHelper(this).Handle;
                if (isThrough)
                {
                    SetWindowLong(handle, GWL_EXSTYLE, defaultValue | WS_EX_TRANSPARENT);
                }
                else
                {
                    SetWindowLong(handle, GWL_EXSTYLE, defaultValue);
                }
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    IntPtr handle = new WindowInteropHelper(this).Handle;
                    if (isThrough)
                    {
                        SetWindowLong(handle, GWL_EXSTYLE, defaultValue | WS_EX_TRANSPARENT);
                    }
                    else
                    {
                        SetWindowLong(handle, GWL_EXSTYLE, defaultValue);
                    }
                }));
            }
        }

        public void ShowWindow()
        {
            InitUI();

            // Puts the bar flush with the bottom-right corner of the work area: a work area at 0
            // that is 1920 wide and a window 200 wide give Left = 0 + (1920 - 200) = 1720.
            this.Left = SystemParameters.WorkArea.Left + (SystemParameters.WorkArea.Width - (double)GetValue(WidthProperty));
            this.Top = SystemParameters.WorkArea.Top + (SystemParameters.WorkArea.Height - (double)GetValue(HeightProperty));
            this.Topmost = true;
            this.Show();
            this.Opacity = 1;
            this.Visibility = Visibility.Visible;
            m_parent.SetExcludeWindow();

            // Each showing restarts the counter from zero and in the running state.
            timeOffset = 0;
            isRecording = true;
            mRecordTimer.Start();
            mHideTimer.Start();

            DataCollector.Instance.RecBarIconShow();
        }

        /// <summary>
        /// Only makes the window visible and rearms auto-hide; the record timer, timeOffset and
        /// isRecording keep their current values.
        /// </summary>
        public void RestoreWindow()
        {
            mHideTimer.Start();
            Opacity = 1;
            Visibility = Visibility.Visible;
        }

        public void ActivateBar()
        {
            DataModel.isRecordBarVisible = true;
            mHideTimer.Start();
        }

        /// <summary>
        /// Toggles on isRecording; stopping mRecordTimer on pause is what keeps paused time out of
        /// timeOffset.
        /// </summary>
        private void recordControlBtn_Click(object sender, RoutedEventArgs e)
        {
            if (isRecording)
            {
                isRecording = false;
                DataModel.isPlay = 1;
                RecordingManager.Instance.PauseRecording();
                mRecordTimer.Stop();

                DataCollector.Instance.RecBarPauseRecording(true);
                Logger.Debug(TAG, "CtrlBtn,PauseRecording");
            }
            else
            {
                isRecording = true;
                DataModel.isPlay = 0;
                RecordingManager.Instance.ResumeRecording();
                mRecordTimer.Start();

                DataCollector.Instance.RecBarPauseRecording(false);
                Logger.Debug(TAG, "CtrlBtn,ResumeRecording");
            }
        }

        /// <summary>
        /// Same end sequence as a confirmed stop, but the dialog offers no cancel. The record timer
        /// is stopped before the modal dialog because DispatcherTimer ticks still fire inside its
        /// nested message loop and would re-enter this method.
        /// </summary>
        private void recordTimeoutEnd()
        {
            mRecordTimer.Stop();
            isRecording = false;
            DataModel.isPlay = 1;
            RecordingManager.Instance.PauseRecording();

            RecordTimeoutDialog recordTip = new RecordTimeoutDialog();
            recordTip.ShowDialog();

            DataCollector.Instance.RecBarStopClick();
            Logger.Debug(TAG, "EndBtn,PauseRecording");

            mHideTimer.Stop();
            RecordingManager.Instance.StopRecording();
            DataModel.recordTime = defaultTime;
            // The bar is made transparent, not hidden, and the owner window is shown in its place.
            Opacity = 0;
            m_parent.ShowWindow(true);

            // Dismiss codes used in this class: 1 for a confirmed or forced stop, 2 for cancel, 3
            // for the dialog's close button.
            DataCollector.Instance.RecBarStopDialogDismiss(1);
            DataCollector.Instance.RecBarStopRecording(timeOffset);

            Logger.Debug(TAG, "EndBtn,StopRecording");
        }

        /// <summary>
        /// Recording and counter are paused first so nothing advances while the confirmation dialog
        /// is open. On cancel, isRecording still holds the state from before the click, so only a
        /// running recording is resumed and a paused one stays paused.
        /// </summary>
        private void recordEndBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mRecordTimer.Stop();
                DataModel.isPlay = 1;
                RecordingManager.Instance.PauseRecording();
                DataCollector.Instance.RecBarStopClick();

                Logger.Debug(TAG, "EndBtn,PauseRecording");

                if (RecordEndConfirm())
                {
                    Logger.Debug(TAG, "EndBtn Trigger");

                    isRecording = false;
                    mHideTimer.Stop();
                    RecordingManager.Instance.StopRecording();
                    DataModel.recordTime = defaultTime;

                    Opacity = 0;
                    m_parent.ShowWindow(true);

                    DataCollector.Instance.RecBarStopDialogDismiss(1);
                    DataCollector.Instance.RecBarStopRecording(timeOffset);

                    Logger.Debug(TAG, "EndBtn,StopRecording");
                }
                else
                {
                    if (isRecording)
                    {
                        DataModel.isPlay = 0;
                        RecordingManager.Instance.ResumeRecording();
                        mRecordTimer.Start();
                    }

                    DataCollector.Instance.RecBarStopDialogDismiss(2);
                    Logger.Debug(TAG, "EndBtn,Cancel Stop");
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(TAG, ex.Message);
            }
        }

        /// <summary>
        /// Only clears the flag and stops through RecordingManager; timers, displayed time and
        /// window state are left unchanged.
        /// </summary>
        public void StopRecord()
        {
            isRecording = false;

            RecordingManager.Instance.StopRecording();
        }

        //录制计时
        private void RecordTimerHandler(object sender, EventArgs e)
        {
            timeOffset++;
            TimeSpan span = TimeSpan.FromSeconds(timeOffset);
            // For example, 3725 seconds formats as "01:02:05"; maxDuration keeps the value far
            // below the 24-hour wrap of hh.
            DataModel.recordTime = span.ToString(@"hh\:mm\:ss");

            if (timeOffset >= maxDuration)
            {
                // In auto-close mode the recording is stopped directly, with no dialog.
                if (Helper.Instance.GetAutoClose())
                {
                    DataCollector.Instance.RecBarStopClick();
                    RecordingManager.Instance.StopRecording();
                }
                else
                {
                    recordTimeoutEnd();
                }
            }
        }

        //自动隐藏计时
        private void HideTimerHandler(object sender, EventArgs e)
        {
            DataModel.isRecordBarVisible = false;
            mHideTimer.Stop();

            DataCollector.Instance.RecBarMenuStatus(false);
        }

        //标记
        private void markBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only opens the mark panel; the mark is stored when CompleteBtn_Click confirms it.
            if (!DataModel.isMarkVisible)
            {
                DataModel.isMarkVisible = true;
            }

            DataCollector.Instance.RecBarMarkClick();

            Logger.Debug(TAG, "markBtn_Click");
        }

        //翻译
        private void translateBtn_Click(object sender, RoutedEventArgs e)
        {
            AddinHostConfigUtil.LaunchAddinHost("");

            DataCollector.Instance.RecBarTranslationClick();

            Logger.Debug(TAG, "translateBtn_Click");
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
        }

        // 标记确定
        private void CompleteBtn_Click(object sender, RoutedEventArgs e)
        {
            // The timestamp is the counter value at confirmation, not at the moment the mark
            // button was pressed.
            DataModel.timeList.Add(timeOffset);

            // The list shows the typed text, or the placeholder label when nothing was typed, but
            // AddMark below always receives the raw text, which may be empty.
            if (MarkText.Text.Length != 0)
            {
                DataModel.markList.Add(MarkText.Text);
            }
            else
            {
                DataModel.markList.Add(MarkText.LabelText);
            }

            RecordingManager.Instance.AddMark(MarkText.Text);

            DataModel.isMarkVisible = false;
            // Clears the input and restores the default placeholder for the next mark.
            MarkText.Clear();
            MarkText.LabelText = StringResources.MarkDefaultText;

            DataCollector.Instance.RecBarMarkClick();

            Logger.Debug(TAG, "Mark CompleteBtn_Click");
        }

        //显示控制条
        private void IconBtn_Click(object sender, RoutedEventArgs e)
        {
            // In auto-close mode the bar can never be opened.
            if (Helper.Instance.GetAutoClose())
            {
                return;
            }

            DataModel.isRecordBarVisible = true;

            DataCollector.Instance.RecBarIconShow();
            DataCollector.Instance.RecBarMenuStatus(true);

            Logger.Debug(TAG, "IconBtn, Show Record Bar");
        }

        private bool ShowConfirmDialog()
        {
            RecordEndDialog recordEndDialog = new RecordEndDialog();

            Logger.Debug(TAG, "Show End Dialog");
            bool? result = recordEndDialog.ShowDialog();

            // The close button counts as cancel and is reported with code 3 before the dialog
            // result is read.
            if (recordEndDialog.IsPressedClose)
            {
                DataCollector.Instance.RecBarStopDialogDismiss(3);
                return false;
            }

            return result.Value;
        }

        private bool RecordEndConfirm()
        {
            DataCollector.Instance.RecBarStopDialogShow();

            return ShowConfirmDialog();
        }

        private void Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            isDrag = true;

            // Moves the window by the drag delta; isDrag makes the release that ends this drag not
            // count as a click.
            Left += e.HorizontalChange;
            Top += e.VerticalChange;
        }

        private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Helper.Instance.GetAutoClose())
            {
                return;
            }

            // A release without a preceding drag acts as a click that opens the bar; the flag is
            // cleared on every release.
            if (!isDrag)
            {
                DataModel.isRecordBarVisible = true;
            }

            isDrag = false;
        }

        private void Thumb_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Helper.Instance.GetAutoClose())
            {
                return;
            }

            // Space on the thumb opens the bar the same way a click does.
            if (e.Key == Key.Space)
            {
                if (!isDrag)
                {
                    DataModel.isRecordBarVisible = true;
                }

                isDrag = false;
            }
        }
    }
}
