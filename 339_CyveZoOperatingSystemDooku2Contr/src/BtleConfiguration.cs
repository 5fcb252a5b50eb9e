/*
 * Declares BLE-related properties and maps each to a named GATT variable, or to a persistent short
 * for IsAppsInterfaceEnabled. It also moves the GATT database layout item either over a channel or
 * to and from the fitting block. A fitting block, when present, takes precedence over the channel.
 * Loading runs after the fitting block is read and before presets are read. After loading, a
 * registered GattVariableSynchronizer decodes program properties from the database.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    [Property("BleIdentifier", typeof(int), FromConfiguration = true, DefaultValue = -1, Description = "The identifier of the product as broadcast over BLE, will be mapped to a Device Name by a database lookup.")]
    [Property("IsAppsInterfaceEnabled", typeof(bool), FromConfiguration = true, DefaultValue = false, IsVisibleOn = "*", Description = "Whether or not the advanced mobile phone interface is enabled")]
    [Property("AttenuationDefaults", typeof(byte[]), IsNotForPreset = true, IsVisibleOn = "*", Description = "Must contain two bytes; the first is the microphone and the second the streaming default attenuation.")]
    [Property("MicAttenuation", typeof (byte), IsNotForPreset = true, IsVisibleOn = "*", Description = "Microphone attenuation, 0 means mute.")]
    [Property("StreamAttenuation", typeof(byte), IsNotForPreset = true, IsVisibleOn = "*", Description = "Secondary input. attenuation. 0 means mute.")]
    [Property("BleFeaturesAreAllowed", typeof(bool), DefaultValue = true, IsShared = true, FromConfiguration = true, IsVisibleOn = "*")]
    public class BtleConfiguration : BlackboardComponent
    {
        private const string GattMicAttenuation = "LEAMicAttenuation";
        private const string GattStreamAttenuation = "LEAStreamAttenuation";
        private const string GattAttenuation = "GNAttenuationDefaults";
        private const string GattDeviceId = "GNDevInfoDeviceID";
        
        /// <summary>
        /// Looked up anew on each access, so callers may get different results as the layout
        /// changes. Only a GATT item flagged IsInFittingBlock counts; null is returned without a
        /// blackboard, a layout or such an item.
        /// </summary>
        private GattDatabaseLayoutItem GattDatabase
        {
            get
            {
                if (Blackboard == null || Blackboard.StorageLayout == null) return null;

                return Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(i => i is GattDatabaseLayoutItem
                    && i.IsInFittingBlock) as GattDatabaseLayoutItem;
            }
        }

        public FittingBlock FittingBlock
        {
            get
            {
                return Blackboard.StorageLayout == null ? null : Blackboard.StorageLayout.FittingBlock;
            }
        }

        [PropertyEncoder("IsAppsInterfaceEnabled")]
        public static PersistentVariable EncodeAppsEnabled(bool isAppsInterfaceEnabled)
        {
            // The flag is stored as a short: 1 for true and 0 for false.
            return PersistentVariable.Create("IsAppsInterfaceEnabled", typeof(short), (short)(isAppsInterfaceEnabled ? 1 : 0));
        }

        [PropertyDecoder("IsAppsInterfaceEnabled")]
        public static bool? DecodeAppsEnabled(Stream stream)
        {
            var variable = PersistentVariable.Create("IsAppsInterfaceEnabled", typeof(short));

            variable.Read(stream);

            // Only exactly 1 decodes as true; any other stored value, such as 2, gives false. The
            // result is never null.
            return ((short)variable.Value) == 1;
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
            if (attenuationDefaults == null)
            {
                throw new ArgumentNullException("attenuationDefaults");
            }

            // The two bytes are the microphone and streaming defaults, in that order. Any other
            // length is rejected before encoding.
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
            // The configured default of -1 is encoded like any other identifier.
            return new GattVariable(GattDeviceId, bleIdentifier);
        }

        [PropertyDecoder("BleIdentifier")]
        public static int? DecodeBleIdentifier(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeNumber<int>(GattDeviceId, stream);
        }

        /// <summary>
        /// Loads the gatt database from the fitting block or the channel. Only the item belonging the fitting block is decoded for decorated properties.
        /// </summary>
        /// <param name="channel">The channel to load from. If it is null the gatt database is loaded from the fitting block.</param>
        [RunAfter("FittingBlockHandler.ReadFittingBlock")]
        [RunBefore("PresetHandler.ReadFromPreset")]
        public void LoadGattDBFromFittingBlock(Channel channel)
        {
            // When a fitting block exists, the channel is ignored and the database is copied from
            // the block.
            LoadGattDatabase(FittingBlock != null ? null : channel);
        }

        void LoadGattDatabase(Channel channel)
        {
            // Without a GATT database item, the load does nothing, including the decoding step.
            if (GattDatabase == null)
                return;

            // If both the channel and the fitting block are null, neither branch runs, but
            // decoding below still happens on whatever data the item already holds.
            if (channel != null)
            {
                GattDatabase.Read(channel);
            }
            else if (FittingBlock != null)
            {
                FittingBlock.CopyDataInto(GattDatabase);
            }

            // Decode properties such as "ProgramName" and "ProgramCategory" from gatt database.
            var gattSynchronizer = Blackboard.Synchronizers.Values.FirstOrDefault(s => s is GattVariableSynchronizer) as GattVariableSynchronizer;
            // Program properties are decoded from the GATT database only when a
            // GattVariableSynchronizer is registered on the blackboard.
            if (gattSynchronizer != null)
            {
                gattSynchronizer.DecodeProgramFromGatt();
            }
        }

        /// <summary>
        /// Writes the gatt database into fitting block
        /// </summary>
        [RunBefore("FittingBlockHandler.WriteFittingBlock")]
        public void WriteGattDBIntoFittingBlock(Channel channel)
        {
            // Uses the same precedence as loading. Running before the fitting block write places
            // the GATT data in the block before it is written.
            WriteGattDB(FittingBlock != null ? null : channel);

        }

        /// <summary>
        /// With a null channel and no fitting block, nothing is written.
        /// </summary>
        public void WriteGattDB(Channel channel)
        {
            if (GattDatabase == null)
                return;

            if (channel != null)
            {
                GattDatabase.Write(channel);
            }
            else if (FittingBlock != null)
            {
                FittingBlock.CopyDataFrom(GattDatabase);
            }
        }
    }
}
