/*
 * Carries the outcome of scanning one device as event data. The device id and the result are set
 * once in the constructor and cannot change afterwards.
 */
using System;

namespace CyveZo.Ratatosk.Communication
{
    public class CommunicationDeviceScanEvent : EventArgs
    {
        public CommunicationDeviceId CommunicationDeviceId { get; }
        public CommunicationDeviceScanResult CommunicationDeviceScanResult { get; }
        public CommunicationDeviceScanEvent(CommunicationDeviceId commId, CommunicationDeviceScanResult reason)
        {
            CommunicationDeviceId = commId;
            CommunicationDeviceScanResult = reason;
        }
    }
}
