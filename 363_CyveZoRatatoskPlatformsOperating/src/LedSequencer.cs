/*
 * Declares the two LED player switches as Os.* properties and encodes and decodes each to a
 * firmware variable holding 0 or 1 as a short. It also starts LED sequences through the
 * OsEventHandler.ExecuteEventWithParameter command. PlaySequenceFromStringArgument turns a
 * sequence name into its number and hands it to PlaySequence, which checks the range and issues
 * the command.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    [CyveZo.Ratatosk.Product.PropertyAttribute(@"Os.IsLedPlayerEnabled", typeof(bool), DefaultValue = true, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [CyveZo.Ratatosk.Product.PropertyAttribute(@"Os.IsLedPlayerStatusEnabled", typeof(bool), DefaultValue = true, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
    public class LedSequencer : BlackboardComponent
    {
        /// <summary>
        /// Firmware variable names shared by each encoder and its decoder; the decoders find their
        /// variable by exact name.
        /// </summary>
        private const string enableName = "osLedSignalingEnable";
        private const string statusEnabledName = "osLedSignalingStatusEnabled";

        [CyveZo.Ratatosk.Product.PropertyEncoder(new string[] { "Os.IsLedPlayerEnabled"})]
        public static FirmwareVariable IsLedPlayerEnabledEncoder(bool isLedPlayerEnabled)
        {
            // true is stored as 1 and false as 0.
            return new FirmwareVariable(enableName, (short)(isLedPlayerEnabled ? 1 : 0));
        }

        [CyveZo.Ratatosk.Product.PropertyDecoder("Os.IsLedPlayerEnabled")]
        public static bool? IsLedPlayerEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            // Returns null when the variable is absent from vars. Otherwise only a value of
            // exactly 1 reads as true, so 2 reads as false; the cast expects a boxed short.
            FirmwareVariable isLedPlayerEnabledFw = vars.FirstOrDefault(va => va.Name == LedSequencer.enableName);
            if (isLedPlayerEnabledFw != null)
            {
                return ((short)isLedPlayerEnabledFw.Value == 1);
            }
            return null;
        }


        [CyveZo.Ratatosk.Product.PropertyEncoder(new string[] { "Os.IsLedPlayerStatusEnabled" })]
        public static FirmwareVariable IsLedPlayerStatusEnabledEncoder(bool isLedPlayerStatusEnabled)
        {
            return new FirmwareVariable(statusEnabledName, (short)(isLedPlayerStatusEnabled ? 1 : 0));
        }

        [CyveZo.Ratatosk.Product.PropertyDecoder("Os.IsLedPlayerStatusEnabled")]
        public static bool? IsLedPlayerStatusEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            FirmwareVariable isLedPlayerStatusEnabledFw = vars.FirstOrDefault(va => va.Name == LedSequencer.statusEnabledName);
            if (isLedPlayerStatusEnabledFw != null)
            {
                return ((short)isLedPlayerStatusEnabledFw.Value == 1);
            }
            return null;
        }
    
        /// <summary>
        /// Rejects 0 and any number at or above the count of names in LedPlayerSequence: with six
        /// names, 6 throws and 5 passes. The method returns true whenever the command call does not
        /// throw.
        /// </summary>
        public bool PlaySequence(Channel channel, int sequenceNumber)
        {
            if (sequenceNumber >= Enum.GetNames(typeof(LedSequenceLayoutItem.LedPlayerSequence)).Length || sequenceNumber == 0)
            {
                throw new ArgumentOutOfRangeException("sequenceNumber");
            }
            Blackboard.Commands["OsEventHandler.ExecuteEventWithParameter"].Invoke(channel, new object[] { (short)62, (short)sequenceNumber, (short)1000 });
            return true;
        }

        public bool PlaySequenceFromStringArgument(Channel channel, string sequenceName)
        {
            if (channel == null || String.IsNullOrEmpty(sequenceName))
            {
                throw new ArgumentException("");
            }
            // Removes every space, so a name typed with spaces between its words can still match;
            // the match stays case-sensitive.
            string sequenceTrimmed = sequenceName.Replace(" ", "");
            if (!Enum.GetNames(typeof(LedSequenceLayoutItem.LedPlayerSequence)).Contains(sequenceTrimmed))
            {
                throw new ArgumentOutOfRangeException("sequenceName");
            }
            // The parsed value still goes through PlaySequence's range check, so a name whose
            // value is 0 is rejected there.
            return PlaySequence(channel, (int)Enum.Parse(typeof(LedSequenceLayoutItem.LedPlayerSequence), sequenceTrimmed));
        }

    }
}
