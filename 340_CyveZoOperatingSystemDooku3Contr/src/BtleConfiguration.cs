/*
 * Exposes BLE-related properties (apps interface flag, attenuations, BLE identifier) as persistent
 * and GATT variables, changes the price point inside the mini identification, and moves the GATT
 * database layout item between the device, the fitting block and the blackboard. The property
 * encoders and decoders are static and work only on the variables passed in, while the instance
 * methods use the blackboard's storage layout. When a fitting block is loaded, the GATT database
 * is copied from and into it instead of going over the channel, and RunAfter/RunBefore attributes
 * place these steps around the fitting block read and write. After loading, the GATT synchronizer,
 * if one is registered, decodes the program from the GATT data.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    [Property("BleIdentifier", typeof(int), FromConfiguration = true, DefaultValue = -1, Description = "The identifier of the product as broadcast over BLE, will be mapped to a Device Name by a database lookup.")]
    [Property("IsAppsInterfaceEnabled", typeof(bool), FromConfiguration = true, DefaultValue = false, IsVisibleOn = "*", Description = "Whether or not the advanced mobile phone interface is enabled")]
    [Property("AttenuationDefaults", typeof(byte[]), IsNotForPreset = true, IsVisibleOn = "*", Description = "Must contain two bytes; the first is the microphone and the second the streaming default attenuation.")]
    [Property("MicAttenuation", typeof(byte), IsNotForPreset = true, IsVisibleOn = "*", Description = "Microphone attenuation, 0 means mute.")]
    [Property("StreamAttenuation", typeof(byte), IsNotForPreset = true, IsVisibleOn = "*", Description = "Secondary input. attenuation. 0 means mute.")]
    [Property("BleFeaturesAreAllowed", typeof(bool), DefaultValue = true, IsShared = true, FromConfiguration = true, IsVisibleOn = "*")]
    public class BtleConfiguration : BlackboardComponent
    {
        private const string MiniIdentificationName = "MiniIdentification";
        private const string PricePointCertificateName = "PricePointCertificate";
        private const string GattMicAttenuation = "LEAMicAttenuation";
        private const string GattStreamAttenuation = "LEAStreamAttenuation";
        private const string GattAttenuation = "GNAttenuationDefaults";
        private const string GattDeviceId = "GNDevInfoDeviceID";

        /// <summary>
        /// Evaluated on every access: it searches the layout items for the first GATT database item
        /// inside the fitting block and gives null when there is none or no blackboard or storage
        /// layout.
        /// </summary>
        private GattDatabaseLayoutItem GattDatabase => this.Blackboard?.StorageLayout?.LayoutItems.Values.FirstOrDefault(i => i is GattDatabaseLayoutItem && i.IsInFittingBlock) as GattDatabaseLayoutItem;

        public FittingBlock FittingBlock
        {
            get
            {
                // Null when no storage layout is loaded; the GATT methods treat null as the signal
                // to use the channel instead of the fitting block.
                if (this.Blackboard.StorageLayout != null)
                    return this.Blackboard.StorageLayout.FittingBlock;

                return null;
            }
        }

        #region properties

        [PropertyEncoder(PropertyNames = new[] { "IsAppsInterfaceEnabled" })]
        public static PersistentVariable EncodeAppsEnabled(bool isAppsInterfaceEnabled)
        {
            // Stored as a short: 1 for enabled, 0 for disabled.
            return PersistentVariable.Create("IsAppsInterfaceEnabled", typeof(short), (short)(isAppsInterfaceEnabled ? 1 : 0));
        }

        [PropertyDecoder("IsAppsInterfaceEnabled")]
        public static bool? DecodeAppsEnabled(Stream stream)
        {
            var persistentVariable = PersistentVariable.Create("IsAppsInterfaceEnabled", typeof(short));
            persistentVariable.Read(stream);
            // Only an exact 1 decodes as true; 0 or any other stored value gives false, and null
            // is never returned.
            return (short)persistentVariable.Value == 1;
        }

        /// <summary>
        ///     Encodes the mic attenuation preset into a gatt variable
        /// </summary>
        [PropertyEncoder(PropertyNames = new[] { "MicAttenuation" })]
        public static GattVariable EncodeMicAttenuation(byte micAttenuation)
        {
            return new GattVariable(GattMicAttenuation, micAttenuation);
        }

        /// <summary>
        ///     Decodes the mic attenuation
        /// </summary>
        [PropertyDecoder("MicAttenuation")]
        public static byte? DecodeMicAttenuation(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeNumber<byte>(GattMicAttenuation, stream);
        }

        /// <summary>
        ///     Encodes the stream attenuation preset into a gatt variable
        /// </summary>
        [PropertyEncoder(PropertyNames = new[] { "StreamAttenuation" })]
        public static GattVariable EncodeStreamAttenuation(byte streamAttenuation)
        {
            return new GattVariable(GattStreamAttenuation, streamAttenuation);
        }

        /// <summary>
        ///     Decodes the stream attenuation
        /// </summary>
        [PropertyDecoder("StreamAttenuation")]
        public static byte? DecodeStreamAttenuation(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeNumber<byte>(GattStreamAttenuation, stream);
        }

        /// <summary>
        ///     Encodes the attenuation defaults (the first item is the mic attenuation and the second the stream attenuation)
        /// </summary>
        /// <param name="attenuationDefaults">Must contain two items</param>
        [PropertyEncoder(PropertyNames = new[] { "AttenuationDefaults" })]
        public static GattVariable EncodeAttenuationDefaults(byte[] attenuationDefaults)
        {
            if (attenuationDefaults == null) throw new ArgumentNullException("attenuationDefaults");
            // A value such as {10, 20} passes, while {10} or {10, 20, 30} throws before any GATT
            // variable is built.
            if (attenuationDefaults.Length != 2) throw new ArgumentException("Must have exactly two items.", "attenuationDefaults");

            return new GattVariable(GattAttenuation, attenuationDefaults);
        }

        /// <summary>
        ///     Decodes the attenuation defaults (the first item is the mic attenuation and the second the stream attenuation)
        /// </summary>
        [PropertyDecoder("AttenuationDefaults")]
        public static byte[] DecodeAttenuationDefaults(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeArray<byte>(GattAttenuation, stream);
        }

        /// <summary>
        ///     Encodes the bleidentifier
        /// </summary>
        [PropertyEncoder(PropertyNames = new[] { "BleIdentifier" })]
        public static GattVariable EncodeBleIdentifier(int bleIdentifier)
        {
            // The property default of -1 is encoded unchanged into GNDevInfoDeviceID.
            return new GattVariable(GattDeviceId, bleIdentifier);
        }

        /// <summary>
        ///     Decodes the bleidentifier
        /// </summary>
        [PropertyDecoder("BleIdentifier")]
        public static int? DecodeBleIdentifier(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeNumber<int>(GattDeviceId, stream);
        }

        #endregion


        #region pricepoint

        /// <summary>
        /// The device must be a flex device before its price point is changed. Over BLE, the
        /// connected node for the given side must report IsFlexDevice. On any other protocol, the
        /// price point is read from the certificate through direct memory access. The side argument
        /// is used only on the BLE path.
        /// </summary>
        public void ChangePricePoint(Channel channel, PricePoint newPricePoint, Side side)
        {
            if (channel == null) throw new ArgumentNullException("channel");
            //Read the identification from the HI
            if (channel.CurrentProtocol == Protocols.BluetoothLowEnergy)
            {
                // check device is a Ble device
                var leDevice = channel.Device as IBluetoothLowEnergyDevice;
                if (leDevice == null) throw new BlackboardException("Protocol is Ble but Device is not a Ble");

                // check side is connected
                var connectednode = leDevice.GetConnectedNode(side);
                if (connectednode == null) throw new BlackboardException("Hi is not connected to side: " + side);

                if (!connectednode.IsFlexDevice) throw new BlackboardException("Device is not a FlexDevice");
            }
            else
            {
                if (!channel.IsDirectMemoryAccessGranted) throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol + ", missing direct memory-access");

                // read certificate data
                var layoutItem = this.Blackboard.StorageLayout.GetLayoutItemByDisplayName<CertificateLayoutItem>(BtleConfiguration.PricePointCertificateName);
                layoutItem.Read(channel);
                // The certificate's price point is shifted left 16 bits into an int and wrapped in
                // a BleIdentifier, whose PricePoint must equal FlexDevice; otherwise a
                // BlackboardException is thrown.
                var blecertificateid = new BleIdentifier((int)(((PricePointAndTimerCertificate)layoutItem.Certificate).PricePoint << 16));
                if (blecertificateid.PricePoint!=PricePoint.FlexDevice)
                    throw new BlackboardException("Device is not a FlexDevice");
            }

            // must be connected to a HI
            if (FittingBlock == null) throw new BlackboardException("Fittingblock in BlackBoard is null");

            // get mini ID
            var miniIdentification = this.Blackboard.StorageLayout.GetLayoutItemByDisplayName<MiniIdentificationItem>(BtleConfiguration.MiniIdentificationName);

            // Only the price point is replaced: the current identifier is wrapped, its PricePoint
            // is set, and the result is stored back on the in-memory MiniIdentification item.
            // Nothing is written to the channel here.
            var bleIdentifier = new BleIdentifier(miniIdentification.BleIdentifier);
            bleIdentifier.PricePoint = newPricePoint;
            miniIdentification.BleIdentifier = bleIdentifier.ToBleIdentifier();
        }

        #endregion

        #region gattdb

        [RunAfter("FittingBlockHandler.ReadFittingBlock")]
        [RunBefore("PresetHandler.ReadFromPreset")]
        public void LoadGattDBFromFittingBlock(Channel channel)
        {
            // Passing null makes LoadGattDatabase copy from the fitting block when one is loaded;
            // otherwise the database is read over the channel.
            LoadGattDatabase(FittingBlock != null ? null : channel);
        }

        private void LoadGattDatabase(Channel channel)
        {
            // Without a GATT database item in the fitting block, nothing is loaded and no decoding
            // runs.
            if (GattDatabase == null)
                return;

            if (channel != null)
            {
                GattDatabase.Read(channel);
            }
            else if (FittingBlock != null)
            {
                FittingBlock.CopyDataInto(GattDatabase);
            }

            // Decoding runs after loading even when neither branch above loaded anything (null
            // channel and no fitting block), so the synchronizer sees whatever the item currently
            // holds.
            var gattSynchronizer = Blackboard.Synchronizers.Values.FirstOrDefault(s => s is GattVariableSynchronizer) as GattVariableSynchronizer;
            if (gattSynchronizer != null)
                gattSynchronizer.DecodeProgramFromGatt();
        }

        /// <summary>
        /// Because this runs before the fitting block write, the GATT data has already been handed
        /// to the fitting block when the block is written.
        /// </summary>
        [RunBefore("FittingBlockHandler.WriteFittingBlock")]
        public void WriteGattDBIntoFittingBlock(Channel channel)
        {
            WriteGattDB(FittingBlock != null ? null : channel);
        }

        public void WriteGattDB(Channel channel)
        {
            if (GattDatabase == null)
                return;

            // With a channel, the item is written to the device. With a null channel and a loaded
            // fitting block, the item is passed to the fitting block's CopyDataFrom, the
            // counterpart of the CopyDataInto call used when loading. With neither, nothing
            // happens.
            if (channel != null)
            {
                GattDatabase.Write(channel);
            }
            else if (FittingBlock != null)
            {
                FittingBlock.CopyDataFrom(GattDatabase);
            }
        }

        #endregion
    }
}
