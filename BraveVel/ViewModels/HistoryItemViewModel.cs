using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BraveVel
{
    /// <summary>
    /// The history list: its entries, the selected one, and the commands to show, delete and open
    /// the folder of an entry. What happens to the list is told through static events.
    /// </summary>
    public class HistoryItemViewModel : PropertyChangedBase
    {
        public delegate void HistorySelectedChange(HistoryProperty item);
        public delegate void HistoryNull();
        public delegate void HistoryRecordFail(string errMsg);
        public delegate void HistoryItemDelete();
        public delegate void HistoryUpdateFinished();
        public delegate void HistorySelectedReload();

        public static event HistorySelectedChange EHistorySelectedChange;
        public static event HistoryNull EHistoryNull;
        public static event HistoryRecordFail EHistoryRecordFail;
        public static event HistoryItemDelete EHistoryItemDelete;
        public static event HistoryUpdateFinished EHistoryUpdateFinished;
        public static event HistorySelectedReload EHistorySelectedReload;

        public HistoryItemViewModel()
        {
            NavDetailCommand = new DelegateCommand(p => Select(p as HistoryProperty));
            DeleteCommand = new DelegateCommand(p => Delete(p as HistoryProperty));
            OpenFolderCommand = new DelegateCommand(p => { if (p is HistoryProperty item) HistoryManager.Instance.OpenFolder(item); });
        }

        public ObservableCollection<HistoryProperty> HistoryItemList { get; } = new ObservableCollection<HistoryProperty>();

        public DelegateCommand NavDetailCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand OpenFolderCommand { get; private set; }

        private HistoryProperty mSelectedMeetingItem;
        public HistoryProperty SelectedMeetingItem
        {
            get { return mSelectedMeetingItem; }
            set
            {
                mSelectedMeetingItem = value;
                NotifyPropertyChanged("SelectedMeetingItem");
            }
        }

        private bool mIsListPageLoading;
        public bool isListPageLoading
        {
            get { return mIsListPageLoading; }
            set
            {
                mIsListPageLoading = value;
                NotifyPropertyChanged("isListPageLoading");
            }
        }

        private bool mHistoryBarVisible;
        public bool historyBarVisible
        {
            get { return mHistoryBarVisible; }
            set
            {
                mHistoryBarVisible = value;
                NotifyPropertyChanged("historyBarVisible");
            }
        }

        public void InitList(List<HistoryProperty> list)
        {
            HistoryItemList.Clear();
            foreach (HistoryProperty item in list)
            {
                HistoryItemList.Add(item);
            }
        }

        /// <summary>
        /// A finished recording goes first in the list and is shown.
        /// </summary>
        public void HistoryItemAddUpdate(HistoryProperty item)
        {
            if (!HistoryItemList.Contains(item))
            {
                HistoryItemList.Insert(0, item);
            }
            Select(item);
        }

        public void RecordFailHandler(string errMsg)
        {
            EHistoryRecordFail?.Invoke(errMsg);
        }

        public void UpdateFinished()
        {
            EHistoryUpdateFinished?.Invoke();
        }

        /// <summary>
        /// The shown entry was renamed, so it is loaded again from its new paths.
        /// </summary>
        public static void SelectedReload()
        {
            EHistorySelectedReload?.Invoke();
        }

        private void Select(HistoryProperty item)
        {
            if (item == null)
            {
                return;
            }
            SelectedMeetingItem = item;
            EHistorySelectedChange?.Invoke(item);
        }

        /// <summary>
        /// Deletes the entry; the one that took its place (or the one before the last) is shown
        /// next, and an emptied list is told through EHistoryNull. EHistoryItemDelete comes first,
        /// so the player lets go of the files before they are deleted.
        /// </summary>
        private void Delete(HistoryProperty item)
        {
            if (item == null)
            {
                return;
            }
            int index = HistoryItemList.IndexOf(item);
            EHistoryItemDelete?.Invoke();
            HistoryManager.Instance.DeleteHistory(item);
            HistoryItemList.Remove(item);
            if (HistoryItemList.Count == 0)
            {
                SelectedMeetingItem = null;
                EHistoryNull?.Invoke();
                return;
            }
            Select(HistoryItemList[System.Math.Min(System.Math.Max(index, 0), HistoryItemList.Count - 1)]);
        }
    }
}
