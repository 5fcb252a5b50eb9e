using System;
using System.Globalization;
using System.Resources;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Product identification part of the memory layout
    /// </summary>
    [SystemLayoutItem]
    public class ProductIdentificationItem : FixedSizeLayoutItem, IProductIdentifier, IEquatable<IProductIdentifier>
    {
        /// <summary>
        /// Serial number size
        /// </summary>
        private const int SerialNumberSize = 10;
        /// <summary>
        /// Device name Lenght
        /// </summary>
        private const int DeviceNameLength = 32;

        #region Constants

        /// <summary>
        /// 4 Bytes
        /// </summary>
        private const int NetworkAddressOffset = 0;
        /// <summary>
        /// 4 Bytes
        /// </summary>
        private const int OtherNetworkAddressOffset = 4;
        /// <summary>
        /// 2 Bytes
        /// </summary>        
        private const int SideOffset = 8;
        /// <summary>
        /// 2 Bytes
        /// </summary>
        private const int PrivateLabelOffset = 10;
        /// <summary>
        /// 10 Byte UTF8
        /// </summary>
        private const int SerialNumberOffset = 12;
        /// <summary>
        /// 32 bytes UTF8
        /// </summary>
        private const int DeviceNameOffset = 22;
        /// <summary>
        /// 4 Bytes
        /// </summary>
        private const int OptionsForDeviceOffset = 54;
        /// <summary>
        /// 20 bytes
        /// </summary>
        private const int DateModifiedOffset = 58;
        /// <summary>
        /// 16 bytes identification of product type
        /// </summary>
        private const int ProductIdOffset = 78;
        /// <summary>
        /// 16 bytes configuration of the device
        /// </summary>
        private const int CdiIdOffset = 94;
        /// <summary>
        /// 16 bytes identification of production type
        /// </summary>
        private const int MasterIdOffset = 110;
        /// <summary>
        /// End marker
        /// </summary>
        private const int End = 126;
        /// <summary>
        /// Overall size
        /// </summary>
        private const short SIZE = 130;
        /// <summary>
        /// Start marker
        /// </summary>
        private const int START = 128;
        /// <summary>
        /// Default serial number
        /// </summary>
        private const string DefaultSerialNumber = "0000000000";
        #endregion

        #region Backers
        /// <summary>
        /// Own address
        /// </summary>
        private NetworkAddress me;

        /// <summary>
        /// Other address
        /// </summary>
        private NetworkAddress other;

        /// <summary>
        /// Stored version of the detected side. Cannot be written to NVM
        /// </summary>
        private Side? detectedSide = null;

        /// <summary>
        /// Cached device name
        /// </summary>
        private string _deviceName;
        #endregion

        #region Constructor
        /// <summary>
        /// Defaults
        /// </summary>
        public ProductIdentificationItem()
            : base("ProductIdentification", START, SIZE, false)
        {
            // Every setter in this constructor writes into the fixed 130-byte area, so an item
            // that is never read from a device already holds a full, valid record.
            SerialNumber = DefaultSerialNumber;    
            // A fresh item gets a random own address rather than zero. Two new items therefore do
            // not start out equal under Equals, which compares serial number and own address.
            NetworkAddress.SetAddress(Ratatosk.NetworkAddress.CreateRandomNetWorkAddress().Address);
            OtherNetworkAddress.SetAddress(0);
            Side = Side.Unknown;
            PrivateLabel = 0;
            // This is stored as the "u" text form, which is 20 characters long and exactly fills
            // the DateModified field.
            DateModified = new DateTimeOffset(DateTime.Now);
            ProductId = Guid.Empty;
            CdiId = Guid.Empty;
            MasterId = Guid.Empty;
            // A placeholder name is set because the DeviceName setter rejects empty names, and
            // BeforeWrite re-runs that setter.
            DeviceName = "A.B.C.D.0.0";
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets/sets the position of this NVRAM : left or right hand side.
        /// </summary>
        public virtual Side Side
        {
            // The side is held as two bytes. Any short value can be read back, even one that Side
            // does not define.
            get { return (Side)GetInt16(SideOffset); }
            set { SetData(SideOffset, (short)value); }
        }

        /// <summary>
        /// Gets/sets the Network address.
        /// </summary>
        [CustomDataSerializer(typeof(NetworkAddressSerializer))]
        public virtual NetworkAddress NetworkAddress
        {
            get
            {
                // The address is decoded from its four bytes on first access and then cached.
                // AfterRead clears the cache so that fresh bytes from the device are picked up.
                if (me == null)
                {
                    Int32 address = Ratatosk.NetworkAddress.ToInt32(GetRange(NetworkAddressOffset, 4), 0);
                    me = new NetworkAddress(); 
                    me.SetAddress(address);
                }

                return me;
            }

            set
            {
                // The cached object and the stored bytes are updated together. Changing the
                // returned object's address later only reaches memory through BeforeWrite.
                me = value;
                SetRange(NetworkAddressOffset, Ratatosk.NetworkAddress.GetBytes(me.Address));
            }
        }
        /// <summary>
        /// Called after reading from memory
        /// </summary>
        public override void AfterRead()
        {
            // Both caches must be dropped before the getters below run, or the old addresses would
            // survive a new read.
            other = null;
            me = null;

            // Force generation of properties
            var ignore1 = NetworkAddress;
            var ignore2 = OtherNetworkAddress;
            // This fills the name cache from the bytes just read, so later DeviceName gets do not
            // need to decode them again.
            _deviceName = GetString(DeviceNameOffset, DeviceNameLength).CharacterSwap().Trim();            
        }

        /// <summary>
        /// Gets/sets the 'other' network address, unused for transposers etc.
        /// </summary>
        [CustomDataSerializer(typeof(NetworkAddressSerializer))]
        public virtual NetworkAddress OtherNetworkAddress
        {
            get
            {
                if (other == null)
                {
                    Int32 address = Ratatosk.NetworkAddress.ToInt32(GetRange(OtherNetworkAddressOffset, 4), 0);
                    other = new NetworkAddress(); 
                    other.SetAddress(address);
                }
                return other;
            }

            set
            {
                other = value;
                SetRange(OtherNetworkAddressOffset, Ratatosk.NetworkAddress.GetBytes(other.Address));
            }
        }
        /// <summary>
        /// Gets/sets the date and time of last modification
        /// </summary>
        public DateTimeOffset DateModified
        {
            // The 20-byte text is parsed as UTC when it carries no offset. This matches the "u"
            // format written by the setter, for example "2020-01-31 12:00:00Z".
            get { return DateTimeOffset.Parse(GetString(DateModifiedOffset, 20),
                                            CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal); }
            set { SetData(DateModifiedOffset, value.ToString("u", CultureInfo.InvariantCulture), 20); }
        }

        /// <summary>
        /// Gets/sets the private label.
        /// </summary>
        public virtual short PrivateLabel
        {
            get { return GetInt16(PrivateLabelOffset); }
            set { SetData(PrivateLabelOffset, value); }
        }

        /// <summary>
        /// Optional value of a detected side which may differ from <see cref="Side"/>. Cannot be be written to NVM.
        /// </summary>
        public Side? DetectedSide
        {
            get
            {
                return detectedSide;
            }

            protected set
            {
                detectedSide = value;
            }
        }

        /// <summary>
        /// Fitting block version which values this product identification portrays, if any. Not written to NVM.
        /// </summary>
        public virtual Version FittingBlockVersion { get; private set; }

        /// <summary>
        /// Gets/sets the serial number.
        /// </summary>
        public virtual string SerialNumber
        {
            // Stored bytes are character-swapped, so the same swap is applied on read to undo it.
            // The getter keeps the left zero padding, so "123" reads back as "0000000123".
            get { return GetString(SerialNumberOffset, SerialNumberSize).CharacterSwap(); }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // A string whose UTF-8 byte count equals its length holds only one-byte
                // characters. Without this check, multi-byte text would not fit the byte field.
                if (Encoding.UTF8.GetBytes(value).Length != value.Length)
                {
                    throw new LayoutException("Only ASCII characters are allowed in string");
                }

                if (value.Length > SerialNumberSize)
                {
                    throw new LayoutException(Ratatosk.Properties.Resources.SerialNumberTooLong, value);
                }

                // Short values are left-padded with '0' up to 10 characters, so the field is
                // always completely written.
                SetData(SerialNumberOffset, value.PadLeft(SerialNumberSize, '0').CharacterSwap(), SerialNumberSize);
            }
        }

        /// <summary>
        /// Gets/sets options for the device.
        /// </summary>
        public virtual int OptionsForDevice
        {
            get
            {
                return GetInt32(OptionsForDeviceOffset);
            }

            set
            {
                SetData(OptionsForDeviceOffset, value);
            }
        }

        /// <summary>
        /// GUID describing the product type the identification belongs to
        /// </summary>
        public Guid ProductId
        {
            // The GUID is stored in its own 16-byte order from ToByteArray and read back with the
            // matching constructor.
            get { return new Guid(GetRange(ProductIdOffset, 16)); }
            set { SetRange(ProductIdOffset, value.ToByteArray()); }
        }

        /// <summary>
        /// GUID describing the product configuration the identification belongs to
        /// </summary>
        public Guid CdiId
        {
            get { return new Guid(GetRange(CdiIdOffset, 16)); }
            set { SetRange(CdiIdOffset, value.ToByteArray()); }
        }

        /// <summary>
        /// GUID describing the production type the identification was originated on
        /// </summary>
        public Guid MasterId
        {
            get { return new Guid(GetRange(MasterIdOffset, 16)); }
            set { SetRange(MasterIdOffset, value.ToByteArray()); }
        }

        /// <summary>
        /// Device name field of product identification.
        /// Stored as UTF8.
        /// </summary>
        public virtual string DeviceName
        {
            get
            {
                // When no cached name exists, the name is decoded from memory and trimmed of the
                // space padding added by the setter.
                return _deviceName ?? GetString(DeviceNameOffset, DeviceNameLength).CharacterSwap().Trim();
            }
            set
            {
                // Trim
                string valueT = value;
                if (valueT != null)
                {
                    valueT = valueT.Trim();
                }


                // Null, empty and all-space names are all rejected, because the check runs after
                // trimming.
                if (String.IsNullOrEmpty(valueT))
                {
                    throw new LayoutException("Name must not be empty");
                }

                if (Encoding.UTF8.GetBytes(valueT).Length != valueT.Length)
                {
                    throw new LayoutException("Only ASCII characters are allowed in string");
                }

                // Names longer than 32 characters are cut to 32 here, while the cache keeps the
                // full trimmed text. The getter may therefore return a longer name than the one
                // stored.
                string toSet = valueT.Substring(0, Math.Min(DeviceNameLength, valueT.Length));
                // The stored name is right-padded with spaces so that all 32 bytes are overwritten
                // and no old characters remain.
                toSet = toSet.PadRight(DeviceNameLength, ' ').CharacterSwap();
                SetData(DeviceNameOffset, toSet, DeviceNameLength);
                _deviceName = valueT;

            }
        }
        #endregion

        /// <summary>
        /// Returns a string representation of the identification.
        /// </summary>
        /// <returns>The identification as a string.</returns>
        public override string ToString()
        {
            // The own address comes first. Both addresses are shown as eight hex digits, for
            // example "0000abcd".
            return String.Format("{3} {0} ({1} : {2} {4}) ", DeviceName, SerialNumber, Side.ToString(), NetworkAddress.Address.ToString("x8"), OtherNetworkAddress.Address.ToString("x8"));
        }

        /// <summary>
        /// Sets the values of fields to those of the specified identification item
        /// </summary>
        public void SetFrom(ProductIdentificationItem otherPii)
        {
            DeviceName = otherPii.DeviceName;
            NetworkAddress = otherPii.NetworkAddress;
            OtherNetworkAddress = otherPii.OtherNetworkAddress;
            SerialNumber = otherPii.SerialNumber;
            OptionsForDevice = otherPii.OptionsForDevice;
            PrivateLabel = otherPii.PrivateLabel;
            Side = otherPii.Side;
            MasterId = otherPii.MasterId;
            ProductId = otherPii.ProductId;
            CdiId = otherPii.CdiId;
            DateModified = otherPii.DateModified;
            FittingBlockVersion = otherPii.FittingBlockVersion;
        }

        /// <summary>
        /// Sets the values of common fields to those of the specified identifier
        /// </summary>
        public void SetFrom(IProductIdentifier otherIdentifier)
        {
            // Only the exact type takes the full copy path. Subclasses and other implementations
            // copy just the common fields below.
            if (otherIdentifier.GetType() == typeof(ProductIdentificationItem))
            {
                // This cast cannot fail, because the exact type was checked just above.
                SetFrom((ProductIdentificationItem)otherIdentifier);
                return;
            }

            DeviceName = otherIdentifier.DeviceName;
            NetworkAddress = otherIdentifier.NetworkAddress;
            OtherNetworkAddress = otherIdentifier.OtherNetworkAddress;
            SerialNumber = otherIdentifier.SerialNumber;
            PrivateLabel = otherIdentifier.PrivateLabel;
            Side = otherIdentifier.Side;
        }

        /// <summary>
        /// Sets the values of common fields to those of the specified Mini identifier (ignoring version)
        /// </summary>
        public void SetFrom(MiniIdentificationItem otherMini)
        {
            DeviceName = otherMini.DeviceNameWithBrandAndVersionInfo;
            NetworkAddress = otherMini.NetworkAddress;
            OtherNetworkAddress = otherMini.OtherNetworkAddress;
            SerialNumber = otherMini.SerialNumber;
            OptionsForDevice = otherMini.OptionsForDevice;
            PrivateLabel = otherMini.PrivateLabel;
            Side = otherMini.Side;
            DateModified = otherMini.LastModifiedDate;
        }

        /// <summary>
        /// Sets the values of common fields to those of the specified version and using the specified device name.
        /// Use this with care as product ID etc. will be incorrect!
        /// </summary>
        public void SetFrom(VersionLayoutItem versionLayoutItem, string deviceName)
        {
            // This produces something like "Name.1.2.3.4". Only the name changes here, and a
            // result longer than 32 characters is cut when stored.
            DeviceName = $"{deviceName}.{versionLayoutItem.Version}";
        }

        /// <summary>
        /// Marks this instance as reflecting a fitting block from which it was created from. This will not be written to NVM.
        /// </summary>
        /// <param name="fittingBlockVersion">The version number of the fitting block.</param>
        public virtual void SetFromFittingBlockVersion(Version fittingBlockVersion)
        {
            FittingBlockVersion = fittingBlockVersion;
        }

        /// <summary>
        /// Factory method to create a product identification layout from any identifier. Shallow copy.
        /// </summary>
        public static ProductIdentificationItem CreateFrom(IProductIdentifier other)
        {
            if (other == null)
            {
                return null;
            }

            var result = new ProductIdentificationItem();
            // Any exception from the setters, for example an empty name or a long serial,
            // propagates out of CreateFrom.
            result.SetFrom(other);
            return result;
        }

        /// <summary>
        /// Create a product identifier from a fitting network node. Shallow copy.
        /// </summary>
        public static ProductIdentificationItem CreateFrom(FittingNetworkNode other)
        {
            if (other == null)
            {
                return null;
            }

            // The initializer runs after the constructor's defaults, so every field listed here
            // overwrites its default.
            var result = new ProductIdentificationItem
            {
                DetectedSide = other.DetectedSide,
                DeviceName = other.DeviceName,
                OptionsForDevice = other.OptionsForDevice,
                PrivateLabel = (short)other.PrivateLabel,
                SerialNumber = other.SerialNumber ?? DefaultSerialNumber,
                Side = other.Side,
                NetworkAddress = other.OwnProximityAddress != null ? new NetworkAddress(other.OwnProximityAddress.Address) : new NetworkAddress(),
                OtherNetworkAddress = other.OtherAddress != null ? new NetworkAddress(((NetworkAddress)other.OtherAddress).Address) : new NetworkAddress(),
                MasterId = other.MasterId ?? Guid.Empty,
                ProductId = other.FdiId ?? Guid.Empty,
                CdiId = other.CdiId ?? Guid.Empty,
                DateModified = other.DateModified,
                FittingBlockVersion = other.FittingBlockVersion
            };

            return result;
        }

        /// <summary>
        /// Makes sure all values are updated to their real values.
        /// The network address byte arrays may be out of sync because of the way the object is initalized,
        /// so do a SetRange in that case.
        /// </summary>
        public override void BeforeWrite()
        {
            // Assigning the name to itself re-pads and re-stores it, which makes the memory bytes
            // match the cached name before writing.
            DeviceName = DeviceName; // Make sure all spare characters have been added

            // A missing address is written as a default NetworkAddress, so the bytes are never
            // left unsynced from the cache.
            if (me == null)
            {
                me = new NetworkAddress();
            }

            // The bytes are written again from the cached object, because its address may have
            // changed after it was assigned.
            SetRange(NetworkAddressOffset, Ratatosk.NetworkAddress.GetBytes(me.Address));

            if (other == null)
            {
                other = new NetworkAddress();
            }

            SetRange(OtherNetworkAddressOffset, Ratatosk.NetworkAddress.GetBytes(other.Address));
            // The base is called last, so that everything it does sees the final field bytes.
            base.BeforeWrite();
        }

        /// <summary>
        /// Overridden from base class
        /// </summary>
        protected override void ReadSpecific(XmlReader reader)
        {
            // Get the attribute
            string valueAsString = reader.GetAttribute(XmlNetworkAddressAttribute, "");
            if (String.IsNullOrEmpty(valueAsString))
            {
                throw new LayoutException(Ratatosk.Properties.Resources.MissingLayoutItemAttribute, Name, XmlNetworkAddressAttribute);
            }

            // And parse it
            try
            {
                // The value is read as a decimal int, matching how WriteSpecific writes it.
                this.NetworkAddress = new Ratatosk.NetworkAddress(int.Parse(valueAsString, CultureInfo.InvariantCulture));
            }
            catch (LayoutException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlNetworkAddressAttribute);
            }

            // Get the attribute
            valueAsString = reader.GetAttribute(XmlOtherNetworkAddressAttribute, "");
            if (String.IsNullOrEmpty(valueAsString))
            {
                throw new LayoutException(Ratatosk.Properties.Resources.MissingLayoutItemAttribute, Name, XmlOtherNetworkAddressAttribute);
            }

            // And parse it
            try
            {
                // Only a LayoutException is wrapped here. A FormatException or OverflowException
                // from int.Parse passes through unwrapped.
                OtherNetworkAddress = new Ratatosk.NetworkAddress(int.Parse(valueAsString, CultureInfo.InvariantCulture));
            }
            catch (LayoutException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlNetworkAddressAttribute);
            }

            // Get the attribute
            valueAsString = reader.GetAttribute(XmlSerialNoAttribute, "");
            if (String.IsNullOrEmpty(valueAsString))
            {
                throw new LayoutException(Ratatosk.Properties.Resources.MissingLayoutItemAttribute, Name, XmlSerialNoAttribute);
            }

            // And parse it
            try
            {
                // The setter throws LayoutException for non-ASCII text and for serials longer than
                // 10 characters. Shorter serials are stored zero-padded.
                SerialNumber = valueAsString;
            }
            catch (LayoutException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlSerialNoAttribute);
            }

            // Get the attribute
            valueAsString = reader.GetAttribute(XmlOptionsAttribute, "");
            if (String.IsNullOrEmpty(valueAsString))
            {
                throw new LayoutException(Ratatosk.Properties.Resources.MissingLayoutItemAttribute, Name, XmlOptionsAttribute);
            }

            // And parse it
            try
            {
                OptionsForDevice = int.Parse(valueAsString, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlOptionsAttribute);
            }
            catch (OverflowException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlOptionsAttribute);
            }

            // Get the attribute
            valueAsString = reader.GetAttribute(XmlSidePositionAttribute, "");
            if (String.IsNullOrEmpty(valueAsString))
            {
                throw new LayoutException(Ratatosk.Properties.Resources.MissingLayoutItemAttribute, Name, XmlSidePositionAttribute);
            }

            // Then parse it.
            try
            {
                // The side is written to XML as a byte, so values above 255 fail with an
                // OverflowException here.
                Side = (Side)Byte.Parse(valueAsString, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlSidePositionAttribute);
            }
            catch (OverflowException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlSidePositionAttribute);
            }

            // Get the attribute
            valueAsString = reader.GetAttribute(XmlDeviceNameAttribute, "");
            if (String.IsNullOrEmpty(valueAsString))
            {
                throw new LayoutException(Ratatosk.Properties.Resources.MissingLayoutItemAttribute, Name, XmlDeviceNameAttribute);
            }
            // Then parse it.
            try
            {
                // The setter reports its own errors as LayoutException, which these catch clauses
                // do not wrap, so such errors pass through as they are.
                DeviceName = valueAsString;
            }
            catch (FormatException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlDeviceNameAttribute);
            }
            catch (ArgumentOutOfRangeException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlDeviceNameAttribute);
            }

            // Parse the cdi id
            CdiId = ReadGuid(reader, XmlCdiIdAttribute);

            // Parse the product id
            ProductId = ReadGuid(reader, XmlProductIdAttribute);

            // Parse the master id
            MasterId = ReadGuid(reader, XmlMasterIdAttribute);

            // Get the attribute
            valueAsString = reader.GetAttribute(XmlDateModifiedAttribute, "");
            if (String.IsNullOrEmpty(valueAsString))
            {
                throw new LayoutException(Ratatosk.Properties.Resources.MissingLayoutItemAttribute, Name, XmlDateModifiedAttribute);
            }
            // Then parse it.
            try
            {
                // This parses the text produced by DateModified.ToString with the invariant
                // culture in WriteSpecific.
                DateModified = DateTimeOffset.Parse(valueAsString, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
            }
            catch (FormatException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlDateModifiedAttribute);
            }

            // Get the attribute
            valueAsString = reader.GetAttribute(XmlPrivateLabelAttribute, "");
            if (String.IsNullOrEmpty(valueAsString))
            {
                throw new LayoutException(Ratatosk.Properties.Resources.MissingLayoutItemAttribute, Name, XmlPrivateLabelAttribute);
            }

            // Then parse it.
            try
            {
                PrivateLabel = short.Parse(valueAsString, CultureInfo.InvariantCulture);
            }
            catch (OverflowException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlPrivateLabelAttribute);
            }
            catch (FormatException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlPrivateLabelAttribute);
            }

            // This moves the reader past the current element once all its attributes have been
            // read.
            reader.Read();
        }

        /// <summary>
        /// Overridden from base class
        /// </summary>
        protected override void ReadSpecific(XElement xml)
        {
            // Get the attribute
            string valueAsString = ParseAttribute(xml, XmlNetworkAddressAttribute);

            // And parse it
            try
            {
                this.NetworkAddress = new Ratatosk.NetworkAddress(int.Parse(valueAsString, CultureInfo.InvariantCulture));
            }
            catch (LayoutException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlNetworkAddressAttribute);
            }

            // Get the attribute
            valueAsString = ParseAttribute(xml, XmlOtherNetworkAddressAttribute);

            // And parse it
            try
            {
                OtherNetworkAddress = new Ratatosk.NetworkAddress(int.Parse(valueAsString, CultureInfo.InvariantCulture));
            }
            catch (LayoutException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlNetworkAddressAttribute);
            }

            // Get the attribute
            valueAsString = ParseAttribute(xml, XmlSerialNoAttribute);

            // And parse it
            try
            {
                SerialNumber = valueAsString;
            }
            catch (LayoutException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlSerialNoAttribute);
            }

            // Get the attribute
            valueAsString = ParseAttribute(xml, XmlOptionsAttribute);

            try
            {
                OptionsForDevice = int.Parse(valueAsString, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlOptionsAttribute);
            }
            catch (OverflowException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlOptionsAttribute);
            }

            // Get the attribute
            valueAsString = ParseAttribute(xml, XmlSidePositionAttribute);

            try
            {
                Side = (Side)Byte.Parse(valueAsString, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlSidePositionAttribute);
            }
            catch (OverflowException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlSidePositionAttribute);
            }

            // Get the attribute
            valueAsString = ParseAttribute(xml, XmlDeviceNameAttribute);
            // Then parse it.
            try
            {
                DeviceName = valueAsString;
            }
            catch (FormatException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlDeviceNameAttribute);
            }
            catch (ArgumentOutOfRangeException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlDeviceNameAttribute);
            }

            // Parse the cdi id
            CdiId = ReadGuid(xml, XmlCdiIdAttribute);

            // Parse the product id
            ProductId = ReadGuid(xml, XmlProductIdAttribute);

            // Parse the master id
            MasterId = ReadGuid(xml, XmlMasterIdAttribute);

            // Get the attribute
            valueAsString = ParseAttribute(xml, XmlDateModifiedAttribute);
            // Then parse it.
            try
            {
                DateModified = DateTimeOffset.Parse(valueAsString, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
            }
            catch (FormatException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlDateModifiedAttribute);
            }

            // Get the attribute
            valueAsString = ParseAttribute(xml, XmlPrivateLabelAttribute);

            // Then parse it.
            try
            {
                PrivateLabel = short.Parse(valueAsString, CultureInfo.InvariantCulture);
            }
            catch (OverflowException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlPrivateLabelAttribute);
            }
            catch (FormatException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, XmlPrivateLabelAttribute);
            }
        }

        /// <summary>
        /// Overridden from base class
        /// </summary>
        protected override void WriteSpecific(XmlWriter writer)
        {

            writer.WriteAttributeString(XmlNetworkAddressAttribute, NetworkAddress.Address.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(XmlOtherNetworkAddressAttribute, OtherNetworkAddress.Address.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(XmlSerialNoAttribute, SerialNumber);
            writer.WriteAttributeString(XmlOptionsAttribute, OptionsForDevice.ToString(CultureInfo.InvariantCulture));
            // The side is narrowed to a byte so that ReadSpecific's Byte.Parse can read it back.
            writer.WriteAttributeString(XmlSidePositionAttribute, ((byte)Side).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(XmlDeviceNameAttribute, DeviceName);
            // The "B" form writes the GUID in braces, which the Guid string constructor accepts.
            writer.WriteAttributeString(XmlProductIdAttribute, ProductId.ToString("B"));
            writer.WriteAttributeString(XmlCdiIdAttribute, CdiId.ToString("B"));
            writer.WriteAttributeString(XmlMasterIdAttribute, MasterId.ToString("B"));
            // The date is written in the invariant general format, which includes the offset, so
            // it parses back to the same moment.
            writer.WriteAttributeString(XmlDateModifiedAttribute, DateModified.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(XmlPrivateLabelAttribute, PrivateLabel.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Overridden from base class
        /// </summary>
        protected override void WriteSpecific(XElement xml)
        {
            xml.Add(new XAttribute(XmlNetworkAddressAttribute, NetworkAddress.Address.ToString(CultureInfo.InvariantCulture))
                , new XAttribute(XmlOtherNetworkAddressAttribute, OtherNetworkAddress.Address.ToString(CultureInfo.InvariantCulture))
                , new XAttribute(XmlSerialNoAttribute, SerialNumber)
                , new XAttribute(XmlOptionsAttribute, OptionsForDevice.ToString(CultureInfo.InvariantCulture))
                , new XAttribute(XmlSidePositionAttribute, ((byte)Side).ToString(CultureInfo.InvariantCulture))
                , new XAttribute(XmlDeviceNameAttribute, DeviceName)
                , new XAttribute(XmlProductIdAttribute, ProductId.ToString("B"))
                , new XAttribute(XmlCdiIdAttribute, CdiId.ToString("B"))
                , new XAttribute(XmlMasterIdAttribute, MasterId.ToString("B"))
                , new XAttribute(XmlDateModifiedAttribute, DateModified.ToString(CultureInfo.InvariantCulture))
                , new XAttribute(XmlPrivateLabelAttribute, PrivateLabel.ToString(CultureInfo.InvariantCulture))
            );
        }

        /// <summary>
        /// Returns the parsed guid, throws layout exception if something goes wrong
        /// </summary>
        private Guid ReadGuid(XmlReader reader, string attributeName)
        {
            // Get the attribute
            string valueAsString = reader.GetAttribute(attributeName, "");
            if (String.IsNullOrEmpty(valueAsString))
            {
                throw new LayoutException(Ratatosk.Properties.Resources.MissingLayoutItemAttribute, Name, attributeName);
            }

            return ParseGuid(valueAsString, attributeName);
        }

        /// <summary>
        /// Reads a guid from the specified xml. Throws a LayoutException if something goes wrong
        /// </summary>
        private Guid ReadGuid(XElement xml, string attributeName)
        {
            // Get the attribute
            string valueAsString = ParseAttribute(xml, attributeName);

            return ParseGuid(valueAsString, attributeName);
        }

        /// <summary>
        /// Parses the specified string to a guid, or throws an exception
        /// </summary>
        private Guid ParseGuid(string value, string attributeName)
        {
            try
            {
                // The Guid constructor accepts the braced, hyphenated and plain 32-digit forms.
                return new Guid(value);
            }
            catch (OverflowException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, attributeName);
            }
            catch (FormatException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, attributeName);
            }
            catch (ArgumentOutOfRangeException e)
            {
                throw new LayoutException(e, Ratatosk.Properties.Resources.IllegalValueLayoutFormat, Name, attributeName);
            }

        }

        private const string XmlNetworkAddressAttribute = "NetworkAddress";
        private const string XmlOtherNetworkAddressAttribute = "OtherNetworkAddress";
        private const string XmlSerialNoAttribute = "SerialNumber";
        private const string XmlOptionsAttribute = "OptionsForDevice";
        private const string XmlPrivateLabelAttribute = "PrivateLabel";
        private const string XmlSidePositionAttribute = "Side";
        private const string XmlDeviceNameAttribute = "Device";
        private const string XmlMasterIdAttribute = "MasterId";
        private const string XmlProductIdAttribute = "ProductId";
        private const string XmlCdiIdAttribute = "CdiId";
        private const string XmlDateModifiedAttribute = "DateModified";

        /// <summary>
        /// Compares two objects for equal serial number and network address.
        /// </summary>
        public bool Equals(IProductIdentifier other)
        {
            // Only serial number and own address are compared, so items that differ in name or
            // side can still be equal. A null argument throws.
            return SerialNumber == other.SerialNumber && NetworkAddress.Equals(other.NetworkAddress); 
        }

    }
}
