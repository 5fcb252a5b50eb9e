/*
 * Sends radio sleep, ship mode and power-off requests to the device as firmware events over a
 * channel. After sending, each command pauses 10 ms unless the channel uses the serial protocol.
 * Ship mode and power-off take their timeout from the NormalEventTimeout property, while sleep
 * uses the timeout the caller passes in.
 */
using System;
using System.Threading;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    public class WirelessCommands : BlackboardComponent
    {
        [SharedCommand]
        public void SetRadioIntoSleepMode(Channel channel, int milliSecondsToSleep, short timeOutInMilliSeconds)
        {
            // The firmware takes units of 10 ms and integer division truncates, so 1234 ms becomes
            // 123 (1230 ms), and anything below 10 ms becomes 0.
            var sleepTimeInTensOfMs = (ushort)(milliSecondsToSleep / 10);
            // The caller's timeout is passed through unchanged rather than read from
            // NormalEventTimeout.
            Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.RequestRadioSleep, (short)sleepTimeInTensOfMs, timeOutInMilliSeconds);

            if (channel.CurrentProtocol != Protocols.Serial)
            {
                Thread.Sleep(10); // Necessary to wait for algorithm to handle radio command
            }
        }

        [SharedCommand]
        public void SetRadioIntoShipMode(Channel channel)
        {
            // Ship mode needs no argument, so the event parameter is 0.
            Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.EventEnterShipMode, 0, (short)Blackboard.Properties["NormalEventTimeout"].Value);

            if (channel.CurrentProtocol != Protocols.Serial)
            {
                Thread.Sleep(10); // Necessary to wait for algorithm to handle radio command
            }
        }

        [SharedCommand]
        public void PowerOff(Channel channel)
        {
            // Power-off is sent as the recharge power-off event with parameter 0.
            Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.EventRechargePowerOff, 0, (short)Blackboard.Properties["NormalEventTimeout"].Value);
            
            if (channel.CurrentProtocol != Protocols.Serial)
            {
                Thread.Sleep(10); // Necessary to wait for algorithm to handle radio command
            }
        }
    }
}
