using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using NLog;
using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// An item of a storage layout: a run of bytes at a start address in a memory space of the device.
    /// <para>In memory the item is its header followed by its data. The header holds, in this order, the length of
    /// the data (when the item includes its length), the integrity check algorithm (when included) and the checksum
    /// of the data (unless the CRC is ignored). Offsets given to the data accessors count from the start of the data.</para>
    /// </summary>
    public abstract class LayoutItem : IDisposable
    {
        protected static Logger Logger { get; } = LogManager.GetLogger("Ratatosk.StorageLayout");

        private const int SizeOfCrc = sizeof(short);
        private const int SizeOfSha3Digest = 32;

        private readonly List<byte> content = new List<byte>();
        private string displayName;
        private int startAddress;
        private bool ignoreCrc;
        private bool disposed;

        /// <summary>
        /// Set by items that hold no custom data of their own, so that custom data found on reading is not applied.
        /// </summary>
        protected bool ignoreCustomDataForRead;

        /// <summary>
        /// Raised when the size of the item grows, before the new size is checked against the neighbours.
        /// </summary>
        public event PropertyChangedEventHandler SizeIncreased;

        /// <summary>
        /// Raised after the display name changed; the arguments hold the item and its old and new name.
        /// </summary>
        public event ComponentRenameEventHandler DisplayNameChanged;

        /// <summary>
        /// Raised after the start address changed.
        /// </summary>
        public event PropertyChangedEventHandler StartAddressChanged;

        /// <summary>
        /// Raised when the storage layout no longer holds the item.
        /// </summary>
        public event PropertyChangedEventHandler ItemRemovedFromStorageLayout;

        protected LayoutItem(string name, int startAddress, int size, bool ignoreCrc, bool includeLength)
            : this(name, startAddress, size, ignoreCrc, includeLength, false, IntegrityCheckAlgorithm.Crc16)
        {
        }

        protected LayoutItem(string name, int startAddress, int size, bool ignoreCrc, bool includeLength, bool includeIntegrityCheckAlgorithm, IntegrityCheckAlgorithm integrityCheckAlgorithm)
        {
            if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException("name", Resources.NonEmptyStringRequired); }
            if (startAddress < 0) { throw new ArgumentException(Resources.NonNegativeNumberRequired, "startAddress"); }

            Name = name;
            displayName = name;
            this.startAddress = startAddress;
            this.ignoreCrc = ignoreCrc;
            IncludeLength = includeLength;
            IncludeIntegrityCheckAlgorithm = includeIntegrityCheckAlgorithm;
            IntegrityCheckAlgorithm = integrityCheckAlgorithm;
            MemorySpace = "Nvram";
            Size = Math.Max(size, MinimumSize);
        }

        /// <summary>
        /// Creates the item from a row of the configuration, with the columns named as the properties.
        /// </summary>
        protected LayoutItem(DataRow row, bool includeLength)
            : this(Column(row, "Name", (string)null) ?? Column(row, "DisplayName", "LayoutItem"), Column(row, "StartAddress", 0), Column(row, "Size", 0),
                   Column(row, "IgnoreCrc", false), includeLength)
        {
            DisplayName = Column(row, "DisplayName", Name);
            MemorySpace = Column(row, "MemorySpace", MemorySpace);
            IsInFittingBlock = Column(row, "IsInFittingBlock", false);
        }

        private static T Column<T>(DataRow row, string column, T otherwise)
        {
            if (row == null) { throw new ArgumentNullException("row"); }
            if (!row.Table.Columns.Contains(column) || row[column] == DBNull.Value) { return otherwise; }
            return (T)Convert.ChangeType(row[column], typeof(T), CultureInfo.InvariantCulture);
        }

        #region Properties

        /// <summary>
        /// The name the item was made with; it names the kind of item.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The name of the item in its storage layout; unique there.
        /// </summary>
        [ConfigurationProperty]
        public string DisplayName
        {
            get { return displayName; }
            set
            {
                if (string.IsNullOrEmpty(value)) { throw new ArgumentNullException("DisplayName", Resources.NonEmptyStringRequired); }
                string oldName = displayName;
                displayName = value;
                if (oldName != value && DisplayNameChanged != null)
                {
                    DisplayNameChanged(this, new ComponentRenameEventArgs(this, oldName, value));
                }
            }
        }

        /// <summary>
        /// The address of the first byte of the item (its header) in the memory space.
        /// </summary>
        [ConfigurationProperty]
        public virtual int StartAddress
        {
            get { return startAddress; }
            set
            {
                if (value < 0) { throw new ArgumentException(Resources.NonNegativeNumberRequired, "StartAddress"); }
                bool changed = startAddress != value;
                startAddress = value;
                if (changed && StartAddressChanged != null)
                {
                    StartAddressChanged(this, new PropertyChangedEventArgs("StartAddress"));
                }
            }
        }

        /// <summary>
        /// The size of the item in bytes, header included.
        /// </summary>
        [ConfigurationProperty]
        public virtual int Size
        {
            get { return Header.Count + content.Count; }
            set
            {
                if (value < MinimumSize)
                {
                    throw new LayoutException(Resources.LayoutSizeTooSmall, value, MinimumSize);
                }

                int oldSize = Size;
                int dataSize = value - Header.Count;
                if (dataSize < content.Count)
                {
                    content.RemoveRange(dataSize, content.Count - dataSize);
                }
                else
                {
                    content.AddRange(new byte[dataSize - content.Count]);
                }

                if (value > oldSize && SizeIncreased != null)
                {
                    SizeIncreased(this, new PropertyChangedEventArgs("Size"));
                }
            }
        }

        /// <summary>
        /// The smallest size the item can have: its header.
        /// </summary>
        public int MinimumSize
        {
            get { return Header.Count; }
        }

        /// <summary>
        /// The name of the memory space the item lives in.
        /// </summary>
        [ConfigurationProperty]
        public string MemorySpace { get; set; }

        /// <summary>
        /// True when no checksum is kept for the data.
        /// </summary>
        [ConfigurationProperty]
        public bool IgnoreCrc
        {
            get { return ignoreCrc; }
            set
            {
                // The data stays as it is; the header grows or shrinks by the checksum.
                ignoreCrc = value;
            }
        }

        /// <summary>
        /// True when the item is part of the fitting block of its layout.
        /// </summary>
        [ConfigurationProperty]
        public bool IsInFittingBlock { get; set; }

        /// <summary>
        /// True when the data is preceded by its length.
        /// </summary>
        public bool IncludeLength { get; private set; }

        /// <summary>
        /// The number of bytes holding the length of the data, when it is included.
        /// </summary>
        protected virtual int NumberOfBytesForLength
        {
            get { return sizeof(ushort); }
        }

        public bool IncludeIntegrityCheckAlgorithm { get; private set; }

        public IntegrityCheckAlgorithm IntegrityCheckAlgorithm { get; private set; }

        /// <summary>
        /// The processor of the platform the layout is for.
        /// </summary>
        public ProcessorType ProcessorType { get; set; }

        /// <summary>
        /// The storage layout holding the item.
        /// </summary>
        public StorageLayout StorageLayout { get; set; }

        /// <summary>
        /// Used by items that check their data with MD5 rather than with the CRC.
        /// </summary>
        protected virtual bool UsesMd5AsCrc
        {
            get { return false; }
        }

        /// <summary>
        /// Lets an item whose checksum algorithm changed accept data that still carries the checksum of the other algorithm.
        /// </summary>
        protected virtual bool AllowForCheckingAgainstBothNewAndOldCrc
        {
            get { return false; }
        }

        /// <summary>
        /// The header bytes as they are written before the data.
        /// </summary>
        public IList<byte> Header
        {
            get
            {
                var header = new List<byte>();
                if (IncludeLength)
                {
                    header.AddRange(BitConverter.GetBytes((long)content.Count).Take(NumberOfBytesForLength));
                }
                if (IncludeIntegrityCheckAlgorithm)
                {
                    header.Add((byte)IntegrityCheckAlgorithm);
                }
                if (!IgnoreCrc)
                {
                    header.AddRange(Checksum(content.ToArray()));
                }
                return header.AsReadOnly();
            }
        }

        /// <summary>
        /// The data of the item, without the header.
        /// </summary>
        public IList<byte> RawContent
        {
            get { return content.AsReadOnly(); }
        }

        /// <summary>
        /// The whole item as it is stored: header and data.
        /// </summary>
        public byte[] RawData
        {
            get { return Header.Concat(content).ToArray(); }
        }

        #endregion

        #region Checksums

        /// <summary>
        /// The 16-bit CRC (CCITT, initial value 0xFFFF) of the given bytes.
        /// </summary>
        public static short CalculateCrc(byte[] data)
        {
            if (data == null) { throw new ArgumentNullException("data"); }

            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return (short)crc;
        }

        private byte[] Checksum(byte[] data)
        {
            if (IncludeIntegrityCheckAlgorithm && IntegrityCheckAlgorithm == IntegrityCheckAlgorithm.SHA3_256)
            {
                return new Sha3CryptoBouncyCastleService(256).ComputeHash(data);
            }
            return BitConverter.GetBytes(UsesMd5AsCrc ? data.CalculateCrc() : CalculateCrc(data));
        }

        private int ChecksumSize
        {
            get
            {
                if (IgnoreCrc) { return 0; }
                return IncludeIntegrityCheckAlgorithm && IntegrityCheckAlgorithm == IntegrityCheckAlgorithm.SHA3_256 ? SizeOfSha3Digest : SizeOfCrc;
            }
        }

        #endregion

        #region Data access

        public byte[] GetRange(int offset, int count)
        {
            if (offset < 0 || count < 0 || offset + count > content.Count)
            {
                throw new ArgumentOutOfRangeException("offset", Resources.InvalidArrayOffsetLength);
            }
            return content.GetRange(offset, count).ToArray();
        }

        public void SetRange(int offset, IEnumerable<byte> data)
        {
            if (data == null) { throw new ArgumentNullException("data"); }
            byte[] bytes = data.ToArray();
            if (IncludeLength && offset >= 0 && offset + bytes.Length > content.Count)
            {
                // An item that stores its length grows to take the data.
                Size = Header.Count + offset + bytes.Length;
            }
            if (offset < 0 || offset + bytes.Length > content.Count)
            {
                throw new ArgumentOutOfRangeException("offset", Resources.InvalidArrayOffsetLength);
            }
            for (int i = 0; i < bytes.Length; i++)
            {
                content[offset + i] = bytes[i];
            }
        }

        public void SetRange(int offset, short[] data)
        {
            SetRange(offset, data.SelectMany(BitConverter.GetBytes));
        }

        public void SetRange(int offset, int[] data)
        {
            SetRange(offset, data.SelectMany(BitConverter.GetBytes));
        }

        /// <summary>
        /// The data from the given offset on.
        /// </summary>
        protected IEnumerable<byte> Skip(int offset)
        {
            return content.Skip(offset);
        }

        public byte GetByte(int offset)
        {
            return GetRange(offset, sizeof(byte))[0];
        }

        public short GetInt16(int offset)
        {
            return BitConverter.ToInt16(GetRange(offset, sizeof(short)), 0);
        }

        public int GetInt32(int offset)
        {
            return BitConverter.ToInt32(GetRange(offset, sizeof(int)), 0);
        }

        public uint GetUInt32(int offset)
        {
            return BitConverter.ToUInt32(GetRange(offset, sizeof(uint)), 0);
        }

        /// <summary>
        /// The text stored in the given number of bytes, one byte a character, up to the first zero byte.
        /// </summary>
        public string GetString(int offset, int length)
        {
            byte[] bytes = GetRange(offset, length);
            int end = Array.IndexOf(bytes, (byte)0);
            return Encoding.ASCII.GetString(bytes, 0, end < 0 ? bytes.Length : end);
        }

        public void SetData(int offset, byte value)
        {
            SetRange(offset, new[] { value });
        }

        public void SetData(int offset, short value)
        {
            SetRange(offset, BitConverter.GetBytes(value));
        }

        public void SetData(int offset, ushort value)
        {
            SetRange(offset, BitConverter.GetBytes(value));
        }

        public void SetData(int offset, int value)
        {
            SetRange(offset, BitConverter.GetBytes(value));
        }

        public void SetData(int offset, uint value)
        {
            SetRange(offset, BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Stores the text in the given number of bytes, one byte a character, padded with zero bytes.
        /// </summary>
        public void SetData(int offset, string value, int length)
        {
            byte[] bytes = new byte[length];
            byte[] text = Encoding.ASCII.GetBytes(value ?? string.Empty);
            if (text.Length > length)
            {
                throw new ArgumentOutOfRangeException("value", string.Format(CultureInfo.InvariantCulture, Resources.SizeTooBig, length));
            }
            Array.Copy(text, bytes, text.Length);
            SetRange(offset, bytes);
        }

        /// <summary>
        /// Sets all data to zero; an item that stores its length is emptied instead.
        /// </summary>
        public virtual void Clear()
        {
            if (IncludeLength)
            {
                content.Clear();
                return;
            }
            for (int i = 0; i < content.Count; i++)
            {
                content[i] = 0;
            }
        }

        #endregion

        #region Read & Write memory

        /// <summary>
        /// Called after the data has been read, so the item can decode it.
        /// </summary>
        public virtual void AfterRead()
        {
        }

        /// <summary>
        /// Called before the data is written, so the item can encode its values into it.
        /// </summary>
        public virtual void BeforeWrite()
        {
        }

        /// <summary>
        /// Reads the item from a memory block holding its address range (byte addressed).
        /// </summary>
        public virtual void Read(MemoryBlock mb)
        {
            if (mb == null) { throw new ArgumentNullException("mb"); }

            byte[] bytes = mb.GetBytes();
            int offset = (StartAddress - mb.Address) * mb.MemorySpace.WordSize;
            Load(count => Slice(bytes, offset, count), bytes.Length - offset);
        }

        /// <summary>
        /// Reads the item from its raw bytes, starting at the first byte.
        /// </summary>
        public void Read(byte[] data)
        {
            if (data == null) { throw new ArgumentNullException("data"); }

            Load(count => Slice(data, 0, count), data.Length);
        }

        /// <summary>
        /// Reads the item from the device.
        /// </summary>
        public virtual void Read(Channel channel)
        {
            if (channel == null) { throw new ArgumentNullException("channel"); }

            Load(count =>
            {
                byte[] bytes = new byte[count];
                channel.Read(MemorySpace, StartAddress, bytes);
                return bytes;
            }, int.MaxValue);
        }

        private static byte[] Slice(byte[] bytes, int offset, int count)
        {
            if (offset < 0 || offset + count > bytes.Length)
            {
                throw new LayoutException(Resources.WrongNumberOfBytes);
            }
            byte[] slice = new byte[count];
            Array.Copy(bytes, offset, slice, 0, count);
            return slice;
        }

        /// <summary>
        /// Fills the data from the bytes the reader gives from the start address on, checks the checksum and lets the item decode.
        /// </summary>
        private void Load(Func<int, byte[]> read, int available)
        {
            int lengthSize = IncludeLength ? NumberOfBytesForLength : 0;
            int headerSize = lengthSize + (IncludeIntegrityCheckAlgorithm ? 1 : 0) + ChecksumSize;
            int dataSize = content.Count;
            if (IncludeLength)
            {
                byte[] length = new byte[sizeof(long)];
                Array.Copy(read(lengthSize), length, lengthSize);
                dataSize = (int)BitConverter.ToInt64(length, 0);
                if (dataSize < 0 || headerSize + dataSize > available)
                {
                    throw new LayoutException(Resources.WrongLayoutValue, DisplayName);
                }
            }

            byte[] bytes = read(headerSize + dataSize);
            byte[] data = bytes.Skip(headerSize).ToArray();
            if (!IgnoreCrc)
            {
                byte[] stored = bytes.Skip(headerSize - ChecksumSize).Take(ChecksumSize).ToArray();
                if (!stored.SequenceEqual(Checksum(data)) && !(AllowForCheckingAgainstBothNewAndOldCrc && IsOtherCrc(stored, data)))
                {
                    throw new LayoutException(Resources.WrongChecksum, Convert.ToBase64String(Checksum(data)), Convert.ToBase64String(stored), DisplayName);
                }
            }

            content.Clear();
            content.AddRange(data);
            AfterRead();
        }

        private bool IsOtherCrc(byte[] stored, byte[] data)
        {
            return stored.SequenceEqual(BitConverter.GetBytes(UsesMd5AsCrc ? CalculateCrc(data) : data.CalculateCrc()));
        }

        /// <summary>
        /// Writes the item to the device.
        /// </summary>
        public virtual void Write(Channel channel)
        {
            if (channel == null) { throw new ArgumentNullException("channel"); }

            BeforeWrite();
            channel.Write(MemorySpace, StartAddress, RawData);
        }

        /// <summary>
        /// The item as a memory block (byte addressed) in its memory space.
        /// </summary>
        public MemoryBlock ToMemoryBlock()
        {
            BeforeWrite();
            return MemoryBlock.CreateFromData(new MemorySpace(MemorySpace, 1), StartAddress, RawData);
        }

        #endregion

        #region Custom data

        /// <summary>
        /// The properties that the item's own class and the classes between it and <see cref="LayoutItem"/> declare.
        /// </summary>
        public IEnumerable<PropertyInfo> GetSpecificProperties()
        {
            return GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.DeclaringType != typeof(LayoutItem) && typeof(LayoutItem).IsAssignableFrom(p.DeclaringType)
                            && p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetSetMethod() != null
                            && !Attribute.IsDefined(p, typeof(ObsoleteAttribute)));
        }

        /// <summary>
        /// The values of the item's own properties, by property name.
        /// </summary>
        public virtual IEnumerable<KeyValuePair<string, object>> GetCustomData()
        {
            return GetSpecificProperties().Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(this, null))).ToList();
        }

        /// <summary>
        /// Saves the item's own properties for the given context (e.g. a hearing instrument id), under the item's display name.
        /// </summary>
        /// <typeparam name="T">The context type</typeparam>
        /// <param name="contextId">Context identifier.</param>
        public void SaveConfigurableProperties<T>(Guid contextId)
        {
            Configuration.SetCustomData<T, LayoutItem>(this, contextId, DisplayName,
                GetCustomData().Where(p => p.Value != null).Select(p => new KeyValuePair<string, string>(p.Key, ValueSerializer.CreateSerializer(p.Value.GetType()).Serialize(p.Value))));
        }

        /// <summary>
        /// Sets the item's own properties from values.
        /// </summary>
        public virtual void SetCustomData(IEnumerable<KeyValuePair<string, object>> pairs)
        {
            if (pairs == null) { throw new ArgumentNullException("pairs"); }
            foreach (var pair in pairs)
            {
                SetProperty(pair.Key, pair.Value, p => pair.Value);
            }
        }

        /// <summary>
        /// Sets the item's own properties from their text form.
        /// </summary>
        public virtual void SetCustomData(IEnumerable<KeyValuePair<string, string>> data)
        {
            if (data == null) { throw new ArgumentNullException("data"); }
            foreach (var pair in data)
            {
                SetProperty(pair.Key, pair.Value, p => string.IsNullOrEmpty(pair.Value) ? null : ValueSerializer.CreateSerializer(p.PropertyType).Deserialize(pair.Value));
            }
        }

        private void SetProperty(string name, object shown, Func<PropertyInfo, object> value)
        {
            PropertyInfo property = GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
            if (property == null || !property.CanWrite)
            {
                throw new LayoutException(Resources.MissingProperty, DisplayName, name);
            }
            try
            {
                property.SetValue(this, value(property), null);
            }
            catch (Exception ex)
            {
                throw new LayoutException(ex.InnerException ?? ex, Resources.IllegalPropertyValue, shown, name, DisplayName);
            }
        }

        private IEnumerable<KeyValuePair<string, string>> GetCustomDataAsText()
        {
            return GetCustomData().Where(p => p.Value != null)
                .Select(p => new KeyValuePair<string, string>(p.Key, ValueSerializer.CreateSerializer(p.Value.GetType()).Serialize(p.Value)));
        }

        #endregion

        #region Read & Write XML

        private const string XmlTypeAttribute = "Type";
        private const string XmlStartAddressAttribute = "StartAddress";
        private const string XmlSizeAttribute = "Size";
        private const string XmlMemorySpaceAttribute = "MemorySpace";
        private const string XmlIgnoreCrcAttribute = "IgnoreCrc";
        private const string XmlIsInFittingBlockAttribute = "IsInFittingBlock";
        private const string XmlCustomDataElement = "CustomData";
        private const string XmlKeyAttribute = "Key";
        private const string XmlValueAttribute = "Value";

        /// <summary>
        /// The value of the named attribute; throws when it is missing or empty.
        /// </summary>
        protected string ParseAttribute(XElement xml, string attributeName)
        {
            XAttribute attribute = xml.Attribute(attributeName);
            if (attribute == null || string.IsNullOrEmpty(attribute.Value))
            {
                throw new LayoutException(Resources.MissingLayoutItemAttribute, DisplayName, attributeName);
            }
            return attribute.Value;
        }

        private int ParseNumber(XElement xml, string attributeName)
        {
            int value;
            if (!int.TryParse(ParseAttribute(xml, attributeName), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                throw new LayoutException(Resources.IllegalValueLayoutFormat, DisplayName, attributeName);
            }
            return value;
        }

        /// <summary>
        /// Reads the item's own attributes; called after the common ones.
        /// </summary>
        protected virtual void ReadSpecific(XElement xml)
        {
        }

        /// <summary>
        /// Reads the item's own attributes from the reader, which stands on the item's element.
        /// </summary>
        protected virtual void ReadSpecific(XmlReader reader)
        {
        }

        protected virtual void WriteSpecific(XElement xml)
        {
        }

        protected virtual void WriteSpecific(XmlWriter writer)
        {
        }

        /// <summary>
        /// Reads the item from its LayoutItem element.
        /// </summary>
        public void Read(XElement xml)
        {
            if (xml == null) { throw new ArgumentNullException("xml"); }
            if (xml.Name != Resources.XmlItemName) { throw new LayoutException(Resources.TagNameMismatch, xml.Name, Resources.XmlItemName); }

            DisplayName = ParseAttribute(xml, Resources.AttrDisplayName);
            MemorySpace = ParseAttribute(xml, XmlMemorySpaceAttribute);
            IgnoreCrc = bool.Parse(ParseAttribute(xml, XmlIgnoreCrcAttribute));
            IsInFittingBlock = xml.Attribute(XmlIsInFittingBlockAttribute) != null && bool.Parse(xml.Attribute(XmlIsInFittingBlockAttribute).Value);
            Size = ParseNumber(xml, XmlSizeAttribute);
            StartAddress = ParseNumber(xml, XmlStartAddressAttribute);

            if (!ignoreCustomDataForRead)
            {
                SetCustomData(xml.Elements(XmlCustomDataElement).Select(e => new KeyValuePair<string, string>(e.GetAttributeWithCheck(XmlKeyAttribute).Value, (string)e.Attribute(XmlValueAttribute))).ToList());
            }

            ReadSpecific(xml);
        }

        /// <summary>
        /// Reads the item from the reader standing on its LayoutItem element.
        /// </summary>
        public void Read(XmlReader reader)
        {
            if (reader == null) { throw new ArgumentNullException("reader"); }

            // Reading the element moves the reader past it, onto the next item.
            reader.MoveToContent();
            Read((XElement)XNode.ReadFrom(reader));
        }

        /// <summary>
        /// The item as a LayoutItem element.
        /// </summary>
        public XElement ToXElement()
        {
            var xml = new XElement(Resources.XmlItemName,
                new XAttribute(XmlTypeAttribute, GetType().FullName),
                new XAttribute(Resources.AttrDisplayName, DisplayName),
                new XAttribute(XmlStartAddressAttribute, StartAddress.ToString(CultureInfo.InvariantCulture)),
                new XAttribute(XmlSizeAttribute, Size.ToString(CultureInfo.InvariantCulture)),
                new XAttribute(XmlMemorySpaceAttribute, MemorySpace),
                new XAttribute(XmlIgnoreCrcAttribute, IgnoreCrc),
                new XAttribute(XmlIsInFittingBlockAttribute, IsInFittingBlock));
            foreach (var pair in GetCustomDataAsText())
            {
                xml.Add(new XElement(XmlCustomDataElement, new XAttribute(XmlKeyAttribute, pair.Key), new XAttribute(XmlValueAttribute, pair.Value)));
            }
            WriteSpecific(xml);
            return xml;
        }

        /// <summary>
        /// Writes the item as a LayoutItem element.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            if (writer == null) { throw new ArgumentNullException("writer"); }

            ToXElement().WriteTo(writer);
        }

        #endregion

        /// <summary>
        /// Called when the storage layout no longer holds the item.
        /// </summary>
        public virtual void OnItemRemovedFromStorageLayout()
        {
            StorageLayout = null;
            if (ItemRemovedFromStorageLayout != null)
            {
                ItemRemovedFromStorageLayout(this, new PropertyChangedEventArgs("StorageLayout"));
            }
        }

        /// <summary>
        /// The kind and display name of the item, for logging.
        /// </summary>
        public string ToShortString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0} {1}]", GetType().Name, DisplayName);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} (address={1}, size={2}, memory space={3})", DisplayName, StartAddress, Size, MemorySpace);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed && disposing)
            {
                SizeIncreased = null;
                DisplayNameChanged = null;
                StartAddressChanged = null;
                ItemRemovedFromStorageLayout = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
