/*
 * Maps a fixed 38-byte identification record onto typed properties and converts it to and from XML
 * attributes. Most properties read or write their own slice of the byte buffer through the base
 * class accessors, at the offsets declared below. The two network addresses are different: they
 * are cached as objects, and their bytes are written only by their setters and by BeforeWrite.
 * AfterRead drops those caches so the next access rebuilds them from the freshly read bytes.
 * WriteSpecific emits the fields as attributes, and ReadSpecific parses them back through the same
 * setters, falling back to the older Brand and ReceiverConfig attribute names. A cached
 * BleIdentifier object combines the stored identifier with brand, configuration and version to
 * produce device names.
 */
namespace CyveZo.Ratatosk.NvramLayout
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    using CyveZo.Ratatosk.Communication;
    using CyveZo.Ratatosk.Extensions;
    using CyveZo.Ratatosk.Properties;
    using CyveZo.XPlatform.BleIdentifier;

    using NetworkAddress = CyveZo.Ratatosk.NetworkAddress;

    /// <summary>
    ///     Identification item.
    /// </summary>
    public class MiniIdentificationItem : FixedSizeLayoutItem
    {
        /// <summary>
        /// The serial number occupies bytes 4 to 13, and the setter left-pads shorter numbers to
        /// this many characters.
        /// </summary>
        private const int SerialNumberSize = 10;
        private const int ConfigurationVersionSize = 2;

        // offsets
        private const int SideOffset = 0;
        private const int BrandOffset = 2;
        private const int ReceiverConfigOffset = 3;
        /// <summary>
        /// This is the same byte as ReceiverConfigOffset, so the obsolete ReceiverConfiguration
        /// property and DeviceConfiguration both go through byte 3.
        /// </summary>
        private const int DeviceConfigurationOffset = 3;
        private const int SerialNumberOffset = 4;
        private const int OptionsForDeviceOffset = 14;
        private const int PrivateLabelOffset = 16;
        private const int ConfigVersionOffset = 18; //Inline size(2)
        private const int BleIdentifierOffset = 20; //Inline size(4)
        private const int NetworkAddressOffset = 24; //Inline size(4)
        private const int OtherNetworkAddressOffset = 28; //Inline size(4)
        private const int DateModifiedOffset = 32; //Inline size(4)
        /// <summary>
        /// Total buffer length. The last mapped field, DateModified, ends at byte 35, so no
        /// property in this class reads or writes bytes 36 and 37.
        /// </summary>
        private const int SIZE = 38;

        // serialization
        private const string XmlSidePositionAttribute = "Side";

        private const string XmlBrandAttribute = "Brand";

        private const string XmlBrandInfoAttribute = "BrandInfo";
        private const string XmlDeviceConfigurationAttribute = "DeviceConfiguration";
        private const string XmlReceiverConfigAttribute = "ReceiverConfig";

        private const string XmlSerialNoAttribute = "SerialNumber";

        private const string XmlOptionsAttribute = "OptionsForDevice";
        private const string XmlPrivateLabelAttribute = "PrivateLabel";
        private const string XmlBleIdAttribute = "BleIdentifier";
        private const string XmlNetworkAddressAttribute = "NetworkAddress";
        private const string XmlOtherNetworkAddressAttribute = "OtherNetworkAddress";
        private const string XmlDateModifiedAttribute = "DateModified";
        private const string XmlConfigVersionAttribute = "ConfigVersion";

        /// <summary>
        /// Built lazily by UpdateBleIdentifier and reused while its identifier still matches the
        /// stored BleIdentifier value.
        /// </summary>
        private BleIdentifier _bleIdentifier;
        /// <summary>
        /// Cached objects for the two addresses. Null means the next getter call rebuilds them from
        /// bytes 24 to 27 or 28 to 31.
        /// </summary>
        private NetworkAddress me;
        private NetworkAddress other;
        /// <summary>
        ///     Gets or sets Side.
        /// </summary>
        public Side Side
        {
            get
            {
                // Stored as a 16-bit value over bytes 0 and 1, so Side values must fit in a short.
                return (Side)GetInt16(SideOffset);
            }

            set
            {
                SetData(SideOffset, (short)value);
            }
        }

        /// <summary>
        /// Gets or sets Brand.
        /// </summary>

        [Obsolete("Using BrandInfo instead")]
        public Brand Brand
        {
            // Alias that reads and writes the same byte as BrandInfo; GetCustomData hides it so
            // the byte is reported only once.
            get
            {
                return this.BrandInfo;
            }

            set
            {
                this.BrandInfo = value;
            }
        }

        [CLSCompliant(false)]
        public CyveZo.XPlatform.BleIdentifier.Brand BrandInfo
        {
            get
            {
                // Single byte at offset 2, directly after the two bytes used by Side.
                return (XPlatform.BleIdentifier.Brand)GetByte(BrandOffset);
            }

            set
            {
                SetData(BrandOffset, (byte)value);
            }
        }

        /// <summary>
        ///     Gets or sets ReceiverConfig.
        /// </summary>
        [Obsolete("Using DeviceConfiguration instead")]
        public ReceiverConfiguration ReceiverConfiguration
        {
            get
            {
                // The obsolete encoding is one higher than DeviceConfiguration, so the getter adds
                // one. For example, a DeviceConfiguration of 2 reads as ReceiverConfiguration 3.
                return (ReceiverConfiguration)(byte)((byte)DeviceConfiguration + 1);
            }

            set
            {
                // Reverses the getter: NoReceiver is cast across unchanged, and any other value is
                // lowered by one. The DeviceConfiguration setter then adds one again for storage.
                DeviceConfiguration = (value == ReceiverConfiguration.NoReceiver) ? (DeviceConfiguration)value : (DeviceConfiguration) (((byte) value) - 1);
            }
        }

        [CLSCompliant(false)]
        public CyveZo.XPlatform.BleIdentifier.DeviceConfiguration DeviceConfiguration
        {
            get
            {
                // Byte 3 holds the enum value plus one, as written by the setter; for example, a
                // stored 3 returns 2.
                byte raw = GetByte(DeviceConfigurationOffset);
                // A stored zero is returned as zero instead of being decremented, so stored 0 and
                // stored 1 both read as DeviceConfiguration 0.
                if (raw == 0)
                {
                    return (DeviceConfiguration) raw;
                }
                return (XPlatform.BleIdentifier.DeviceConfiguration)(byte)(raw - 1);
            }

            set
            {
                // Stores the value plus one; writing 0 puts 1 into byte 3.
                SetData(DeviceConfigurationOffset, (byte)((int)value + 1));
            }
        }

        public byte[] ConfigurationVersion
        {
            get
            {
                // Returns the two bytes at offsets 18 and 19. UpdateBleIdentifier uses index 0 as
                // the major and index 1 as the minor version.
                return GetRange(ConfigVersionOffset, ConfigurationVersionSize);
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                // Only exactly two bytes are accepted; shorter or longer arrays throw instead of
                // being padded or cut.
                if (value.Length != ConfigurationVersionSize)
                    throw new LayoutException(String.Format("Expected the length is: {0}", ConfigurationVersionSize));
                SetRange(ConfigVersionOffset, value);
            }

        }

        [CustomDataSerializer(typeof(NetworkAddressSerializer))]
        public NetworkAddress NetworkAddress
        {
            get
            {
                // The first access after construction or AfterRead decodes the four bytes at
                // offset 24 into a new cached object. Later accesses return that same object, so
                // changes made to it in place do not reach the bytes until BeforeWrite.
                if (me == null)
                {
                    int address = NetworkAddress.ToInt32(GetRange(NetworkAddressOffset, 4), 0);
                    me = new NetworkAddress();
                    me.SetAddress(address);
                }
                return me;
            }
            set
            {
                // Keeps the caller's object as the cache and writes its address to bytes 24 to 27
                // at once. A null value fails when its Address is read.
                me = value;
                SetRange(NetworkAddressOffset, NetworkAddress.GetBytes(me.Address));
            }
        }

        [CustomDataSerializer(typeof(NetworkAddressSerializer))]
        public NetworkAddress OtherNetworkAddress
        {
            get
            {
                // Same lazy decode as NetworkAddress, but from the four bytes at offset 28.
                if (other == null)
                {
                    int address = NetworkAddress.ToInt32(GetRange(OtherNetworkAddressOffset, 4), 0);
                    other = new NetworkAddress();
                    other.SetAddress(address);
                }
                return other;
            }
            set
            {
                // Same as the NetworkAddress setter, but writes bytes 28 to 31.
                other = value;
                SetRange(OtherNetworkAddressOffset, NetworkAddress.GetBytes(other.Address));
            }
        }

        [CLSCompliant(false)]
        public uint DateModified
        {
            get
            {
                // Raw unsigned 32-bit value at bytes 32 to 35; LastModifiedDate converts it.
                return GetUInt32(DateModifiedOffset);
            }
            set
            {
                SetData(DateModifiedOffset, value);
            }
        }

        public DateTimeOffset LastModifiedDate
        {
            get
            {
                // Widens the stored value to long before passing it to the ToUniversalTime
                // extension, so the whole unsigned range is handed over without a sign change.
                return ((long) DateModified).ToUniversalTime();
            }
        }

        public short PrivateLabel
        {
            get
            {
                // 16-bit value at bytes 16 and 17.
                return GetInt16(PrivateLabelOffset);
            }

            set
            {
                SetData(PrivateLabelOffset, value);
            }
        }

        /// <summary>
        ///     Gets or sets SerialNumber.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                // Reads the ten characters at offset 4 and applies CharacterSwap, the same call
                // the setter applies before storing.
                return GetString(SerialNumberOffset, SerialNumberSize).CharacterSwap();
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // Digits only. An empty string passes this check and the length check and is
                // stored as ten zeros.
                if (!value.All(char.IsDigit))
                {
                    throw new LayoutException(Resources.SerialNumberAllDigits);
                }

                // Checked after the digit test, so a too-long string that also contains a letter
                // reports the digit error.
                if (value.Length > SerialNumberSize)
                {
                    throw new LayoutException(Resources.SerialNumberTooLong, value);
                }

                // Left-pads with zeros to ten characters before CharacterSwap. For example, "1234"
                // becomes "0000001234" and is then swapped and stored in bytes 4 to 13.
                SetData(SerialNumberOffset, value.PadLeft(SerialNumberSize, '0').CharacterSwap(), SerialNumberSize);
            }
        }

        public short OptionsForDevice
        {
            get
            {
                // 16-bit value at bytes 14 and 15.
                return GetInt16(OptionsForDeviceOffset);
            }

            set
            {
                SetData(OptionsForDeviceOffset, value);
            }
        }

        public int BleIdentifier
        {
            get
            {
                // Signed 32-bit value at bytes 20 to 23; UpdateBleIdentifier compares its cached
                // object against it.
                return GetInt32(BleIdentifierOffset);
            }

            set
            {
                SetData(BleIdentifierOffset, value);
            }
        }

        public string DeviceNameWithBrandInfo
        {
            get
            {
                // Refreshes the cached identifier first, so the name reflects the current brand,
                // configuration and version bytes.
                UpdateBleIdentifier();
                return _bleIdentifier.ToDeviceNameWithBrandInfo();
            }
        }

        public string DeviceNameWithBrandAndVersionInfo
        {
            get
            {
                // Same refresh as above; only the formatting call differs.
                UpdateBleIdentifier();
                return _bleIdentifier.ToDeviceNameWithBrandAndVersionInfo();
            }
        }

        /// <summary>
        /// Fills in defaults through the property setters so the buffer bytes agree with them.
        /// </summary>
        public MiniIdentificationItem()
            : base("MiniIdentification", 0, SIZE, false)
        {
            SerialNumber = "0000000000";
            // Mutates the lazily built cached address instead of assigning a new one. Bytes 24 to
            // 27 therefore receive the random address only when BeforeWrite copies the cache back,
            // and the same holds for the zero address on the next line.
            NetworkAddress.SetAddress(global::CyveZo.Ratatosk.NetworkAddress.CreateRandomNetWorkAddress().Address);
            OtherNetworkAddress.SetAddress(0);
            Side = Side.None;
            PrivateLabel = 0;
            DateModified = 0;
        }

        /// <summary>
        ///     Gets all custom data from the layout item.
        /// </summary>
        /// <returns>
        ///     Yields a list og all custom data.
        /// </returns>
        public override IEnumerable<KeyValuePair<string, object>> GetCustomData()
        {
            // Drops the obsolete Brand and ReceiverConfiguration aliases, so each underlying byte
            // is reported once, under BrandInfo and DeviceConfiguration.
            return base.GetCustomData().Where(k => k.Key != XmlBrandAttribute && k.Key != "ReceiverConfiguration");
        }

        public override void AfterRead()
        {
            // Clearing the caches forces the getters below to decode the bytes just read; without
            // this, the objects from before the read would still be returned.
            other = null;
            me = null;
            // Trigger reading of IP
            var _ = NetworkAddress;
            _ = OtherNetworkAddress;
        }

        public override void BeforeWrite()
        {
            // Cached addresses may have been changed in place through SetAddress without touching
            // the bytes, so both are copied back before the base write.
            if (me == null)
            {
                // With no cache, a freshly constructed address is written over the bytes already
                // stored at offset 24; the same happens for offset 28 below.
                me = new NetworkAddress();
            }
            SetRange(NetworkAddressOffset, NetworkAddress.GetBytes(me.Address));
            if (other == null)
            {
                other = new NetworkAddress();
            }
            SetRange(OtherNetworkAddressOffset, NetworkAddress.GetBytes(other.Address));
            // Called last so the base class sees the updated address bytes.
            base.BeforeWrite();
        }

        /// <summary>
        /// Copies the addresses and side from the product item. A null argument leaves this item
        /// unchanged.
        /// </summary>
        public void UpdateFrom(ProductIdentificationItem pitem)
        {
            if (pitem == null)
            {
                return;
            }
            // Assigning through the setters makes the other item's address objects this item's
            // caches and writes their bytes immediately.
            NetworkAddress = pitem.NetworkAddress;
            OtherNetworkAddress = pitem.OtherNetworkAddress;
            Side = pitem.Side;
        }

        /// <summary>
        /// Same copy from a network node; its OwnProximityAddress becomes this item's
        /// NetworkAddress. A null node leaves this item unchanged.
        /// </summary>
        public void UpdateFrom(FittingNetworkNode networkNode)
        {
            if (networkNode == null)
            {
                return;
            }

            NetworkAddress = networkNode.OwnProximityAddress;
            OtherNetworkAddress = networkNode.OtherAddress as NetworkAddress;
            Side = networkNode.Side;
        }

        /// <summary>
        /// Writes the specific settings from the item to the XML element
        /// </summary>
        /// <param name="xml">
        /// The XML element.
        /// </param>
        protected override void WriteSpecific(XElement xml)
        {
            // All numbers use the invariant culture so ReadSpecific can parse them regardless of
            // the current locale.
            xml.Add(new XAttribute(XmlSidePositionAttribute, ((short)Side).ToString(CultureInfo.InvariantCulture)));
            xml.Add(new XAttribute(XmlBrandInfoAttribute, ((byte) BrandInfo).ToString(CultureInfo.InvariantCulture)));
            // Writes the enum value, not the stored byte, and ReadSpecific passes it back through
            // the setter, which adds one again. For example, a stored byte 3 is written as "2" and
            // read back into byte 3.
            xml.Add(new XAttribute(XmlDeviceConfigurationAttribute, ((byte)DeviceConfiguration).ToString(CultureInfo.InvariantCulture)));
            // Written as the getter returns it; reading it back goes through the setter, which
            // repeats the digit checks, the padding and CharacterSwap.
            xml.Add(new XAttribute(XmlSerialNoAttribute, SerialNumber));
            xml.Add(new XAttribute(XmlOptionsAttribute, OptionsForDevice.ToString(CultureInfo.InvariantCulture)));
            xml.Add(new XAttribute(XmlPrivateLabelAttribute, PrivateLabel.ToString(CultureInfo.InvariantCulture)));
            xml.Add(new XAttribute(XmlBleIdAttribute, BleIdentifier.ToString(CultureInfo.InvariantCulture)));
            xml.Add(new XAttribute(XmlNetworkAddressAttribute, NetworkAddress.Address.ToString(CultureInfo.InvariantCulture)));
            xml.Add(new XAttribute(XmlOtherNetworkAddressAttribute, OtherNetworkAddress.Address.ToString(CultureInfo.InvariantCulture)));
            xml.Add(new XAttribute(XmlDateModifiedAttribute, DateModified.ToString(CultureInfo.InvariantCulture)));
            // Only the current attribute names are written, never Brand or ReceiverConfig, so a
            // round trip takes the primary path in ReadSpecific.
            xml.Add(new XAttribute(XmlConfigVersionAttribute, ArrayStringSerializer<byte>.ToString(ConfigurationVersion)));
        }

        /// <summary>
        ///     The read specific.
        /// </summary>
        /// <param name="xml">
        ///     The xml.
        /// </param>
        /// <exception cref="LayoutException"></exception>
        protected override void ReadSpecific(XElement xml)
        {
            // Attributes are parsed in the same order they are written. Each caught parse or range
            // error is rethrown as a LayoutException naming this item and the attribute.
            string raw = ParseAttribute(xml, XmlSidePositionAttribute);
            try
            {
                Side = (Side)short.Parse(raw, CultureInfo.InvariantCulture);
            }
            catch (FormatException ex)
            {
                throw new LayoutException(
                    ex, Resources.IllegalValueLayoutFormat, this.Name, XmlSidePositionAttribute);
            }
            catch (OverflowException ex)
            {
                throw new LayoutException(
                    ex, Resources.IllegalValueLayoutFormat, this.Name, XmlSidePositionAttribute);
            }

            // Falls back to the obsolete Brand attribute when BrandInfo cannot be read. If the
            // fallback also fails, its exception leaves the method without being wrapped.
            try
            {
                raw = ParseAttribute(xml, XmlBrandInfoAttribute);
            }
            // Try to read the value of the obsolete property Brand
            catch
            {
                raw = ParseAttribute(xml, XmlBrandAttribute);
            }

            try
            {
                BrandInfo = (XPlatform.BleIdentifier.Brand)byte.Parse(raw, CultureInfo.InvariantCulture);
            }
            catch (FormatException ex)
            {
                throw new LayoutException(
                    ex, Resources.IllegalValueLayoutFormat, this.Name, XmlBrandInfoAttribute);
            }
            catch (OverflowException ex)
            {
                throw new LayoutException(
                    ex, Resources.IllegalValueLayoutFormat, this.Name, XmlBrandInfoAttribute);
            }

            // Records that the value came from the obsolete ReceiverConfig attribute, which uses
            // the one-higher encoding.
            bool obsoleteVariant = false;
            try
            {
                raw = ParseAttribute(xml, XmlDeviceConfigurationAttribute);
            }
            // Try to read the value of the obsolete property ReceiverConfiguration
            catch
            {
                raw = ParseAttribute(xml, XmlReceiverConfigAttribute);
                obsoleteVariant = true;
            }
            try
            {
                byte value = byte.Parse(raw, CultureInfo.InvariantCulture);
                // Converts the obsolete encoding, with zero left as zero. For example,
                // ReceiverConfig "3" becomes 2, and the setter then stores 3 in byte 3.
                if (obsoleteVariant && value > 0)
                {
                    value--;
                }
                DeviceConfiguration = (XPlatform.BleIdentifier.DeviceConfiguration)value;
            }
            catch (FormatException ex)
            {
                throw new LayoutException(
                    ex, Resources.IllegalValueLayoutFormat, this.Name, XmlDeviceConfigurationAttribute);
            }
            catch (OverflowException ex)
            {
                throw new LayoutException(
                    ex, Resources.IllegalValueLayoutFormat, this.Name, XmlDeviceConfigurationAttribute);
            }

            raw = ParseAttribute(xml, XmlSerialNoAttribute);
            try
            {
                // The setter's digit and length checks raise LayoutException, which is wrapped
                // here with the item and attribute name.
                SerialNumber = raw;
            }
            catch (LayoutException ex)
            {
                throw new LayoutException(
                    ex, Resources.IllegalValueLayoutFormat, this.Name, XmlSerialNoAttribute);
            }

            raw = ParseAttribute(xml, XmlOptionsAttribute);
            try
            {
                OptionsForDevice = short.Parse(raw, CultureInfo.InvariantCulture);
            }
            catch (FormatException ex)
            {
                throw new LayoutException(
                    ex, Resources.IllegalValueLayoutFormat, this.Name, XmlOptionsAttribute);
            }
            catch (OverflowException ex)
            {
                throw new LayoutException(
                    ex, Resources.IllegalValueLayoutFormat, this.Name, XmlOptionsAttribute);
            }

            raw = ParseAttribute(xml, XmlPrivateLabelAttribute);
            try
            {
                PrivateLabel = short.Parse(raw, CultureInfo.InvariantCulture);
            }
            catch (OverflowException ex)
            {
                throw new LayoutException(
                    ex, Resources.IllegalValueLayoutFormat, this.Name, XmlPrivateLabelAttribute);
            }
            catch (FormatException ex)
            {
                throw new LayoutException(
                    ex, Resources.IllegalValueLayoutFormat, this.Name, XmlPrivateLabelAttribute);
            }

            raw = ParseAttribute(xml, XmlBleIdAttribute);
            try
            {
                BleIdentifier = int.Parse(raw, CultureInfo.InvariantCulture);
            }
            catch (OverflowException ex)
            {
                throw new LayoutException(
                    ex, Resources.IllegalValueLayoutFormat, this.Name, XmlBleIdAttribute);
            }
            catch (FormatException ex)
            {
                throw new LayoutException(
                    ex, Resources.IllegalValueLayoutFormat, this.Name, XmlBleIdAttribute);
            }

            raw = ParseAttribute(xml, XmlNetworkAddressAttribute);
            try
            {
                // Assigning a new object replaces the cache and writes the bytes at once, so these
                // values need no AfterRead to take effect.
                NetworkAddress = new NetworkAddress(int.Parse(raw, CultureInfo.InvariantCulture));
            }
            catch (LayoutException ex)
            {
                throw new LayoutException(
                    ex, Resources.IllegalValueLayoutFormat, this.Name, XmlNetworkAddressAttribute);
            }

            raw = ParseAttribute(xml, XmlOtherNetworkAddressAttribute);
            try
            {
                OtherNetworkAddress = new NetworkAddress(int.Parse(raw, CultureInfo.InvariantCulture));
            }
            catch (LayoutException ex)
            {
                throw new LayoutException(
                    ex, Resources.IllegalValueLayoutFormat, this.Name, XmlNetworkAddressAttribute);
            }

            raw = ParseAttribute(xml, XmlDateModifiedAttribute);
            try
            {
                DateModified = uint.Parse(raw, CultureInfo.InvariantCulture);
            }
            catch (FormatException ex)
            {
                throw new LayoutException(
                    ex, Resources.IllegalValueLayoutFormat, this.Name, XmlDateModifiedAttribute);
            }

            raw = ParseAttribute(xml, XmlConfigVersionAttribute);
            try
            {
                // The setter rejects any array that is not exactly two bytes long with a
                // LayoutException.
                ConfigurationVersion = (byte[])ArrayStringSerializer<byte>.FromString(raw);
            }
            catch (FormatException ex)
            {
                throw new LayoutException(
                    ex, Resources.IllegalValueLayoutFormat, this.Name, XmlConfigVersionAttribute);
            }

        }

        private void UpdateBleIdentifier()
        {
            // Rebuilds from the stored identifier only when nothing is cached or the cached object
            // no longer converts back to the stored value. Otherwise the existing object is
            // updated in place.
            if (_bleIdentifier == null || _bleIdentifier.ToBleIdentifier() != BleIdentifier)
            {
                _bleIdentifier = new BleIdentifier(BleIdentifier);
            }
            // These four fields are overwritten from the buffer on every call, so later changes to
            // brand, configuration or version show up in the device names.
            _bleIdentifier.Brand = BrandInfo;
            // CalibrationPowerlevel receives the decoded DeviceConfiguration value, not the raw
            // stored byte, which is one higher.
            _bleIdentifier.CalibrationPowerlevel = DeviceConfiguration;
            _bleIdentifier.VersionMajor = ConfigurationVersion[0];
            _bleIdentifier.VersionMinor = ConfigurationVersion[1];
        }
    }
}
