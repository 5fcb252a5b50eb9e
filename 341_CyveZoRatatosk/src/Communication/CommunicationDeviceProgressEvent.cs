using System;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// EventArgs for CommunicationDeviceProgressEvent's describing things happening in the device, with some extra info on what it is doing.
    /// </summary>
    /// <remarks>This one is used for info messages that for instance might be suitable for displaying in the GUI</remarks>
    public class CommunicationDeviceProgressEvent : EventArgs
    {
        /// <summary>
        /// Info on how far along the device is doing something
        /// </summary>
        public int Percentage { get; }

        /// <summary>
        /// The side of the device that the progress applies to.
        /// </summary>
        public Side Side { get; }
        /// <summary>
        /// An info message about what the device are doing
        /// </summary>
        public string WhatAmIDoing { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="percentage"></param>
        /// <param name="whatAmIDoing"></param>
        /// <param name="side"></param>
        public CommunicationDeviceProgressEvent(int percentage, string whatAmIDoing, Side side)
        {
            // Stored exactly as given, with no range check, so Percentage is not limited to 0–100
            // here.
            Percentage = percentage;
            WhatAmIDoing = whatAmIDoing;
            Side = side;
        }
    }
}
