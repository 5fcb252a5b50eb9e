using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

// ReSharper disable CheckNamespace
namespace CyveZo.Ratatosk
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Rfu certificate version 4 class.
    /// </summary>
    [CLSCompliant(false)]
    public class RfuCertificateVersion4 : RfuCertificate
    {
        /// <summary>
        /// The length of the versions in bytes.
        /// </summary>
        private const int VersionLength = 12;

        /// <summary>
        /// Firmware version.
        /// </summary>
        private byte[] _firmwareVersion;

        /// <summary>
        /// Gets or sets firmware version.
        /// </summary>
        public byte[] FirmwareVersion
        {
            get
            {
                return _firmwareVersion;
            }

            set
            {
                ValidateVersionValue(value, VersionLength, "FirmwareVersion");
                _firmwareVersion = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RfuCertificateVersion4"/> class.
        /// </summary>
        public RfuCertificateVersion4()
        {
            CertificateType = CertificateTypes.RfuCommonPackageCertificate;
            CertificateVersion = (ushort)RfuCertificateVersionEnum.Version4;
            // 24 words, 48 bytes: 2 for the package type, 2 for the platform, a 12-byte firmware
            // version and a 32-byte hash.
            PayloadSizeIn16BitWords = 24;
        }

        /// <summary>
        /// Parse certificate payload.
        /// </summary>
        /// <param name="r">Binary reader.</param>
        protected override void ParsePayload(BinaryReader r)
        {
            var workItem = string.Empty;
            try
            {
                workItem = "RfuPackageType";
                RfuPackageType = r.ReadUInt16();

                workItem = "Platform";
                Platform = r.ReadUInt16();

                workItem = "FirmwareVersion";
                // The firmware version is a single 12-byte field, checked by its setter.
                FirmwareVersion = r.ReadIntoArray(typeof(byte), VersionLength) as byte[];

                workItem = "Hash";
                Hash = r.ReadIntoArray(typeof(byte), HashLengthInBytes) as byte[];
            }
            catch (EndOfStreamException ex)
            {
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
                    new XElement("FirmwareVersion", ArrayStringSerializer.ToString(FirmwareVersion)),
                    new XElement("Hash", ArrayStringSerializer.ToString(Hash)));
        }

        /// <summary>
        /// Payload from XML.
        /// </summary>
        /// <param name="xmlData">XML data.</param>
        protected override void PayloadFromXml(XElement xmlData)
        {
            RfuPackageType = ushort.Parse(GetXElementValue(xmlData, "RfuPackageType"));
            Platform = ushort.Parse(GetXElementValue(xmlData, "Platform"));
            // A firmware version that is not 12 bytes is rejected here.
            FirmwareVersion = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "FirmwareVersion"), typeof(byte)) as byte[];
            Hash = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "Hash"), typeof(byte)) as byte[];
        }
        
        /// <summary>
        /// Convert payload to bytes.
        /// </summary>
        /// <returns>Payload as bytes.</returns>
        protected override IEnumerable<byte> PayloadToBytes()
        {
            var list = new List<byte>();
            list.AddRange(BitConverter.GetBytes(RfuPackageType));
            list.AddRange(BitConverter.GetBytes(Platform));
            // The field order must match ParsePayload.
            list.AddRange(FirmwareVersion);
            list.AddRange(Hash);

            return list;
        }
    }
}
