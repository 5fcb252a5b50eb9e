/*
 * Holds one fixed-layout item as a growable byte list plus an optional two-byte length header,
 * with typed reads and writes at byte offsets in BitConverter's machine byte order. Size and
 * RawData count the header, while every offset in the Get and Set methods is relative to the data
 * after it. The header is rebuilt by SetUpHeader when Size, RawData or either flag changes, and
 * RawData rebuilds it just before copying. Static helpers convert seconds or hours to an integer
 * count at 4.99968 seconds per unit, and split, pack or clamp 32-bit words.
 */
namespace CyveZo.XPlatform.ADL.Serializer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Portable version of the ConstantLayoutItem
    /// </summary>
    internal abstract class PortableFixedLayoutItem
    {
        /// <summary>
        /// Of these, XmlNodeName serves as the default DisplayName and XmlAddressAttribute as the
        /// parameter name in the StartAddress exception.
        /// </summary>
        private const string XmlNodeName = "LayoutItem";
        private const string XmlIsSystemAttribute = "IsSystem";
        private const string XmlNameAttribute = "DisplayName";
        private const string XmlTypeAttribute = "Type";
        private const string XmlAddressAttribute = "StartAddress";
        private const string XmlSizeAttribute = "Size";
        private const string XmlIsCompressedAttribute = "IsCompressed";
        private const string XmlDataTag = "Data";
        private const string XmlCrcAttribute = "SourceCrc";

        /// <summary>
        /// Name of the Item
        /// </summary>
        public string Name
        {
            get
            {
                // Uses the runtime type's full name, so all instances of one subclass share it;
                // DisplayName is the per-instance label.
                return this.GetType().FullName;
            }
        }

        /// <summary>
        /// User readable name Used on the Client side
        /// </summary>
        public string DisplayName { get; set; }

        private int _startAddress;

        /// <summary>
        /// Size of item
        /// </summary>
        /// <returns> When inherited provides the size of the item.</returns>
        public virtual int MinimumSize
        {
            get
            {
                // The header is empty or two bytes, so this is 0 or 2. Clear and SetRange resize
                // relative to it.
                return Header.Count;
            }
        }

        /// <summary>
        /// Get Max Size,
        /// Sering layout item with array, then the maximun size will be same as value init,
        /// Normal layout item it will be zero.
        /// </summary>
        public int MaximumSize { get; internal set; }

        /// <summary>
        /// Size of Data
        /// </summary>
        public virtual int Size
        {
            get
            {
                return _rawData.Count + Header.Count;
            }
            set
            {
                // Rebuilds the header first so its current length can be subtracted: with a 2-byte
                // header, Size = 10 leaves 8 data bytes, truncated from the end or zero-padded. A
                // negative remainder throws. A MaximumSize of 0 means no limit; otherwise the data
                // part, not the total, is compared with it.
                this.SetUpHeader();

                int oldSize = _rawData.Count;
                value -= Header.Count;

                if (value < 0)
                {
                    throw new Exception("Value is too Small");
                }
                if (value > MaximumSize && MaximumSize > 0)
                {
                    throw new Exception("Value is too big");
                }
                else if (value == 0)
                {
                    _rawData.Clear();
                }
                else if (value < oldSize)
                {
                    _rawData.RemoveRange(value, oldSize - value);
                }
                else if (value > oldSize)
                {
                    _rawData.AddRange(new byte[value - oldSize]);
                }
            }
        }

        /// <summary>
        /// Start address of the item
        /// </summary>
        public virtual int StartAddress
        {
            get
            {
                return this._startAddress;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException("Non Negative Number Required", XmlAddressAttribute);
                }

                this._startAddress = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to ignore the CRC
        /// </summary>
        private bool _ignoreCrc;

        /// <summary>
        /// Gets or sets whether to include the Length in the Header
        /// </summary>
        private bool _includeLength;

        /// <summary>
        /// Get or Set the Header
        /// </summary>
        protected List<byte> Header
        {
            get
            {
                return this._header;
            }

            set
            {
                this._header = value;
            }
        }

        /// <summary>
        /// Raw Data in same packed order as it will appear on Device
        /// Also stored in this order to allow easy convesion
        /// </summary>
        public byte[] RawData
        {
            get
            {
                // Rebuilds the header from the current data count so the length it holds matches
                // the data. The returned array is a new copy.
                this.SetUpHeader();

                List<byte> rawDatas = new List<byte>(Header);

                rawDatas.AddRange(this._rawData);

                return rawDatas.ToArray();
            }

            internal set
            {
                // The value must include header bytes. They are skipped and only the rest is
                // stored, so the header never comes from input. A null array throws
                // ArgumentException.
                if (value == null || value.Length != Size)
                {
                    throw new ArgumentException("Wrong Number of Bytes");
                }

                this._rawData = new List<byte>(value.Skip(Header.Count));
            }
        }

        /// <summary>
        /// Initialised here so both lists exist before the constructor body runs, because the
        /// IgnoreCrc and Size setters read them.
        /// </summary>
        private List<byte> _header = new List<byte>();
        private List<byte> _rawData = new List<byte>();

        public PortableFixedLayoutItem() : this(XmlNodeName, 0, 0, false)
        {
        }

        public PortableFixedLayoutItem(string name) : this(name, 0, 0, false)
        {
        }

        /// <summary>
        /// IgnoreCrc is set while the data is still empty, so its setter adds no bytes; then Size
        /// applies the requested size. The start address is stored directly after the explicit
        /// negative check.
        /// </summary>
        protected PortableFixedLayoutItem(string name, int startAddress, int size, bool ignoreCrc)
        {
            if (startAddress < 0)
            {
                throw new ArgumentOutOfRangeException("startAddress");
            }

            this.DisplayName = name;
            this.IgnoreCrc = ignoreCrc;
            this.Size = size;
            this._startAddress = startAddress;
        }

        public void SetData(int offset, Int16 data)
        {
            // Writing past the end grows the data through SetRange.
            this.SetRange(offset, BitConverter.GetBytes(data));
        }

        public void SetData(int offset, Int32 data)
        {
            this.SetRange(offset, BitConverter.GetBytes(data));
        }

        public void SetData(int offset, UInt32 data)
        {
            this.SetRange(offset, BitConverter.GetBytes(data));
        }

        public void SetData(int offset, Int64 data)
        {
            this.SetRange(offset, BitConverter.GetBytes(data));
        }

        public void SetData(int offset, float data)
        {
            this.SetRange(offset, BitConverter.GetBytes(data));
        }

        public void SetData(int offset, double data)
        {
            // Goes through the Int64 overload, so the 8 bytes are the double's bit pattern, which
            // GetDouble reads back.
            this.SetData(offset, BitConverter.DoubleToInt64Bits(data));
        }

        public byte GetByte(int offset)
        {
            // An offset equal to the data length passes this check and is then rejected by
            // GetRange.
            if (offset < 0 || offset > _rawData.Count)
            {
                throw new ArgumentOutOfRangeException("offset");
            }

            return this.GetRange(offset, 1)[0];
        }

        public Int16 GetInt16(int offset)
        {
            return BitConverter.ToInt16(this.GetRange(offset, 2), 0);
        }

        public Int32 GetInt32(int offset)
        {
            return BitConverter.ToInt32(this.GetRange(offset, 4), 0);
        }

        public UInt32 GetUInt32(int offset)
        {
            return BitConverter.ToUInt32(this.GetRange(offset, 4), 0);
        }

        public Int64 GetInt64(int offset)
        {
            return BitConverter.ToInt64(this.GetRange(offset, 8), 0);
        }

        public float GetSingle(int offset)
        {
            return BitConverter.ToSingle(this.GetRange(offset, 4), 0);
        }

        public double GetDouble(int offset)
        {
            return BitConverter.ToDouble(this.GetRange(offset, 8), 0);
        }

        public void SetRange(int offset, byte[] values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            // Growth sets the data to exactly offset plus length, zero-padding any gap, since the
            // Size setter subtracts MinimumSize again. Example: 4 data bytes, a 2-byte header,
            // offset 6 and 3 values give Size 11 and 9 data bytes. MaximumSize can make this
            // throw.
            if (offset + values.Length > this._rawData.Count)
            {
                this.Size = this.MinimumSize + values.Length + offset;
            }

            for (int i = 0; i < values.Length; i++)
            {
                this._rawData[offset + i] = values[i];
            }
        }

        public void SetRange(int offset, Int16[] values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            // Each element is written right after the previous one, advancing by its byte size.
            // Example: Int16[] {1,2} at offset 4 fills bytes 4-5 and 6-7.
            foreach (Int16 val in values)
            {
                this.SetData(offset, val);
                offset += BitConverter.GetBytes(val).Length;
            }
        }

        public void SetRange(int offset, Int32[] values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            foreach (Int32 val in values)
            {
                this.SetData(offset, val);
                offset += BitConverter.GetBytes(val).Length;
            }
        }

        public void SetRange(int offset, Int64[] values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            foreach (Int64 val in values)
            {
                this.SetData(offset, val);
                offset += BitConverter.GetBytes(val).Length;
            }
        }

        public void SetRange(int offset, float[] values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            foreach (float val in values)
            {
                this.SetData(offset, val);
                offset += BitConverter.GetBytes(val).Length;
            }
        }

        public void SetRange(int offset, double[] values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            foreach (double val in values)
            {
                this.SetData(offset, val);
                offset += BitConverter.GetBytes(val).Length;
            }
        }

        /// <summary>
        /// Gets a range of values from the specified item
        /// </summary>
        public byte[] GetRange(int offset, int size)
        {
            // Both offset and size are bounded by the data length. A size of 0 returns an empty
            // array.
            if (offset < 0)
            {
                throw new System.ArgumentOutOfRangeException("offset");
            }

            if (size < 0 || offset + size > this._rawData.Count)
            {
                throw new System.ArgumentOutOfRangeException("size");
            }

            return this._rawData.GetRange(offset, size).ToArray();
        }

        public string GetString(int offset, int length)
        {
            if (offset < 0)
            {
                throw new System.ArgumentOutOfRangeException("offset");
            }

            if (length < 0 || offset + length > this._rawData.Count)
            {
                throw new System.ArgumentOutOfRangeException("length");
            }

            byte[] value = new byte[length];

            for (int i = 0; i < length; i++)
            {
                value[i] = this._rawData[offset + i];
            }

            // Trims NUL characters from both ends, so zero padding left by SetData(string, int)
            // disappears.
            return Encoding.UTF8.GetString(value, 0, value.Length).Trim('\0');
        }

        [Obsolete("Dont use this")]
        public void SetData(int offset, string value)
        {
            // Uses the character count as the byte limit, so a string with multi-byte UTF-8
            // characters is shortened to fit.
            this.SetData(offset, value, value.Length);
        }

        /// <summary>
        /// Drops trailing characters one at a time until the UTF-8 form fits. Example: "héllo" is 6
        /// bytes; with 5 allowed it becomes "héll".
        /// </summary>
        public static string GetStringThatCanBeStored(string value, int allocatedSpace)
        {
            if (string.IsNullOrEmpty(value) || allocatedSpace == 0)
            {
                return "";
            }

            byte[] valueBytes = new byte[allocatedSpace];

            string sValue = value;

            while (sValue.Length > 0)
            {
                valueBytes = Encoding.UTF8.GetBytes(sValue);
                if (valueBytes.Length <= allocatedSpace)
                {
                    break;
                }

                sValue = sValue.Remove(sValue.Length - 1);
            }

            return sValue;
        }

        /// <summary>
        /// Trims the string to maxLength UTF-8 bytes, then writes exactly maxLength bytes,
        /// zero-padding the rest; "abc" with maxLength 8 writes a, b, c and five zeros. The range
        /// check uses the encoded length, and unlike SetRange this never grows the data.
        /// </summary>
        public void SetData(int offset, string value, int maxLength)
        {
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset");
            }

            byte[] valueBytes = new byte[maxLength];
            // A null or empty string skips the loop and leaves valueBytes as maxLength zeros, so
            // the field is cleared.
            string sValue = string.IsNullOrEmpty(value) ? "" : value;

            while (sValue.Length > 0)
            {
                valueBytes = Encoding.UTF8.GetBytes(sValue);
                if (valueBytes.Length <= maxLength)
                {
                    break;
                }

                sValue = sValue.Remove(sValue.Length - 1);
            }

            if (offset + valueBytes.Length > this._rawData.Count)
            {
                throw new ArgumentOutOfRangeException("offset");
            }

            byte[] output = new byte[maxLength];

            Buffer.BlockCopy(valueBytes, 0, output, 0, valueBytes.Length);
            for (int i = 0; i < output.Length; i++)
            {
                this._rawData[i + offset] = output[i];
            }
        }

        /// <summary>
        /// Sets an individual byte.
        /// Overwrites current data
        /// </summary>
        public void SetData(int offset, byte value)
        {
            // This does not grow the data. An offset equal to the length passes here and is
            // rejected by the list indexer.
            if (offset < 0 || offset > _rawData.Count)
            {
                throw new ArgumentOutOfRangeException("offset");
            }
            this._rawData[offset] = value;
        }

        /// <summary>
        /// Will Clear all data in the object and set Size to MinimumSize
        /// </summary>
        public virtual void Clear()
        {
            // Resizing to the header length leaves zero data bytes.
            this.Size = this.MinimumSize;
        }

        private void SetUpHeader()
        {
            // Builds a fresh list each call. It is empty unless IncludeLength is set; then it
            // holds two bytes with the data count plus 2, plus another 2 when CRC is not ignored.
            // Example: 10 data bytes give 14, or 12 with IgnoreCrc. The UInt16 cast wraps counts
            // above 65535.
            this._header = new List<byte>();

            if (this.IncludeLength)
            {
                int crcSize = 2 + (!this._ignoreCrc ? 2 : 0);
                this._header.AddRange(BitConverter.GetBytes((UInt16)(((UInt16)this._rawData.Count) + crcSize)));
            }
        }

        /// <summary>
        /// Gets or sets whether to ignore the CRC
        /// </summary>
        public bool IgnoreCrc
        {
            get
            {
                return this._ignoreCrc;
            }
            protected set
            {
                // Size is sampled before the change. Turning CRC ignoring on for a non-empty item
                // adds two zero data bytes, so Size 10 becomes 12. Turning it off changes only the
                // header's length value when one is included.
                int size = this.Size;

                if (this._ignoreCrc != value)
                {
                    this._ignoreCrc = value;

                    this.SetUpHeader();

                    if (value && size != 0)
                    {
                        this.Size = this.Size + 2;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether to include the Length in the Header
        /// </summary>
        public bool IncludeLength
        {
            get
            {
                return this._includeLength;
            }
            protected set
            {
                if (value == this._includeLength)
                {
                    return;
                }

                // Turning the length on adds a two-byte header, and shrinking Size by 2 keeps the
                // total unchanged by dropping the last two data bytes: 10 data bytes become a
                // 2-byte header plus 8. Turning it off removes the header and the total drops by
                // 2.
                int size = this.Size;

                this._includeLength = value;

                this.SetUpHeader();

                if (value && size != 0)
                {
                    this.Size = this.Size - 2;
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////////////
        // Static Conversion Functions
        ////////////////////////////////////////////////////////////////////////////////

        internal static int TimeHours2TimeCoy(double timeHours)
        {
            // One hour gives 720. Converting back gives 720 × 4.99968 = 3599.77 seconds, about
            // 0.99994 hours.
            return TimeSeconds2TimeCoy(timeHours * 3600.0);
        }

        internal static double TimeCoy2TimeHours(int timeCoyote)
        {
            return TimeCoy2TimeSeconds(timeCoyote) / 3600.0;
        }

        internal static int TimeSeconds2TimeCoy(double timeSeconds)
        {
            // Truncates toward zero: 3600 / 4.99968 = 720.05 gives 720.
            return (int)(timeSeconds / 4.99968);
        }

        internal static double TimeCoy2TimeSeconds(int timeCoyote)
        {
            return ((double)timeCoyote) * 4.99968;
        }

        internal static double[] TimeCoy2TimeHoursArray(IList<int> timeCoyote)
        {
            double[] value = new double[timeCoyote.Count];

            for (int i = 0; i < timeCoyote.Count; i++)
            {
                value[i] = TimeCoy2TimeHours(timeCoyote[i]);
            }

            return value;
        }

        internal static int Upper16Bits(int word32)
        {
            // The mask mixes int and uint, so the value is widened to long and the result is
            // always 0 to 65535. For example, 0x12345678 gives 0x1234 and -1 gives 0xFFFF.
            return (int)((word32 & 0xFFFF0000) >> 16);
        }

        internal static int Lower16Bits(int word32)
        {
            return (word32 & 0x0000FFFF);
        }

        internal static int PackToOne32Bit(int upper, int lower)
        {
            // Inverse of the two above: (0x1234, 0x5678) gives 0x12345678. An upper half of 0x8000
            // or more yields a negative int.
            return ((upper & 0x0000FFFF) << 16) | (lower & 0x0000FFFF);
        }

        internal static int[] Int16Array2Int32Array(int[] inputArray)
        {
            // Each input word becomes two outputs, upper half first, so {0x12345678} gives
            // {0x1234, 0x5678}.
            int[] outputArray = new int[inputArray.GetLength(0) * 2];

            for (int i = 0; i < inputArray.GetLength(0); i++)
            {
                outputArray[i * 2] = Upper16Bits(inputArray[i]);
                outputArray[(i * 2) + 1] = Lower16Bits(inputArray[i]);
            }

            return outputArray;
        }

        internal static int[] Int32Array2Int16Array(int[] inputArray)
        {
            // Packs pairs back into single words. With an odd length the last element is ignored,
            // so {0x1234, 0x5678, 9} gives {0x12345678}.
            int[] outputArray = new int[inputArray.GetLength(0) / 2];

            for (int i = 0; i < outputArray.GetLength(0); i++)
            {
                outputArray[i] = PackToOne32Bit(inputArray[i * 2], inputArray[(i * 2) + 1]);
            }

            return outputArray;
        }

        internal static int Crop32Bit(int input)
        {
            // Tests the sign bit, so any negative input becomes int.MaxValue: -5 gives 2147483647,
            // while 7 stays 7.
            if ((input & 0x80000000) == 0)
            {
                return input;
            }
            else
            {
                return int.MaxValue;
            }
        }

        internal static int[] Crop32BitArray(IList<int> input)
        {
            int[] output = new int[input.Count];

            for (int i = 0; i < input.Count; i++)
            {
                output[i] = Crop32Bit(input[i]);
            }

            return output;
        }

        /// <summary>
        /// The result is never negative. Example: 0xFFFF8001 becomes 0x7FFF8001 after the first
        /// step and 0x7FFF7FFF after the second; 0x00028000 becomes 0x00027FFF; 0x00021234 is
        /// unchanged.
        /// </summary>
        internal static int CropDouble16Bit(int input)
        {
            // Extent Negative number to 32 bit
            if ((input & 0x80000000) != 0)
            {
                // The upper half is forced to 0x7FFF while the low half is kept.
                input = 0x7FFF0000 | (input & 0x0000FFFF);
            }

            // Negative values
            if ((input & 0x00008000) != 0)
            {
                // The upper half is kept without its sign bit and the low half becomes 0x7FFF.
                input = (input & 0x7FFF0000) | 0x00007FFF;
            }

            return input;
        }
    }
}
