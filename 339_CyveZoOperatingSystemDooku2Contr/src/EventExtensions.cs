using System;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    /// <summary>
    /// Callers use this list to choose disconnect-aware execution; an event that drops the link but
    /// is missing here would be awaited as a normal event.
    /// </summary>
    static class EventExtensions
    {
        /// <summary>
        /// Conveniency method to allow checking if a command handled by the OS Event Handler
        /// will perform an auto-power off/hibernation or otherwise disconnect the communication
        /// channel.
        /// </summary>
        /// <param name="events">Event the OS Event Handler should try to execute</param>
        /// <returns>Returns true if the command will cause a disconnect</returns>
        public static bool CommandWillDisconnect(this OsEventHandler.Events events)
        {
            switch (events)
            {
                case OsEventHandler.Events.PowerDown:
                case OsEventHandler.Events.RequestRadioSleep:
                case OsEventHandler.Events.EventEnterShipMode:
                    return true;
            }

            return false;
        }
    }
}
