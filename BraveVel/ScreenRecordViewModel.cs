/*
 * Holds the state of a screen-recording bar for data binding. The play state, elapsed-time text,
 * two visibility flags and the thumb position notify on every set, while the mark and time lists
 * are plain properties.
 */
using System;
using System.Collections.Generic;

namespace BraveVel
{
    public class ScreenRecordViewModel : PropertyChangedBase
    {

        /// <summary>
        /// Starts at 0, and the setter stores any int without checking it and notifies even when
        /// the value is unchanged.
        /// </summary>
        private int mIsPlay = 0;
        public int isPlay
        {
            get
            {
                return mIsPlay;
            }
            set
            {
                mIsPlay = value;
                NotifyPropertyChanged("isPlay");
            }
        }

        /// <summary>
        /// Starts null, as timeList below does, and neither replacing nor editing it raises a
        /// notification, so bound views see changes only when they read it again.
        /// </summary>
        public List<String> markList { get; set; }

        private string mRecordTime;
        public string recordTime
        {
            get
            {
                return mRecordTime;
            }
            set
            {
                mRecordTime = value;

                NotifyPropertyChanged("recordTime");
            }
        }

        private bool mIsMarkVisible;
        public bool isMarkVisible
        {
            get
            {
                return mIsMarkVisible;
            }
            set
            {
                mIsMarkVisible = value;
                NotifyPropertyChanged("isMarkVisible");
            }
        }

        private bool mIsRecordBarVisible;
        public bool isRecordBarVisible
        {
            get
            {
                return mIsRecordBarVisible;
            }
            set
            {
                mIsRecordBarVisible = value;
                NotifyPropertyChanged("isRecordBarVisible");
            }
        }

        /// <summary>
        /// Stored without checking; any limit against the width of the bar is not applied here.
        /// </summary>
        private int mThumbLeft;
        public int thumbLeft
        {
            get
            {
                return mThumbLeft;
            }
            set
            {
                mThumbLeft = value;
                NotifyPropertyChanged("thumbLeft");
            }
        }

        public List<int> timeList { get; set; }
    }
}
