/*
 * Holds a certificate payload made of a 4-byte ID, a 32-byte hash, a price point and a timer, and
 * converts it between a binary reader, XML and a byte list. ParsePayload and PayloadToBytes walk
 * the fields in the same order and both pass the two 32-bit values through
 * SwapUpperAndLower16Bits. Arrays and the price point go through validating setters, so loaded
 * instances keep the fixed lengths and the unsigned 32-bit range that PayloadToBytes relies on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using CyveZo.Ratatosk.Properties;

// ReSharper disable CheckNamespace
namespace CyveZo.Ratatosk
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Price point and timer certificate class.
    /// </summary>
    public class PricePointAndTimerCertificate : Certificate
    {
        /// <summary>
        /// ID length in bytes.
        /// </summary>
        private const int IdSizeInBytes = 4;

        /// <summary>
        /// Hash length in bytes.
        /// </summary>
        private const int HashSizeInBytes = 32;

        /// <summary>
        /// ID.
        /// </summary>
        private byte[] id;

        /// <summary>
        /// Hash.
        /// </summary>
        private byte[] hash;

        /// <summary>
        /// Price point.
        /// </summary>
        private uint pricePoint;

        /// <summary>
        /// Gets or sets ID.
        /// </summary>
        public byte[] Id
        {
            get
            {
                return id;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // Exact length only: a 3- or 5-byte array throws, so serialised output always
                // carries 4 ID bytes.
                if (value.Length != IdSizeInBytes)
                {
                    throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.LengthMismatch, IdSizeInBytes), "value");
                }

                id = value;
            }
        }

        /// <summary>
        /// Gets or sets hash.
        /// </summary>
        public byte[] Hash
        {
            get
            {
                return hash;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // Same exact-length rule as Id, here 32 bytes.
                if (value.Length != HashSizeInBytes)
                {
                    throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.LengthMismatch, HashSizeInBytes), "value");
                }

                hash = value;
            }
        }

        /// <summary>
        /// Gets or sets the price point.
        /// </summary>
        public long PricePoint
        {
            get
            {
                return pricePoint;
            }

            set
            {
                if (value < 0)
                {
                    throw new ArgumentException(Resources.NonNegativeNumberRequired, "value");
                }

                // Exposed as long so any unsigned 32-bit value fits: 4294967295 is stored, while
                // 4294967296 throws here and -1 throws above.
                if (value > uint.MaxValue)
                {
                    throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.SizeTooBig, uint.MaxValue), "value");
                }

                pricePoint = (uint)value;
            }
        }

        /// <summary>
        /// Gets or sets the BLE identifier.
        /// </summary>
        public long BleIdentifier
        {
            get
            {
                // Shares the pricePoint storage with PricePoint, read through
                // SwapUpperAndLower16Bits, so setting either property changes what the other
                // returns.
                return pricePoint.SwapUpperAndLower16Bits();
            }

            internal set
            {
                pricePoint = ((uint)value).SwapUpperAndLower16Bits();
            }
        }

        /// <summary>
        /// Gets or sets timer.
        /// </summary>
        public int Timer { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PricePointAndTimerCertificate"/> class.
        /// </summary>
        public PricePointAndTimerCertificate()
        {
            CertificateType = CertificateTypes.PricePointAndTimeCertificate;
            // 22 words = 44 bytes: 4 ID + 32 hash + 4 price point + 4 timer, the amounts
            // ParsePayload reads.
            PayloadSizeIn16BitWords = 22;
            // Zero-filled arrays of the required lengths pass the setters, so a new instance can
            // be written to bytes or XML before any parse.
            Id = new byte[IdSizeInBytes];
            Hash = new byte[HashSizeInBytes];
        }

        /// <summary>
        /// Parse certificate payload.
        /// </summary>
        /// <param name="r">Binary reader.</param>
        protected override void ParsePayload(BinaryReader r)
        {
            // workItem names the field being read for the FirmwareException message.
            var workItem = string.Empty;
            try
            {
                workItem = "Id";
                // Assigning through the setter means a null result of the as cast throws
                // ArgumentNullException, which the catch blocks below do not convert.
                Id = r.ReadIntoArray(typeof(byte), IdSizeInBytes) as byte[];

                workItem = "Hash";
                Hash = r.ReadIntoArray(typeof(byte), HashSizeInBytes) as byte[];

                workItem = "PricePoint";
                // The cast to uint keeps the value between 0 and 4294967295 once widened to long,
                // so the PricePoint setter never rejects a parsed value; the swap step matches the
                // one in PayloadToBytes.
                PricePoint = (uint)r.ReadInt32().SwapUpperAndLower16Bits();

                workItem = "Timer";
                Timer = r.ReadInt32().SwapUpperAndLower16Bits();
            }
            catch (EndOfStreamException ex)
            {
                // Running out of data becomes a FirmwareException naming the field in progress,
                // with the original exception kept as inner.
                throw new FirmwareException(EndOfStreamMessage(workItem), ex);
            }
            catch (ObjectDisposedException ex)
            {
                throw new FirmwareException(IoProblemMessage(workItem), ex);
            }
            catch (IOException ex)
            {
                throw new FirmwareException(IoProblemMessage(workItem), ex);
            }
        }

        /// <summary>
        /// Payload to XML element.
        /// </summary>
        /// <returns>XML element of payload.</returns>
        protected override XElement PayloadToXml()
        {
            // The numbers are written as decimal text and the arrays as ArrayStringSerializer
            // strings, under the names PayloadFromXml looks up.
            return new XElement(
                "Payload",
                    new XElement("Id", ArrayStringSerializer.ToString(Id)),
                    new XElement("Hash", ArrayStringSerializer.ToString(Hash)),
                    new XElement("PricePoint", PricePoint),
                    new XElement("Timer", Timer));
        }

        /// <summary>
        /// Payload from XML.
        /// </summary>
        /// <param name="xmlData">XML data.</param>
        protected override void PayloadFromXml(XElement xmlData)
        {
            Id = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "Id"), typeof(byte)) as byte[];
            Hash = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "Hash"), typeof(byte)) as byte[];
            // The explicit XElement conversions throw ArgumentNullException when the element is
            // absent, FormatException for non-numeric text and OverflowException for out-of-range
            // values, so bad PricePoint or Timer text fails here before any setter runs.
            PricePoint = (uint)xmlData.Element("PricePoint");
            Timer = (int)xmlData.Element("Timer");
        }

        /// <summary>
        /// Convert payload to bytes.
        /// </summary>
        /// <returns>Payload as bytes.</returns>
        protected override IEnumerable<byte> PayloadToBytes()
        {
            var list = new List<byte>();
            list.AddRange(Id);
            list.AddRange(Hash);
            // The cast to uint loses nothing because the setter kept PricePoint within
            // 0..4294967295; the value gets the same SwapUpperAndLower16Bits step as in
            // ParsePayload.
            list.AddRange(BitConverter.GetBytes(((uint)PricePoint).SwapUpperAndLower16Bits()));
            list.AddRange(BitConverter.GetBytes(Timer.SwapUpperAndLower16Bits()));

            return list;
        }
    }
}
