/*
 * Provides the settings view where the user picks a screen, a microphone and a speaker and then
 * starts a recording. The constructor sets the mic and speaker toggles and then queues the rest of
 * the setup on the dispatcher: screen tiles, device lists, default volumes, device-change handlers
 * and the file-name error timer. Each screen tile carries a command that routes back to
 * ClickScreenItemButton, which keeps one tile selected and names it. Both start paths raise the
 * static EWindowStateChange with true, give the recording a new timestamp name, pause 200 ms and
 * hand the display and devices to RecordingManager. RecordingManager's completion is passed on
 * through the static ERecordFinished event, and all UI state goes through the single
 * ScreenSettingViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading.Tasks;
using Evritra.Voice.Addin.Utilities;
using BraveVel.Resource;
using BraveVel.Utilities;
using static BraveVel.Utilities.AudioUtil;
#pragma warning disable 0436

namespace BraveVel.Views
{
    /// <summary>
    /// ScreenSetting.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenSetting : UserControl
    {
        /// <summary>
        /// Tag passed to every Logger.Debug call in this view.
        /// </summary>
        private readonly string TAG = "SettingWindow";
        /// <summary>
        /// Starting value for micVolume and speakerVolume, set in InitUI's dispatched block.
        /// </summary>
        const int defaultVolume = 100;

        /// <summary>
        /// Delegate event container for window state switch
        /// </summary>
        /// <param name="hidden">set hidden or show</param>
        public delegate void WindowStateChange(bool hidden);
        /// <summary>
        /// Static, so subscribers hear every instance; both start paths raise it with true before
        /// recording begins.
        /// </summary>
        public static event WindowStateChange EWindowStateChange;

        public delegate void RecordFinished(RecordingProperty rp, int errNo, string errMsg);
        /// <summary>
        /// Raised from FinishHandler with the values RecordingManager reports when a recording
        /// ends.
        /// </summary>
        public static event RecordFinished ERecordFinished;

        /// <summary>
        /// The one view model behind all bindings; it is also assigned as DataContext in the
        /// constructor and on every Loaded.
        /// </summary>
        public ScreenSettingViewModel DataModel { get; set; }

        /// <summary>
        /// Animation counter that IntensityTimer_Tick cycles through 0 to 9.
        /// </summary>
        private int index;

        /// <summary>
        /// Stays true until the first Loaded, so that first load skips the screenshot refresh that
        /// InitUI's queued work already performs.
        /// </summary>
        private bool isInitial;

        /// <summary>
        /// Created inside InitUI's dispatched block, so it is null until that block runs; a 3 s
        /// one-shot hide for the file-name error message.
        /// </summary>
        DispatcherTimer fileNameTimer;
        DispatcherTimer intensityTimer;

        /// <summary>
        /// Constructor
        /// </summary>
        public ScreenSetting()
        {
            // Named elements such as ScreenList, FileNameErr and the combo boxes exist only after
            // this call.
            InitializeComponent();
            DataModel = new ScreenSettingViewModel();
            isInitial = true;
            InitUI();
            // Set after InitUI, so the view model already holds the synchronous toggle and brush
            // values when bindings attach.
            DataContext = DataModel;
        }

        /// <summary>
        /// Re-reads the brush resource so enabled labels pick up the current theme's selected
        /// colour; labels of disabled sources keep the brush they already have.
        /// </summary>
        public void HighContrastSwitch()
        {
            if (DataModel.isMicEnabled)
                DataModel.micFontColor = Application.Current.FindResource("Setting.Label.Selected.Foreground") as SolidColorBrush;
            if (DataModel.isSpeakerEnabled)
                DataModel.speakerFontColor = Application.Current.FindResource("Setting.Label.Selected.Foreground") as SolidColorBrush;
        }

        private void ScreenSetting_Loaded(object sender, RoutedEventArgs e)
        {
            // Every load gets a new default name; the format uses hyphens in the time part, so the
            // name has no colons.
            DataModel.recordFileName = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
            // recordFilePreName holds the last accepted name, which FileName_TextChanged restores
            // after an invalid edit.
            DataModel.recordFilePreName = DataModel.recordFileName;
            if (isInitial)
            {
                isInitial = false;
            }
            else//live event
            {
                // Later loads capture displays again through DisplayUtil instead of the Helper
                // snapshot used at start-up.
                UpdateScreenShot(false);
            }
            DataContext = DataModel;

        }

        private void ScreenSetting_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds screenShotList from Helper on first setup or from DisplayUtil afterwards.
        /// selectIndex is the 1-based position of the primary display; if several items report
        /// primary, the last one wins. Example: three displays with the primary at i = 1 give
        /// selectIndex 2, so the selected screen is list element 1 and the name is ScreenBaseName +
        /// "2".
        /// </summary>
        private void UpdateScreenShot(bool isInit)
        {
            try
            {
                int selectIndex = 0;
                List<DisplayUtil.DisplayItem> displayItems = null;
                // Clears the list first, so a refresh never appends duplicate tiles.
                DataModel.screenShotList.Clear();
                if (isInit)
                    displayItems = Helper.Instance.GetScreenShot();
                else
                    displayItems = DisplayUtil.GetDisplayItems();

                for (int i = 0; i < displayItems.Count; i++)
                {
                    ScreenShotViewModel vm = new ScreenShotViewModel();
                    // Fields are copied one by one into a new DisplayItem; StartRecordBtn_Click
                    // later passes this DisplayProperty to StartRecording.
                    vm.DisplayProperty = new DisplayUtil.DisplayItem();
                    vm.DisplayProperty.Name = displayItems[i].Name;
                    vm.DisplayProperty.ScreenShot = displayItems[i].ScreenShot;
                    vm.DisplayProperty.Tag = displayItems[i].Tag;
                    vm.DisplayProperty.IsPrimary = displayItems[i].IsPrimary;

                    vm.selected = displayItems[i].IsPrimary;
                    vm.screenShot = displayItems[i].ScreenShot;
                    if (vm.selected) selectIndex = i + 1;
                    // Zero-based, unlike selectIndex; ClickScreenItemButton also works with a
                    // zero-based index.
                    vm.screenIndex = i;
                    // The command can always execute and forwards its parameter unchanged.
                    vm.SwitchClickCommand = new DelegateCommand((param =>
                    {
                        ClickScreenItemButton(param);
                    }
                        ), param => true);
                    DataModel.screenShotList.Add(vm);
                }
                // Subtracting 1 turns the 1-based selectIndex back into a list position.
                DataModel.selectedScreen = DataModel.screenShotList.ElementAt(selectIndex - 1);
                DataModel.screenName = StringResources.ScreenBaseName + selectIndex.ToString();
                // Scrolls back to the first tile after every rebuild, whichever tile is selected.
                ScreenList.ScrollIntoView(DataModel.screenShotList[0]);
            }
            catch (Exception e)
            {
                // Any failure is only logged; the list keeps whatever tiles were added before the
                // exception.
                Logger.Debug(TAG, e.Message);
            }
        }

        /// <summary>
        /// Initialization of UI
        /// </summary>
        private void InitUI()
        {
            // Both sources start enabled with their option panels collapsed and labels in the
            // selected colour.
            DataModel.isMicEnabled = true;
            DataModel.isMicVisible = false;
            DataModel.micFontColor = Application.Current.FindResource("Setting.Label.Selected.Foreground") as SolidColorBrush;

            DataModel.isSpeakerEnabled = true;
            DataModel.isSpeakerVisible = false;
            // The speaker label reuses the brush instance just fetched for the mic.
            DataModel.speakerFontColor = DataModel.micFontColor;

            // BeginInvoke queues this block to run after the constructor returns, so screenshots,
            // device lists and fileNameTimer are filled in later than the toggle state above.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                DataModel.isFileNameError = false;

                UpdateScreenShot(true);

                //2.MicVolumeFactor
                DataModel.micVolumeFactor = new List<float>();
                DataModel.speakerVolumeFactor = new List<float>();
                // Each microphone gets a volume factor of 1.0, so the factor list and inputDevList
                // stay the same length at setup.
                int count = AudioUtil.Instance.GetMicrophoneItems().Count;
                for (int i = 0; i < count; i++)
                {
                    DataModel.micVolumeFactor.Add(1);
                    DataModel.inputDevList.Add(AudioUtil.Instance.GetMicrophoneItems()[i]);
                }
                // Preselects whatever AudioUtil currently holds, which may not be the first list
                // entry.
                DataModel.selectedInputDev = AudioUtil.Instance.SelectedMicrophone;

                //3.SpeakerVolumeFactor
                count = AudioUtil.Instance.GetSpeakerItems().Count;
                for (int i = 0; i < count; i++)
                {
                    DataModel.speakerVolumeFactor.Add(1);
                    DataModel.outputDevList.Add(AudioUtil.Instance.GetSpeakerItems()[i]);
                }
                DataModel.selectedOutputDev = AudioUtil.Instance.SelectedSpeaker;

                DataModel.speakerVolume = defaultVolume;
                DataModel.micVolume = defaultVolume;

                // From here on, device changes rebuild inputDevList and outputDevList through the
                // two handlers below.
                AudioUtil.Instance.SetDeviceChangedHandler(MMicrophoneItemsChangedHandler, MSpeakerItemsChangedHandler);

                //fileName err timer
                fileNameTimer = new DispatcherTimer();
                // The error message hides 3 s after the last invalid edit, because
                // FileName_TextChanged restarts the timer on each one.
                fileNameTimer.Interval = TimeSpan.FromSeconds(3);
                fileNameTimer.Tick += FileNameTimer_Tick;
            }));
        }

        private void FileNameTimer_Tick(object sender, EventArgs e)
        {
            // Hides the file-name error message again.
            DataModel.isFileNameError = false;
        }

        private void IntensityTimerStart()
        {
            intensityTimer = new DispatcherTimer();
            intensityTimer.Interval = TimeSpan.FromMilliseconds(120);
            intensityTimer.Tick += IntensityTimer_Tick;
        }
        /// <summary>
        /// Index runs 1…9 and then 0; the speaker meter mirrors it as 10 - index. Example: index 3
        /// gives mic 3 and speaker 7, and index 0 gives mic 0 and speaker 10.
        /// </summary>
        private void IntensityTimer_Tick(object sender, EventArgs e)
        {
            index++;
            index = index % 10;
            DataModel.micSoundIndex = index;
            DataModel.speakerSoundIndex = 10 - index;
        }

        /// <summary>
        /// The null-conditional Stop tolerates a timer that was never created; both meters are
        /// reset to 0.
        /// </summary>
        private void IntensityTimerStop()
        {
            intensityTimer?.Stop();
            DataModel.micSoundIndex = 0;
            DataModel.speakerSoundIndex = 0;
        }

        /// <summary>
        /// Clears the list and selection first, so a null newItems leaves no speakers and no
        /// selection. The selection is set only after the items are added, so it refers to an item
        /// in the new list.
        /// </summary>
        private void MSpeakerItemsChangedHandler(List<AudioItem> newItems, AudioItem newSelected)
        {
            DataModel.outputDevList.Clear();
            DataModel.selectedOutputDev = null;
            if (newItems == null) return;
            for (int i = 0; i < newItems.Count; i++)
            {
                DataModel.outputDevList.Add(newItems[i]);
            }
            DataModel.selectedOutputDev = newSelected;
            Logger.Debug(TAG, $"Speaker Device Changed");
        }

        /// <summary>
        /// Same rebuild as the speaker handler, applied to the input devices.
        /// </summary>
        private void MMicrophoneItemsChangedHandler(List<AudioItem> newItems, AudioItem newSelected)
        {
            DataModel.inputDevList.Clear();
            DataModel.selectedInputDev = null;
            if (newItems == null) return;
            for (int i = 0; i < newItems.Count; i++)
            {
                DataModel.inputDevList.Add(newItems[i]);
            }
            DataModel.selectedInputDev = newSelected;
            Logger.Debug(TAG, $"Microphone Device Changed");
        }

        /// <summary>
        /// The parameter is unboxed as an int, so any other type throws here. Every tile is
        /// deselected before one is selected, which keeps exactly one marked. The name is 1-based:
        /// index 0 gives ScreenBaseName + "1", which is also reported to DataCollector.
        /// </summary>
        private void ClickScreenItemButton(object param)
        {
            var index = (int)param;
            for (int i = 0; i < DataModel.screenShotList.Count; i++)
            {
                DataModel.screenShotList[i].selected = false;
            }
            DataModel.screenShotList[index].selected = true;
            DataModel.selectedScreen = DataModel.screenShotList[index];
            DataModel.screenName = StringResources.ScreenBaseName + (index + 1).ToString();
            DataCollector.Instance.CreatePageScreenClick(DataModel.screenName);
        }

        private void CloseNotify()
        {
            DataModel.IsNotificationVisible = false;
        }

        /// <summary>
        /// Disabling also collapses the mic option panel, while enabling leaves it collapsed; the
        /// new state is reported after either branch.
        /// </summary>
        private void MicEnableBtn_Click(object sender, RoutedEventArgs e)
        {
            if (DataModel.isMicEnabled)
            {
                DataModel.isMicVisible = false;
                DataModel.isMicEnabled = false;
                DataModel.micFontColor = Application.Current.FindResource("Setting.Label.Foreground") as SolidColorBrush;
            }
            else
            {
                DataModel.isMicEnabled = true;
                DataModel.micFontColor = Application.Current.FindResource("Setting.Label.Selected.Foreground") as SolidColorBrush;
            }
            DataCollector.Instance.CreatePageMicClick(DataModel.isMicEnabled);
        }

        private void InputDeviceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Writes the view model's choice back to AudioUtil, including null if a device change
            // has just cleared the selection.
            AudioUtil.Instance.SelectedMicrophone = DataModel.selectedInputDev;
        }

        private void OutputDeviceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AudioUtil.Instance.SelectedSpeaker = DataModel.selectedOutputDev;
        }

        /// <summary>
        /// Mirrors MicEnableBtn_Click for the speaker.
        /// </summary>
        private void SpeakerEnableBtn_Click(object sender, RoutedEventArgs e)
        {
            if (DataModel.isSpeakerEnabled)
            {
                DataModel.isSpeakerVisible = false;
                DataModel.isSpeakerEnabled = false;
                DataModel.speakerFontColor = Application.Current.FindResource("Setting.Label.Foreground") as SolidColorBrush;
            }
            else
            {
                DataModel.isSpeakerEnabled = true;
                DataModel.speakerFontColor = Application.Current.FindResource("Setting.Label.Selected.Foreground") as SolidColorBrush;
            }
            DataCollector.Instance.CreatePageSpeakerClick(DataModel.isSpeakerEnabled);
        }

        private void CaptureArea_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Public start path that ignores the enable toggles and the tile selection. It records the
        /// primary display with AudioUtil's current devices, and passes an empty DisplayItem if no
        /// display reports primary.
        /// </summary>
        public void StartRecordAuto(object sender, RoutedEventArgs e)
        {
            EWindowStateChange(true);
            DataModel.recordFileName = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
            DataModel.recordFilePreName = DataModel.recordFileName;
            // Blocks the calling thread for 200 ms between raising the window event and capturing
            // displays.
            Task.Delay(TimeSpan.FromMilliseconds(200)).Wait();
            DisplayUtil.DisplayItem primaryScreenShot = new DisplayUtil.DisplayItem();

            foreach (var displayItem in DisplayUtil.GetDisplayItems())
            {
                if (displayItem.IsPrimary == true)
                {
                    primaryScreenShot.Name = displayItem.Name;
                    primaryScreenShot.ScreenShot = displayItem.ScreenShot;
                    primaryScreenShot.Tag = displayItem.Tag;
                    primaryScreenShot.IsPrimary = true;
                    primaryScreenShot.ScreenShot = displayItem.ScreenShot;
                }
            }

            Logger.Debug(TAG, "StartRecording:" + DataModel.recordFileName);
            RecordingManager.Instance.StartRecording(DataModel.recordFileName, primaryScreenShot, AudioUtil.Instance.SelectedMicrophone, AudioUtil.Instance.SelectedSpeaker, FinishHandler);
        }

        /// <summary>
        /// A disabled source is passed as null. An enabled one has its Volume set to 1 before
        /// recording, and stays null if nothing is selected in its list.
        /// </summary>
        private void StartRecordBtn_Click(object sender, RoutedEventArgs e)
        {
            EWindowStateChange(true);
            AudioItem micItem = null;
            AudioItem speakerItem = null;
            if (DataModel.isMicEnabled)
            {
                micItem = DataModel.selectedInputDev;
                if (micItem != null)
                {
                    micItem.Volume = 1;
                }
            }
            if (DataModel.isSpeakerEnabled)
            {
                speakerItem = DataModel.selectedOutputDev;
                if (speakerItem != null)
                {
                    speakerItem.Volume = 1;
                }
            }

            DataModel.recordFileName = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
            DataModel.recordFilePreName = DataModel.recordFileName;
            // The same blocking 200 ms pause as in StartRecordAuto, here after the name is
            // stamped.
            Task.Delay(TimeSpan.FromMilliseconds(200)).Wait();

            Logger.Debug(TAG, "StartRecording:" + DataModel.recordFileName);
            // Expects ScreenList to have a selected ScreenShotViewModel; its copied
            // DisplayProperty is what gets recorded.
            RecordingManager.Instance.StartRecording(DataModel.recordFileName, ((ScreenShotViewModel)ScreenList.SelectedItem).DisplayProperty, micItem, speakerItem, FinishHandler);
            DataCollector.Instance.CreatePageStartRecClick(DataModel.recordFileName, DataModel.isSpeakerEnabled, DataModel.isMicEnabled, DataModel.screenName);
        }

        /// <summary>
        /// Passed to StartRecording as the completion callback; it logs the message and relays all
        /// three values to ERecordFinished subscribers.
        /// </summary>
        private void FinishHandler(RecordingProperty rp, int errorNo, string errorMsg)
        {
            Logger.Debug(TAG, "Record FinishHandler :" + errorMsg);
            ERecordFinished(rp, errorNo, errorMsg);
        }

        private void MAudioUtil_VolumeMeterChanged(int mic, int speaker)
        {
            // Copies meter readings straight into the view model indices that the intensity
            // animation also drives.
            DataModel.micSoundIndex = mic;
            DataModel.speakerSoundIndex = speaker;
        }

        //mic Volume Factor Adjust
        private void micVolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = sender as Slider;
            // Slider value divided by 100, so 50 gives a factor of 0.5; only the first entry of
            // the list is updated.
            DataModel.micVolumeFactor[0] = (float)(slider.Value / 100);
        }

        //speaker Volume Factor Adjust
        private void speakerVolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = sender as Slider;
            DataModel.speakerVolumeFactor[0] = (float)(slider.Value / 100);
        }

        /// <summary>
        /// Validates each edit against FileUtil.MaxTitleLength and Helper's illegal-character
        /// check. A failure shows the matching message, restarts the 3 s hide timer, restores the
        /// last accepted name and moves the caret back one place.
        /// </summary>
        private void FileName_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)e.OriginalSource;
            int offset = textBox.CaretIndex;
            if (textBox.Text.Length > FileUtil.MaxTitleLength)
            {
                FileNameErr.Content = StringResources.Notification_MeetingNameCheck_TooLong;
                DataModel.isFileNameError = true;
                fileNameTimer.Stop();
                fileNameTimer.Start();
                DataModel.recordFileName = DataModel.recordFilePreName;
                textBox.CaretIndex = offset - 1;
            }
            else if (Helper.Instance.IfExistIllegalChar(textBox.Text))
            {
                FileNameErr.Content = StringResources.FileNameInvalidLetter;
                DataModel.isFileNameError = true;
                fileNameTimer.Stop();
                fileNameTimer.Start();
                DataModel.recordFileName = DataModel.recordFilePreName;
                textBox.CaretIndex = offset - 1;
            }
            // After a valid edit this makes the current text the new fallback; after an invalid
            // one it re-stores the restored name.
            DataModel.recordFilePreName = DataModel.recordFileName;
        }
        /// <summary>
        /// EM_Placement values other than BottomRightScreen and Coord fall back to CenterOwner.
        /// Pressing the close button returns false whatever ShowDialog reported; otherwise the
        /// nullable result is cast to bool.
        /// </summary>
        private bool ShowDialog(ChangeViewEventArgs args)
        {
            var placement = Placement.CenterOwner;
            if (args.Placement == EM_Placement.BottomRightScreen)
            {
                placement = Placement.BottomRightScreen;
            }
            else if (args.Placement == EM_Placement.Coord)
            {
                placement = Placement.Coord;
            }
            CustomMessageDialog dialog = new CustomMessageDialog(new MessageDialogInfo
            {
                Title = args.Title,
                MessageDialogType = args.MessageDialogType,
                OwnerView = args.Owner,
                MainMessage = args.MainMessage,
                Subtopic = args.SubMessage,
                ShowAnyMoreCheck = args.ShowCheckOption,
                Data = args.Data,
                YesBtn_Text = args.YesBtn_Text,
                NoBtn_Text = args.NoBtn_Text,
                Placement = placement,
                CoordRect = args.Coord
            });
            bool? result = dialog.ShowDialog();
            if (dialog.IsPressedClose)
            {
                return false;
            }
            return (bool)result;
        }

        private void MicToggleBtn_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the mic option panel without touching the enabled state.
            if (DataModel.isMicVisible)
                DataModel.isMicVisible = false;
            else
                DataModel.isMicVisible = true;
        }

        private void SpeakerToggleBtn_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the speaker option panel without touching the enabled state.
            if (DataModel.isSpeakerVisible)
                DataModel.isSpeakerVisible = false;
            else
                DataModel.isSpeakerVisible = true;
        }

        /// <summary>
        /// Space opens the drop-down and Return closes it. Marking the key handled stops the
        /// ComboBox from also acting on it.
        /// </summary>
        private void DeviceComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox == null) return;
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
