// Stand-in for Microsoft.Win32.SystemEvents (Windows power notifications), which runs only on
// Windows: the power mode event, raised when a caller reports a suspend or a resume.
using System;

namespace Microsoft.Win32
{
    public enum PowerModes
    {
        Resume = 1,
        StatusChange = 2,
        Suspend = 3
    }

    public class PowerModeChangedEventArgs : EventArgs
    {
        public PowerModeChangedEventArgs(PowerModes mode)
        {
            Mode = mode;
        }

        public PowerModes Mode { get; }
    }

    public delegate void PowerModeChangedEventHandler(object sender, PowerModeChangedEventArgs e);

    public static class SystemEvents
    {
        public static event PowerModeChangedEventHandler PowerModeChanged;

        /// <summary>
        /// Tells every subscriber that the machine suspends or resumes.
        /// </summary>
        public static void RaisePowerModeChanged(PowerModes mode)
        {
            PowerModeChanged?.Invoke(null, new PowerModeChangedEventArgs(mode));
        }
    }
}
