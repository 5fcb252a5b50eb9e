/*
 * Holds the raw disconnect reason byte; TerminatedByLocalHost is true only when that byte is 0x16
 * (decimal 22) and false for every other code.
 */
using System;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events
{
    public class DisconnectedEventArgs : EventArgs
    {
        public byte Reason { get; }

        public bool TerminatedByLocalHost => Reason == 0x16;

        public DisconnectedEventArgs(byte reason)
        {
            Reason = reason;
        }

        public override string ToString()
        {
            return $"{nameof(Reason)}: {Reason}, Terminated Locally: {TerminatedByLocalHost}";
        }
    }
}
