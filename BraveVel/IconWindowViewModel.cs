/*
 * Holds one image path string for an icon window, and every assignment raises a change
 * notification named iconWindowImg.
 */
using System.Windows;

namespace BraveVel
{
    public class IconWindowViewModel : PropertyChangedBase
    {
        private string mIconWindowImg;
        public string iconWindowImg
        {
            get
            {
                return mIconWindowImg;
            }
            set
            {
                mIconWindowImg = value;

                NotifyPropertyChanged("iconWindowImg");
            }
        }

    }



}
