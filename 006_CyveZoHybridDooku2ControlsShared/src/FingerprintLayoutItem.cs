namespace CyveZo.Hybrid.Dooku2.Controls.Shared
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    using CyveZo.Ratatosk;
    using CyveZo.Ratatosk.NvramLayout;

    /// <summary>
    /// Class that is used for implementation of fingerprint layout item.
    /// </summary>
    public class FingerprintLayoutItem : FixedSizeLayoutItem
    {
        #region LayoutItemFunctions

        private const string XmlFingerprintAttribute = "Fingerprint";
        
        /// <summary>
        /// Constant mapping to the reserved header offset
        /// </summary>
        private const int ReservedHeaderOffset_B = 0;

        /// <summary>
        /// Constant mapping to the reserved header size
        /// </summary>
        private const int ReservedHeaderSize_B = 4;
        
        /// <summary>
        /// Constant mapping to the fingerprint offset
        /// </summary>
        private const int FingerprintOffset_B = 4;

        /// <summary>
        /// Constant mapping to the size of fingerprint
        /// </summary>
        private const int FingerprintSize_B = 32;

        /// <summary>
        /// Constant mapping to the size of fingerprint layout item
        /// </summary>
        private const int SizeOfLayoutItemData = 36;

        /// <summary>
        /// holds Layout Item Data and the relative offset
        /// </summary>
        private readonly byte[] pLayoutDataBuffer = Enumerable.Repeat((byte)0, SizeOfLayoutItemData).ToArray();

        #endregion

        /// <summary>
        /// Constructs a new instance of this class
        /// </summary>
        public FingerprintLayoutItem()
            : base("Fingerprint", 0, SizeOfLayoutItemData, true)
        {
        }

        /// <summary>
        /// Get or Set fingerprint layout data.
        /// </summary>
        public byte[] Fingerprint
        {
            get
            {
                
                // Returns a copy of bytes 4 to 35 of the local buffer.
                return pLayoutDataBuffer.GetRange(FingerprintOffset_B, FingerprintSize_B);
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                if (value.Length != FingerprintSize_B)
                {
                    throw new LayoutException(string.Format("Length of Fingerprint {0} does not match expected length = {1}", value.Length, FingerprintSize_B));
                }

                pLayoutDataBuffer.SetBytes(FingerprintOffset_B, value);
                this.UpdateLayoutData();
            }
        }

        /// <summary>
        /// Update the Layout Data
        /// </summary>
        private void UpdateLayoutData()
        {
            // The header is zeroed again on every update, so any header bytes read from the device
            // are dropped on the next write.
            byte[] dataArray = Enumerable.Repeat((byte)0, ReservedHeaderSize_B).ToArray();
            pLayoutDataBuffer.SetBytes(ReservedHeaderOffset_B, dataArray);
            // Writes the whole 36-byte buffer, header included, starting at byte 0.
            this.SetRange(0, pLayoutDataBuffer);
        }

        public override void AfterRead()
        {
           if (this.Size != SizeOfLayoutItemData)
            {
                throw new LayoutException(string.Format(
                    "Length of layout item read from the HI (={0} bytes) does not match expected length (={1} bytes)",
                    this.Size,
                    SizeOfLayoutItemData));
            }

            // Copy the raw data into a temporary array
            var actualItemBuffer = this.GetRange(0, SizeOfLayoutItemData);

            // Copy the raw data into the buffer array
            for (int i = 0; i < actualItemBuffer.Length; i++)
            {
                this.pLayoutDataBuffer[i] = actualItemBuffer[i];
            }

            base.AfterRead();
        }

        public override void BeforeWrite()
        {
            if (pLayoutDataBuffer.Length != SizeOfLayoutItemData)
            {
                throw new LayoutException(string.Format(
                    "Length of data ({0}) does not match expected length ({1})",
                    this.pLayoutDataBuffer.Length,
                    SizeOfLayoutItemData));
            }

            base.BeforeWrite();
        }

        protected override void WriteSpecific(XElement xml)
        {
            xml.Add(new XAttribute(XmlFingerprintAttribute, ArrayStringSerializer<byte>.ToString(this.Fingerprint)));
        }

        protected override void ReadSpecific(XElement xml)
        {
            string s = this.ParseAttribute(xml, XmlFingerprintAttribute);
            try
            {
                this.Fingerprint = (byte[])ArrayStringSerializer<byte>.FromString(s);
            }
            catch (FormatException e)
            {
                throw new LayoutException(string.Format(CultureInfo.CurrentCulture, "Illegal entry {0} Attribute {1}", this.Name, XmlFingerprintAttribute), e);
            }
        }
    }
}
