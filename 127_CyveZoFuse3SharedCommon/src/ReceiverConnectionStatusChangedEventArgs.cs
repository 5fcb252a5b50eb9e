/*
 * Event data that reports a receiver's serial number, its detected data and whether it is now
 * connected. The properties have private setters and are set only in the constructor.
 */
using System;

namespace CyveZo.Fuse3.Shared.Common
{
    public class ReceiverConnectionStatusChangedEventArgs : EventArgs
    {
        public string SerialNumber { get; private set; }

        public DetectableReceiverData DetectableReceiverData { get; private set; }

        public bool IsReceiverConnected { get; private set; }

        /// <summary>
        /// No argument is checked, so a null serial number or null data passes straight through.
        /// </summary>
        public ReceiverConnectionStatusChangedEventArgs(string serialNumber, DetectableReceiverData detectableReceiverData, bool isReceiverConnected)
        {
            this.SerialNumber = serialNumber;
            this.DetectableReceiverData = detectableReceiverData;
            this.IsReceiverConnected = isReceiverConnected;
        }
    }
}
