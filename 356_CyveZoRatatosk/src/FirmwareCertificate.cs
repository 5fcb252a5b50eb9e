/*
 * Holds the payload fields of a firmware certificate and converts them between a binary stream, an
 * XML element and a byte sequence. ParsePayload reads the fields in a fixed order and
 * PayloadToBytes writes them back in that same order. PayloadToXml and PayloadFromXml map each
 * field to an element of the same name. Numeric properties are exposed as int or long but stored
 * in ushort or uint backing fields, whose setters reject anything outside the stored range.
 * HashAlgorithmType and Spare1 share one backing field, so writing either one changes the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CyveZo.Ratatosk.Properties;
using CyveZo.XPlatform.Helpers;

namespace CyveZo.Ratatosk
{
    public class FirmwareCertificate : Certificate
    {
        /// <summary>
        /// sizeof(ushort) * 8 = 2 * 8 = 16, so the Crc field is 16 bytes, not 2.
        /// </summary>
        private const int CrcLengthInBytes = sizeof(ushort) * 8;
        private const int HashLengthInBytes = 32;
        private const int DefaultVersionLengthInBytes = 4;
        /// <summary>
        /// DspFWVersion and RadioFWVersion together always take 8 bytes in the payload;
        /// ParsePayload splits these 8 bytes differently for certificate version 2.
        /// </summary>
        private const int TotalVersionLengthInBytes = DefaultVersionLengthInBytes * 2;

        /// <summary>
        /// Backing fields hold the exact on-wire widths; PayloadToBytes serializes these fields
        /// directly rather than the int or long properties.
        /// </summary>
        private ushort intendedHWPlatform;
        private ushort intendedSWPlatform;

        private uint addressFirmwareStart;
        private uint lengthFirmware;
        private ushort imageType;
        private ushort spare1;

        /// <summary>
        /// This is used to indicate the target HW platform this firmware/DLU is intended for.
        /// </summary>
        public int IntendedHWPlatform
        {
            get => intendedHWPlatform;

            set
            {
                // Rejecting negatives and values above ushort.MaxValue makes the later cast to
                // ushort lossless; for example, 70000 throws here instead of being truncated to
                // 4464.
                if (value < 0)
                {
                    throw new ArgumentException(Resources.NonNegativeNumberRequired, nameof(value));
                }

                if (value > ushort.MaxValue)
                {
                    throw new ArgumentException(
                        string.Format(Resources.SizeTooBig, ushort.MaxValue), nameof(value));
                }

                intendedHWPlatform = (ushort)value;
            }
        }

        /// <summary>
        /// This is a key used to make the firmware/DLU work with this HW platform.
        /// </summary>
        public int IntendedSWPlatform
        {
            get => intendedSWPlatform;

            set
            {
                if (value < 0)
                {
                    throw new ArgumentException(Resources.NonNegativeNumberRequired, nameof(value));
                }

                if (value > ushort.MaxValue)
                {
                    throw new ArgumentException(
                        string.Format(Resources.SizeTooBig, ushort.MaxValue), nameof(value));
                }

                intendedSWPlatform = (ushort)value;
            }
        }

        /// <summary>
        /// The DSP firmware version.
        /// </summary>
        public byte[] DspFWVersion { get; set; }

        /// <summary>
        /// The radio firmware version.
        /// </summary>
        public byte[] RadioFWVersion { get; set; }

        /// <summary>
        /// Address of firmware update.
        /// </summary>
        public long AddressFirmwareStart
        {
            get => addressFirmwareStart;

            set
            {
                // The long property allows the full uint range; for example, 4294967295 is
                // accepted and 4294967296 throws.
                if (value < 0)
                {
                    throw new ArgumentException(Resources.NonNegativeNumberRequired, nameof(value));
                }
                if (value > uint.MaxValue)
                {
                    throw new ArgumentException(
                        string.Format(Resources.SizeTooBig, uint.MaxValue), nameof(value));
                }

                addressFirmwareStart = (uint)value;
            }
        }

        /// <summary>
        /// Length of firmware update.
        /// </summary>
        public long LengthFirmware
        {
            get => lengthFirmware;

            set
            {
                if (value < 0)
                {
                    throw new ArgumentException(Resources.NonNegativeNumberRequired, nameof(value));
                }
                if (value > uint.MaxValue)
                {
                    throw new ArgumentException(
                        string.Format(Resources.SizeTooBig, uint.MaxValue), nameof(value));
                }

                lengthFirmware = (uint)value;
            }
        }

        /// <summary>
        /// Defines the type of firmware update process send to the device.
        /// Defines if the file should be updated to primary or secondary image location.
        /// </summary>
        public int ImageType
        {
            get => imageType;

            set
            {
                if (value < 0)
                {
                    throw new ArgumentException(Resources.NonNegativeNumberRequired, nameof(value));
                }

                if (value > ushort.MaxValue)
                {
                    throw new ArgumentException(
                        string.Format(Resources.SizeTooBig, ushort.MaxValue), nameof(value));
                }

                imageType = (ushort)value;
            }
        }

        /// <summary>
        /// The setter is private, so outside code can only change the low byte, through
        /// HashAlgorithmType.
        /// </summary>
        public int Spare1
        {
            get => spare1;
            private set
            {
                if (value < 0)
                {
                    throw new ArgumentException(Resources.NonNegativeNumberRequired, nameof(value));
                }

                if (value > ushort.MaxValue)
                {
                    throw new ArgumentException(
                        string.Format(Resources.SizeTooBig, ushort.MaxValue), nameof(value));
                }

                spare1 = (ushort)value;
            }
        }

        /// <summary>
        /// A bitfield to hold the hashalgorithm selector bits and a reserved area.
        /// Use with caution as this directly affects how the firmware is handled! 
        /// </summary>
        public byte HashAlgorithmType
        {
            // The cast keeps only the low byte of spare1; for example, 0x12AB reads as 0xAB.
            get { return (byte)spare1; }
            // The high byte of spare1 is kept and the new value is ORed into the low byte. For
            // example, spare1 = 0x12FF and value 0x01 give (0x1200 | 0x01) = 0x1201.
            set { spare1 = (ushort)((spare1 & 0xFF00) | value); }
        }

        /// <summary>
        /// MD5 of firmware.
        /// </summary>
        public byte[] Crc { get; set; }
        
        /// <summary>
        /// 4k firmware area of firmware.
        /// </summary>
        public byte[] Hash4K { get; set; }
        
        /// <summary>
        /// Hash of firmware.
        /// </summary>
        public byte[] Hash { get; set; }

        /// <summary>
        /// Initializes a FirmwareCertificate with default values.
        /// </summary>
        public FirmwareCertificate()
        {
            CertificateType = CertificateTypes.Firmware;
            // 52 words = 104 bytes, which is 2+2+4+4+4+4+2+2 bytes of fixed fields, plus 16 for
            // Crc, plus 32 each for Hash4K and Hash. This holds only while the arrays keep their
            // default lengths.
            PayloadSizeIn16BitWords = 52;
            DspFWVersion = new byte[DefaultVersionLengthInBytes];
            RadioFWVersion = new byte[DefaultVersionLengthInBytes];
            // Crc and both hashes start filled with 0xFF, while the version arrays start as zeros.
            Crc = Enumerable.Repeat((byte)255, CrcLengthInBytes).ToArray();
            Hash = Enumerable.Repeat((byte)255, HashLengthInBytes).ToArray();
            Hash4K = Enumerable.Repeat((byte)255, HashLengthInBytes).ToArray();
        }

        /// <summary>
        /// The field order here must match PayloadToBytes exactly. errorField records the field
        /// being read, so a failure names that field in the FirmwareException.
        /// </summary>
        protected override void ParsePayload(BinaryReader r)
        {
            string errorField = string.Empty;
            try
            {
                errorField = nameof(IntendedHWPlatform);
                IntendedHWPlatform = r.ReadUInt16();

                errorField = nameof(IntendedSWPlatform);
                IntendedSWPlatform = r.ReadUInt16();

                errorField = nameof(DspFWVersion);
                // The split depends on CertificateVersion already holding this certificate's
                // version before the payload is read. Version 2 uses 6 bytes for DspFWVersion; any
                // other version uses 4.
                var versionSize = CertificateVersion == 2 ? 6 : DefaultVersionLengthInBytes;
                DspFWVersion = r.ReadIntoArray(typeof(byte), versionSize) as byte[];

                errorField = nameof(RadioFWVersion);
                // The radio read always takes the rest of the 8 bytes (2 for version 2, otherwise
                // 4), so the stream stays aligned with the following fields.
                var radioFwArray = r.ReadIntoArray(typeof(byte), TotalVersionLengthInBytes - versionSize) as byte[];
                // For version 2 the 2 bytes just read are consumed but not kept; RadioFWVersion
                // becomes a zero-filled 2-byte array.
                RadioFWVersion = CertificateVersion == 2 ?
                    new byte[TotalVersionLengthInBytes - versionSize] : radioFwArray;

                errorField = nameof(AddressFirmwareStart);
                AddressFirmwareStart = r.ReadUInt32();

                errorField = nameof(LengthFirmware);
                LengthFirmware = r.ReadUInt32();

                errorField = nameof(ImageType);
                ImageType = r.ReadUInt16();

                errorField = nameof(Spare1);
                // Spare1 is restored as a whole, which also restores HashAlgorithmType from its
                // low byte.
                Spare1 = r.ReadUInt16();

                errorField = nameof(Crc);
                Crc = r.ReadIntoArray(typeof(byte), CrcLengthInBytes) as byte[];

                errorField = nameof(Hash4K);
                Hash4K = r.ReadIntoArray(typeof(byte), HashLengthInBytes) as byte[];

                errorField = nameof(Hash);
                Hash = r.ReadIntoArray(typeof(byte), HashLengthInBytes) as byte[];
            }
            catch (EndOfStreamException exception)
            {
                // End of stream, a disposed reader and other I/O errors are all rethrown as
                // FirmwareException, with the original exception kept as the inner exception.
                throw new FirmwareException(EndOfStreamMessage(errorField), exception);
            }
            catch (ObjectDisposedException exception)
            {
                throw new FirmwareException(IoProblemMessage(errorField), exception);
            }
            catch (IOException exception)
            {
                throw new FirmwareException(IoProblemMessage(errorField), exception);
            }
        }

        protected override XElement PayloadToXml()
        {
            // HashAlgorithmType is written as its own element for readability, but PayloadFromXml
            // does not read it back. Its value comes back through Spare1.
            return new XElement(
                "Payload",
                new XElement(nameof(IntendedHWPlatform), IntendedHWPlatform),
                new XElement(nameof(IntendedSWPlatform), IntendedSWPlatform),
                new XElement(nameof(DspFWVersion), ArrayStringSerializer.ToString(DspFWVersion)),
                new XElement(nameof(RadioFWVersion), ArrayStringSerializer.ToString(RadioFWVersion)),
                new XElement(nameof(AddressFirmwareStart), AddressFirmwareStart),
                new XElement(nameof(LengthFirmware), LengthFirmware),
                new XElement(nameof(ImageType), ImageType),
                new XElement(nameof(Spare1), Spare1),
                new XElement(nameof(HashAlgorithmType), HashAlgorithmType),
                new XElement(nameof(Crc), ArrayStringSerializer.ToString(Crc)),
                new XElement(nameof(Hash4K), ArrayStringSerializer.ToString(Hash4K)),
                new XElement(nameof(Hash), ArrayStringSerializer.ToString(Hash)));
        }

        /// <summary>
        /// Each element must exist and parse within its type's range, or the parse or conversion
        /// throws; values then pass through the same range-checking setters.
        /// </summary>
        protected override void PayloadFromXml(XElement xmlData)
        {
            IntendedHWPlatform = ushort.Parse(GetXElementValue(xmlData, nameof(IntendedHWPlatform)));
            IntendedSWPlatform = ushort.Parse(GetXElementValue(xmlData, nameof(IntendedSWPlatform)));
            DspFWVersion = ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(DspFWVersion)), typeof(byte)) as byte[];
            RadioFWVersion = ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(RadioFWVersion)), typeof(byte)) as byte[];
            // The explicit XElement-to-uint conversion parses the element's text, while most other
            // fields go through GetXElementValue and ushort.Parse.
            AddressFirmwareStart = (uint)xmlData.Element(nameof(AddressFirmwareStart));
            LengthFirmware = (uint)xmlData.Element(nameof(LengthFirmware));
            ImageType = ushort.Parse(GetXElementValue(xmlData, nameof(ImageType)));
            Spare1 = ushort.Parse(GetXElementValue(xmlData, nameof(Spare1)));
            Crc = ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(Crc)), typeof(byte)) as byte[];
            Hash4K = ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(Hash4K)), typeof(byte)) as byte[];
            Hash = ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(Hash)), typeof(byte)) as byte[];
        }

        /// <summary>
        /// The output is written in the same order ParsePayload reads. BitConverter uses the
        /// machine's byte order, and arrays are appended at whatever length they have, so the
        /// result is 104 bytes only while the arrays keep their default lengths.
        /// </summary>
        protected override IEnumerable<byte> PayloadToBytes()
        {
            var payload = new List<byte>();

            payload.AddRange(BitConverter.GetBytes(intendedHWPlatform));
            payload.AddRange(BitConverter.GetBytes(intendedSWPlatform));
            // For version 2, DspFWVersion (6 bytes) and RadioFWVersion (2 bytes) still add up to
            // the 8 version bytes.
            payload.AddRange(DspFWVersion);
            payload.AddRange(RadioFWVersion);
            payload.AddRange(BitConverter.GetBytes(addressFirmwareStart));
            payload.AddRange(BitConverter.GetBytes(lengthFirmware));
            payload.AddRange(BitConverter.GetBytes(imageType));
            // spare1 carries HashAlgorithmType in its low byte, so that value reaches the bytes
            // through this field.
            payload.AddRange(BitConverter.GetBytes(spare1));
            payload.AddRange(Crc);
            payload.AddRange(Hash4K);
            payload.AddRange(Hash);

            return payload;
        }
    }
}
