// Stand-in for the NOAHlink driver's COM library (NOAHlinkDRVLib): the programmer's general
// object, with the events and the logout the NOAHlink service uses. No device is behind it; the
// user events that the I2C objects (stand-in HI_I2C2Lib) queue in a multi-command reach every
// live object through UserEvents.
using System;

namespace NOAHlinkDRVLib
{
    public enum NOAHlinkEvents
    {
        Unknown
    }

    public enum PowerOffSource
    {
        Unknown
    }

    public delegate void OnSysErrorEventHandler(NOAHlinkEvents noaHlinkEvent, int location, string eventString);

    public delegate void OnPowerOffEventHandler(PowerOffSource source);

    public delegate void OnChannelErrorEventHandler(int hr, string message);

    public delegate void OnBatteryStatusEventHandler(int batteryLow, int reminderMinutes, int showMessageBox, string message);

    public delegate void OnUserEventEventHandler(byte senderTask, int param1, int param2, int param3, int param4);

    public interface NOAHlink
    {
        event OnSysErrorEventHandler OnSysError;
        event OnPowerOffEventHandler OnPowerOff;
        event OnChannelErrorEventHandler OnChannelError;
        event OnBatteryStatusEventHandler OnBatteryStatus;
        event OnUserEventEventHandler OnUserEvent;

        void Logout(byte id);
    }

    public class NOAHlinkClass : NOAHlink
    {
        public NOAHlinkClass()
        {
            UserEvents.Raised += (senderTask, p1, p2, p3, p4) => OnUserEvent?.Invoke(senderTask, p1, p2, p3, p4);
        }

        public event OnSysErrorEventHandler OnSysError;
        public event OnPowerOffEventHandler OnPowerOff;
        public event OnChannelErrorEventHandler OnChannelError;
        public event OnBatteryStatusEventHandler OnBatteryStatus;
        public event OnUserEventEventHandler OnUserEvent;

        public void Logout(byte id)
        {
        }
    }

    /// <summary>
    /// The programmer's user-event channel: a user event that a multi-command ends with is raised
    /// on every general object.
    /// </summary>
    public static class UserEvents
    {
        public static event OnUserEventEventHandler Raised;

        public static void Raise(byte senderTask) => Raised?.Invoke(senderTask, 0, 0, 0, 0);
    }
}
