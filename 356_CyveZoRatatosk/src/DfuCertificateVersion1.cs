using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CyveZo.XPlatform.Helpers;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Models a DFU certificate of version 0001.
    ///
    /// Value Field             Notes
    /// System Key              Used for certificate verification
    /// Certificate Type        Required to be 0x0002
    /// Payload Size in words   Must be >= 50. Otherwise reserved/undefined.
    /// Validity Period         Reserved word. Must be set to 0
    /// Certificate Version     Must be set to 1
    /// HSM Type                API specific
    /// HSM ID                  API specific
    /// Certificate CDI Version CDI version this certificate is created for
    /// Certificate CDI Name    CDI name this certificate is created for
    /// DFU Fingerprint         Hash of the DFU to be applied, truncated to MAXSECTORSIZE bytes
    /// Spare Word              Reserved word. Must be filled with 0xFF
    /// DFU Hash Algorithm ID
	///   0x0000 SHA256
    ///   0x0001 SHA3-256
    ///   0x0002 -> 0xFFFF Reserved
    /// DFU Content Type
    ///   0x0000: Full FW update
    ///   0x0001: Patch FW to FW update
    ///   0x0002: Patch FW to FW update with memory verification enforced
    ///   0x0003: Patch FW to FW update with SIGN-A verification
    ///   0x0004: Patch FW to FW update with SIGN-B verification
    ///   0x0005: Patch FW to FW update with SIGN-C verification
    ///   0x0006: Patch FW to FW update with SIGN-D verification
    /// DFU Length of Update Table  Indicates how many entries in the update table
    /// DFU Update Table            A list of address/length pairs
    /// Signature                   Signature of the certificate - always 64 bytes
    ///
    /// Notes about the Update Table
    /// The update table provides the partition offset and length from the message pack
    /// for every calibration partition, that is signed in the certificate.
    /// Full Firmware Update (DfuContentType = 0x0000)
    /// The update table shall only contain one address/length pair as follows:
    ///  - Address shall be set to 0x00000000
    ///  - Length shall be set to the length of the loaded firmware + message pack image
    /// Page Commands (DfuContentType = 0x0001 .. 0x0006)
    /// The update table shall contain an address/length pair for each individual message
    /// pack partition to be patched into the existing firmware as follows:
    ///  - Address shall be set to the custom render section or CDI custom section start
    ///  - Length shall be set to the length of that calibration partition
    /// </summary>
    [CLSCompliant(false)]
    public class DfuCertificateVersion1 : DfuCertificate
    {
        private const int CdiNameLength = 52;
        private const int CdiVersionLength = 8;

        private byte[] _cdiVersion;
        private byte[] _cdiName;

        public uint Spare1;

        public byte[] CdiVersion
        {
            get => _cdiVersion;
            set
            {
                // Shorter values are zero-padded to the fixed field width before validation, so
                // callers may pass a trimmed version. Longer values are left for
                // ValidateVersionValue to handle. A null value throws on .Length.
                if (value.Length < CdiVersionLength)
                {
                    value = ZeroPadByteArray(value, CdiVersionLength);
                }

                ValidateVersionValue(value, CdiVersionLength, nameof(CdiVersion));
                _cdiVersion = value;
            }
        }

        public byte[] CdiName
        {
            get => _cdiName;
            set
            {
                // Same padding rule as CdiVersion, but padded to the 52-byte CdiName width.
                if (value.Length < CdiNameLength)
                {
                    value = ZeroPadByteArray(value, CdiNameLength);
                }

                ValidateVersionValue(value, CdiNameLength, nameof(CdiName));
                _cdiName = value;
            }
        }

        public ushort DfuUpdateTableLength { get; private set; }

        /// <summary>
        /// Constructs a DFU certificate Version 1.
        /// </summary>
        public DfuCertificateVersion1()
        {
            CertificateType = CertificateTypes.DfuCertificate;
            CertificateVersion = 1;
            // The arrays are assigned through the setters, so they pass the same validation as
            // arrays set by callers.
            CdiVersion = new byte[CdiVersionLength];
            CdiName = new byte[CdiNameLength];
            DfuHash = new byte[32];
            DfuType = DfuTypes.FullFirmwareUpdate;
            DfuHashFormat = DfuHashFormats.Sha3_256;

            UpdatePayloadSize();
        }

        /// <summary>
        /// API for clients providing an update table containing address/length pairs.
        /// </summary>
        /// <param name="layoutItemsAddressToSize">
        /// Address to size pairs for the update table
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// If layoutItemsAddressToSize is null
        /// </exception>
        public override void SetDfuUpdateTableContent(
            IReadOnlyCollection<KeyValuePair<uint, uint>> layoutItemsAddressToSize)
        {
            // Both null and empty collections are rejected here, so the table is never left
            // cleared with zero entries through this call.
            if (layoutItemsAddressToSize.IsNullOrEmpty())
            {
                throw new ArgumentNullException("Cannot set DFU table content when layoutItemsAddressToSize is null");
            }

            DfuUpdateTable.Clear();
            foreach (KeyValuePair<uint, uint> layoutItem in layoutItemsAddressToSize)
            {
                DfuUpdateTable.Add(layoutItem);
            }

            // The count comes from the collection just copied, so it always equals the number of
            // table entries. The cast to ushort silently truncates above 65535 entries.
            DfuUpdateTableLength = (ushort)layoutItemsAddressToSize.Count;

            // The payload size depends on the entry count, so it must be recomputed after every
            // table change. Otherwise the size written in the header would not match the
            // serialized payload.
            UpdatePayloadSize();
        }

        protected override void ParsePayload(BinaryReader r)
        {
            string errorField = string.Empty;
            try
            {
                errorField = nameof(CdiVersion);
                CdiVersion = r.ReadIntoArray(typeof(byte), CdiVersionLength) as byte[];

                errorField = nameof(CdiName);
                CdiName = r.ReadIntoArray(typeof(byte), CdiNameLength) as byte[];

                errorField = nameof(DfuHash);
                DfuHash = r.ReadIntoArray(typeof(byte), 32) as byte[];

                errorField = nameof(Spare1);
                Spare1 = r.ReadUInt32();

                errorField = nameof(DfuHashFormat);
                DfuHashFormat = (DfuHashFormats)r.ReadByte();

                errorField = nameof(DfuType);
                DfuType = (DfuTypes)r.ReadByte();

                errorField = nameof(DfuUpdateTableLength);
                // The entry loop trusts this value, so a count larger than the remaining data ends
                // in EndOfStreamException partway through the table.
                DfuUpdateTableLength = r.ReadUInt16();

                DfuUpdateTable.Clear();
                for (int i = 0; i < DfuUpdateTableLength; i++)
                {
                    // The entry index is recorded so an end-of-stream error names the exact table
                    // entry that was cut short.
                    errorField = $"{nameof(DfuUpdateTable)} Entry: {i}";

                    uint address = r.ReadUInt32();
                    uint length = r.ReadUInt32();
                    DfuUpdateTable.Add(new KeyValuePair<uint, uint>(address, length));
                }
            }
            catch (EndOfStreamException exception)
            {
                throw new FirmwareException(EndOfStreamMessage(errorField), exception);
            }
            catch (IOException exception)
            {
                throw new FirmwareException(IoProblemMessage(errorField), exception);
            }
        }

        public override XElement ToXml()
        {
            var xmlElement = new XElement(
                XmlCertificateNodeName,
                new XAttribute("CertificateType", GetType().ToString()),
                new XElement(nameof(SignatureType), SignatureType),
                new XElement(nameof(PayloadSizeIn16BitWords), PayloadSizeIn16BitWords),
                new XElement(nameof(CertificateVersion), CertificateVersion),
                new XElement(nameof(CertificateType), CertificateType),
                new XElement(nameof(HsmType), HsmType),
                new XElement(nameof(HsmId), HsmId),
                new XElement(nameof(Signature), ArrayStringSerializer.ToString(Signature)));

            // Payload children are merged directly into the certificate element rather than nested
            // under a Payload node.
            xmlElement.Add(PayloadToXml().Elements());
            return xmlElement;
        }

        protected override XElement PayloadToXml()
        {
            var payloadRoot = new XElement("Payload");
            payloadRoot.Add(
                new XElement(nameof(CdiVersion), ArrayStringSerializer.ToString(CdiVersion)),
                new XElement(nameof(CdiName), ArrayStringSerializer.ToString(CdiName)),
                new XElement(nameof(DfuHash), ArrayStringSerializer.ToString(DfuHash)),
                new XElement(nameof(Spare1), Spare1),
                new XElement(nameof(DfuHashFormat), (byte)DfuHashFormat),
                new XElement(nameof(DfuType), (byte)DfuType),
                new XElement(nameof(DfuUpdateTableLength), DfuUpdateTableLength));

            var updateTable = new XElement(nameof(DfuUpdateTable));
            foreach (KeyValuePair<uint, uint> addressLengthPair in DfuUpdateTable)
            {
                var xmlEntry = new XElement("DfuUpdateTableEntry");
                xmlEntry.Add(new XElement("Address", addressLengthPair.Key));
                xmlEntry.Add(new XElement("Length", addressLengthPair.Value));
                updateTable.Add(xmlEntry);
            }

            payloadRoot.Add(updateTable);

            return payloadRoot;
        }

        protected override void PayloadFromXml(XElement xmlData)
        {
            CdiVersion = ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(CdiVersion)), typeof(byte)) as byte[];
            CdiName = ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(CdiName)), typeof(byte)) as byte[];
            DfuHash = ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(DfuHash)), typeof(byte)) as byte[];
            Spare1 = uint.Parse(GetXElementValue(xmlData, nameof(Spare1)));
            DfuHashFormat = (DfuHashFormats)byte.Parse(GetXElementValue(xmlData, nameof(DfuHashFormat)));
            DfuType = (DfuTypes)byte.Parse(GetXElementValue(xmlData, nameof(DfuType)));
            // The length is taken from its own element and not from the number of entry elements
            // parsed below, so the two can disagree if the XML was edited by hand.
            DfuUpdateTableLength = ushort.Parse(GetXElementValue(xmlData, nameof(DfuUpdateTableLength)));

            DfuUpdateTable.Clear();
            // Only children of the DfuUpdateTable element are read, in document order, so entry
            // order in the XML becomes table order in the bytes.
            List<XElement> updateTableItems = xmlData.Elements().ToList()
                .Where(x => x.Name == nameof(DfuUpdateTable)).Elements().ToList();
            foreach (XElement tableItem in updateTableItems)
            {
                uint address = uint.Parse(GetXElementValue(tableItem, "Address"));
                uint length = uint.Parse(GetXElementValue(tableItem, "Length"));
                DfuUpdateTable.Add(new KeyValuePair<uint, uint>(address, length));
            }
        }

        protected override IEnumerable<byte> PayloadToBytes()
        {
            var payload = new List<byte>();

            // The field order here must match ParsePayload exactly. BitConverter writes in host
            // byte order, which is little-endian on the usual .NET platforms.
            payload.AddRange(CdiVersion);
            payload.AddRange(CdiName);
            payload.AddRange(DfuHash);
            payload.AddRange(BitConverter.GetBytes(Spare1));
            payload.Add((byte)DfuHashFormat);
            payload.Add((byte)DfuType);
            payload.AddRange(BitConverter.GetBytes(DfuUpdateTableLength));
            foreach (var addressLengthPair in DfuUpdateTable)
            {
                payload.AddRange(BitConverter.GetBytes(addressLengthPair.Key));
                payload.AddRange(BitConverter.GetBytes(addressLengthPair.Value));
            }

            return payload;
        }

        /// <summary>
        /// Gets the correct hashing algorithm for this version of DFU Certificate based on DfuHashFormat field
        /// </summary>
        /// <returns>
        /// Algorithm
        /// </returns>
        public override ICryptoService HashingAlgorithm()
        {
            // Only SHA-256 and SHA3-256 map to a hashing service. Any other format value read from
            // bytes or XML throws here, not at parse time.
            switch (DfuHashFormat)
            {
                case DfuHashFormats.Sha2_256:
                    return new Sha2CryptoBouncyCastleService();
                case DfuHashFormats.Sha3_256:
                    return new Sha3CryptoBouncyCastleService(256);
                default:
                    throw new NotSupportedException($"{nameof(DfuHashFormat)} {DfuHashFormat} is not supported");
            }
        }

        private void UpdatePayloadSize()
        {
            // 100 is the fixed payload byte count: 8 CdiVersion + 52 CdiName + 32 DfuHash + 4
            // Spare1 + 1 hash format + 1 content type + 2 table length. Each table entry adds 8
            // bytes, so 3 entries give (100 + 24) / 2 = 62 words. Convert.ToUInt16 throws on
            // overflow rather than wrapping.
            PayloadSizeIn16BitWords = Convert.ToUInt16((100
                                                       + (DfuUpdateTableLength * 8))
                                                       / 2);
        }
    }
}
