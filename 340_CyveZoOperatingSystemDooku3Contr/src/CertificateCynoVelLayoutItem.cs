/*
 * Holds a raw certificate block as a fixed-size NVRAM layout item and keeps two copies in step.
 * pData holds the certificate as given, and the item's own content holds it after an optional run
 * of leading zero bytes and an optional swap of each pair of bytes. UpdateLayoutData pushes pData
 * into the content whenever the data, the offset or the swap setting changes, but only once data
 * has been supplied. AfterRead works the other way: it takes the bytes after the offset, checks
 * their length, undoes the swap and stores them in pData. BeforeWrite requires the length to be
 * set and equal to the data length. The XML form stores the offset, the swap flag and the data as
 * attributes, which ReadSpecific applies in that order.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    /// <summary>Layout Item for access to certificate storage when using AirLink2-DMA layout. Obsolete. Use CertificateLayoutItem.</summary>
    [Obsolete("Use CertificateLayoutItem class in Ratatosk")]
    public class CertificateCynoVelLayoutItem : FixedSizeLayoutItem
    {
        #region Structure offsets

        /// <summary>
        /// The certificate fields are packed back to back, so each offset equals the previous
        /// offset plus its size, with no gaps.
        /// </summary>
        private const int signTypeAndlength_offset = 0;

        private const int signTypeAndlength_size = 2;

        private const int versionAndCertType_offset = 2;

        private const int versionAndCertTytpe_size = 2;

        private const int hsmTypeAndId_offset = 4;

        private const int hsmTypeAndId_size = 1;

        private const int filler1_offset = 5;

        private const int filler1_size = 1;

        private const int filler2_offset = 6;

        private const int filler2_size = 2;

        /// <summary>
        /// 8 + 128 = 136, where hwPlatform starts.
        /// </summary>
        private const int signature_offset = 8;

        private const int signature_size = 128;

        /// <summary>
        /// This is used as the required data length; the last field ends at 854 + 10 = 864.
        /// </summary>
        private const ushort certificateTotalSize = 864;

        private const int hwPlatform_offset = 136;

        private const int hwPlatform_size = 2;

        private const int swPlatform_offset = 138;

        private const int swPlatform_size = 2;

        private const int spare1_offset = 140;

        private const int spare1_size = 8;

        private const int timeOfManufacturer_offset = 148;

        private const int timeOfManufacturer_size = 6;

        private const int spare2_offset = 154;

        private const int spare2_size = 2;

        /// <summary>
        /// 156 + 20 = 176, where the first key block starts.
        /// </summary>
        private const int hiId_offset = 156;

        private const int hiId_size = 20;

        private const int airlink2cAESBaseKeyVersion_offset = 176;

        private const int airlink2cAESBaseKeyVersion_size = 2;

        private const int airlink2cFittingKeyIndex_offset = 178;

        private const int airlink2cFittingKeyIndex_size = 2;

        /// <summary>
        /// Each of the five key blocks takes 2 + 2 + 128 = 132 bytes, starting at 176, 308, 440,
        /// 572 and 704, and the last ends at 836, where spare3 begins.
        /// </summary>
        private const int airlink2cFittingKeyArray_offset = 180;

        private const int airlink2cFittingKeyArray_size = 128;

        private const int airlink2sAESBaseKeyVersion_offset = 308;

        private const int airlink2sAESBaseKeyVersion_size = 2;

        private const int airlink2sFittingKeyIndex_offset = 310;

        private const int airlink2sFittingKeyIndex_size = 2;

        private const int airlink2sFittingKeyArray_offset = 312;

        private const int airlink2sFittingKeyArray_size = 128;

        private const int tabletAESBaseKeyVersion_offset = 440;

        private const int tabletAESBaseKeyVersion_size = 2;

        private const int tabletFittingKeyIndex_offset = 442;

        private const int tabletFittingKeyIndex_size = 2;

        private const int tabletFittingKeyArray_offset = 444;

        private const int tabletFittingKeyArray_size = 128;

        private const int appAESBaseKeyVersion_offset = 572;

        private const int appAESBaseKeyVersion_size = 2;

        private const int appFittingKeyIndex_offset = 574;

        private const int appFittingKeyIndex_size = 2;

        private const int appFittingKeyArray_offset = 576;

        private const int appFittingKeyArray_size = 128;

        private const int cloudAESBaseKeyVersion_offset = 704;

        private const int cloudAESBaseKeyVersion_size = 2;

        private const int cloudFittingKeyIndex_offset = 706;

        private const int cloudFittingKeyIndex_size = 2;

        private const int cloudFittingKeyArray_offset = 708;

        private const int cloudFittingKeyArray_size = 128;

        private const int spare3_offset = 836;

        private const int spare3_size = 8;

        private const int deviceId0_offset = 844;

        private const int deviceId0_size = 4;

        private const int deviceId1_offset = 848;

        private const int deviceId1_size = 4;

        private const int dspChipId_offset = 852;

        private const int dspChipId_size = 2;

        private const int dspSerialNumber_offset = 854;

        private const int dspSerialNumber_size = 10;

        #endregion

        /// <summary>Contains the 'raw' data. Can be used directly if no abstraction if any possible.</summary>
        private byte[] pData = new byte[1];

        private const string XmlOffsetAttribute = "ItemCfg_LayoutDataOffsetInBytes";

        private const string XmlSwapBytesAttribute = "ItemCfg_SwapBytesInWords";

        private const string XmlCertificateDataAttribute = "CertificateData";

        /// <summary>
        /// This is the upper bound accepted by ItemCfg_LayoutDataOffsetInBytes.
        /// </summary>
        private const int MaxDataOffsetInBytes = 32;

        private int itemCfg_layoutDataOffsetInBytes;

        private ushort itemCfg_lengthOfData;

        private bool itemCfg_swapBytesInWords;

        /// <summary>
        /// The two flags record whether a length and data have been supplied; the length and data
        /// are compared only once both are present.
        /// </summary>
        private bool lengthSet;

        private bool dataPtrSet;

        /// <summary>Automatically inserts empty data of the specified length in the beginning of the layout data block.</summary>
        public int ItemCfg_LayoutDataOffsetInBytes
        {
            get { return itemCfg_layoutDataOffsetInBytes; }
            set
            {
                // Setting the offset refreshes the content at once, which does nothing until data
                // exists.
                if (value >= 0 && value <= MaxDataOffsetInBytes)
                {
                    itemCfg_layoutDataOffsetInBytes = value;
                    UpdateLayoutData();
                }
                else
                {
                    throw new ArgumentOutOfRangeException("ItemCfg_ItemDataOffsetInBytes", "Value out of range: [0; " + MaxDataOffsetInBytes + "]");
                }
            }
        }

        /// <summary>Length of certificate data. Note that this is actually a constant value so it could just as well never have been here. But as it is part of the design for exchange with the Hi I have put it in anyway..</summary>
        public ushort ItemCfg_LengthOfData
        {
            get { return itemCfg_lengthOfData; }
            private set
            {
                // Set the field the first time around
                if (!lengthSet)
                {
                    if (value != 0)
                    {
                        itemCfg_lengthOfData = value;
                        lengthSet = true;
                        if (dataPtrSet == true)
                        {
                            if (pData.Length != value)
                            {
                                throw new LayoutException(string.Format("Length of CertificateData ({0}) does not match value of CertificateLength ({1})", pData.Length, value));
                            }
                            UpdateLayoutData();
                        }
                    }
                }
                else
                {
                    // Later calls reject zero but store any nonzero value without comparing it
                    // with pData. The setter is private, and in this class the only caller is the
                    // constructor, so after construction the length is 864 and lengthSet is true.
                    if (value == 0)
                    {
                        throw new ArgumentOutOfRangeException("CertificateLength", "Value shall be larger than zero...");
                    }
                    itemCfg_lengthOfData = value;
                    if (dataPtrSet == true)
                    {
                        UpdateLayoutData();
                    }
                }
            }
        }

        /// <summary>If turned on swaps all high and low bytes of two byte words.</summary>
        public bool ItemCfg_SwapBytesInWords
        {
            get { return itemCfg_swapBytesInWords; }
            set
            {
                itemCfg_swapBytesInWords = value;
                UpdateLayoutData();
            }
        }

        /// <summary>Data for the certificate. Raw unaltered data in the same format as the file holding the data.</summary>
        public byte[] CertificateData
        {
            get { return pData.GetRange(0, pData.Length); }
            set
            {
                // A null value is rejected before any state changes.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                // The new data is stored and marked as present before the length check. A
                // wrong-length value therefore stays in pData after the LayoutException, and
                // BeforeWrite will later refuse it.
                pData = value.GetRange(0, value.Length);
                dataPtrSet = true;
                if (lengthSet == true)
                {
                    if (value.Length != ItemCfg_LengthOfData)
                    {
                        throw new LayoutException(string.Format("Length of CertificateData does not match expected length = {0}", ItemCfg_LengthOfData));
                    }
                    UpdateLayoutData();
                }
            }
        }

        /// <summary>
        /// Swaps the bytes in the buffer
        /// </summary>
        /// <param name="pBuffer"></param>
        /// <param name="startOffset"></param>
        /// <param name="numOfBytes"></param>
        internal void SwapBytesInBuffer(byte[] pBuffer, int startOffset, int numOfBytes)
        {
            // Walks 2-byte words from startOffset up to startOffset + numOfBytes, swapping each
            // word's high and low bytes in place.
            for (int offset = startOffset; offset < startOffset + numOfBytes; offset += 2)
            {
                short data = pBuffer.GetInt16(offset);
                pBuffer.SetInt16(offset, data.SwapHighLow());
            }
        }

        internal void UpdateLayoutData()
        {
            // Nothing is pushed until data has been set or read.
            if (pData != null && dataPtrSet == true)
            {
                // The swap works on query, so pData keeps the data in its unswapped form.
                var query = pData.GetRange(0, pData.Length);

                if (itemCfg_swapBytesInWords == true)
                {
                    // Each byte pair is swapped, and an odd last byte stays in place; for example,
                    // 01 02 03 becomes 02 01 03.
                    for (int i = 0; i < query.Length / 2; i++)
                    {
                        query.Swap(2 * i, 2 * i + 1);
                    }
                }

                // The first offset bytes of the content are zeroed before the data is placed after
                // them.
                if (itemCfg_layoutDataOffsetInBytes > 0)
                {
                    var offSet = Enumerable.Repeat((byte)0x00, itemCfg_layoutDataOffsetInBytes).ToArray();
                    SetRange(0, offSet);
                }

                // The item keeps its fixed size, so data past its end is cut off.
                var room = RawContent.Count - itemCfg_layoutDataOffsetInBytes;
                // For example, with 864 bytes of content and an offset of 4, room is 860 and only
                // the first 860 data bytes are placed.
                if (query.Length > room)
                    query = query.GetRange(0, room);
                SetRange(itemCfg_layoutDataOffsetInBytes, query);
            }
        }

        /// <summary>
        /// Makes sure that byte-swapping of the data from the Hi is done correctly and verifies the length of the data
        /// read against the expected value.
        /// </summary>    
        public override void AfterRead()
        {
            // This takes everything after the offset, so the check below passes only when Size
            // minus the offset equals ItemCfg_LengthOfData.
            var query = GetRange(itemCfg_layoutDataOffsetInBytes, Size - itemCfg_layoutDataOffsetInBytes);

            if (query.Length != ItemCfg_LengthOfData)
            {
                throw new LayoutException(string.Format("Length of layout item read from the HI (={0} bytes) does not match expected length (={1} bytes)", query.Length, ItemCfg_LengthOfData));
            }

            // This undoes the pairwise swap that UpdateLayoutData applied before writing, so pData
            // holds the data in file order.
            if (itemCfg_swapBytesInWords == true)
            {
                for (int i = 0; i < query.Length / 2; i++)
                {
                    query.Swap(2 * i, 2 * i + 1);
                }
            }

            // pData is replaced only when its length differs; otherwise it is overwritten in
            // place.
            if (this.pData.Length != query.Length)
            {
                this.pData = new byte[query.Length];
            }
            // Marking the data present lets later setter calls push it back through
            // UpdateLayoutData.
            dataPtrSet = true;

            for (int i = 0; i < query.Length; i++)
            {
                this.pData[i] = query[i];
            }

            base.AfterRead();
        }

        /// <summary>
        /// Checks up the structure before writing it to the Hi.
        /// Verifies that the length has been set and that it matches the length of the certificate data.
        /// </summary>
        public override void BeforeWrite()
        {
            // Check that data has been set
            if (lengthSet == false)
            {
                // Writing is refused until a length exists; the constructor always sets one.
                throw new ArgumentOutOfRangeException("Length", "Value has not been set");
            }
            if (pData.Length != ItemCfg_LengthOfData)
            {
                throw new LayoutException(string.Format("Length of Certificate Data ({0}) does not match value of Length ({1})", pData.Length, ItemCfg_LengthOfData));
            }
            base.BeforeWrite();
        }

        /// <summary>Performs write of specific entries. Do not overwrite WriteSpecific directly.
        /// Writes the data offset, the byte swapping setting and the certificate data as attributes.
        /// </summary>
        /// <param name="xml">Xml element used for writing</param>
        protected override void WriteSpecific(XElement xml)
        {
            // The invariant culture keeps the attribute text the same whatever the machine's
            // locale, so ReadSpecific can parse it back.
            xml.Add(new XAttribute(XmlOffsetAttribute, ItemCfg_LayoutDataOffsetInBytes.ToString(CultureInfo.InvariantCulture)));
            xml.Add(new XAttribute(XmlSwapBytesAttribute, ItemCfg_SwapBytesInWords.ToString(CultureInfo.InvariantCulture)));
            xml.Add(new XAttribute(XmlCertificateDataAttribute, ArrayStringSerializer<byte>.ToString(CertificateData)));
        }

        /// <summary>Performs read of specific entries. Do not overwrite ReadSpecific directly.</summary>
        /// <param name="xml">Xml element used for reading</param>
        protected override void ReadSpecific(XElement xml)
        {
            // Read Offset attribute
            string value = ParseAttribute(xml, XmlOffsetAttribute);
            // ReadSpecific applies the offset, then the swap flag, then the data. On a fresh item
            // the first two setters find no data yet, and setting the data last triggers one
            // UpdateLayoutData with both settings in place.
            try
            {
                // Text that does not parse, or falls outside the UInt16 range, becomes a
                // LayoutException. A parsed value above 32 makes the setter throw
                // ArgumentOutOfRangeException, which is not caught here.
                ItemCfg_LayoutDataOffsetInBytes = UInt16.Parse(value, CultureInfo.InvariantCulture);
            }
            catch (FormatException fe)
            {
                throw new LayoutException(string.Format(CultureInfo.CurrentCulture, "Illegal entry {0}", Name, XmlOffsetAttribute), fe);
            }
            catch (OverflowException oe)
            {
                throw new LayoutException(string.Format(CultureInfo.CurrentCulture, "Illegal entry {0}", Name, XmlOffsetAttribute), oe);
            }

            // Read Swap bytes attribute
            value = ParseAttribute(xml, XmlSwapBytesAttribute);
            try
            {
                // bool.Parse accepts "True" or "False" in any letter case, which matches what
                // WriteSpecific writes.
                ItemCfg_SwapBytesInWords = bool.Parse(value);
            }
            catch (FormatException fe)
            {
                throw new LayoutException(string.Format(CultureInfo.CurrentCulture, "Illegal entry {0}", Name, XmlSwapBytesAttribute), fe);
            }
            catch (OverflowException oe)
            {
                throw new LayoutException(string.Format(CultureInfo.CurrentCulture, "Illegal entry {0}", Name, XmlSwapBytesAttribute), oe);
            }

            // Read Data attribute
            value = ParseAttribute(xml, XmlCertificateDataAttribute);
            try
            {
                // The CertificateData setter throws LayoutException for data whose length is not
                // ItemCfg_LengthOfData; that exception is not caught here and reaches the caller
                // unchanged.
                CertificateData = (byte[])ArrayStringSerializer<byte>.FromString(value);
            }
            catch (FormatException fe)
            {
                throw new LayoutException(string.Format(CultureInfo.CurrentCulture, "Illegal entry {0}", Name, XmlCertificateDataAttribute), fe);
            }
        }

        #region Constructor

        /// <summary>
        /// certificateTotalSize goes to the base item, and the constructor then sets it as the
        /// required length, so data of exactly 864 bytes must be supplied before BeforeWrite
        /// passes.
        /// </summary>
        public CertificateCynoVelLayoutItem() : base("CertCynoVelLayoutItem", 0, (int) certificateTotalSize, true)
        {
            ItemCfg_LengthOfData = certificateTotalSize;
        }

        #endregion

    }
}
