/*
 * Keeps one shared instance that lists the active capture and render endpoints and holds a chosen
 * device for each. The constructor fills both lists before it registers for endpoint notices, so a
 * notice always finds lists in place. Each add, removal, state change or default change goes
 * through DevicesChanged, which rebuilds both lists on the UI thread, picks the chosen devices
 * again by id and hands the new lists and choices to the handlers given to
 * SetDeviceChangedHandler. Property value changes cause no refresh.
 */
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BraveVel.Utilities
{
    /// <summary>
    /// The active microphone and speaker endpoints (Windows Core Audio through NAudio), the devices
    /// chosen for recording, and the handlers told when the endpoints change.
    /// </summary>
    public class AudioUtil : IMMNotificationClient
    {
        private static readonly string TAG = "AudioUtil";
        /// <summary>
        /// Made on the first read of Instance and kept for the rest of the run.
        /// </summary>
        private static AudioUtil mInstance = null;
        private readonly MMDeviceEnumerator mEnumerator = new MMDeviceEnumerator();
        private List<AudioItem> mMicrophoneItems;
        private List<AudioItem> mSpeakerItems;
        private DeviceChangedHandler mMicrophoneChanged;
        private DeviceChangedHandler mSpeakerChanged;

        /// <summary>
        /// An audio endpoint: its friendly name, its device id as Tag, and the recording volume.
        /// </summary>
        public class AudioItem
        {
            public string Name { get; set; }
            public string Tag { get; set; }
            public float Volume { get; set; }

            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Gets the newly built list and the item chosen from it; that item is null when the list
        /// is empty.
        /// </summary>
        public delegate void DeviceChangedHandler(List<AudioItem> newItems, AudioItem newSelected);

        public static AudioUtil Instance
        {
            get
            {
                // The null check and the creation share one lock, so concurrent first reads make
                // only one instance, and the constructor registers with Core Audio only once.
                lock (TAG)
                {
                    if (mInstance == null)
                    {
                        mInstance = new AudioUtil();
                    }
                }
                return mInstance;
            }
        }

        private AudioUtil()
        {
            Refresh();
            mEnumerator.RegisterEndpointNotificationCallback(this);
        }

        /// <summary>
        /// Refresh replaces this with an object from the new list, so a reference kept elsewhere is
        /// no longer the current item even when the device stays the same.
        /// </summary>
        public AudioItem SelectedMicrophone { get; set; }

        public AudioItem SelectedSpeaker { get; set; }

        public List<AudioItem> GetMicrophoneItems()
        {
            return mMicrophoneItems;
        }

        public List<AudioItem> GetSpeakerItems()
        {
            return mSpeakerItems;
        }

        public void SetDeviceChangedHandler(DeviceChangedHandler microphoneChanged, DeviceChangedHandler speakerChanged)
        {
            mMicrophoneChanged = microphoneChanged;
            mSpeakerChanged = speakerChanged;
        }

        /// <summary>
        /// Re-reads both lists; a chosen device that is still there stays chosen, otherwise the
        /// system's default takes its place.
        /// </summary>
        private void Refresh()
        {
            mMicrophoneItems = Enumerate(DataFlow.Capture);
            mSpeakerItems = Enumerate(DataFlow.Render);
            SelectedMicrophone = Select(mMicrophoneItems, SelectedMicrophone, DataFlow.Capture);
            SelectedSpeaker = Select(mSpeakerItems, SelectedSpeaker, DataFlow.Render);
        }

        private List<AudioItem> Enumerate(DataFlow flow)
        {
            List<AudioItem> items = new List<AudioItem>();
            try
            {
                foreach (MMDevice device in mEnumerator.EnumerateAudioEndPoints(flow, DeviceState.Active))
                {
                    // Every refresh builds new items with Volume 1.0, so a volume set on an
                    // earlier item is not carried over.
                    items.Add(new AudioItem { Name = device.FriendlyName, Tag = device.ID, Volume = 1.0f });
                }
            }
            catch (Exception e)
            {
                // A failed enumeration is logged and gives back the items read so far, possibly
                // none, instead of throwing.
                Logger.Exception(TAG, e);
            }
            return items;
        }

        private AudioItem Select(List<AudioItem> items, AudioItem current, DataFlow flow)
        {
            // Matched by device id and not by object, because the list was just rebuilt with new
            // items.
            AudioItem kept = current == null ? null : items.FirstOrDefault(i => i.Tag == current.Tag);
            if (kept != null)
            {
                return kept;
            }
            try
            {
                // If the previous choice has gone, the Console-role default is used when it is in
                // the active list, otherwise the first active item; with no active items the
                // result is null.
                string defaultId = mEnumerator.GetDefaultAudioEndpoint(flow, Role.Console).ID;
                return items.FirstOrDefault(i => i.Tag == defaultId) ?? items.FirstOrDefault();
            }
            catch (Exception)
            {
                // Getting the default throws when there is none, and then the first item, or null
                // for an empty list, is used.
                return items.FirstOrDefault();
            }
        }

        /// <summary>
        /// Endpoint notices arrive on a Core Audio thread; the lists are read again and the
        /// handlers run on the UI thread.
        /// </summary>
        private void DevicesChanged()
        {
            // With no Application object the notice is dropped and nothing is refreshed.
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Refresh runs before the handlers so each one receives the new lists and choices.
                Refresh();
                mMicrophoneChanged?.Invoke(mMicrophoneItems, SelectedMicrophone);
                mSpeakerChanged?.Invoke(mSpeakerItems, SelectedSpeaker);
            }));
        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            DevicesChanged();
        }

        public void OnDeviceAdded(string pwstrDeviceId)
        {
            DevicesChanged();
        }

        public void OnDeviceRemoved(string deviceId)
        {
            DevicesChanged();
        }

        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            DevicesChanged();
        }

        /// <summary>
        /// Property value changes leave the lists as they are.
        /// </summary>
        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
        }
    }
}
