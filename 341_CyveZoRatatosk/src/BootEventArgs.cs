/*
 * Event data for a boot notification: the boot type, whether booting failed, and which side it
 * concerns.
 */
using System;

namespace CyveZo.Ratatosk
{
    public class BootEventArgs : EventArgs
    {
        public BootType BootType { get; set; }

        public Boolean BootFailed { get; set; }

        public Side Side { get; set; }

        /// <summary>
        /// BootFailed and Side keep their defaults, false and the enum's zero value, unless a
        /// longer constructor or the setters supply them.
        /// </summary>
        public BootEventArgs(BootType bootType)
        {
            this.BootType = bootType;
        }

        public BootEventArgs(BootType bootType, Boolean bootFailed)
        {
            this.BootType = bootType;
            this.BootFailed = bootFailed;
        }

        public BootEventArgs(BootType bootType, Boolean bootFailed, Side side)
        {
            this.BootType = bootType;
            this.BootFailed = bootFailed;
            this.Side = side;
        }
    }
}
