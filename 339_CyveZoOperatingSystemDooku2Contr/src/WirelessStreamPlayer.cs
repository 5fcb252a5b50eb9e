/*
 * Sends streaming events to a channel for a paired wireless streamer accessory, picking the event
 * by the streamer's SuperType. StopStreaming is marked to run before "StartHandler.Start" and
 * sends parameter 0 for SAS and BTB streamers. StartStreaming sends 1 for BTB, and for SAS sends
 * the streamer's 1-based slot position among the paired SAS accessories. Both methods pass the
 * configured jump timeout with the event, and SAS lookup is limited by the configured slot count.
 */
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using System;
using System.Linq;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    /// <summary>
    /// Both settings come from configuration; the timeout defaults to 5000 and cannot be set below
    /// 50.
    /// </summary>
    [Property("Os.NumberOfSas", typeof(int), DefaultValue = 3, FromConfiguration = true)]
    [Property("Os.JumpToSpecificSasIndexTimeOut", typeof(short), FromConfiguration = true, MinValue = (short)50, DefaultValue = (short)5000)]
    public class WirelessStreamPlayer : BlackboardComponent
    {
        /// <summary>
        /// Stop streaming from the streamer before start
        /// </summary>
        [RunBefore("StartHandler.Start")]
        public void StopStreaming(Channel channel, Accessory streamer)
        {
            if (channel == null) throw new ArgumentNullException(nameof(channel));
            if (streamer == null) throw new ArgumentNullException(nameof(streamer));
            if (!streamer.IsPaired) throw new ArgumentException("streamer " + streamer.Name + " not paired");

            switch (streamer.SuperType)
            {
                case AccessoryType.Sas:
                    // The value 0 is the stop value for either event, kept apart from the slot
                    // numbers StartStreaming sends, which start at 1.
                    Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.FitSasStreaming, 0, (short)Blackboard.Properties["Os.JumpToSpecificSasIndexTimeOut"].Value);
                    break;
                case AccessoryType.Btb:
                    Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.FitBtbStreaming, 0, (short)Blackboard.Properties["Os.JumpToSpecificSasIndexTimeOut"].Value);
                    break;
                default:
                    throw new NotSupportedException("Unsupported streamer:" + streamer.Name);
            }
        }

        /// <summary>
        /// Switch source to stream player and select the paired streamer as the source.
        /// </summary>
        [SharedCommand]
        public void StartStreaming(Channel channel, Accessory streamer)
        {
            if (channel == null) throw new ArgumentNullException(nameof(channel));
            if (streamer == null) throw new ArgumentNullException(nameof(streamer));
            if (!streamer.IsPaired) throw new ArgumentException("streamer " + streamer.Name + " not paired");
            switch (streamer.SuperType)
            {
                case AccessoryType.Btb:
                    Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.FitBtbStreaming, 1, (short)Blackboard.Properties["Os.JumpToSpecificSasIndexTimeOut"].Value);
                    break;

                case AccessoryType.Sas:
                    var pairedAccessories = Blackboard.Commands["WirelessConfiguration.GetAccessoriesFromRam"].Invoke(channel) as System.Collections.Generic.IEnumerable<Accessory>;
                    var numOfSasSlots = (int)Blackboard.Properties["Os.NumberOfSas"].Value;
                    // The slot a SAS occupies is its position in this filtered list, so the order
                    // of the list from RAM decides which index is sent.
                    var pairedSas = pairedAccessories.Where((sas) => (sas.SuperType == streamer.SuperType)).ToArray();
                    short j;
                    // Only the first numOfSasSlots SAS entries are searched; with 3 slots, a
                    // streamer in the fourth position is not found.
                    for (j = 0; j < numOfSasSlots && j < pairedSas.Length; j++)
                    {
                        if (pairedSas[j].NetworkAddress.Address == streamer.NetworkAddress.Address)
                        {
                            // Turns the 0-based position into a 1-based slot; a match at position
                            // 1 sends 2.
                            j++;
                            Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.FitSasStreaming, j, (short)Blackboard.Properties["Os.JumpToSpecificSasIndexTimeOut"].Value);
                            return;
                        }
                    }
                    // Reached when the streamer's network address matches none of the searched
                    // slots.
                    throw new ArgumentException("SAS " + streamer.Name + " not paired");

                default:
                    throw new NotSupportedException("Unsupported streamer:" + streamer.Name);
            }
        }
    }
}
