namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    using System;
    using System.Globalization;
    using System.Xml.Linq;
    using System.Linq;

    using CyveZo.Ratatosk.NvramLayout;

    /// <summary>
    /// Concrete CertificateLayoutItem class for <b>CynoVel </b>hearing instruments.
    ///
    /// Represents a Layout Item containing the GN_HEAD_CERTIFICATE_T data structure.
    /// GN_HEAD_CERTIFICATE_T specifies a fixed total common header size for all
    /// types of certificates. Note that the certificate source data contains some 4
    /// byte words in reverse order, which is to be corrected through SwapBytesInWords
    /// </summary>
    [Obsolete("Use CertificateLayoutItem class in Ratatosk")]
    public class CertificateCynoVelLayoutItem : FixedSizeLayoutItem
    {
        #region Constants
        /// <summary>
        /// Names of XML attributes
        /// <ul>
        /// <li><see cref="ItemCfg_LayoutDataOffsetInBytes"/></li>
        /// <li><see cref="ItemCfg_SwapBytesInWords"/></li>
        /// <li><see cref="CertificateData"/></li>
        /// </ul>
        /// </summary>
        private const String XmlOffsetAttribute = "ItemCfg_LayoutDataOffsetInBytes";

        /// <summary>
        /// Attribute names in the layout XML; WriteSpecific writes all three and ReadSpecific
        /// expects them.
        /// </summary>
        private const String XmlSwapBytesAttribute = "ItemCfg_SwapBytesInWords";

        private const String XmlCertificateDataAttribute = "CertificateData";

        /// <summary>
        /// Field offsets inside the certificate header. Each offset equals the previous offset plus
        /// its size, e.g. signature 0x8 + 0x80 = hwPlatform 0x88. The last field ends at 0x356 +
        /// 0xa = 0x360, which is the total size.
        /// </summary>
        private const Int32 signTypeAndlength_offset = 0x0;
        private const Int32 signTypeAndlength_size = 0x2;

        private const Int32 versionAndCertType_offset = 0x2;
        private const Int32 versionAndCertTytpe_size = 0x2;

        private const Int32 hsmTypeAndId_offset = 0x4;
        private const Int32 hsmTypeAndId_size = 0x1;

        private const Int32 filler1_offset = 0x5;
        private const Int32 filler1_size = 0x1;

        private const Int32 filler2_offset = 0x6;
        private const Int32 filler2_size = 0x2;

        private const Int32 signature_offset = 0x8;
        private const Int32 signature_size = 0x80;

        private const Int32 hwPlatform_offset = 0x88;
        private const Int32 hwPlatform_size = 0x2;

        private const Int32 swPlatform_offset = 0x8A;
        private const Int32 swPlatform_size = 0x2;

        private const Int32 spare1_offset = 0x8C;
        private const Int32 spare1_size = 0x8;

        private const Int32 timeOfManufacturer_offset = 0x94;
        private const Int32 timeOfManufacturer_size = 0x6;

        private const Int32 spare2_offset = 0x9A;
        private const Int32 spare2_size = 0x2;

        private const Int32 hiId_offset = 0x9C;
        private const Int32 hiId_size = 0x14;

        private const Int32 airlink2cAESBaseKeyVersion_offset = 0xB0;
        private const Int32 airlink2cAESBaseKeyVersion_size = 0x2;

        private const Int32 airlink2cFittingKeyIndex_offset = 0xB2;
        private const Int32 airlink2cFittingKeyIndex_size = 0x2;

        private const Int32 airlink2cFittingKeyArray_offset = 0xB4;
        private const Int32 airlink2cFittingKeyArray_size = 0x80;

        private const Int32 airlink2sAESBaseKeyVersion_offset = 0x134;
        private const Int32 airlink2sAESBaseKeyVersion_size = 0x2;

        private const Int32 airlink2sFittingKeyIndex_offset = 0x136;
        private const Int32 airlink2sFittingKeyIndex_size = 0x2;

        private const Int32 airlink2sFittingKeyArray_offset = 0x138;
        private const Int32 airlink2sFittingKeyArray_size = 0x80;

        private const Int32 tabletAESBaseKeyVersion_offset = 0x1B8;
        private const Int32 tabletAESBaseKeyVersion_size = 0x2;

        private const Int32 tabletFittingKeyIndex_offset = 0x1BA;
        private const Int32 tabletFittingKeyIndex_size = 0x2;

        private const Int32 tabletFittingKeyArray_offset = 0x1BC;
        private const Int32 tabletFittingKeyArray_size = 0x80;

        private const Int32 appAESBaseKeyVersion_offset = 0x23C;
        private const Int32 appAESBaseKeyVersion_size = 0x2;

        private const Int32 appFittingKeyIndex_offset = 0x23E;
        private const Int32 appFittingKeyIndex_size = 0x2;

        private const Int32 appFittingKeyArray_offset = 0x240;
        private const Int32 appFittingKeyArray_size = 0x80;

        private const Int32 cloudAESBaseKeyVersion_offset = 0x2C0;
        private const Int32 cloudAESBaseKeyVersion_size = 0x2;

        private const Int32 cloudFittingKeyIndex_offset = 0x2C2;
        private const Int32 cloudFittingKeyIndex_size = 0x2;

        private const Int32 cloudFittingKeyArray_offset = 0x2C4;
        private const Int32 cloudFittingKeyArray_size = 0x80;

        private const Int32 spare3_offset = 0x344;
        private const Int32 spare3_size = 0x8;

        private const Int32 deviceId0_offset = 0x34C;
        private const Int32 deviceId0_size = 0x4;

        private const Int32 deviceId1_offset = 0x350;
        private const Int32 deviceId1_size = 0x4;

        private const Int32 dspChipId_offset = 0x354;
        private const Int32 dspChipId_size = 0x2;

        private const Int32 dspSerialNumber_offset = 0x356;
        private const Int32 dspSerialNumber_size = 0xa;

        /// <summary>
        /// 0x360 is 864 bytes, the same value the constructor assigns as the data length.
        /// </summary>
        private const UInt16 certificateTotalSize = 0x360;

        /// <summary>
        /// Upper bound enforced by the ItemCfg_LayoutDataOffsetInBytes setter.
        /// </summary>
        private const Int32 MaxDataOffsetInBytes = 32;
        #endregion


        #region private class attributes
        /// <summary>
        /// Starts as a single placeholder byte; UpdateLayoutData ignores it until dataPtrSet is
        /// true.
        /// </summary>
        private Byte[] pData = new Byte[1];

        private Int32 itemCfg_layoutDataOffsetInBytes = 0;
        private Boolean itemCfg_swapBytesInWords = false;
        private UInt16 itemCfg_lengthOfData = 0;

        // bool flags, to verify that the length has been set before the certificate data is inserted,
        // And that the certificate data is not null when we expect it to be set.
        private Boolean lengthSet = false;
        private Boolean dataPtrSet = false;
        #endregion

        #region ItemCfgXXX Accessors
        /// <summary>
        /// ItemCfg_LayoutDataOffsetInBytes item accessor
        /// </summary>
        /// <remarks>
        /// Data offset, in bytes, used to move up the position of the valid layout
        /// item data. This may be nessessary, in case the certificate residing the HI
        /// does not coincide with the same data offset. In this case an offset can be inserted
        /// here, to make sure that the added layout item bits are placed in bit 0.
        /// </remarks>
        public Int32 ItemCfg_LayoutDataOffsetInBytes
        {
            get
            {
                return itemCfg_layoutDataOffsetInBytes;
            }
            set
            {
                // The accepted range is inclusive, 0 to 32; setting the offset rewrites the layout
                // bytes immediately.
                if (value < 0 || value > MaxDataOffsetInBytes)
                    throw new ArgumentOutOfRangeException("ItemCfg_ItemDataOffsetInBytes", "Value out of range: [0; 32]");
                itemCfg_layoutDataOffsetInBytes = value;
                UpdateLayoutData(); // update the pData array, inserting the offset to be used at upload/download instead of 0x00.
            }
        }

        /// <summary>
        /// ItemCfg_LengthOfData item accessor
        /// </summary>
        /// <remarks>
        /// Length of certificate data.
        /// </remarks>
        public UInt16 ItemCfg_LengthOfData
        {
            get { return itemCfg_lengthOfData; }
            private set
            {
                // The first nonzero length locks the field; a zero before that point is ignored
                // silently, but after it a zero throws.
                if (!lengthSet)
                {
                    if (value != 0)
                    {
                        itemCfg_lengthOfData = value;
                        lengthSet = true;
                        if (dataPtrSet)
                        {
                            // When data arrived before the length, the two are checked against
                            // each other only now.
                            if (this.pData.Length != value)
                                throw new LayoutException("Length of CertificateData (" + pData.Length + ") does not match value of CertificateLength (" + value + ")");
                            UpdateLayoutData();
                        }
                    }
                }
                else
                {
                    if (value == 0)
                        throw new ArgumentOutOfRangeException("CertificateLength", "Value shall be larger than zero...");

                    itemCfg_lengthOfData = value;
                    if (dataPtrSet) // in case data comes before length
                        UpdateLayoutData();
                }
            }
        }


        /// <summary>
        /// Whether the bytes of each 16-bit word of the certificate data are swapped.
        /// </summary>
        /// <value>true/false</value>
        public Boolean ItemCfg_SwapBytesInWords
        {
            get { return itemCfg_swapBytesInWords; }
            set
            {
                itemCfg_swapBytesInWords = value;
                UpdateLayoutData();
            }
        }




        /// <summary>
        /// Accessor for the certificate data.
        /// Must be set by the XML file layout or by calling this method after the <b>Length</b>
        /// is set, using <see cref="ItemCfg_LengthOfData"/>
        /// </summary>
        public Byte[] CertificateData
        {
            // Returns a copy, so changes made by callers do not reach the layout bytes.
            get { return pData.GetRange(0, pData.Length); }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                // write the entire array, starting from position 0
                this.pData = value.GetRange(0, value.Length);
                dataPtrSet = true;
                if (lengthSet)
                {
                    // pData and dataPtrSet are already updated when this throws, so the mismatched
                    // data stays stored.
                    if (value.Length != ItemCfg_LengthOfData)
                        throw new LayoutException("Length of CertificateData does not match expected length = " + ItemCfg_LengthOfData);
                    UpdateLayoutData();
                }
            }
        }
        #endregion

        #region Implementation of certificate layout conversion
        /// <summary>
        /// Swaps the bytes in a certificate header (a.k.a. 32bit word alignment...)
        /// </summary>
        /// <param name="pBuffer">buffer pointer of certificate binary data</param>
        /// <param name="startOffset">start offset of buffer to change data in</param>
        /// <param name="numOfBytes">Total number of bytes to change</param>
        internal void SwapBytesInBuffer(Byte[] pBuffer, Int32 startOffset, Int32 numOfBytes)
        {
            Int16 word;

            // Swaps pairs, so numOfBytes should be even; an odd count reads one byte past the
            // requested range.
            for (int i = startOffset; i < startOffset + numOfBytes; i += 2)
            {
                word = pBuffer.GetInt16(i);
                pBuffer.SetInt16(i, BitManipulations.SwapHighLow(word));
            }
        }

        /// <summary>
        /// Updates the layout items containing data.
        /// </summary>
        internal void UpdateLayoutData()
        {
            if (this.pData != null && dataPtrSet)
            {
                // The byte swap is done on a copy, so pData keeps the unswapped order and the swap
                // is never applied twice.
                Byte[] pBuffer = this.pData.GetRange(0, this.pData.Length);
                if (itemCfg_swapBytesInWords)
                {
                    for (int i = 0; i < pBuffer.Length / 2; i++)
                        pBuffer.Swap(2 * i, 2 * i + 1);
                }

                // Leading bytes up to the offset are zeroed, and the certificate follows them;
                // with offset 4, the data starts at byte 4.
                if (itemCfg_layoutDataOffsetInBytes > 0)
                {
                    // insert some dummy data in the beginning of the layoutItem
                    Byte[] padding = Enumerable.Repeat((byte)0x00, itemCfg_layoutDataOffsetInBytes).ToArray();
                    base.SetRange(0, padding);
                }
                // The item keeps its fixed size, so data past its end is cut off.
                Int32 room = this.RawContent.Count - itemCfg_layoutDataOffsetInBytes;
                if (pBuffer.Length > room)
                    pBuffer = pBuffer.GetRange(0, room);
                base.SetRange(itemCfg_layoutDataOffsetInBytes, pBuffer);
            }
        }

        /// <summary>
        /// internal data handling for the certificate data structure.
        /// Is called after reading from the hearing instrument.
        /// </summary>
        public override void AfterRead()
        {
            // Reads the certificate's length from the offset on.
            Byte[] buffer = base.GetRange(itemCfg_layoutDataOffsetInBytes, ItemCfg_LengthOfData);
            if (buffer.Length != ItemCfg_LengthOfData)
                throw new LayoutException("Length of layout item read from the HI (=" + buffer.Length + " bytes) does not match expected length (="
                                          + ItemCfg_LengthOfData + " bytes)");

            if (itemCfg_swapBytesInWords)
            {
                // Undoes the swap applied in UpdateLayoutData, so pData is again in unswapped
                // order.
                for (int i = 0; i < buffer.Length / 2; i++)
                    buffer.Swap(2 * i, 2 * i + 1);
            }

            pData = new Byte[buffer.Length];
            dataPtrSet = true;
            for (int i = 0; i < buffer.Length; i++)
                pData[i] = buffer[i];
            base.AfterRead();
        }

        /// <summary>
        /// Internal data handling for the certificate data structure.
        /// Is called before writing to the hearing instrument.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException"/>
        public override void BeforeWrite()
        {
            // Writing is refused until a length has been established and it matches the data.
            if (!lengthSet)
                throw new ArgumentOutOfRangeException("Length", "Value has not been set");

            if (pData.Length != ItemCfg_LengthOfData)
                throw new LayoutException("Length of Certificate Data (" + pData.Length + ")"
                    + " does not match value of Length (" + ItemCfg_LengthOfData + ")");

            base.BeforeWrite();
        }
        #endregion

        /// <summary>
        /// CertificateLayoutItem - Public constructor
        /// </summary>
        public CertificateCynoVelLayoutItem()
            : base("CertCynoVelLayoutItem", 0, certificateTotalSize, true)
        {
            // Set through the private setter so lengthSet becomes true, locking the length before
            // any XML data is applied.
            ItemCfg_LengthOfData = 864;
        }


        #region Serialization/Deserialization actions
        /// <summary>
        /// Extra writing operations for the certificate content layout item.<br />
        /// Currently writes
        /// <ul>
        /// <li><see cref="ItemCfg_LayoutDataOffsetInBytes"/></li>
        /// <li><see cref="ItemCfg_SwapBytesInWords"/></li>
        /// <li><see cref="CertificateData"/></li>
        /// </ul>
        /// </summary>
        protected override void WriteSpecific(XElement xml)
        {
            xml.Add(new XAttribute(XmlOffsetAttribute, ItemCfg_LayoutDataOffsetInBytes.ToString(CultureInfo.InvariantCulture)));
            xml.Add(new XAttribute(XmlSwapBytesAttribute, ItemCfg_SwapBytesInWords.ToString(CultureInfo.InvariantCulture)));
            xml.Add(new XAttribute(XmlCertificateDataAttribute, ArrayStringSerializer<Byte>.ToString(CertificateData)));


        }

        /// <summary>
        /// Extra reading for certificate format layout item.<br />
        /// Parses from strings, given in hexadecimal values. Each byte/short/float value
        /// has the preceeding 0x indicating so.
        /// </summary>
        /// <exception cref="LayoutException"/>
        protected override void ReadSpecific(XElement xml)
        {
            // Verify data address offset parsing
            String attributeValue = ParseAttribute(xml, XmlOffsetAttribute);
            try
            {
                // Parsing as UInt16 rejects negative text, and the property setter then enforces
                // the 0–32 range.
                ItemCfg_LayoutDataOffsetInBytes = UInt16.Parse(attributeValue, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                throw new LayoutException(String.Format(CultureInfo.CurrentCulture, "Illegal entry {0}", Name, XmlOffsetAttribute), e);
            }
            catch (OverflowException e)
            {
                throw new LayoutException(String.Format(CultureInfo.CurrentCulture, "Illegal entry {0}", Name, XmlOffsetAttribute), e);
            }

            // Verify NeedToSwapBytesInWord parsing
            attributeValue = ParseAttribute(xml, XmlSwapBytesAttribute);
            try
            {
                // Setting this property immediately re-applies the layout using the new swap
                // setting.
                ItemCfg_SwapBytesInWords = Boolean.Parse(attributeValue);
            }
            catch (FormatException e)
            {
                throw new LayoutException(String.Format(CultureInfo.CurrentCulture, "Illegal entry {0}", Name, XmlSwapBytesAttribute), e);
            }
            catch (OverflowException e)
            {
                throw new LayoutException(String.Format(CultureInfo.CurrentCulture, "Illegal entry {0}", Name, XmlSwapBytesAttribute), e);
            }

            // verify certificate content attribute
            attributeValue = ParseAttribute(xml, XmlCertificateDataAttribute);
            try
            {
                // The setter checks this length against the constructor's 864 and throws
                // LayoutException on a mismatch.
                CertificateData = (Byte[])ArrayStringSerializer<Byte>.FromString(attributeValue);
            }
            catch (FormatException e)
            {
                throw new LayoutException(String.Format(CultureInfo.CurrentCulture, "Illegal entry {0}", Name, XmlCertificateDataAttribute), e);
            }
        }
        #endregion
    }
}
