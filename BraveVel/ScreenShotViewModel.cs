/*
 * Describes one screen thumbnail for binding: its display info, a bitmap, a selected flag and an
 * index, with change notifications raised only for the bitmap and the flag.
 */
using BraveVel.Utilities;
using System.Windows.Media.Imaging;

namespace BraveVel
{
    public class ScreenShotViewModel : PropertyChangedBase
    {
        public DisplayUtil.DisplayItem DisplayProperty; //stores the display info

        public DelegateCommand SwitchClickCommand { get; set; }

        /// <summary>
        /// This backing field and mSelected are public, so writing either one directly skips the
        /// change notification that its property raises.
        /// </summary>
        public BitmapSource mScreenShot = null;
        public BitmapSource screenShot
        {
            get
            {
                return mScreenShot;
            }
            set
            {
                mScreenShot = value;
                NotifyPropertyChanged("screenShot");
            }
        }

        public bool mSelected = false;
        public bool selected
        {
            get
            {
                return mSelected;
            }
            set
            {
                mSelected = value;
                NotifyPropertyChanged("selected");
            }
        }

        public int screenIndex { get; set; }
    }
}
