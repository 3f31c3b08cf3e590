using System;

namespace BraveVel.Views
{
    using ScreenRecorderLib;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    public partial class HistoryItemView : UserControl
    {
        /// <summary>
        /// HRESULT codes are compared as the ten-character text "0x" plus eight hex digits, the
        /// same form the parsing below pulls out of the error message.
        /// </summary>
        private const string e_outOfMemory = "0x8007000E";
        private const string e_diskFull = "0x80070070";

        private static readonly string TAG = "HistoryItemView";

        HistoryItemViewModel DataModel;

        public HistoryItemView()
        {
            InitializeComponent();
            // The view model and the finish handler exist from creation: a recording started at
            // launch can end while the window, never shown, has not loaded this view.
            // ERecordFinished is static, so the unsubscribe first keeps this view's handler single.
            DataModel = new HistoryItemViewModel();
            ScreenSetting.ERecordFinished -= ScreenSetting_ERecordFinished;
            ScreenSetting.ERecordFinished += ScreenSetting_ERecordFinished;
            // Removing before adding keeps a single Loaded handler if the constructor runs its
            // subscription again.
            this.Loaded -= HistoryItemView_Loaded;
            this.Loaded += HistoryItemView_Loaded;
        }

        private void HistoryItemView_Loaded(object sender, RoutedEventArgs e)
        {
            // A new view model is built on every Loaded, so the list is rebuilt each time the view
            // is loaded again. The shown entry stays selected, such as a recording that ended
            // before the first load.
            HistoryProperty selected = DataModel.SelectedMeetingItem;
            DataModel = new HistoryItemViewModel();
            DataContext = DataModel;

            DataModel.InitList(HistoryManager.Instance.HistoryList);
            DataModel.SelectedMeetingItem = selected;

            DataModel.UpdateFinished(); 

            DataModel.isListPageLoading = false;
        }

        private void ScreenSetting_ERecordFinished(RecordingProperty rp, int errNo, string errMsg)
        {
            // The event can be raised off the UI thread, so all list and UI work is marshalled to
            // the dispatcher.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (errNo == 0)  // success
                {
                    // With auto-close on, the user is notified with the output folder and the
                    // application shuts down instead of the list being updated.
                    if (Helper.Instance.GetAutoClose())
                    {
                        Utils.NotifySuccess(Path.GetDirectoryName(rp.ResultPath));
                        Application.Current.Shutdown();
                    }
                    else
                    {
                        Logger.Debug(TAG, "ScreenSetting_ERecordFinished HistoryItemViewUpdate");
						if (HistoryManager.Instance.HistoryList.Count > 0)
						{
							// The newest recording is taken to be at index 0, and the list scrolls
							// to bring it into view.
							DataModel.HistoryItemAddUpdate(HistoryManager.Instance.HistoryList[0]);
							MeetingHistoryListView.ScrollIntoView(DataModel.HistoryItemList[0]);
                        }
						else
						{
                            DataModel.RecordFailHandler(errMsg);
                            Logger.Debug(TAG, "ScreenSetting_ERecordFinished succeed,but no item in historylist");
                        }
					}
                }
                else  // unknown error
                {
                    if (Helper.Instance.GetAutoClose())
                    {
                        string displayMsg = "";
                        string resultMsg = Resource.StringResources.E_DEFAULT;
                        if(null != errMsg)
                        {
                            displayMsg = ErrorCode(errMsg);
                        }
                       
                        // Any code other than these two falls back to the default message.
                        if (e_outOfMemory == displayMsg)
                        {
                            resultMsg = Resource.StringResources.E_OUTOFMEMORY;
                        }
                        else if (e_diskFull == displayMsg)
                        {
                            resultMsg = Resource.StringResources.E_DISKFULL;
                        }

                        Utils.NotifyFailed(resultMsg);                       
                        Application.Current.Shutdown();
                    }
                    else
                    {
                        DataModel.RecordFailHandler(ErrorCode(errMsg));
                        Logger.Debug(TAG, "ScreenSetting_ERecordFinished:" + errMsg);
                    }
                }
            }));
        }

        /// <summary>
        /// IndexOf("(0x") + 1 skips the parenthesis, and 10 characters cover "0x" plus eight hex
        /// digits, e.g. "failed (0x80070070)" gives "0x80070070"; a message without such a code,
        /// or null, gives "", which shows the default message.
        /// </summary>
        private static string ErrorCode(string errMsg)
        {
            int start = errMsg == null ? 0 : errMsg.IndexOf("(0x") + 1;
            return start > 0 && errMsg.Length >= start + 10 ? errMsg.Substring(start, 10) : "";
        }

        private void MeetingHistoryListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space opens the details of the selected item, but only when the event comes from a
            // ListView.
            if (e.Key == Key.Space)
            {
                if (!(sender is ListView))
                    return;

                if (DataModel.SelectedMeetingItem != null)
                {
                    DataModel.NavDetailCommand.Execute(DataModel.SelectedMeetingItem);
                }
            }
        }

        private void Ext_Click(object sender, RoutedEventArgs e)
        {
           DataModel.historyBarVisible = true;
        }
    }
}
