/*
 * Event data pairing the manager state before and after a change. ToString gives text such as
 * "Changing from Off to On", and nothing checks that the two states differ.
 */
using System;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events
{
    public class BleManagerStateChangeEventArgs : EventArgs
    {
        public BleManagerState OldState { get; }

        public BleManagerState NewState { get; }

        public BleManagerStateChangeEventArgs(BleManagerState oldState, BleManagerState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public override string ToString()
        {
            return $"Changing from {OldState} to {NewState}";
        }
    }
}
