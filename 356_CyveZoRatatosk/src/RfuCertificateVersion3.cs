/*
 * Holds version 3 of the RFU common package certificate payload: package type, platform, single
 * 4-byte DSP firmware, radio firmware and configuration versions, and a 32-byte hash. Parsing, XML
 * input and output, and byte output all use that one field order. Each version array is checked by
 * ValidateVersionValue in its setter, so values from bytes and from XML meet the same rule.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

// ReSharper disable CheckNamespace
namespace CyveZo.Ratatosk
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Rfu certificate version 3 class.
    /// </summary>
    [CLSCompliant(false)]
    public class RfuCertificateVersion3 : RfuCertificate
    {
        /// <summary>
        /// The length of the versions in bytes.
        /// </summary>
        private const int VersionLength = 4;

        /// <summary>
        /// DSP firmware version.
        /// </summary>
        private byte[] _dspFwVersion;

        /// <summary>
        /// Radio firmware version.
        /// </summary>
        private byte[] _radioFwVersion;

        /// <summary>
        /// Configuration version.
        /// </summary>
        private byte[] _configurationVersion;

        /// <summary>
        /// Gets or sets DSP firmware version.
        /// </summary>
        public byte[] DspFwVersion
        {
            get
            {
                return _dspFwVersion;
            }

            set
            {
                // Null throws ArgumentNullException; otherwise the length goes to ValidateRange
                // with 4 as both minimum and maximum.
                ValidateVersionValue(value, VersionLength, "DspFwVersion");
                // Stores the given array reference, not a copy.
                _dspFwVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets radio firmware version.
        /// </summary>
        public byte[] RadioFwVersion
        {
            get
            {
                return _radioFwVersion;
            }

            set
            {
                ValidateVersionValue(value, VersionLength, "RadioFwVersion");
                _radioFwVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets configuration version.
        /// </summary>
        public byte[] ConfigurationVersion
        {
            get
            {
                return _configurationVersion;
            }

            set
            {
                ValidateVersionValue(value, VersionLength, "ConfigurationVersion");
                _configurationVersion = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RfuCertificateVersion3"/> class.
        /// </summary>
        public RfuCertificateVersion3()
        {
            CertificateType = CertificateTypes.RfuCommonPackageCertificate;
            // The RfuCertificate setter accepts this only while no other non-zero version is
            // stored; otherwise it throws ArgumentOutOfRangeException.
            CertificateVersion = (ushort)RfuCertificateVersionEnum.Version3;
            // 24 words = 48 bytes: 2 package type + 2 platform + 3 × 4 version bytes + 32 hash,
            // the amounts ParsePayload reads.
            PayloadSizeIn16BitWords = 24;
        }

        /// <summary>
        /// Parse certificate payload.
        /// </summary>
        /// <param name="r">Binary reader.</param>
        protected override void ParsePayload(BinaryReader r)
        {
            // workItem records the field in progress for the error message.
            var workItem = string.Empty;
            try
            {
                workItem = "RfuPackageType";
                // BinaryReader reads the 16-bit values little-endian, with no range or value
                // check.
                RfuPackageType = r.ReadUInt16();

                workItem = "Platform";
                Platform = r.ReadUInt16();

                workItem = "DspFwVersion";
                // Through the setter, a null from the as cast throws ArgumentNullException, which
                // is not among the exceptions caught below.
                DspFwVersion = r.ReadIntoArray(typeof(byte), VersionLength) as byte[];

                workItem = "RadioFwVersion";
                RadioFwVersion = r.ReadIntoArray(typeof(byte), VersionLength) as byte[];

                workItem = "ConfigurationVersion";
                ConfigurationVersion = r.ReadIntoArray(typeof(byte), VersionLength) as byte[];

                workItem = "Hash";
                // Hash has no setter check, so its size rests on this read count alone.
                Hash = r.ReadIntoArray(typeof(byte), HashLengthInBytes) as byte[];
            }
            catch (EndOfStreamException ex)
            {
                // A short stream leaves earlier fields already updated and reports the field named
                // in workItem.
                throw new FirmwareException(EndOfStreamMessage(workItem), ex);
            }
            catch (ObjectDisposedException ex)
            {
                // A disposed reader and other I/O failures share one message form.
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
            // Element names must match the keys read in PayloadFromXml for an XML round trip to
            // work.
            return new XElement(
                "Payload",
                    new XElement("RfuPackageType", RfuPackageType),
                    new XElement("Platform", Platform),
                    new XElement("DspFwVersion", ArrayStringSerializer.ToString(DspFwVersion)),
                    new XElement("RadioFwVersion", ArrayStringSerializer.ToString(RadioFwVersion)),
                    new XElement("ConfigurationVersion", ArrayStringSerializer.ToString(ConfigurationVersion)),
                    new XElement("Hash", ArrayStringSerializer.ToString(Hash)));
        }

        /// <summary>
        /// Payload from XML.
        /// </summary>
        /// <param name="xmlData">XML data.</param>
        protected override void PayloadFromXml(XElement xmlData)
        {
            // ushort.Parse uses the current culture; non-numeric text throws FormatException and
            // values above 65535, such as "70000", throw OverflowException.
            RfuPackageType = ushort.Parse(GetXElementValue(xmlData, "RfuPackageType"));
            Platform = ushort.Parse(GetXElementValue(xmlData, "Platform"));
            // The converted array meets the same setter check as one read from binary.
            DspFwVersion = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "DspFwVersion"), typeof(byte)) as byte[];
            RadioFwVersion = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "RadioFwVersion"), typeof(byte)) as byte[];
            ConfigurationVersion = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "ConfigurationVersion"), typeof(byte)) as byte[];
            Hash = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "Hash"), typeof(byte)) as byte[];
        }

        /// <summary>
        /// Convert payload to bytes.
        /// </summary>
        /// <returns>Payload as bytes.</returns>
        protected override IEnumerable<byte> PayloadToBytes()
        {
            // Order mirrors ParsePayload, so the written bytes reparse to the same values.
            var list = new List<byte>();
            // BitConverter writes each ushort as two bytes in host byte order.
            list.AddRange(BitConverter.GetBytes(RfuPackageType));
            list.AddRange(BitConverter.GetBytes(Platform));
            // AddRange throws ArgumentNullException for any array still unset, since the
            // constructor assigns none.
            list.AddRange(DspFwVersion);
            list.AddRange(RadioFwVersion);
            list.AddRange(ConfigurationVersion);
            list.AddRange(Hash);

            // The result is 48 bytes when every array has its expected length.
            return list;
        }
    }
}
