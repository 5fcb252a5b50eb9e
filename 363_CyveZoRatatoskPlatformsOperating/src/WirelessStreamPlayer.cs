/*
 * Exposes start and stop streaming commands for a paired accessory, each checking its arguments
 * and then invoking the OS event-with-parameter blackboard command. The event number depends on
 * the accessory super type, 57 for IOS and 58 for Android, and any other type is rejected. Stop
 * always sends parameter 0, while start sends 1 for Android, or for IOS the one-based position of
 * the streamer among the IOS accessories in RAM.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    #region Documentation

    /// <summary>
    /// The wireless stream player.
    /// </summary>
    #endregion
    [Property(
        "Os.NumberOfSas",
        typeof(int),
        DefaultValue = 3,
        FromConfiguration = true)]
    [Property(
        "Os.JumpToSpecificSasIndexTimeOut",
        typeof(short),
        FromConfiguration = true,
        MinValue = (short)50,
        DefaultValue = (short)5000)]

    public class WirelessStreamPlayer : BlackboardComponent
    {
        /// <summary>
        /// Stop streaming on OS.
        /// </summary>
        /// <param name="channel">channel who issued this command.</param>
        /// <param name="streamer">accessory used for streaming.</param>
        [RunBefore("StartHandler.Start")]
        public void StopStreaming(Channel channel, Accessory streamer)
        {
            // All argument checks run before any blackboard command is invoked, so invalid input
            // invokes nothing.
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (null == streamer)
            {
                throw new ArgumentNullException("streamer");
            }

            if (!streamer.IsPaired)
            {
                throw new ArgumentException("streamer " + streamer.Name + " not paired");
            }

            switch (streamer.SuperType)
            {
                case AccessoryType.IOS:
                    // The timeout value is unboxed to short, which matches the short type declared
                    // for that property on this class.
                    Blackboard.Commands["OsEventHandler.ExecuteEventWithParameter"].Invoke(
                        channel,
                        (short)57,
                        (short)0,
                        (short)Blackboard.Properties["Os.JumpToSpecificSasIndexTimeOut"].Value);
                    break;
                case AccessoryType.Android:
                    Blackboard.Commands["OsEventHandler.ExecuteEventWithParameter"].Invoke(
                        channel,
                        (short)58,
                        (short)0,
                        (short)Blackboard.Properties["Os.JumpToSpecificSasIndexTimeOut"].Value);
                    break;
                default:
                    throw new NotSupportedException("Unsupported streamer:" + streamer.Name);
            }
        }


        /// <summary>
        /// Start streaming on OS.
        /// </summary>
        /// <param name="channel">channel who issued this command.</param>
        /// <param name="streamer">accessory used for streaming.</param>
        [SharedCommand]
        public void StartStreaming(Channel channel, Accessory streamer)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (null == streamer)
            {
                throw new ArgumentNullException("streamer");
            }

            if (!streamer.IsPaired)
            {
                throw new ArgumentException("streamer " + streamer.Name + " not paired");
            }
            
            switch (streamer.SuperType)
            {
                case AccessoryType.IOS:
                    {
                        short index = 0;
                        // Accessories read from RAM are filtered to those with the streamer's
                        // super type, keeping their order, so an index into sas is the position
                        // among IOS accessories.
                        var accessories =
                            Blackboard.Commands["WirelessConfiguration.GetAccessoriesFromRam"].Invoke(channel) as IEnumerable<Accessory>;
                        // Unboxed to int, which matches the int type declared for the property,
                        // whose default is 3.
                        int numberOfSas = (int)Blackboard.Properties["Os.NumberOfSas"].Value;

                        Accessory[] sas = accessories
                            .Where(ios => ios.SuperType == streamer.SuperType).ToArray();


                        // The search stops at the smaller of the configured SAS count and the
                        // number of IOS accessories, so a match past that bound counts as not
                        // paired.
                        for (index = 0; index < numberOfSas && index < sas.Count(); ++index)
                        {
                            // Accessories are matched by the value of their network address, not
                            // by reference.
                            if (sas[index].NetworkAddress.Address == streamer.NetworkAddress.Address)
                            {
                                // Turns the zero-based array index into the one-based value that
                                // is sent. For example, a streamer found at sas[1] sends parameter
                                // 2, so an IOS start never sends the 0 that stop uses.
                                ++index;
                                Blackboard.Commands["OsEventHandler.ExecuteEventWithParameter"].Invoke(
                                    channel,
                                    (short)57,
                                    index,
                                    (short)Blackboard.Properties["Os.JumpToSpecificSasIndexTimeOut"].Value);
                                return;
                            }
                        }
                        // This is reached when no address matched within the bound, even though
                        // the streamer itself reported being paired.
                        throw new ArgumentException("SAS " + streamer.Name + " not paired");
                    }
                case AccessoryType.Android:
                    // Android needs no position lookup and always sends parameter 1.
                    Blackboard.Commands["OsEventHandler.ExecuteEventWithParameter"].Invoke(
                        channel,
                        (short)58,
                        (short)1,
                        (short)Blackboard.Properties["Os.JumpToSpecificSasIndexTimeOut"].Value);
                    break;
                default:
                    throw new NotSupportedException("Unsupported streamer:" + streamer.Name);
            }
        }
    }
}
