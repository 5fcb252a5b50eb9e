/*
 * Declares the BLE-related properties with their encoders and decoders, and moves the GATT
 * database layout item between the device and the fitting block. The apps-interface flag is stored
 * as a short persistent variable, while the microphone and stream attenuations, the attenuation
 * defaults and the BLE identifier map to named GATT variables. LoadGattDBFromFittingBlock runs
 * after the fitting block is read and before the preset is read. It fills the GATT database item
 * from the fitting block when one exists, otherwise from the channel, and then asks the GATT
 * synchronizer to decode the program. WriteGattDBIntoFittingBlock runs before the fitting block is
 * written and sends the item out by the same two routes.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    [Property("IsAppsInterfaceEnabled", typeof(bool), FromConfiguration = true, DefaultValue = false, IsVisibleOn = "*", Description = "Whether or not the advanced mobile phone interface is enabled")]
    [Property("BleIdentifier", typeof(int), FromConfiguration = true, DefaultValue = -1, Description = "The identifier of the product as broadcast over BLE, will be mapped to a Device Name by a database lookup.")]
    [Property("AttenuationDefaults", typeof(byte[]), IsNotForPreset = true, IsVisibleOn = "*", Description = "Must contain two bytes; the first is the microphone and the second the streaming default attenuation.")]
    [Property("MicAttenuation", typeof(byte), IsNotForPreset = true, IsVisibleOn = "*", Description = "Microphone attenuation, 0 means mute.")]
    [Property("StreamAttenuation", typeof(byte), IsNotForPreset = true, IsVisibleOn = "*", Description = "Secondary input. attenuation. 0 means mute.")]
    [Property("BleFeaturesAreAllowed", typeof(bool), DefaultValue = true, IsShared = true, FromConfiguration = true, IsVisibleOn = "*")]
    public class BtleConfiguration : BlackboardComponent
    {
        private const string GattMicAttenuation = "LEAMicAttenuation";
        private const string GattStreamAttenuation = "LEAStreamAttenuation";
        private const string GattAttenuation = "GNAttenuationDefaults";
        private const string GattDeviceId = "GNDevInfoDeviceID";

        [PropertyEncoder("IsAppsInterfaceEnabled")]
        public static PersistentVariable EncodeAppsEnabled(bool isAppsInterfaceEnabled)
        {
            // Stored as a short, 1 for enabled and 0 for disabled.
            return PersistentVariable.Create("IsAppsInterfaceEnabled", typeof(short), (short)(isAppsInterfaceEnabled ? 1 : 0));
        }
        [PropertyDecoder("IsAppsInterfaceEnabled")]
        public static bool? DecodeAppsEnabled(Stream stream)
        {
            var ret = PersistentVariable.Create("IsAppsInterfaceEnabled", typeof(short));
            ret.Read(stream);
            // Only the value 1 decodes as true; any other stored number gives false, and this
            // decoder never returns null.
            return ((short)ret.Value == 1);
        }

        [PropertyEncoder("MicAttenuation")]
        public static GattVariable EncodeMicAttenuation(byte micAttenuation)
        {
            return new GattVariable(GattMicAttenuation, micAttenuation);
        }

        [PropertyDecoder("MicAttenuation")]
        public static byte? DecodeMicAttenuation(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeNumber<byte>(GattMicAttenuation, stream);
        }

        [PropertyEncoder("StreamAttenuation")]
        public static GattVariable EncodeStreamAttenuation(byte streamAttenuation)
        {
            return new GattVariable(GattStreamAttenuation, streamAttenuation);
        }

        [PropertyDecoder("StreamAttenuation")]
        public static byte? DecodeStreamAttenuation(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeNumber<byte>(GattStreamAttenuation, stream);
        }

        [PropertyEncoder("AttenuationDefaults")]
        public static GattVariable EncodeAttenuationDefaults(byte[] attenuationDefaults)
        {
            if (null == attenuationDefaults)
            {
                throw new ArgumentNullException("attenuationDefaults");
            }
            // Exactly two bytes are required: per the property description, the microphone default
            // comes first and the streaming default second.
            if (attenuationDefaults.Length != 2)
            {
                throw new ArgumentException("Must have exactly two items.", "attenuationDefaults");
            }
            return new GattVariable(GattAttenuation, attenuationDefaults);
        }

        [PropertyDecoder("AttenuationDefaults")]
        public static byte[] DecodeAttenuationDefaults(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeArray<byte>(GattAttenuation, stream);
        }

        [PropertyEncoder("BleIdentifier")]
        public static GattVariable EncodeBleIdentifier(int bleIdentifier)
        {
            return new GattVariable(GattDeviceId, bleIdentifier);
        }

        [PropertyDecoder("BleIdentifier")]
        public static int? DecodeBleIdentifier(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeNumber<int>(GattDeviceId, stream);
        }

        /// <summary>
        /// Looked up on every access, it returns the first layout item that is a
        /// GattDatabaseLayoutItem and lies in the fitting block, or null when the blackboard or its
        /// storage layout is missing.
        /// </summary>
        private GattDatabaseLayoutItem GattDatabase
        {
            get
            {
                if (null == Blackboard || null == Blackboard.StorageLayout)
                {
                    return null;
                }
                return Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(
                    i => i is GattDatabaseLayoutItem && i.IsInFittingBlock) as GattDatabaseLayoutItem;
            }
        }

        public FittingBlock FittingBlock
        {
            get
            {
                if (Blackboard.StorageLayout != null)
                    return Blackboard.StorageLayout.FittingBlock;
                return null;
            }
        }

        [RunAfter("FittingBlockHandler.ReadFittingBlock")]
        [RunBefore("PresetHandler.ReadFromPreset")]
        public void LoadGattDBFromFittingBlock(Channel channel)
        {
            // A channel is passed on only when there is no fitting block; with a fitting block
            // present, the null channel makes LoadGattDatabase copy from the block.
            LoadGattDatabase(FittingBlock == null ? channel : null);
        }

        private void LoadGattDatabase(Channel channel)
        {
            if (null == GattDatabase)
            {
                return;
            }
            // A channel takes precedence over the fitting block; with neither, the item keeps its
            // current data.
            if (null != channel)
            {
                GattDatabase.Read(channel);
            }
            else if (null != FittingBlock)
            {
                FittingBlock.CopyDataInto(GattDatabase);
            }
            // The first GattVariableSynchronizer is asked to decode the program even when neither
            // source branch ran; without a synchronizer this step is skipped.
            var sync = Blackboard.Synchronizers.Values.FirstOrDefault(s => s is GattVariableSynchronizer) as GattVariableSynchronizer;
            if (null != sync)
            {
                sync.DecodeProgramFromGatt();
            }
        }
        [RunBefore("FittingBlockHandler.WriteFittingBlock")]
        public void WriteGattDBIntoFittingBlock(Channel channel)
        {
            // Uses the same choice as on load: the channel is used only when no fitting block
            // exists.
            WriteGattDB(FittingBlock == null ? channel : null);
        }

        public void WriteGattDB(Channel channel)
        {
            if (null == GattDatabase)
            {
                return;
            }
            // With a channel, the item is written to the device; otherwise its data is copied into
            // the fitting block, and with neither nothing is written.
            if (null != channel)
            {
                GattDatabase.Write(channel);
            }
            else if (null != FittingBlock)
            {
                FittingBlock.CopyDataFrom(GattDatabase);
            }
        }

    }
}
