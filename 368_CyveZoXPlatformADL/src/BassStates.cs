using System;

namespace CyveZo.XPlatform.ADL
{
    /// <summary>
    /// The use time in different Bass States
    /// </summary>
    public class BassStates
    {
        /// <summary>
        /// Pinna restoration state
        /// </summary>
        public TimeSpan PinnaRestoration;

        /// <summary>
        /// Focus, Monitor Non Binaural Switch
        /// </summary>
        public TimeSpan FocusOrMonitorNonBinauralSwitch;

        /// <summary>
        /// Monitor, focus binaural switch
        /// </summary>
        public TimeSpan MonitorOrFocusBinauralSwitch;

        /// <summary>
        /// Field order matters, because BassStates maps fields to histogram positions by reflection
        /// order.
        /// </summary>
        public TimeSpan Directionality;

        public BassStates DeepCopy()
        {
            // A shallow copy is enough because all fields are TimeSpan values.
            return (BassStates) MemberwiseClone();
        }
    }
}
