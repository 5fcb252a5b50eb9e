/*
 * Holds an 8-byte device id in a private buffer and writes it into a 12-byte layout item after 4
 * zero bytes, the position the offset field keeps. Setting DeviceId or the offset property calls
 * UpdateLayoutData to refresh the item. AfterRead checks the item size and copies bytes 4-11 back
 * into the buffer. The XML methods save and restore the offset and the id as attributes, going
 * through the property setters so the same checks apply.
 */
namespace CyveZo.Hybrid.Dooku2.Controls.Shared
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    using CyveZo.Ratatosk;
    using CyveZo.Ratatosk.NvramLayout;

    public class DeviceIdLayoutItem : FixedSizeLayoutItem
    {
        #region LayoutItemFunctions

        private const string XmlOffsetAttribute = "ItemCfg_LayoutDataOffsetInBytes";

        private const string XmlDeviceIdAttribute = "DeviceId";

        /// <summary>
        /// Set to 4 in the constructor and stored as 4 again by the property setter, so the data
        /// stays at item bytes 4-11.
        /// </summary>
        private int _itemCfgLayoutDataOffsetInBytes;

        /// <summary>
        /// holds Layout Item Data and the relative offset
        /// </summary>
        private readonly byte[] _pLayoutDataBuffer = Enumerable.Repeat((byte)0, 8).ToArray();

        /// <summary>
        /// Constant mapping to the length of the layout data
        /// </summary>
        private const int ItemCfgSizeOfLayoutDataInBytes = 8;

        private const int DeviceIdOffset = 0;
        /// <summary>
        /// The id fills the whole 8-byte buffer.
        /// </summary>
        private const int DeviceIdSize = 8;

        /// <summary>
        /// Constant mapping to the max allowed length of the ItemCfgDataOffsetInBytes
        /// </summary>
        private const int MaxDataOffsetInBytes = 32;

        /// <summary>
        /// Constant mapping to the initial Layout Address
        /// </summary>
        private const int HardcodedLayoutItemOffset = 4;

        #endregion

        /// <summary>
        /// Constructs a new instance of this class
        /// </summary>
        public DeviceIdLayoutItem()
            : base("DeviceIdLayoutItem", 0, 4+ItemCfgSizeOfLayoutDataInBytes, true)
        {
            // Matches the 4 added to the item size in the base call: 4 + 8 = 12 bytes.
            _itemCfgLayoutDataOffsetInBytes = HardcodedLayoutItemOffset;
        }




        /// <summary>
        /// Swaps the high and low bytes of each 16-bit word in the given range of the buffer.
        /// </summary>
        internal void SwapBytesInBuffer(byte[] pBuffer, int startOffset, int numOfBytes)
        {
            // Walks the range two bytes at a time. With an odd numOfBytes the last step still
            // reads and writes a full 16-bit pair; start 0 and count 3 handle bytes 0-1 and 2-3.
            for (int i = startOffset; i < (startOffset + numOfBytes); i = i + 2)
            {
                short data = pBuffer.GetInt16(i);
                pBuffer.SetInt16(i, data.SwapHighLow());
            }
        }



        /// <summary>
        /// Gets or Sets the ItemOffset
        /// </summary>
        public int ItemCfg_LayoutDataOffsetInBytes
        {
            get
            {
                return _itemCfgLayoutDataOffsetInBytes;
            }
            set
            {
                // 0 to 32 inclusive pass; anything else throws before a value is stored.
                if (value < 0 || value > MaxDataOffsetInBytes)
                {
                    throw new ArgumentOutOfRangeException("value", "ItemCfg_ItemDataOffsetInBytes out of range: [0; 32]");
                }
 
                _itemCfgLayoutDataOffsetInBytes = 4;     // LayoutItemOffset is Hardcoded to 4!.          
                // Rewrites bytes 0-3 with zeros and writes the id from byte 4.
                this.UpdateLayoutData();
            }
        }

        public byte[] DeviceId
        {
            get
            {
                return _pLayoutDataBuffer.GetRange(DeviceIdOffset, DeviceIdSize);
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // A null array throws ArgumentNullException and a length other than 8 throws
                // LayoutException, both before the buffer changes.
                if (value.Length != DeviceIdSize)
                {
                    throw new LayoutException(string.Format("Length of DeviceId {0} does not match expected length = {1}", value.Length, DeviceIdSize));
                }

                _pLayoutDataBuffer.SetBytes(DeviceIdOffset, value);
                this.UpdateLayoutData();
            }
        }

        internal void UpdateLayoutData()
        {
            byte[] dataArray = _pLayoutDataBuffer.GetRange(0, _pLayoutDataBuffer.Length);

            if (_itemCfgLayoutDataOffsetInBytes > 0)    // should always be true to get the correct alignment = HardcodedLayoutItemOffset
            {
                byte[] filler = Enumerable.Repeat((byte)0, _itemCfgLayoutDataOffsetInBytes).ToArray();
                // Zeroes item bytes 0 to offset-1, which is 0-3 with the offset of 4.
                this.SetRange(0, filler);
            }

            // Writes all 8 buffer bytes starting at the offset.
            this.SetRange(_itemCfgLayoutDataOffsetInBytes, dataArray);
        }

        public override void AfterRead()
        {
            // 8 + 4 = 12 with the fixed offset, the same size given to the base constructor.
            int expectedLength = ItemCfgSizeOfLayoutDataInBytes + _itemCfgLayoutDataOffsetInBytes;

            if (this.Size != expectedLength)
            {
                throw new LayoutException(string.Format(
                    "Length of layout item read from the HI (={0} bytes) does not match expected length (={1} bytes)",
                    this.Size,
                    expectedLength));
            }
            
            // Copy the raw data into a temporary array
            byte[] actualItemBuffer = this.GetRange(_itemCfgLayoutDataOffsetInBytes, ItemCfgSizeOfLayoutDataInBytes);

            // Copy the raw data into the buffer array
            for (int i = 0; i < actualItemBuffer.Length; i++)
            {
                // Fills the buffer from item bytes 4-11.
                _pLayoutDataBuffer[i] = actualItemBuffer[i];
            }

            // Here the base call comes after the buffer copy.
            base.AfterRead();
        }

        public override void BeforeWrite()
        {
            if (_pLayoutDataBuffer.Length != ItemCfgSizeOfLayoutDataInBytes)
            {
                throw new LayoutException(string.Format(
                    "Length of data ({0}) does not match expected length ({1})",
                    _pLayoutDataBuffer.Length,
                    ItemCfgSizeOfLayoutDataInBytes));
            }

            base.BeforeWrite();
        }

        protected override void WriteSpecific(XElement xml)
        {
            // Written with the invariant culture so ushort.Parse in ReadSpecific reads the same
            // text back.
            xml.Add(new XAttribute(XmlOffsetAttribute, ItemCfg_LayoutDataOffsetInBytes.ToString(CultureInfo.InvariantCulture)));
            xml.Add(new XAttribute(XmlDeviceIdAttribute, ArrayStringSerializer<byte>.ToString(this.DeviceId)));
        }

        protected override void ReadSpecific(XElement xml)
        {
            string s = this.ParseAttribute(xml, XmlOffsetAttribute);
            try
            {
                // ushort.Parse throws FormatException for non-numbers and OverflowException for
                // text outside 0-65535, such as "-1"; the catches below turn both into
                // LayoutException. Text such as "40" parses, but the setter then throws
                // ArgumentOutOfRangeException, which is not caught here.
                this.ItemCfg_LayoutDataOffsetInBytes = ushort.Parse(s, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                throw new LayoutException(string.Format(CultureInfo.CurrentCulture, "Illegal entry {0} Attribute {1}", this.Name, XmlOffsetAttribute), e);
            }
            catch (OverflowException e)
            {
                throw new LayoutException(string.Format(CultureInfo.CurrentCulture, "Illegal entry {0} Attribute {1}", this.Name, XmlOffsetAttribute), e);
            }

            s = this.ParseAttribute(xml, XmlDeviceIdAttribute);
            try
            {
                // The parsed array must have exactly 8 bytes. Any other length makes the DeviceId
                // setter throw LayoutException, which passes through without being wrapped.
                this.DeviceId = (byte[])ArrayStringSerializer<byte>.FromString(s);
            }
            catch (FormatException e)
            {
                throw new LayoutException(string.Format(CultureInfo.CurrentCulture, "Illegal entry {0} Attribute {1}", this.Name, XmlDeviceIdAttribute), e);
            }

        }

  
    }
}
