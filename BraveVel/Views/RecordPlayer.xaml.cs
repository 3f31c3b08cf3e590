/*
 * Plays the video of one history entry and shows its subtitle panel, whose visible state lives in
 * flags on a HistoryEditViewModel that is bound as DataContext. LoadFile stops the previous
 * playback and points the media element at the entry's video. It fills the model and registers
 * StatusChangedHandler with HistoryManager, so later status changes for the shown entry flow
 * through RefreshSubTitleUI into those flags. A 500 ms timer copies the media position into the
 * timeline slider, and each slider change selects the subtitle line that starts before that
 * position. The translate and re-create buttons raise static events whose handlers open a
 * CustomDialog; a confirmed choice starts translation or transcription through HistoryManager, and
 * a failure opens a retry/cancel dialog. Title edits are checked on every keystroke and applied
 * through ConfirmTitle when focus leaves or the main window confirms.
 */
using BraveVel.Resource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace BraveVel.Views
{
    /// <summary>
    /// RecordPlayer.xaml 的交互逻辑
    /// </summary>
    public partial class RecordPlayer : UserControl
    {
        static readonly string TAG = "RecordPlayer";
        /// <summary>
        /// Raised by TranslateBtn_Click and ReworkBtn_Click. Being static, each constructed
        /// instance adds its handler to the type rather than to itself.
        /// </summary>
        public static event ShowTranslateDialogEvent EShowTranslateDialogEvent;
        public static event ShowSubTitleDialogEvent EShowSubTitleDialogEvent;
        /// <summary>
        /// Ticks every 500 ms while playing to copy the media position into timelineSlider. It is
        /// started and stopped together with play, pause, stop and end of media.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Filled in MediaOpened, and zero when the media reports no time span; forwardBtn_Click
        /// clamps its seeks to this value.
        /// </summary>
        private TimeSpan duration;
        /// <summary>
        /// The entry currently shown. StatusChangedHandler compares by reference against it, so
        /// notifications for other entries are dropped.
        /// </summary>
        private HistoryProperty selectedHistoryItem;
        /// <summary>
        /// Floor for a computed progress percentage, so a running bar shows some fill: an upload at
        /// 1% or a transcription at 0% both display as 3.
        /// </summary>
        private int progressMin = 3;
        private HistoryEditViewModel DataModel;
        /// <summary>
        /// True between DragStarted and DragCompleted. While it is set, timer_Tick leaves the
        /// slider alone and ValueChanged seeks the media to the thumb.
        /// </summary>
        private bool userIsDraggingSlider;
        /// <summary>
        /// Local play state that playBtn_Click toggles on; DataModel.isPlay carries the same state
        /// as 1 or 0 for the bindings.
        /// </summary>
        private bool isPlaying;
        /// <summary>
        /// Index that the Space/Up/Down handling in ComboBox_PreviewKeyDown tracks inside an open
        /// list; -1 means nothing has been tracked yet.
        /// </summary>
        private int key = -1;
        /// <summary>
        /// Both lists hold the same four languages. The source list starts with Chinese and feeds
        /// transcription; the target list starts with English and feeds translation.
        /// </summary>
        private List<LanguageInfo> sourceLanguage = new List<LanguageInfo>();
        private List<LanguageInfo> targetLanguage = new List<LanguageInfo>();
        public RecordPlayer()
        {
            InitializeComponent();
            DataModel = new HistoryEditViewModel();

            // Lets a press-and-drag anywhere on the slider grab the thumb, not only a drag that
            // starts on the thumb itself.
            slider_Handler();

            // Half a second gives two position updates per second on the slider and time text
            // during playback.
            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Tick += timer_Tick;

            // Only MediaOpened and MediaEnded change state; the failure and buffering handlers
            // just log.
            mediaElement.MediaFailed += MediaElement_MediaFailed;
            mediaElement.BufferingStarted += MediaElement_BufferingStarted;
            mediaElement.BufferingEnded += MediaElement_BufferingEnded;
            mediaElement.MediaOpened += MediaElement_MediaOpened;
            mediaElement.MediaEnded += MediaElement_MediaEnded;
            mediaElement.Volume = 1.0;

            // Must run before ElementAt(0): both lists start empty and ElementAt throws on an
            // empty sequence.
            LanguageComboxInit();
            LanguageComboBox.ItemsSource = sourceLanguage;
            LanguageComboBox.SelectedItem = sourceLanguage.ElementAt(0);
            // Each instance handles the static dialog events by opening its own CustomDialog on
            // the UI thread.
            EShowTranslateDialogEvent += RecordPlayer_EShowTranslateDialogEvent;
            EShowSubTitleDialogEvent += RecordPlayer_EShowSubTitleDialogEvent;
            // A title confirmed elsewhere in the main window runs the same rename path as losing
            // focus on the title box.
            MainWindow.ETitleChangedConfirmed += ConfirmTitle;
            // The media element keeps its file open, so it lets go before an entry's folder is
            // deleted.
            HistoryItemViewModel.EHistoryItemDelete += () => mediaElement.Source = null;

            // Set last, so the bindings attach to a model whose language lists and handlers are
            // already in place.
            this.DataContext = DataModel;
        }

        /// <summary>
        /// Handles the retry or cancel choice from the network error dialog for the entry that
        /// failed, even if another entry is selected by the time the user answers.
        /// </summary>
        private void NetworkErrorToast_ENetworkErrorEvent(HistoryProperty item, bool retry)
        {
            //User Retry
            if (retry)
            {
                // A failed translation keeps the existing subtitles, shows the translating notice
                // and retries. Every other failure routed here (transcribe, check, audio or
                // upload) only clears the error flag, so the progress bar state that
                // RefreshSubTitleUI set stays until new status arrives.
                if (item.TranscriptionItem.Status == TranscribeStatus.TranslateFailed)
                {
                    Logger.Debug(TAG, "TranslateFailed,retry");
                    DataModel.hasSubTitle = true;
                    DataModel.canOperate = true;
                    DataModel.hasProgressBar = false;
                    DataModel.createSubTitle = false;
                    DataModel.IsTransNotificationVisible = true;
                    DataModel.IsNetworkError = false;
                    HistoryManager.Instance.RetryTranslate(item);
                }
                else
                {
                    Logger.Debug(TAG, "TranscribeFailed,retry");
                    DataModel.IsNetworkError = false;
                    HistoryManager.Instance.RetryTranscribe(item);                 
                }
               
            }
            //User Cancel
            else
            {
                // Cancelling a failed translation returns the panel to a finished subtitle view
                // with operations enabled.
                if (item.TranscriptionItem.Status == TranscribeStatus.TranslateFailed)
                {
                    Logger.Debug(TAG, "TranslateFailed,cancel");
                    DataModel.hasSubTitle = true;
                    DataModel.canOperate = true;
                    DataModel.hasProgressBar = false;
                    DataModel.createSubTitle = false;
                    DataModel.IsTransNotificationVisible = false;
                    DataModel.IsNetworkError = false;
                    DataModel.isProgressUnknown = false;
                    HistoryManager.Instance.CancelTranslate(item);
                }
                else
                {
                    // Cancelling a failed transcription returns the panel to the same
                    // create-subtitle state that LoadFile shows for NoTranscription.
                    Logger.Debug(TAG, "TranscribeFailed,cancel");
                    DataModel.hasProgressBar = false;
                    DataModel.createSubTitle = true;
                    DataModel.hasSubTitle = false;
                    DataModel.canOperate = false;
                    DataModel.IsTransNotificationVisible = false;
                    DataModel.IsNetworkError = false;
                    HistoryManager.Instance.CancelTranscribe(item);
                }
            }
        }


        private void MediaElement_BufferingEnded(object sender,RoutedEventArgs e)
        {
            Logger.Debug(TAG,"MediaElement_BufferingEnded");
        }

        private void MediaElement_BufferingStarted(object sender, RoutedEventArgs e)
        {
            Logger.Debug(TAG, "MediaElement_BufferingStarted");
        }

        /// <summary>
        /// Name is the text shown in the pickers and passed to DataCollector. Id is the value
        /// handed to HistoryManager as the language.
        /// </summary>
        private void LanguageComboxInit()
        {
            sourceLanguage.Add(new LanguageInfo { Name =StringResources.LanguageChineseInChinese, Id = StringResources.LanguageChineseInEnglish });
            sourceLanguage.Add(new LanguageInfo { Name = StringResources.LanguageEnglishInChinese, Id = StringResources.LanguageEnglishInEnglish });
            sourceLanguage.Add(new LanguageInfo { Name = StringResources.LanguageJapaneseInChinese, Id = StringResources.LanguageJapaneseInEnglish });
            sourceLanguage.Add(new LanguageInfo { Name = StringResources.LanguageKoreanInChinese, Id = StringResources.LanguageKoreanInEnglish });
            targetLanguage.Add(new LanguageInfo { Name = StringResources.LanguageEnglishInChinese, Id = StringResources.LanguageEnglishInEnglish });
            targetLanguage.Add(new LanguageInfo { Name = StringResources.LanguageChineseInChinese, Id = StringResources.LanguageChineseInEnglish });
            targetLanguage.Add(new LanguageInfo { Name = StringResources.LanguageJapaneseInChinese, Id = StringResources.LanguageJapaneseInEnglish });
            targetLanguage.Add(new LanguageInfo { Name = StringResources.LanguageKoreanInChinese, Id = StringResources.LanguageKoreanInEnglish });
        }

        /// <summary>
        /// Records that the dialog was shown. It then builds the request inside a synchronous
        /// Invoke, so the modal dialog is answered before this returns. It returns true whatever
        /// the user chose.
        /// </summary>
        private bool RecordPlayer_EShowSubTitleDialogEvent()
        {
            DataCollector.Instance.HistoryRebuildTranscriptionDialogShow();
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Empty title and message with IsShowMessage false leave only the language picker.
                // YesBtn_Text is the value that ShowMessageDialog matches to start transcription.
                ChangeViewEventArgs message = new ChangeViewEventArgs
                {
                    Title = "",
                    MainMessage = "",
                    Sender = this,
                    FromView = ViewType.TranscribeMain,
                    ToView = ViewType.CustomDialog,
                    Owner = ViewType.TranscribeMain,
                    YesBtn_Text = StringResources.BtnCreateSubTitle,
                    LanguageTip = StringResources.SubTitle_SourceLanguage,
                    LanguageList = sourceLanguage,
                    IsShowMessage = false,
                    Name=StringResources.Window_Create_Subtitle
                };

                ShowMessageDialog(message);
            }));
			
            return true;
        }

        /// <summary>
        /// Same flow as the subtitle dialog, but with the target language list and an explanatory
        /// message shown.
        /// </summary>
        private bool RecordPlayer_EShowTranslateDialogEvent()
        {
            DataCollector.Instance.HistoryTranslationDialogShow();
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // ShowMessageDialog matches BtnTranslate in YesBtn_Text to start a translation
                // when this dialog is confirmed.
                ChangeViewEventArgs message = new ChangeViewEventArgs
                {
                    Title = StringResources.TranslateTip,
                    MainMessage = StringResources.TranslateTipFree,
                    Sender = this,
                    FromView = ViewType.TranscribeMain,
                    ToView = ViewType.CustomDialog,
                    Owner = ViewType.TranscribeMain,
                    YesBtn_Text = StringResources.BtnTranslate,
                    LanguageTip = StringResources.TranslatorConfig_TargetLanguage,
                    LanguageList = targetLanguage,
                    IsShowMessage = true,
                    Name = StringResources.SubTitle_Translate
                };

                ShowMessageDialog(message);
            }));
            return true;
        }

        /// <summary>
        /// Maps the transcription status of an entry onto the panel flags (progress bar, create
        /// button, subtitle list, operations, notifications). isLoad suppresses the network error
        /// dialog. Statuses not listed here, such as NoTranscription, leave the flags unchanged.
        /// </summary>
        private void RefreshSubTitleUI(HistoryProperty item, bool isLoad)
        {
            // The audio preparation stages have no measurable progress, so the bar is
            // indeterminate and the tip shows the audio message.
            if (item.TranscriptionItem.Status == TranscribeStatus.ReadyTranscribing
                ||item.TranscriptionItem.Status == TranscribeStatus.GettingAudio
                ||item.TranscriptionItem.Status == TranscribeStatus.GetAudioFinished)
            {
                DataModel.hasProgressBar = true;
                DataModel.createSubTitle = false;
                DataModel.hasSubTitle = false;
                DataModel.canOperate = false;
                DataModel.isProgressUnknown = true;
                DataModel.IsTransNotificationVisible = false;
                DataModel.IsNetworkError = false;
                DataModel.progressTipColor = Application.Current.FindResource("Text.Foreground.White") as SolidColorBrush;
                DataModel.progressTips = StringResources.SubtitleAudioAbstract;
            }
            else if (item.TranscriptionItem.Status == TranscribeStatus.UploadingAudio
                || item.TranscriptionItem.Status == TranscribeStatus.UploadFinished)
            {
                DataModel.hasProgressBar = true;
                DataModel.createSubTitle = false;
                DataModel.hasSubTitle = false;
                DataModel.canOperate = false;
                DataModel.isProgressUnknown = false;
                DataModel.IsTransNotificationVisible = false;
                DataModel.IsNetworkError = false;
                // The upload percentage is floored to progressMin, so 1 shows as "…: 3%" and 45 as
                // "…: 45%".
                if (item.TranscriptionItem.ProgressUpload < progressMin)
                {
                    DataModel.progressValue = progressMin;
                }
                else
                {
                    DataModel.progressValue = item.TranscriptionItem.ProgressUpload;
                }
                
                DataModel.progressTipColor = Application.Current.FindResource("Text.Foreground.White") as SolidColorBrush;
                DataModel.progressTips = StringResources.SubtitleFileUploading + ": "+DataModel.progressValue+"%";
            }
            else if (item.TranscriptionItem.Status == TranscribeStatus.Transcribing)
            {
                DataModel.isProgressUnknown = false;
                DataModel.hasProgressBar = true;
                DataModel.createSubTitle = false;
                DataModel.hasSubTitle = false;
                DataModel.canOperate = false;
                DataModel.IsTransNotificationVisible = false;
                DataModel.IsNetworkError = false;

                DataModel.progressTipColor = Application.Current.FindResource("Text.Foreground.White") as SolidColorBrush;

                //Avoid Zeron division
                if (item.TranscriptionItem.TotalSecondTranscribe == 0)
                {
                    DataModel.progressValue = 0;
                    DataModel.progressTips = StringResources.SubtitleCreating + "--" + StringResources.SubtitleTime;
                }
                else
                {
                    // Integer percent of seconds already processed: total 600 and left 450 give
                    // 150*100/600 = 25. Total 600 and left 595 give 0, which the floor then raises
                    // to 3.
                    DataModel.progressValue = ((item.TranscriptionItem.TotalSecondTranscribe - item.TranscriptionItem.LeftSecondTranscribe) * 100) / item.TranscriptionItem.TotalSecondTranscribe;
                    if (DataModel.progressValue < progressMin)
                    {
                        DataModel.progressValue = progressMin;
                    }
                    Logger.Debug(TAG, "TotalSecond:" + item.TranscriptionItem.TotalSecondTranscribe
                   + " LeftSecond:" + item.TranscriptionItem.Status.ToString());
                    // Rounds the remaining time to whole minutes, with at least 1. Left 150 gives
                    // 2 min 30 s, which stays 2; left 151 gives 3; left 20 gives 0 minutes, which
                    // is bumped to 1.
                    int remainSeconds = item.TranscriptionItem.LeftSecondTranscribe % 60;
                    int leftMinutes = item.TranscriptionItem.LeftSecondTranscribe / 60;

                    if (remainSeconds > 30 || leftMinutes == 0)
                    {
                        leftMinutes++;
                    }

                    DataModel.progressTips = StringResources.SubtitleCreating + leftMinutes.ToString() + StringResources.SubtitleTime;
                }


            }
            else if (item.TranscriptionItem.Status == TranscribeStatus.TranscribeFinished)
            {
                // Replacing the bound subtitle list has to happen on the UI thread. The
                // synchronous Invoke finishes the swap before HistoryFinishTranscribe is recorded.
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    Logger.Debug(TAG, "TranscribeFinished");
                    //Clear last transcribe result
                    DataModel.TranslateItems.Clear();
                    // Clear above empties the collection held before, then GetSubTitle builds a
                    // fresh one from the entry.
                    DataModel.TranslateItems = DataModel.GetSubTitle(item);
                    DataModel.hasSubTitle = true;
                    DataModel.canOperate = true;
                    DataModel.hasProgressBar = false;
                    DataModel.createSubTitle = false;
                    DataModel.IsTransNotificationVisible = false;
                    DataModel.IsNetworkError = false;
                    DataModel.isProgressUnknown = false;
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Logger.Debug(TAG, "TranscribeFinished");
                        //Clear last transcribe result
                        DataModel.TranslateItems.Clear();
                        DataModel.TranslateItems = DataModel.GetSubTitle(item);
                        DataModel.hasSubTitle = true;
                        DataModel.canOperate = true;
                        DataModel.hasProgressBar = false;
                        DataModel.createSubTitle = false;
                        DataModel.IsTransNotificationVisible = false;
                        DataModel.IsNetworkError = false;
                        DataModel.isProgressUnknown = false;
                    }));
                }
                DataCollector.Instance.HistoryFinishTranscribe();
            }
            else if (item.TranscriptionItem.Status == TranscribeStatus.Translating)
            {
                // Subtitles stay visible during translation, but operations are disabled until a
                // finished or failed status arrives.
                Logger.Debug(TAG, "Translating");
                DataModel.hasSubTitle = true;
                DataModel.canOperate = false;
                DataModel.hasProgressBar = false;
                DataModel.createSubTitle = false;
                DataModel.IsTransNotificationVisible = true;
                DataModel.IsNetworkError = false;
            }
            else if (item.TranscriptionItem.Status == TranscribeStatus.TranslateFinished)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    // Reloads the lines from the entry once translation has finished, with the
                    // same thread handling as TranscribeFinished.
                    DataModel.TranslateItems = DataModel.GetSubTitle(item);
                    DataModel.hasSubTitle = true;
                    DataModel.canOperate = true;
                    DataModel.hasProgressBar = false;
                    DataModel.createSubTitle = false;
                    DataModel.IsTransNotificationVisible = false;
                    DataModel.IsNetworkError = false;
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        DataModel.TranslateItems = DataModel.GetSubTitle(item);
                        DataModel.hasSubTitle = true;
                        DataModel.canOperate = true;
                        DataModel.hasProgressBar = false;
                        DataModel.createSubTitle = false;
                        DataModel.IsTransNotificationVisible = false;
                        DataModel.IsNetworkError = false;
                    }));
                }
                Logger.Debug(TAG, "TranslateFinished");
                DataCollector.Instance.HistoryFinishTranslate(true);
            }
            else if (item.TranscriptionItem.Status == TranscribeStatus.TranslateFailed)
            {
                // Only the notification and error flags change, so the subtitle view from before
                // the translation stays in place. The failure is recorded whether or not the
                // dialog is shown.
                Logger.Debug(TAG, "TranslateFailed");
                DataModel.IsTransNotificationVisible = false;
                DataModel.IsNetworkError = true;
                if (!isLoad)
                {
                    ShowNetworkErrDialog(item);
                }
                DataCollector.Instance.HistoryFinishTranslate(false);
            }
            else if (item.TranscriptionItem.Status == TranscribeStatus.TranscribeFailed
                ||item.TranscriptionItem.Status==TranscribeStatus.TranscribeCheckFailed)
            {
                // A failed transcription keeps the bar at the progress it had reached, computed
                // the same way as in Transcribing, and raises the network error state.
                DataModel.hasProgressBar = true;
                DataModel.createSubTitle = false;
                DataModel.hasSubTitle = false;
                DataModel.canOperate = false;
                DataModel.IsTransNotificationVisible = false;
                DataModel.isProgressUnknown = false;

                DataModel.progressTipColor = Application.Current.FindResource("Text.Foreground.White") as SolidColorBrush;

                //Avoid Zeron division
                if (item.TranscriptionItem.TotalSecondTranscribe == 0)
                {
                    DataModel.progressValue = 0;
                    DataModel.progressTips = StringResources.SubtitleCreating + "--" + StringResources.SubtitleTime;
                }
                else
                {
                    DataModel.progressValue = ((item.TranscriptionItem.TotalSecondTranscribe - item.TranscriptionItem.LeftSecondTranscribe) * 100) / item.TranscriptionItem.TotalSecondTranscribe;
                    if (DataModel.progressValue < progressMin)
                    {
                        DataModel.progressValue = progressMin;
                    }
                    Logger.Debug(TAG, "TotalSecond:" + item.TranscriptionItem.TotalSecondTranscribe
                   + " LeftSecond:" + item.TranscriptionItem.Status.ToString());
                    int remainSeconds = item.TranscriptionItem.LeftSecondTranscribe % 60;
                    int leftMinutes = item.TranscriptionItem.LeftSecondTranscribe / 60;

                    if (remainSeconds > 30 || leftMinutes == 0)
                    {
                        leftMinutes++;
                    }

                    DataModel.progressTips = StringResources.SubtitleCreating + leftMinutes.ToString() + StringResources.SubtitleTime;
                }
                DataModel.IsNetworkError = true;
                if (!isLoad)
                {
                    ShowNetworkErrDialog(item);
                }
                Logger.Debug(TAG, "SubtitleCreateFail");
            }
            else if (item.TranscriptionItem.Status== TranscribeStatus.GetAudioFailed)
            {
                // A failed audio step keeps the audio message on a determinate bar and raises the
                // network error state.
                DataModel.hasProgressBar = true;
                DataModel.createSubTitle = false;
                DataModel.hasSubTitle = false;
                DataModel.canOperate = false;
                DataModel.IsTransNotificationVisible = false;
                DataModel.isProgressUnknown = false;

                DataModel.progressTipColor = Application.Current.FindResource("Text.Foreground.White") as SolidColorBrush;
                DataModel.progressTips = StringResources.SubtitleAudioAbstract;
                DataModel.IsNetworkError = true;
                if (!isLoad)
                {
                    ShowNetworkErrDialog(item);
                }
                Logger.Debug(TAG, "GetAudioFailed");
            }
            else if (item.TranscriptionItem.Status == TranscribeStatus.UploadFailed)
            {
                // The bar stays at the last upload percent, floored to progressMin, next to the
                // error state.
                DataModel.hasProgressBar = true;
                DataModel.createSubTitle = false;
                DataModel.hasSubTitle = false;
                DataModel.canOperate = false;
                DataModel.isProgressUnknown = false;
                DataModel.IsTransNotificationVisible = false;
                DataModel.IsNetworkError = true;
                if (!isLoad)
                {
                    ShowNetworkErrDialog(item);
                }
                if (item.TranscriptionItem.ProgressUpload < progressMin)
                {
                    DataModel.progressValue = progressMin;
                }
                else
                {
                    DataModel.progressValue = item.TranscriptionItem.ProgressUpload;
                }
                DataModel.progressTipColor = Application.Current.FindResource("Text.Foreground.White") as SolidColorBrush;
                DataModel.progressTips = StringResources.SubtitleFileUploading + ": " + DataModel.progressValue + "%";
                Logger.Debug(TAG, "UploadFailed");
            }
        }

        /// <summary>
        /// Status callbacks for entries other than the shown one are ignored. RefreshSubTitleUI
        /// checks dispatcher access itself for the steps that replace the subtitle list.
        /// </summary>
        private void StatusChangedHandler(HistoryProperty history)
        {
            if (history == selectedHistoryItem)
            {
                RefreshSubTitleUI(history,false);
            }
        }

        /// <summary>
        /// Only registers the status callback for the entry; the panel flags change when the next
        /// status notification arrives.
        /// </summary>
        public void LoadSubTitle(HistoryProperty item)
        {
            Logger.Debug(TAG, "LoadSubTitle");
            HistoryManager.Instance.SetMonitorItem(item, StatusChangedHandler);
        }

        /// <summary>
        /// Reloads the selected entry without starting playback. With nothing selected, LoadFile
        /// only stops the player.
        /// </summary>
        public void ReLoadCurrentFile()
        {
            Logger.Debug(TAG, "ReLoadCurrentFile");
            LoadFile(selectedHistoryItem,false);
        }

        public void LoadFile(HistoryProperty item,bool isPlay)
        {
            try
            {
                Logger.Debug(TAG, "Begin Load File");
                // New content starts unedited, so the title notice logic does not treat the load
                // as a user change.
                DataModel.isTextChanged = false;
                //Stop Last Player
                stopMedia(item);

                // The stop above has already run, so a null entry still halts playback and resets
                // the times before this return.
                if (item == null)
                    return;

                //Title
                RefreshItem(item);

                // Recorded for the bindings only; loading goes on when the file is missing.
                DataModel.isFileExist = System.IO.File.Exists(item.VideoPath);


                // Setting Source opens the media asynchronously. MediaOpened later fills the
                // duration and TotalTime.
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    //Cover frame
                    Logger.Debug(TAG, "LoadFile,Play&Stop to get first Frame");
                    mediaElement.Source = new Uri(item.VideoPath, UriKind.Absolute);
                    mediaElement.Play();
                    mediaElement.Stop();
                }
                else
                {
                    // BeginInvoke does not wait, so the rest of LoadFile runs before the source is
                    // set on the UI thread.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        //Cover frame
                        Logger.Debug(TAG, "LoadFile,Play&Stop to get first Frame");
                        mediaElement.Source = new Uri(item.VideoPath, UriKind.Absolute);
                        mediaElement.Play();
                        mediaElement.Stop();
                    }));
                }

                if (item.TranscriptionItem.Status == TranscribeStatus.Translating)
                {
                    DataModel.IsTransNotificationVisible = true;
                }
                else
                {
                    DataModel.IsTransNotificationVisible = false;
                }
                   
                //Folder Path
                DataModel.progressValue = 0;
                DataModel.hasAudio = item.HasAudio;
                DataModel.Title = item.Name;
                DataModel.FileName = item.Name;
                DataModel.CurrentItem = item;
                // VideoPath holds the folder of the video, not the file. Its length is what Helper
                // receives next to the title.
                DataModel.VideoPath = System.IO.Path.GetDirectoryName(item.VideoPath);

                //SubTitle,Edit,Translate
                Helper.Instance.SetHistoryEditItemTitle(DataModel.Title, DataModel.VideoPath.Length);
                // Assigned only after the earlier steps, so FileExisted and the status callback
                // refer to this entry from here on.
                selectedHistoryItem = item;
               
                //Add event handle for history item status change
                HistoryManager.Instance.SetMonitorItem(selectedHistoryItem,StatusChangedHandler);

                // No audio hides every subtitle control, and NoTranscription offers the create
                // button. Any other status first loads lines for the translating states and then
                // maps the status onto the flags.
                if (item.HasAudio == false)
                {
                    DataModel.hasSubTitle = false;
                    DataModel.canOperate = false;
                    DataModel.hasProgressBar = false;
                    DataModel.createSubTitle = false;
                    DataModel.IsTransNotificationVisible = false;
                    DataModel.IsNetworkError = false;
                }
                else if(item.TranscriptionItem.Status == TranscribeStatus.NoTranscription)
                {
                    DataModel.hasProgressBar = false;
                    DataModel.createSubTitle = true;
                    DataModel.hasSubTitle = false;
                    DataModel.canOperate = false;
                    DataModel.IsTransNotificationVisible = false;
                    DataModel.IsNetworkError = false;
                }
                else
                {
                    // Runs before RefreshSubTitleUI because for Translating and TranslateFailed
                    // that method sets flags but never fills the subtitle list.
                    UpdateSubTitleDisplay(item);
                    RefreshSubTitleUI(item, false);
                }


                // When playback is requested it runs right after loading, following the same steps
                // as the play button.
                if (isPlay)
                {
                    timer.Start();
                    SetPlayer(true);
                    PlayMedia();
                }

            }
            catch(Exception e)
            {
                // Errors are only logged, so the model may be left partly updated for the new
                // entry.
                Logger.Debug(TAG, e.Message);
            }
        }

        /// <summary>
        /// Fills the subtitle list for the two translation statuses, whose lines exist before
        /// translation finishes. Any other status is left to RefreshSubTitleUI.
        /// </summary>
        private void UpdateSubTitleDisplay(HistoryProperty item)
        {
            if (item.TranscriptionItem.Status == TranscribeStatus.Translating)
            {
                Logger.Debug(TAG, "UpdateSubTitleDisplay,Translating");
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    DataModel.hasProgressBar = false;
                    DataModel.createSubTitle = false;
                    DataModel.hasSubTitle = true;
                    DataModel.canOperate = false;
                    DataModel.IsTransNotificationVisible = true;
                    DataModel.IsNetworkError = false;
                    DataModel.TranslateItems = DataModel.GetSubTitle(item);
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        DataModel.hasProgressBar = false;
                        DataModel.createSubTitle = false;
                        DataModel.hasSubTitle = true;
                        DataModel.canOperate = false;
                        DataModel.IsTransNotificationVisible = true;
                        DataModel.IsNetworkError = false;
                        DataModel.TranslateItems = DataModel.GetSubTitle(item);
                    }));
                }
            }
            else if (item.TranscriptionItem.Status == TranscribeStatus.TranslateFailed)
            {
                Logger.Debug(TAG, "UpdateSubTitleDisplay,TranslateFailed");
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    DataModel.hasProgressBar = false;
                    DataModel.createSubTitle = false;
                    DataModel.hasSubTitle = true;
                    DataModel.canOperate = true;
                    DataModel.IsTransNotificationVisible = false;
                    DataModel.IsNetworkError = true;
                    DataModel.TranslateItems = DataModel.GetSubTitle(item);
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        DataModel.hasProgressBar = false;
                        DataModel.createSubTitle = false;
                        DataModel.hasSubTitle = true;
                        DataModel.canOperate = true;
                        DataModel.IsTransNotificationVisible = false;
                        DataModel.IsNetworkError = true;
                        DataModel.TranslateItems = DataModel.GetSubTitle(item);
                    }));
                }
            }      
        }

        /// <summary>
        /// During a mouse move with the left button held, it raises MouseLeftButtonDown on the
        /// track's Thumb so the thumb starts dragging from the pointer. This needs a Track named
        /// PART_Track in the slider template.
        /// </summary>
        private void slider_Handler()
        {
            timelineSlider.MouseMove += (s, args) =>
            {

                if (args.LeftButton == MouseButtonState.Pressed)
                {

                    (timelineSlider.Template.FindName("PART_Track", timelineSlider) as Track).Thumb.RaiseEvent(
                     new MouseButtonEventArgs(args.MouseDevice, args.Timestamp, MouseButton.Left)
                     { RoutedEvent = Control.MouseLeftButtonDownEvent, Source = args.Source });

                }


            };

        }
        private void MediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Logger.Debug(TAG, "MediaElement_MediaFailed");
        }

        private void MediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            // Media without a known length gives zero, so the slider range collapses and TotalTime
            // shows 00:00:00.
            duration = mediaElement.NaturalDuration.HasTimeSpan ? mediaElement.NaturalDuration.TimeSpan : TimeSpan.FromMilliseconds(0);
            timelineSlider.Maximum = duration.TotalMilliseconds;
            // Only the Hours, Minutes and Seconds parts are formatted, so 1 h 5 min 7 s shows as
            // "01:05:07".
            DataModel.TotalTime = string.Format("{0:00}:{1:00}:{2:00}", duration.Hours, duration.Minutes, duration.Seconds);
            Logger.Debug(TAG, "MediaElement_MediaOpened:" + DataModel.TotalTime);
        }
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            Logger.Debug(TAG, "MediaElement_MediaEnded");
            // Rewinds to the start and clears both play states, so the next play click starts from
            // the beginning.
            mediaElement.Stop();
            timer.Stop();
            timelineSlider.Value = 0;
            isPlaying = false;
            DataModel.isPlay = 0; //Play Stop
            TranslateListView.SelectedItem = null;
        }
        private void timer_Tick(object sender, EventArgs e)
        {
            // The range is refreshed on every tick and nothing is written while the user drags, so
            // the thumb stays under the pointer.
            if (mediaElement.NaturalDuration.HasTimeSpan && !userIsDraggingSlider)
            {
                timelineSlider.Minimum = 0;
                timelineSlider.Maximum = mediaElement.NaturalDuration.TimeSpan.TotalMilliseconds;
                timelineSlider.Value = mediaElement.Position.TotalMilliseconds;
                Logger.Debug(TAG, timelineSlider.Value.ToString() + " Total:" + timelineSlider.Maximum.ToString());
            }
        }

        private void SetPlayer(bool bVal)
        {
        }//SetPlayer

        /// <summary>
        /// Refreshes the entry through HistoryManager first, then checks the video on disk. When it
        /// is missing, playback stops and TotalTime is reset because the item passed is null. Most
        /// player and title controls call this as a guard.
        /// </summary>
        private bool FileExisted()
        {
            RefreshItem(selectedHistoryItem);
            DataModel.isFileExist = System.IO.File.Exists(selectedHistoryItem.VideoPath);

            if (!DataModel.isFileExist)
            {
                stopMedia(null);
            }

            Logger.Debug(TAG, "FileExisted:" + DataModel.isFileExist.ToString());
            return DataModel.isFileExist;
        }

        /// <summary>
        /// Toggles playback: when playing it pauses and returns, otherwise it restarts the timer
        /// and plays from the current position.
        /// </summary>
        private void playBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!FileExisted())
            {
                return;
            }

            if (isPlaying)
            {
                isPlaying = false;
                mediaElement.Pause();
                // isMute drives the button icon here, not the audio; Volume is left at 1.0.
                DataModel.isMute = true; //Icon Mute
                timer.Stop();
                DataModel.isPlay = 0; ////Play Stop
                DataCollector.Instance.HistoryPauseVideo();
                Logger.Debug(TAG, "Pause");
                return;
            }

            timer.Start();
            SetPlayer(true);
            PlayMedia();
            DataCollector.Instance.HistoryPlayVideo();
            Logger.Debug(TAG, "Play");
        }

        /// <summary>
        /// Pauses without the toggle logic. Unlike playBtn_Click, it leaves DataModel.isPlay
        /// unchanged.
        /// </summary>
        private void pauseBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!FileExisted())
            {
                return;
            }

            isPlaying = false;
            mediaElement.Pause();
            DataModel.isMute = true; ////Icon Mute
            timer.Stop();
            DataCollector.Instance.HistoryPauseVideo();
            Logger.Debug(TAG, "Pause");
        }

        /// <summary>
        /// isPlaying is set before the end check so that callers see playing. stopMedia clears it
        /// again when the position is at the end.
        /// </summary>
        private void PlayMedia()
        {
            isPlaying = true;

            //Add For End 0.1 s auto stop
            if (timelineSlider.Maximum - timelineSlider.Value <= 0.1)
            {
                stopMedia(DataModel.CurrentItem);
                return;
            }

            DataModel.isMute = false; //Icon UnMute
            mediaElement.Play();
            DataModel.isPlay = 1; //Play Start
            playBtn.Content = "\ue64f";
        }

        /// <summary>
        /// Stops the timer and the media and resets both play states and the times. Stopping from a
        /// non-UI thread is queued with BeginInvoke.
        /// </summary>
        private void stopMedia(HistoryProperty item)
        {
            timer.Stop();
            DataModel.SliderValue = 0;

            if (Application.Current.Dispatcher.CheckAccess())
            {
                mediaElement.Stop();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    mediaElement.Stop();
                }));
            }

            isPlaying = false;
            DataModel.isMute = true; //Icon Mute

            // TotalTime survives a stop of the entry already shown. For null or a different entry
            // it shows placeholders until MediaOpened fills in the new length.
            if(item==null|| item != DataModel.CurrentItem)
            {
                DataModel.TotalTime = "--:--:--";
            }

            DataModel.CurrentTime = "00:00:00";
            SetPlayer(false);
            DataModel.isPlay = 0; //Play Stop
        }

        private void backBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!FileExisted())
            {
                return;
            }

            // Steps back 10 s without going below zero: at 7 s it goes to 0, at 25 s to 15 s.
            if (mediaElement.Position < TimeSpan.FromSeconds(10))
                mediaElement.Position = TimeSpan.FromSeconds(0);
            else
                mediaElement.Position = mediaElement.Position - TimeSpan.FromSeconds(10);

            // Moved right away instead of on the next tick, so ValueChanged updates the time text
            // and subtitle line at once.
            timelineSlider.Value = mediaElement.Position.TotalMilliseconds;
            DataCollector.Instance.HistoryRewind();
        }

        private void forwardBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!FileExisted())
            {
                return;
            }

            // Steps forward 10 s, clamped to the duration: with 60 s of media, 55 s goes to 60 s
            // and 30 s to 40 s.
            TimeSpan ts = mediaElement.Position + TimeSpan.FromSeconds(10);
            if (ts > duration)
                mediaElement.Position = duration;
            else
                mediaElement.Position = mediaElement.Position + TimeSpan.FromSeconds(10);

            timelineSlider.Value = mediaElement.Position.TotalMilliseconds;
            DataCollector.Instance.HistoryFastForward();
        }

        private void MediaTimeChanged(object sender, EventArgs e)
        {
            // Copies the media position into the slider, the same step timer_Tick takes on each
            // tick.
            timelineSlider.Value = mediaElement.Position.TotalMilliseconds;
            Logger.Debug(TAG, "MediaTimeChanged");
        }

        private void timelineSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only a drag seeks the media here. Other value changes come from the media position
            // and must not seek back into it.
            if (userIsDraggingSlider)
            {
                mediaElement.Position = TimeSpan.FromMilliseconds(timelineSlider.Value);
            }

            txtTime.Text = TimeSpan.FromMilliseconds(timelineSlider.Value).ToString(@"hh\:mm\:ss");
            Logger.Debug(TAG, "Dis:"+txtTime.Text);

            if (DataModel.hasSubTitle)
            {
                // Picks the last line whose Begin, in seconds, is before the slider position. With
                // starts 0, 4.2 and 9.0 and a slider at 5000 ms it picks 4.2. TakeWhile stops at
                // the first later line, so this relies on the lines being in Begin order.
                var res = DataModel.TranslateItems.TakeWhile(p => p.Begin < timelineSlider.Value / 1000.0).LastOrDefault();

                if (DataModel.SelectedItem != res)
                    DataModel.SelectedItem = res;

                // At the very start no line begins before the position, so the first line is
                // selected instead.
                if (DataModel.SelectedItem == null)
                    DataModel.SelectedItem = DataModel.TranslateItems.FirstOrDefault();
            }
        }


        private void timelineSlider_DragStarted(object sender, DragStartedEventArgs e)
        {
            // With the file missing the drag flag stays false, so no seeking happens while the
            // thumb moves.
            if (!FileExisted())
            {
                return;
            }
            userIsDraggingSlider = true;

            // isPlaying stays true during the pause, which lets DragCompleted resume playback.
            if (isPlaying)
            {
                mediaElement.Pause();
                DataModel.isMute = true; //Icon Mute
            }
        }

        private void timelineSlider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            userIsDraggingSlider = false;
            // Seeks once more to the final thumb position, then resumes if playback was on before
            // the drag.
            mediaElement.Position = TimeSpan.FromMilliseconds(timelineSlider.Value);
            Logger.Debug(TAG, "Drag:"+timelineSlider.Value.ToString()+" "+mediaElement.Position.ToString());
            if (isPlaying)
            {
                PlayMedia();
            }
        }

        private void timelineSlider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void timelineSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void TranslateListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Scroll View
            TranslateListView.ScrollIntoView(TranslateListView.SelectedItem);
        }

        private void EditAndTransBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        private void LanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Shows the upload stage at 0% right away, before HistoryManager reports any status. Later
        /// status callbacks replace these values.
        /// </summary>
        private void Transcribe_Handler(HistoryProperty item,string language)
        {
            DataModel.progressValue = 0;
            DataModel.progressTips = StringResources.SubtitleFileUploading + ": 0%";
            DataModel.progressTipColor = Application.Current.FindResource("Text.Foreground.White") as SolidColorBrush;
            DataModel.hasProgressBar = true;
            DataModel.createSubTitle = false;
            DataModel.IsTransNotificationVisible = false;
            Logger.Debug(TAG, "StartTranscribe:" +language);
            HistoryManager.Instance.StartTranscribe(item, language);
        }

        private void CreateSubTitleBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!FileExisted())
            {
                return;
            }

            // Transcribes in the language picked in LanguageComboBox: its Id goes to
            // HistoryManager and its Name to DataCollector.
            Transcribe_Handler(selectedHistoryItem, ((LanguageInfo)LanguageComboBox.SelectedItem).Id);
            Logger.Debug(TAG, "CreateSubTitleBtn_Click");
            DataCollector.Instance.HistoryStartTranscribe(((LanguageInfo)LanguageComboBox.SelectedItem).Name);
        }

        /// <summary>
        /// Only CustomDialog requests are handled; any other ToView returns false. The action is
        /// chosen by comparing YesBtn_Text with the two button resources. A confirmed dialog
        /// supplies its language through GetLanguage, which replaces the out value.
        /// </summary>
        public bool ShowMessageDialog(ChangeViewEventArgs args)
        {
            string outPutParam = "";
            bool ret = false;
            try
            {
                switch (args.ToView)
                {
                    case ViewType.CustomDialog:
                        try
                        {
                            CustomDialogInfo info = new CustomDialogInfo()
                            {
                                Name=args.Name,
                                IsMessageShow =args.IsShowMessage,
                                ConfirmBtnText= args.YesBtn_Text,
                                LanguageList=args.LanguageList,
                                LanguageTip=args.LanguageTip,
                                Title=args.Title,
                                Message=args.MainMessage
                            };
                            CustomDialog cd = new CustomDialog(info);
                            cd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            ret = cd.ShowCustomDialog(out outPutParam);
                            if (ret)
                            {
                                if (StringResources.BtnTranslate == args.YesBtn_Text)
                                {
                                    outPutParam = cd.GetLanguage();
                                    // The translating state is shown at once, before
                                    // HistoryManager reports the Translating status.
                                    DataModel.IsTransNotificationVisible = true;
                                    DataModel.canOperate = false;
                                    HistoryManager.Instance.StartTranslate(selectedHistoryItem, outPutParam);
                                    DataCollector.Instance.HistoryStartTranslate(cd.GetLanguageName());
                                    Logger.Debug(TAG, "StartTranslate:" + outPutParam);
                                }
                                else if (StringResources.BtnCreateSubTitle == args.YesBtn_Text)
                                {
                                    // Hides and clears the old subtitles before the new
                                    // transcription starts, so outdated lines are not shown next
                                    // to the progress bar.
                                    DataModel.hasSubTitle = false;
                                    DataModel.canOperate = false;
                                    DataModel.IsTransNotificationVisible = false;
                                    //Clear last transcribe result
                                    DataModel.TranslateItems.Clear();
                                    outPutParam = cd.GetLanguage();
                                    Logger.Debug(TAG, "BtnCreateSubTitle:" + outPutParam);
                                    Transcribe_Handler(selectedHistoryItem, outPutParam);
                                    DataCollector.Instance.HistoryStartRebuildTranscription(cd.GetLanguageName());
                                }
                            }
                            else if (StringResources.BtnTranslate == args.YesBtn_Text)
                            {  
                                // Only a cancelled translation dialog is reported as its close.
                                DataCollector.Instance.HistoryTranslationDialogClose();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing dialog is written to the console and treated as not
                            // confirmed.
                            Console.WriteLine(ex.Message);
                            ret = false;
                        }
                        break;
                }
            }
            catch(Exception  e)
            {
                ret = false;
                Logger.Error(TAG, string.Format("ShowMessageDialog {0}", e));
            }
            return ret;
        }

        private bool ShowDialog(ChangeViewEventArgs args)
        {
            // Any placement other than BottomRightScreen or Coord falls back to centring on the
            // owner.
            Placement placement = Placement.CenterOwner;
            if (EM_Placement.BottomRightScreen == args.Placement)
            {
                placement = Placement.BottomRightScreen;
            }
            else if (EM_Placement.Coord == args.Placement)
            {
                placement = Placement.Coord;
            }

            MessageDialogInfo dialogInfo = new MessageDialogInfo()
            {
                Title = args.Title,
                MessageDialogType = args.MessageDialogType,
                OwnerView = args.FromView,
                MainMessage = args.MainMessage,
                Subtopic = args.SubMessage,
                ShowAnyMoreCheck = args.ShowCheckOption,
                Data = args.Data,
                YesBtn_Text = args.YesBtn_Text,
                NoBtn_Text = args.NoBtn_Text,
                Placement = placement,
                CoordRect = args.Coord
            };
            CustomMessageDialog chgMsgBox = new CustomMessageDialog(dialogInfo);
            var ret = chgMsgBox.ShowDialog();

            // Close Action, Not Send Response
            if (chgMsgBox.IsPressedClose)
            {
                // Closing the dialog window counts as a refusal, whatever its result value is.
                return false;
            }
        
            return ret.Value;
        }

        /// <summary>
        /// A Confirm dialog for the failed entry. Yes retries it, and any other answer, closing
        /// included, cancels it.
        /// </summary>
        private void CreateAndShowDialog(HistoryProperty item)
        {
            ChangeViewEventArgs args = new ChangeViewEventArgs();
            args.FromView = ViewType.TranscribeMain;
            args.ToView = ViewType.MessageDialog;
            args.MessageDialogType = Dialog_Type.Confirm;
            args.ShowCheckOption = false;
            args.MainMessage = StringResources.NetworkError;
            args.YesBtn_Text = StringResources.NetworkErrorRetry;
            args.Owner = ViewType.TranscribeMain;

            if (ShowDialog(args))
            {
                NetworkErrorToast_ENetworkErrorEvent(item, true);
            }
            else
            {
                NetworkErrorToast_ENetworkErrorEvent(item, false);
            }
        }

        /// <summary>
        /// From a non-UI thread the dialog is queued with BeginInvoke, so the caller does not wait
        /// for the user's answer.
        /// </summary>
        private void ShowNetworkErrDialog(HistoryProperty item)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                CreateAndShowDialog(item);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CreateAndShowDialog(item);
                }));
            }
        }

        private void CloseNotify()
        {
            // Hides the title notice and marks the title as unedited.
            DataModel.IsNotificationVisible = false;
            DataModel.isTextChanged = false;
            Logger.Debug(TAG, "CloseNotify");
        }

        private void Title_TextChanged(object sender, RoutedEventArgs e)
        {
            // Each keystroke hands the new title to Helper, which ConfirmTitle later reads back.
            TextWithBlockCover tb = (TextWithBlockCover)e.OriginalSource;
            Helper.Instance.SetHistoryEditItemNewTitle(tb.TitleContent);

            //Must focus
            if (!DataModel.isTextChanged && tb != null && tb.IsKeyboardFocusWithin)
            {
                DataModel.isTextChanged = true;
            }

            // The checks run in order: an empty title hides the notice, then illegal characters,
            // then a length above FileUtil.MaxTitleLength shows its own alert. A title that passes
            // clears the notice.
            if (string.IsNullOrEmpty(tb.TitleContent))
            {
                DataModel.IsNotificationVisible = false;
                return;
            }

            if (Helper.Instance.IfExistIllegalChar(tb.TitleContent) && DataModel != null)
            {
                DataModel.alertText = StringResources.Notification_MeetingNameCheck_IllegalChar;
                DataModel.IsNotificationVisible = true;
                return;
            }
            else if (tb.TitleContent.Length > FileUtil.MaxTitleLength && DataModel != null)
            {
                DataModel.alertText = StringResources.Notification_MeetingNameCheck_TooLong;
                DataModel.IsNotificationVisible = true;
                return;
            }

            DataModel.IsNotificationVisible = false;
        }

        private void Title_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box commits the title, then clears focus and resets the notice state.
            ConfirmTitle();
            Keyboard.ClearFocus();
            DataModel.IsNotificationVisible = false;
            DataModel.isTextChanged = false;
        }

        /// <summary>
        /// A confirmed title that passes Helper's checks renames the entry and its files. The
        /// player lets go of the video first and loads it again from its new path.
        /// </summary>
        private void ConfirmTitle()
        {
            string title;
            if (selectedHistoryItem != null && Helper.Instance.GetHistoryEditItemTitle(out title))
            {
                mediaElement.Source = null;
                HistoryManager.Instance.RenameHistory(selectedHistoryItem, title);
                Helper.Instance.SetHistoryEditItemTitle(title, DataModel.VideoPath.Length);
                HistoryItemViewModel.SelectedReload();
            }
        }

        private void Title_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter moves focus to the next control, which fires Title_LostFocus and so
                // commits the title.
                Title.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void RecordPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            // Switches the whole window's composition target to software rendering. Failures, such
            // as having no HwndSource yet, are only logged.
            try
            {
                (PresentationSource.FromVisual(this) as HwndSource).CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
            }catch(Exception exp)
            {
                Logger.Error(TAG, exp.Message);
            }
            
        }

        private void RecordPlayer_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void EditTitleBtn_Click(object sender, RoutedEventArgs e)
        {
            // A fresh edit starts unmarked until the user types with focus in the title.
            DataModel.isTextChanged = false;
        }

        /// <summary>
        /// Clicking the video acts like the play/pause button and moves focus to it.
        /// </summary>
        private void MediaElement_MouseLeftBtnDown(object sender,MouseButtonEventArgs e)
        {
            playBtn.Focus();
            playBtn_Click(null, null);
            Logger.Debug(TAG,"play by MediaElement_MouseLeftBtnDown");
        }

        private void Title_GotFocus(object sender, RoutedEventArgs e)
        {
            // Title edits are recorded only when the video file still exists.
            if (!FileExisted())
            {
                return;
            }

            DataCollector.Instance.HistoryEditTitle();
        }

        private void SubTitleComboBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only records the click.
            DataCollector.Instance.HistoryMenuClick();
        }

        private void SubTitleComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // The menu will not open while the video file is missing.
            if (!FileExisted())
            {
                (sender as ComboBox).IsDropDownOpen = false;
            }
        }

        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox == null)
            {
                return;
            }

            // Space opens the list, or commits the item tracked by key and closes it. key starts at
            // the current selection and Up or Down moves it.
            if (e.Key == Key.Space)
            {
                if (comboBox.IsDropDownOpen)
                {
                    comboBox.SelectedIndex = key;
                    comboBox.IsDropDownOpen = false;
                    e.Handled = true;
                }
                else
                {
                    comboBox.IsDropDownOpen = true;
                    e.Handled = true;
                }
                // After either Space branch, key is resynced to the actual selection.
                key = comboBox.SelectedIndex;
            }

            if (comboBox.IsDropDownOpen && comboBox.HasItems)
            {
                if (e.Key == Key.Up)
                {
                    // key is clamped between 0 and Count-1; with nothing selected Up stays at -1.
                    key = key - 1 < 0 ? key : key - 1;
                    // Handled stays false, so the ComboBox still moves its own highlight while key
                    // follows along.
                    e.Handled = false;
                }
                if (e.Key == Key.Down)
                {
                    key = key + 1 > comboBox.Items.Count - 1 ? key : key + 1;
                    e.Handled = false;
                }
            }

            // Return only closes the list; key is not assigned to the selection here.
            if (e.Key == Key.Return)
            {
                comboBox.IsDropDownOpen = false;
                e.Handled = true;

            }
        }



        /// <summary>
        /// Keyboard support for the language picker: Space opens the list and Return closes it,
        /// with no index tracking.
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

        private void TranslateBtn_Click(object sender, RoutedEventArgs e)
        {
            // The entry is refreshed before the dialog opens; the event handler shows the dialog
            // synchronously on the UI thread.
            RefreshItem(selectedHistoryItem);
            EShowTranslateDialogEvent.Invoke();
            DataCollector.Instance.HistoryTranslationClick();
            Logger.Debug(TAG, "TranslateBtn_Click:EShowTranslateDialogEvent");
        }

        private void ReworkBtn_Click(object sender, RoutedEventArgs e)
        {
            // Same steps as TranslateBtn_Click, but raises the subtitle re-creation dialog.
            RefreshItem(selectedHistoryItem);
            EShowSubTitleDialogEvent.Invoke();
            DataCollector.Instance.HistoryRebuildTranscriptionClick();
            Logger.Debug(TAG, "ReworkBtn_Click:EShowSubTitleDialogEvent");
        }

        /// <summary>
        /// Lets HistoryManager check the entry, then copies its Name into the bound title.
        /// </summary>
        private void RefreshItem(HistoryProperty item)
        {
            //Refresh title 
            HistoryManager.Instance.CheckHistory(item);
            DataModel.Title = item.Name;
        }

        /// <summary>
        /// Signatures of the static dialog events; both handlers here return true.
        /// </summary>
        public delegate bool ShowTranslateDialogEvent();
        public delegate bool ShowSubTitleDialogEvent();
    }
}
