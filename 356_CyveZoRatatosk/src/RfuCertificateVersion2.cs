/*
 * Holds version 2 of the RFU common package certificate payload: package type, platform, a 12-byte
 * target version, a 12-byte current version and a 32-byte hash. The four payload methods visit
 * these fields in one fixed order, so parsed bytes, the XML payload element and the written bytes
 * correspond field for field.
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
    /// Rfu certificate version 2 class.
    /// </summary>
    [CLSCompliant(false)]
    public class RfuCertificateVersion2 : RfuCertificate
    {
        /// <summary>
        /// The length of the versions in bytes.
        /// </summary>
        private const int VersionLength = 12;

        /// <summary>
        /// Target version.
        /// </summary>
        private byte[] _targetVersion;

        /// <summary>
        /// Current version.
        /// </summary>
        private byte[] _currentVersion;

        /// <summary>
        /// Gets or sets target version.
        /// </summary>
        public byte[] TargetVersion
        {
            get
            {
                return _targetVersion;
            }

            set
            {
                // ValidateVersionValue throws ArgumentNullException for null and passes the length
                // to ValidateRange with 12 as both bounds; CurrentVersion uses the same check.
                ValidateVersionValue(value, VersionLength, "TargetVersion");
                _targetVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets current version.
        /// </summary>
        public byte[] CurrentVersion
        {
            get
            {
                return _currentVersion;
            }

            set
            {
                ValidateVersionValue(value, VersionLength, "CurrentVersion");
                _currentVersion = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RfuCertificateVersion2"/> class.
        /// </summary>
        public RfuCertificateVersion2()
        {
            CertificateType = CertificateTypes.RfuCommonPackageCertificate;
            // Assigned through RfuCertificate's CertificateVersion setter, which throws
            // ArgumentOutOfRangeException if a different non-zero version is already stored.
            CertificateVersion = (ushort)RfuCertificateVersionEnum.Version2;
            // 30 words = 60 bytes: 2 + 2 + 12 + 12 + 32, the same total as version 1 but with a
            // different field layout.
            PayloadSizeIn16BitWords = 30;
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
                workItem = "RfuPackageType";
                RfuPackageType = r.ReadUInt16();

                workItem = "Platform";
                Platform = r.ReadUInt16();

                workItem = "TargetVersion";
                // The setter validates the length; a null from the as cast throws
                // ArgumentNullException, which is outside the exceptions caught below.
                TargetVersion = r.ReadIntoArray(typeof(byte), VersionLength) as byte[];

                workItem = "CurrentVersion";
                CurrentVersion = r.ReadIntoArray(typeof(byte), VersionLength) as byte[];

                workItem = "Hash";
                // Hash has no setter check, so its 32 bytes come only from this read count.
                Hash = r.ReadIntoArray(typeof(byte), HashLengthInBytes) as byte[];
            }
            catch (EndOfStreamException ex)
            {
                // Fields read before the failing one keep their new values.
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
            return new XElement(
                "Payload",
                    new XElement("RfuPackageType", RfuPackageType),
                    new XElement("Platform", Platform),
                    new XElement("TargetVersion", ArrayStringSerializer.ToString(TargetVersion)),
                    new XElement("CurrentVersion", ArrayStringSerializer.ToString(CurrentVersion)),
                    new XElement("Hash", ArrayStringSerializer.ToString(Hash)));
        }

        /// <summary>
        /// Payload from XML.
        /// </summary>
        /// <param name="xmlData">XML data.</param>
        protected override void PayloadFromXml(XElement xmlData)
        {
            // ushort.Parse throws FormatException for non-numeric text and OverflowException above
            // 65535.
            RfuPackageType = ushort.Parse(GetXElementValue(xmlData, "RfuPackageType"));
            Platform = ushort.Parse(GetXElementValue(xmlData, "Platform"));
            // ArrayStringSerializer converts the text, and the setter then checks the result as it
            // would a binary read.
            TargetVersion = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "TargetVersion"), typeof(byte)) as byte[];
            CurrentVersion = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "CurrentVersion"), typeof(byte)) as byte[];
            Hash = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "Hash"), typeof(byte)) as byte[];
        }

        /// <summary>
        /// Convert payload to bytes.
        /// </summary>
        /// <returns>Payload as bytes.</returns>
        protected override IEnumerable<byte> PayloadToBytes()
        {
            // Order must match ParsePayload for the written bytes to parse back to the same
            // values.
            var list = new List<byte>();
            // BitConverter emits each ushort as two bytes in host byte order.
            list.AddRange(BitConverter.GetBytes(RfuPackageType));
            list.AddRange(BitConverter.GetBytes(Platform));
            // AddRange throws ArgumentNullException for any array still null, since the
            // constructor sets none of them.
            list.AddRange(TargetVersion);
            list.AddRange(CurrentVersion);
            list.AddRange(Hash);

            return list;
        }
    }
}
