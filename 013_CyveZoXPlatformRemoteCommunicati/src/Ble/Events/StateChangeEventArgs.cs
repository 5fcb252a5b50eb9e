/*
 * Pairs a device's connection state before and after a change, printed like "Changing from
 * Connecting to Connected"; equal states are not rejected.
 */
using System;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events
{
    public class StateChangeEventArgs : EventArgs
    {
        public DeviceState OldState { get; }

        public DeviceState NewState { get; }

        public StateChangeEventArgs(DeviceState oldState, DeviceState newState)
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
