/*
 * Holds an 864-byte certificate as one fixed-size layout item and moves it between a caller's byte
 * array, the item's raw content and an XML description. Setting the offset, the swap flag, the
 * length or the data re-lays out the raw content through UpdateLayoutData, but only once data has
 * been assigned, so settings can be applied in any order before the data. AfterRead runs the
 * reverse path: it takes bytes from the raw content at the offset and undoes the swap. BeforeWrite
 * refuses to write unless the stored data has the configured length.
 */
namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    using CyveZo.Ratatosk;
    using CyveZo.Ratatosk.NvramLayout;

    [Obsolete("Use CertificateLayoutItem class in Ratatosk")]
    public class CertificateCynoVelLayoutItem : FixedSizeLayoutItem
    {
        #region Members & construction

        public CertificateCynoVelLayoutItem()
            : base("CertCynoVelLayoutItem", 0, certificateTotalSize, true)
        {
            // This is the first set of the length, so it locks the length at 864 and skips layout
            // because no data exists yet. The setter is private, so callers cannot change the
            // length afterwards.
            this.ItemCfg_LengthOfData = certificateTotalSize;
        }

        private const string XmlOffsetAttribute = "ItemCfg_LayoutDataOffsetInBytes";
        private const string XmlSwapBytesAttribute = "ItemCfg_SwapBytesInWords";

        private const string XmlCertificateDataAttribute = "CertificateData";

        /// <summary>
        /// Each offset is the previous offset plus its size, and the last field, at 854 with 10
        /// bytes, ends exactly at 864, the total size.
        /// </summary>
        private const int signTypeAndlength_offset             = 0;
        private const int signTypeAndlength_size               = 2;

        private const int versionAndCertType_offset            = 2;
        private const int versionAndCertTytpe_size             = 2;

        private const int hsmTypeAndId_offset                  = 4;
        private const int hsmTypeAndId_size                    = 1;

        private const int filler1_offset                       = 5;
        private const int filler1_size                         = 1;

        private const int filler2_offset                       = 6;
        private const int filler2_size                         = 2;

        private const int signature_offset                     = 8;
        private const int signature_size                       = 128;

        private const int hwPlatform_offset                    = 136;
        private const int hwPlatform_size                      = 2;

        private const int swPlatform_offset                    = 138;
        private const int swPlatform_size                      = 2;

        private const int spare1_offset                        = 140;
        private const int spare1_size                          = 8;

        private const int timeOfManufacturer_offset            = 148;
        private const int timeOfManufacturer_size              = 6;

        private const int spare2_offset                        = 154;
        private const int spare2_size                          = 2;

        private const int hiId_offset                          = 156;
        private const int hiId_size                            = 20;

        private const int airlink2cAESBaseKeyVersion_offset    = 176;
        private const int airlink2cAESBaseKeyVersion_size      = 2;

        private const int airlink2cFittingKeyIndex_offset      = 178;
        private const int airlink2cFittingKeyIndex_size        = 2;

        private const int airlink2cFittingKeyArray_offset      = 180;
        private const int airlink2cFittingKeyArray_size        = 128;

        private const int airlink2sAESBaseKeyVersion_offset    = 308;
        private const int airlink2sAESBaseKeyVersion_size      = 2;

        private const int airlink2sFittingKeyIndex_offset      = 310;
        private const int airlink2sFittingKeyIndex_size        = 2;

        private const int airlink2sFittingKeyArray_offset      = 312;
        private const int airlink2sFittingKeyArray_size        = 128;

        private const int tabletAESBaseKeyVersion_offset       = 440;
        private const int tabletAESBaseKeyVersion_size         = 2;

        private const int tabletFittingKeyIndex_offset         = 442;
        private const int tabletFittingKeyIndex_size           = 2;

        private const int tabletFittingKeyArray_offset         = 444;
        private const int tabletFittingKeyArray_size           = 128;

        private const int appAESBaseKeyVersion_offset          = 572;
        private const int appAESBaseKeyVersion_size            = 2;

        private const int appFittingKeyIndex_offset            = 574;
        private const int appFittingKeyIndex_size              = 2;

        private const int appFittingKeyArray_offset            = 576;
        private const int appFittingKeyArray_size              = 128;

        private const int cloudAESBaseKeyVersion_offset        = 704;
        private const int cloudAESBaseKeyVersion_size          = 2;

        private const int cloudFittingKeyIndex_offset          = 706;
        private const int cloudFittingKeyIndex_size            = 2;

        private const int cloudFittingKeyArray_offset          = 708;
        private const int cloudFittingKeyArray_size            = 128;

        private const int spare3_offset                        = 836;
        private const int spare3_size                          = 8;

        private const int deviceId0_offset                     = 844;
        private const int deviceId0_size                       = 4;

        private const int deviceId1_offset                     = 848;
        private const int deviceId1_size                       = 4;

        private const int dspChipId_offset                     = 852;
        private const int dspChipId_size                       = 2;

        private const int dspSerialNumber_offset               = 854;
        private const int dspSerialNumber_size                 = 10;

        private const ushort certificateTotalSize              = 864;

        /// <summary>
        /// Inclusive upper bound for the value accepted by ItemCfg_LayoutDataOffsetInBytes.
        /// </summary>
        private const int MaxDataOffsetInBytes                 = 32;

        /// <summary>
        /// One-byte placeholder until data is assigned or read. While dataPtrSet is false,
        /// UpdateLayoutData ignores it, and BeforeWrite rejects it because 1 differs from the
        /// 864-byte length.
        /// </summary>
        private byte[] pData = new byte[1];

        private int itemCfg_layoutDataOffsetInBytes;

        private ushort itemCfg_lengthOfData;

        private bool itemCfg_swapBytesInWords = false;

        /// <summary>
        /// lengthSet becomes true on the first nonzero length, and dataPtrSet once CertificateData
        /// is assigned or AfterRead fills pData. Together they decide whether a property change
        /// triggers a layout update or a length check.
        /// </summary>
        private bool lengthSet = false;

        private bool dataPtrSet = false;

        #endregion

        #region Properties

        public int ItemCfg_LayoutDataOffsetInBytes
        {
            get
            {
                return this.itemCfg_layoutDataOffsetInBytes;
            }

            set
            {
                // Accepts 0 to 32 inclusive. Each accepted value re-lays out the data, so the
                // leading zero bytes and the start of the data follow the new offset.
                if (value < 0 || value > MaxDataOffsetInBytes)
                {
                    throw new ArgumentOutOfRangeException("ItemCfg_ItemDataOffsetInBytes", "Value out of range: [0; 32]");
                }

                this.itemCfg_layoutDataOffsetInBytes = value;
                this.UpdateLayoutData();
            }
        }

        public ushort ItemCfg_LengthOfData
        {
            get
            {
                return this.itemCfg_lengthOfData;
            }

            private set
            {
                // Before the first nonzero value, zero is ignored without error. The first nonzero
                // value locks lengthSet, and if data already exists its length must match or a
                // LayoutException is thrown.
                if (!this.lengthSet)
                {
                    if (value != 0)
                    {
                        this.itemCfg_lengthOfData = value;
                        this.lengthSet = true;
                        if (this.dataPtrSet)
                        {
                            if (this.pData.Length != value)
                            {
                                throw new LayoutException(String.Format("Length of CertificateData ({0}) does not match value of CertificateLength ({1})", this.pData.Length, value));
                            }

                            this.UpdateLayoutData();
                        }
                    }
                }
                else
                {
                    // Once the length is locked, zero is rejected and any other value replaces the
                    // length without being compared against the stored data's length.
                    if (value == 0)
                    {
                        throw new ArgumentOutOfRangeException("CertificateLength", "Value shall be larger than zero...");
                    }

                    this.itemCfg_lengthOfData = value;
                    
                    if (this.dataPtrSet)
                    {
                        this.UpdateLayoutData();
                    }
                }
            }
        }

        public bool ItemCfg_SwapBytesInWords
        {
            get
            {
                return this.itemCfg_swapBytesInWords;
            }

            set
            {
                this.itemCfg_swapBytesInWords = value;

                this.UpdateLayoutData();
            }
        }

        public byte[] CertificateData
        {
            get { return this.pData.GetRange(0, this.pData.Length); }
            
                set 
                {
                    if (value == null)
                    {
                        throw new ArgumentNullException("value");
                    }

                    // The array is stored and dataPtrSet raised before the length check, so a
                    // mismatching array stays stored when the LayoutException is thrown. Before a
                    // length is set, any size is accepted and no layout happens.
                    this.pData = value.GetRange(0, value.Length);

                    this.dataPtrSet = true;
                    if (this.lengthSet)
                    {
                        if (value.Length != this.ItemCfg_LengthOfData)
                        {
                            throw new LayoutException(String.Format("Length of CertificateData does not match expected length = {0}", this.ItemCfg_LengthOfData));
                        }
                        this.UpdateLayoutData();
                    }
                }
        }

        #endregion

        /// <summary>
        /// Swaps the two bytes of each 16-bit word starting at startOffset, stepping by 2 while
        /// below startOffset + numOfBytes. For example, startOffset 4 with numOfBytes 6 touches the
        /// words at 4, 6 and 8.
        /// </summary>
        internal void SwapBytesInBuffer(byte[] pBuffer, int startOffset, int numOfBytes)
        {
            short word;

            for (int ArrayCnt = startOffset; ArrayCnt < startOffset + numOfBytes; ArrayCnt += 2)
            {
                word = pBuffer.GetInt16(ArrayCnt);

                pBuffer.SetInt16(ArrayCnt, word.SwapHighLow());
            }
        }

        /// <summary>
        /// Does nothing until data has been assigned. With an offset of 4, bytes 0 to 3 become zero
        /// and the data fills bytes 4 to 863; what lies past the item's end is cut off.
        /// </summary>
        internal void UpdateLayoutData()
        {
            if (this.pData != null && this.dataPtrSet)
            {
                byte[] pDataLayout = this.pData.GetRange(0, pData.Length);
                if (this.itemCfg_swapBytesInWords)
                {
                    // Exchanges bytes 0 and 1, 2 and 3, and so on. An 864-byte certificate takes
                    // 432 swaps, and with an odd length the last byte keeps its place.
                    for (int i = 0; i < pDataLayout.Length / 2; i ++)
                    {
                        pDataLayout.Swap(2*i, 2*i + 1);
                    }
                }

                if (this.itemCfg_layoutDataOffsetInBytes > 0)
                {
                    byte[] offset = Enumerable.Repeat((byte)0, this.itemCfg_layoutDataOffsetInBytes).ToArray();
                    this.SetRange(0, offset);
                }

                // room is the space left after the offset. For example, a raw content of 864 bytes
                // with offset 32 leaves 832, so only the first 832 data bytes are placed.
                int room = this.RawContent.Count - this.itemCfg_layoutDataOffsetInBytes;
                if (pDataLayout.Length > room)
                    pDataLayout = pDataLayout.GetRange(0, room);
                this.SetRange(this.itemCfg_layoutDataOffsetInBytes, pDataLayout);
            }
        }

        public override void AfterRead()
        {
            // Reads ItemCfg_LengthOfData bytes starting at the offset, the same place
            // UpdateLayoutData puts the data. A result of any other length raises a
            // LayoutException.
            byte[] pBuffer = this.GetRange(this.itemCfg_layoutDataOffsetInBytes, this.ItemCfg_LengthOfData);

            if (pBuffer.Length != this.ItemCfg_LengthOfData)
            {
                throw new LayoutException(String.Format("Length of layout item read from the HI (={0} bytes) does not match expected length (={1} bytes)", 
                    pBuffer.Length, this.ItemCfg_LengthOfData));
            }

            // Undoes the write-side pair swap, since swapping bytes 0 and 1 twice restores them.
            if (this.itemCfg_swapBytesInWords)
            {
                for (int i = 0; i < pBuffer.Length / 2; i++)
                {
                    pBuffer.Swap(2 * i, 2 * i + 1);
                }
            }

            // pData is rebuilt byte by byte and dataPtrSet raised, so later changes to the offset
            // or swap flag re-lay out the data just read.
            this.pData = new byte[pBuffer.Length];
            this.dataPtrSet = true;
            for (int i = 0; i < pBuffer.Length; i++)
            {
                this.pData[i] = pBuffer[i];
            }

            base.AfterRead();
        }

        public override void BeforeWrite()
        {
            // Writing needs a locked length and data of exactly that length. With the
            // constructor's 864 and no data assigned, the 1-byte placeholder fails the second
            // check.
            if (!this.lengthSet)
            {
                throw new ArgumentOutOfRangeException("Length", "Value has not been set");
            }

            if (this.pData.Length != this.ItemCfg_LengthOfData)
            {
                throw new LayoutException(String.Format("Length of Certificate Data ({0}) does not match value of Length ({1})", this.pData.Length, this.ItemCfg_LengthOfData));
            }

            base.BeforeWrite();
        }

        protected override void WriteSpecific(XElement xml)
        {
            // Require this item to be added
            xml.Add(new XAttribute(XmlOffsetAttribute, this.ItemCfg_LayoutDataOffsetInBytes.ToString(CultureInfo.InvariantCulture)));
            // bool.ToString yields True or False, which bool.Parse in ReadSpecific accepts, so the
            // flag round-trips.
            xml.Add(new XAttribute(XmlSwapBytesAttribute, this.ItemCfg_SwapBytesInWords.ToString(CultureInfo.InvariantCulture)));
            // Taken from the CertificateData getter, so the XML carries the stored data as given,
            // before offset and swap are applied.
            xml.Add(new XAttribute(XmlCertificateDataAttribute, ArrayStringSerializer<byte>.ToString(this.CertificateData)));
        }

        protected override void ReadSpecific(XElement xml)
        {
            // Require this item to be present
            string value = this.ParseAttribute(xml, XmlOffsetAttribute);
            try
            {
                // ushort.Parse rejects text such as -1 with an OverflowException, which is wrapped
                // below. A parsed value such as 40 reaches the setter, whose
                // ArgumentOutOfRangeException is not caught here and propagates unwrapped.
                this.ItemCfg_LayoutDataOffsetInBytes = ushort.Parse(value, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                throw new LayoutException(String.Format(CultureInfo.CurrentCulture, "Illegal entry {0}", this.Name, XmlOffsetAttribute), e);
            }
            catch (OverflowException e)
            {
                throw new LayoutException(String.Format(CultureInfo.CurrentCulture, "Illegal entry {0}", this.Name, XmlOffsetAttribute), e);
            }

            value = this.ParseAttribute(xml, XmlSwapBytesAttribute);
            try
            {
                this.ItemCfg_SwapBytesInWords = bool.Parse(value);
            }
            catch (FormatException e)
            {
                throw new LayoutException(String.Format(CultureInfo.CurrentCulture, "Illegal entry {0}", this.Name, XmlSwapBytesAttribute), e);
            }
            catch (OverflowException e)
            {
                throw new LayoutException(String.Format(CultureInfo.CurrentCulture, "Illegal entry {0}", this.Name, XmlSwapBytesAttribute), e);
            }

            // Require this item to be present
            value = this.ParseAttribute(xml, XmlCertificateDataAttribute);
            try
            {
                // The offset and swap flag are applied first, and on a fresh item their layout
                // updates do nothing. Assigning the data last therefore does a single layout with
                // the final settings and checks the data against the locked length.
                this.CertificateData = (byte[])ArrayStringSerializer<byte>.FromString(value);
            }
            catch (FormatException e)
            {
                throw new LayoutException(String.Format(CultureInfo.CurrentCulture, "Illegal entry {0}", this.Name, XmlCertificateDataAttribute), e);
            }
        }
    }
}
