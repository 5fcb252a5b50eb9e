/*
 * Starts and stops accessory streaming by firing an OS event on the channel through the
 * blackboard's commands. Both commands reject a null channel, a null streamer or an unpaired
 * streamer, then branch on the streamer's super type. Stationary auditory streamers get
 * FitSasStreaming and Bluetooth bridges get FitBtbStreaming; any other type throws
 * NotSupportedException. The event's first parameter picks the streamer index and the second
 * carries the configured jump timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
	/// <summary>
	/// The SAS count caps how many paired SAS accessories StartStreaming searches, so a streamer
	/// past this count is rejected even when paired.
	/// </summary>
	[Property("Os.NumberOfSas", typeof(int), DefaultValue = 3, FromConfiguration = true)]
	[Property("Os.JumpToSpecificSasIndexTimeOut", typeof(short), FromConfiguration = true, MinValue = (short)50, DefaultValue = (short)5000)]
    public class WirelessStreamPlayer : BlackboardComponent
    {
        #region Commands
        /// <summary>
        /// The attribute places this before StartHandler.Start. Both streamer types are sent
        /// parameter 0 rather than a looked-up index.
        /// </summary>
        [RunBefore("StartHandler.Start")]
        public void StopStreaming(Channel channel, Accessory streamer)
        {
            if (channel == null) throw new ArgumentNullException("channel");
            if (streamer == null) throw new ArgumentNullException("streamer");
            if (!streamer.IsPaired) throw new ArgumentException("streamer " + streamer.Name + " not paired");

            switch (streamer.SuperType)
            {
                case AccessoryType.StationaryAuditoryStreamer:
                    // The timeout property is cast to short; its declared default is 5000 and its
                    // minimum is 50.
                    Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.FitSasStreaming, (short)0, (short)Blackboard.Properties["Os.JumpToSpecificSasIndexTimeOut"].Value);
                    break;
                case AccessoryType.BluetoothBridge:
                    Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.FitBtbStreaming, (short)0, (short)Blackboard.Properties["Os.JumpToSpecificSasIndexTimeOut"].Value);
                    break;
                default:
                    throw new NotSupportedException("Unsupported streamer:" + streamer.Name);
            }
        }

        [SharedCommand]
        public void StartStreaming(Channel channel, Accessory streamer)
        {
            if (channel == null) throw new ArgumentNullException("channel");
            if (streamer == null) throw new ArgumentNullException("streamer");
            if (!streamer.IsPaired) throw new ArgumentException("streamer " + streamer.Name + " not paired");

            // SAS streamers are addressed by their position among SAS accessories in RAM, while
            // Bluetooth bridges always use index 1.
            switch (streamer.SuperType)
            {
                case AccessoryType.StationaryAuditoryStreamer:
                    var sasAccessoryList = Blackboard.Commands[@"WirelessConfiguration.GetAccessoriesFromRam"].Invoke(channel) as IEnumerable<Accessory>;
                    var nsas = (int)Blackboard.Properties["Os.NumberOfSas"].Value;
                    // The index is a position in the list read from RAM over the channel, counting
                    // only accessories of the streamer's own super type.
                    var sasList = sasAccessoryList.Where(sas => sas.SuperType == streamer.SuperType).ToArray();
                    // Only the first NumberOfSas entries are searched. With the default of 3, a
                    // matching SAS in fourth position is never reached, and the call ends in the
                    // exception below.
                    for (short i = 0; i < nsas && i < sasList.Length; i++)
                    {
                        // Entries are matched by network address, not by name or object identity.
                        if (sasList[i].NetworkAddress.Address == streamer.NetworkAddress.Address)
                        {
                            // The zero-based position becomes the one-based index sent in the
                            // event, so the second SAS (i = 1) is sent as 2.
                            i++;        // the number of sas is one-base. +1 convert it to base-one!
                            Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.FitSasStreaming, i, (short)Blackboard.Properties["Os.JumpToSpecificSasIndexTimeOut"].Value);
                            return;
                        }
                    }
                    throw new ArgumentException("SAS " + streamer.Name + " not paired");
                case AccessoryType.BluetoothBridge:
                    // Bridges are not looked up; index 1 is sent directly.
                    Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.FitBtbStreaming, (short)1, (short)Blackboard.Properties["Os.JumpToSpecificSasIndexTimeOut"].Value);
                    break;
                default:
                    throw new NotSupportedException("Unsupported streamer:" + streamer.Name);
            }
        }
        #endregion
    }
}
