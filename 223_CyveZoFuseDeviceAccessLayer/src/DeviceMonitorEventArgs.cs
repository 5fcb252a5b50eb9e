using System;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DeviceAccessLayer
{
    /// <summary>
    /// An instrument's connection found lost or back by the device monitor.
    /// </summary>
    public class ConnectionStatusEventArgs : EventArgs
    {
        public ConnectionStatusEventArgs(EarSide side, bool isConnected)
        {
            Side = side;
            IsConnected = isConnected;
        }

        public EarSide Side { get; private set; }

        public bool IsConnected { get; private set; }
    }

    /// <summary>
    /// An instrument's battery state read by the device monitor.
    /// </summary>
    public class BatteryStatusEventArgs : EventArgs
    {
        public BatteryStatusEventArgs(EarSide side, bool isBatteryLow)
        {
            Side = side;
            IsBatteryLow = isBatteryLow;
        }

        public EarSide Side { get; private set; }

        public bool IsBatteryLow { get; private set; }
    }

    /// <summary>
    /// An error on the device monitor's background thread.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }
    }

    public class SignalStrengthEventArgs : EventArgs
    {
        public SignalStrengthEventArgs(EarSide side, int signalStrength)
        {
            // Only a single ear is accepted, because a signal strength belongs to one side.
            if (EarSide.NO_EARS == side || EarSide.BOTH_EARS == side)
            {
                throw new ArgumentException(string.Format("Cannot pass {0} for side parameter.", side));
            }

            this.Side = side;
            this.SignalStrength = signalStrength;
        }

        public EarSide Side { get; private set; }

        public int SignalStrength { get; private set; }
    }
}
