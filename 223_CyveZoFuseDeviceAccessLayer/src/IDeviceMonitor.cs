/*
 * Declares a disposable monitor that raises connection, battery, signal-strength and error events.
 * Start takes separate intervals for each kind, with the wireless-strength interval defaulting to
 * 1000. Connection and battery monitoring can each be paused and resumed on their own.
 */
using CyveZo.Fuse.Common;
using System;

namespace CyveZo.Fuse.DeviceAccessLayer
{
    interface IDeviceMonitor : IDisposable
    {
        event EventHandler<ConnectionStatusEventArgs> ConnectionStatus;
        event EventHandler<BatteryStatusEventArgs> BatteryStatus;
        event EventHandler<ErrorEventArgs> Error;
        event EventHandler<SignalStrengthEventArgs> SignalStrengthStatus;

        int SignalStrength { get; }

        void Start(short connectionInterval, short batteryInterval, short wirelessStrengthInterval =1000);
        void Stop();
        void PauseConnectionMonitoring();
        void ResumeConnectionMonitoring();
        void PauseBatteryMonitoring();
        void ResumeBatteryMonitoring();
    }
}
