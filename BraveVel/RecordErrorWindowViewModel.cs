/*
 * Holds one bindable error message string; each set raises an errorMessage notification so bound
 * views refresh.
 */
namespace BraveVel
{
    public class RecordErrorWindowViewModel : PropertyChangedBase
    {
        private string mErrorMessage;
        public string errorMessage
        {
            get { return mErrorMessage; }
            set
            {
                mErrorMessage = value;
                NotifyPropertyChanged("errorMessage");
            }
        }
    }
}
