/*
 * Holds version 1 of the RFU common package certificate payload: a package type, a platform, six
 * 4-byte version arrays (target and current DSP firmware, radio firmware and configuration) and a
 * 32-byte hash. ParsePayload, PayloadToXml, PayloadFromXml and PayloadToBytes all visit the fields
 * in the same order, so bytes read from a stream, the XML payload element and the bytes written
 * back line up field for field. Each version array is checked in its setter, so values from bytes
 * and from XML face the same rule.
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
    /// Rfu certificate version 1 class.
    /// </summary>
    [CLSCompliant(false)]
    public class RfuCertificateVersion1 : RfuCertificate
    {
        /// <summary>
        /// The length of the versions in bytes.
        /// </summary>
        private const int VersionLength = 4;

        /// <summary>
        /// Target DSP firmware version.
        /// </summary>
        private byte[] _targetDspFwVersion;

        /// <summary>
        /// Target radio firmware version.
        /// </summary>
        private byte[] _targetRadioFwVersion;

        /// <summary>
        /// Target configuration version.
        /// </summary>
        private byte[] _targetConfigurationVersion;

        /// <summary>
        /// Current DSP firmware version.
        /// </summary>
        private byte[] _currentDspFwVersion;

        /// <summary>
        /// Current radio firmware version.
        /// </summary>
        private byte[] _currentRadioFwVersion;

        /// <summary>
        /// Current configuration version.
        /// </summary>
        private byte[] _currentConfigurationVersion;

        /// <summary>
        /// Gets or sets target DSP firmware version.
        /// </summary>
        public byte[] TargetDspFwVersion
        {
            get
            {
                return _targetDspFwVersion;
            }

            set
            {
                // ValidateVersionValue throws ArgumentNullException for null and passes the array
                // length to ValidateRange with 4 as both minimum and maximum; the other five
                // version setters use the same check.
                ValidateVersionValue(value, VersionLength, "TargetDspFwVersion");
                // Keeps the caller's array reference, not a copy.
                _targetDspFwVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets target radio firmware version.
        /// </summary>
        public byte[] TargetRadioFwVersion
        {
            get
            {
                return _targetRadioFwVersion;
            }

            set
            {
                ValidateVersionValue(value, VersionLength, "TargetRadioFwVersion");
                _targetRadioFwVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets target configuration version.
        /// </summary>
        public byte[] TargetConfigurationVersion
        {
            get
            {
                return _targetConfigurationVersion;
            }

            set
            {
                ValidateVersionValue(value, VersionLength, "TargetConfigurationVersion");
                _targetConfigurationVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets current DSP firmware version.
        /// </summary>
        public byte[] CurrentDspFwVersion
        {
            get
            {
                return _currentDspFwVersion;
            }

            set
            {
                ValidateVersionValue(value, VersionLength, "CurrentDspFwVersion");
                _currentDspFwVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets current radio firmware version.
        /// </summary>
        public byte[] CurrentRadioFwVersion
        {
            get
            {
                return _currentRadioFwVersion;
            }

            set
            {
                ValidateVersionValue(value, VersionLength, "CurrentRadioFwVersion");
                _currentRadioFwVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets current configuration version.
        /// </summary>
        public byte[] CurrentConfigurationVersion
        {
            get
            {
                return _currentConfigurationVersion;
            }

            set
            {
                ValidateVersionValue(value, VersionLength, "CurrentConfigurationVersion");
                _currentConfigurationVersion = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RfuCertificateVersion1"/> class.
        /// </summary>
        public RfuCertificateVersion1()
        {
            CertificateType = CertificateTypes.RfuCommonPackageCertificate;
            // Goes through RfuCertificate's CertificateVersion setter: once the stored value is
            // non-zero, assigning a different version throws ArgumentOutOfRangeException, so this
            // instance stays version 1.
            CertificateVersion = (ushort)RfuCertificateVersionEnum.Version1;
            // 30 words = 60 bytes: 2 package type + 2 platform + 6 × 4 version bytes + 32 hash,
            // matching the reads in ParsePayload.
            PayloadSizeIn16BitWords = 30;
        }

        /// <summary>
        /// Parse certificate payload.
        /// </summary>
        /// <param name="r">Binary reader.</param>
        protected override void ParsePayload(BinaryReader r)
        {
            // workItem tracks the field in progress so the FirmwareException message names where
            // reading stopped.
            var workItem = string.Empty;
            try
            {
                workItem = "RfuPackageType";
                // BinaryReader reads these two 16-bit fields little-endian, with no range or value
                // check.
                RfuPackageType = r.ReadUInt16();

                workItem = "Platform";
                Platform = r.ReadUInt16();

                workItem = "TargetDspFwVersion";
                // The setter validates the length; a null from the as cast throws
                // ArgumentNullException, which none of the catch blocks turn into a
                // FirmwareException.
                TargetDspFwVersion = r.ReadIntoArray(typeof(byte), VersionLength) as byte[];

                workItem = "TargetRadioFwVersion";
                TargetRadioFwVersion = r.ReadIntoArray(typeof(byte), VersionLength) as byte[];

                workItem = "TargetConfigurationVersion";
                TargetConfigurationVersion = r.ReadIntoArray(typeof(byte), VersionLength) as byte[];

                workItem = "CurrentDspFwVersion";
                CurrentDspFwVersion = r.ReadIntoArray(typeof(byte), VersionLength) as byte[];

                workItem = "CurrentRadioFwVersion";
                CurrentRadioFwVersion = r.ReadIntoArray(typeof(byte), VersionLength) as byte[];

                workItem = "CurrentConfigurationVersion";
                CurrentConfigurationVersion = r.ReadIntoArray(typeof(byte), VersionLength) as byte[];

                workItem = "Hash";
                // Hash has no length check in its setter, so its 32-byte size comes only from this
                // read count.
                Hash = r.ReadIntoArray(typeof(byte), HashLengthInBytes) as byte[];
            }
            catch (EndOfStreamException ex)
            {
                // Fields assigned before the failing read keep their new values; nothing is rolled
                // back.
                throw new FirmwareException(EndOfStreamMessage(workItem), ex);
            }
            catch (ObjectDisposedException ex)
            {
                // A disposed reader and general I/O errors are reported with the same message
                // form.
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
            // Child element names match the keys PayloadFromXml looks up; renaming one side breaks
            // the XML round trip.
            return new XElement(
                "Payload",
                    new XElement("RfuPackageType", RfuPackageType),
                    new XElement("Platform", Platform),
                    new XElement("TargetDspFwVersion", ArrayStringSerializer.ToString(TargetDspFwVersion)),
                    new XElement("TargetRadioFwVersion", ArrayStringSerializer.ToString(TargetRadioFwVersion)),
                    new XElement("TargetConfigurationVersion", ArrayStringSerializer.ToString(TargetConfigurationVersion)),
                    new XElement("CurrentDspFwVersion", ArrayStringSerializer.ToString(CurrentDspFwVersion)),
                    new XElement("CurrentRadioFwVersion", ArrayStringSerializer.ToString(CurrentRadioFwVersion)),
                    new XElement("CurrentConfigurationVersion", ArrayStringSerializer.ToString(CurrentConfigurationVersion)),
                    new XElement("Hash", ArrayStringSerializer.ToString(Hash)));
        }

        /// <summary>
        /// Payload from XML.
        /// </summary>
        /// <param name="xmlData">XML data.</param>
        protected override void PayloadFromXml(XElement xmlData)
        {
            // ushort.Parse uses the current culture and throws FormatException for non-numeric
            // text and OverflowException beyond 65535, for example "70000".
            RfuPackageType = ushort.Parse(GetXElementValue(xmlData, "RfuPackageType"));
            Platform = ushort.Parse(GetXElementValue(xmlData, "Platform"));
            // Each converted array goes through its setter, so XML input meets the same check as a
            // binary read.
            TargetDspFwVersion = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "TargetDspFwVersion"), typeof(byte)) as byte[];
            TargetRadioFwVersion = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "TargetRadioFwVersion"), typeof(byte)) as byte[];
            TargetConfigurationVersion = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "TargetConfigurationVersion"), typeof(byte)) as byte[];
            CurrentDspFwVersion = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "CurrentDspFwVersion"), typeof(byte)) as byte[];
            CurrentRadioFwVersion = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "CurrentRadioFwVersion"), typeof(byte)) as byte[];
            CurrentConfigurationVersion = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "CurrentConfigurationVersion"), typeof(byte)) as byte[];
            // Hash is stored as returned, with no length check.
            Hash = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "Hash"), typeof(byte)) as byte[];
        }

        /// <summary>
        /// Convert payload to bytes.
        /// </summary>
        /// <returns>Payload as bytes.</returns>
        protected override IEnumerable<byte> PayloadToBytes()
        {
            // Field order must stay identical to ParsePayload so that reparsing these bytes yields
            // the same values.
            var list = new List<byte>();
            // BitConverter writes each ushort as two bytes in the host's byte order.
            list.AddRange(BitConverter.GetBytes(RfuPackageType));
            list.AddRange(BitConverter.GetBytes(Platform));
            // AddRange throws ArgumentNullException for any version array or Hash never assigned,
            // since the constructor leaves them null.
            list.AddRange(TargetDspFwVersion);
            list.AddRange(TargetRadioFwVersion);
            list.AddRange(TargetConfigurationVersion);
            list.AddRange(CurrentDspFwVersion);
            list.AddRange(CurrentRadioFwVersion);
            list.AddRange(CurrentConfigurationVersion);
            list.AddRange(Hash);
            
            // The total is 60 bytes when every array has its expected length.
            return list;
        }
    }
}
