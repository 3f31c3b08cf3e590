/*
 * Holds one audio device's recording settings: whether it is used, which device, and a volume kept
 * within 0.0 to 1.0.
 */
namespace BraveVel
{
    public class AudioDeviceProperty
    {
        public bool IsEnabled { get; set; }

        private float volume;
        public float Volume
        {
            get
            {
                return volume;
            }

            // Clamped to 0.0–1.0. For example, 1.5 is stored as 1.0 and -0.2 as 0.0.
            set
            {
                if (value > 1.0f)
                {
                    volume = 1.0f;
                }
                else if (value < 0.0f)
                {
                    volume = 0.0f;
                }
                else
                {
                    volume = value;
                }
            }
        }

        /// <summary>
        /// Starts empty in RecordingProperty and takes the chosen device's tag; turning the device
        /// off leaves the previous id in place.
        /// </summary>
        public string DeviceId { get; set; }
    }
}
