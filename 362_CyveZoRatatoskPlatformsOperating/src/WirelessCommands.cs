namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    using System.Threading;
    using CyveZo.Ratatosk.Product;

    /// <summary>
    /// Functionality relating wireless transmission.
    /// </summary>
    public class WirelessCommands : BlackboardComponent
    {
        /// <summary>
        /// Sets the radio into sleep mode.
        /// When radio is in sleep mode, only BLE connections are possible.
        /// When radio is reactivated from regular BLE, the CyveZoOne connection is reestablished.
        /// </summary>
        /// <param name="channel">The channel to perform the command on.</param>
        /// <param name="milliSecondsToSleep">Amount of time for which the radio subsystem should sleep before resuming proprietary communication and broadcasting</param>
        [SharedCommand]
        public void SetRadioIntoSleepMode(Channel channel, int milliSecondsToSleep)
        {
            // The sleep time is sent in units of 10 ms, and integer division drops the remainder.
            // For example, 1234 ms becomes 123. Negative input, or input above 327670 ms, does not
            // fit the short parameter and wraps.
            var sleepTimeAsHundret = (ushort)(milliSecondsToSleep / 10);

            Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.RequestRadioSleep, (short)sleepTimeAsHundret, 5000);

            // There is a short 10 ms pause after the sleep request before the method returns.
            Thread.Sleep(10);
        }

        /// <summary>
        /// Sets the radio into ship mode.
        /// When radio is in this mode, the device will power down.
        /// When placed in the charger, the radio will power up and resume normal BLE operation
        /// </summary>
        /// <param name="channel">The channel to perform the command on.</param>
        [SharedCommand]
        public void SetRadioIntoShipMode(Channel channel)
        {
            // The parameter is unused and is sent as 0. Per the summary, the device powers down
            // and comes back up only in the charger.
            Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.EventEnterShipMode, 0, 5000);
        }

        /// <summary>
        /// Powers off the device.
        /// </summary>
        /// <param name="channel">The channel to perform the command on.</param>
        [SharedCommand]
        public void PowerOff(Channel channel)
        {
            // This uses the recharge power-off event with an unused parameter of 0 and the same
            // 5000 value as the other commands.
            Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.EventRechargePowerOff, 0, 5000);
        }
    }
}
