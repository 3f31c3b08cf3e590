/*
 * Holds one bindable record-bar visibility flag; each set raises an isRecordBarVisible
 * notification, even when the value is unchanged.
 */
namespace BraveVel
{
    public class RecordWindowViewModel : PropertyChangedBase
    {
        private bool mIsRecordBarVisible;
        public bool isRecordBarVisible
        {
            get { return mIsRecordBarVisible; }
            set
            {
                mIsRecordBarVisible = value;
                NotifyPropertyChanged("isRecordBarVisible");
            }
        }
    }
}
