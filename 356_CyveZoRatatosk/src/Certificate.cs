using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Class to represent a certificate
    /// </summary>
    public abstract class Certificate
    {
        /// <summary>
        /// Standardized XML Certificate node name for use in certificate serialization 
        /// </summary>
        public const string XmlCertificateNodeName = "Certificate";

        /// <summary>
        /// Dictionary holding the number of 16 bit spaces each possible SigningAlgorithm utilizes 
        /// </summary>
        [CLSCompliant(false)]
        public static readonly Dictionary<SigningAlgorithms, int> SignatureLengthIn16BitMapping =
            new Dictionary<SigningAlgorithms, int>
            {
                { SigningAlgorithms.Sha256Rsa512, 64 },
                { SigningAlgorithms.Sha512RsaPss4096, 128 }
            };

        /// <summary>
        /// These backing fields exist so that each setter can range-check a value before storing
        /// it.
        /// </summary>
        private SigningAlgorithms signatureType;
        private ushort payloadSizeIn16BitWords;
        private ushort certificateVersion;
        private CertificateTypes certificateType;

        /// <summary>
        /// Parses the payload bytes in the given stream.  Used internally.
        /// </summary>
        /// <param name="r">A binary reader from which the payload can be read</param>
        protected abstract void ParsePayload(BinaryReader r);

        /// <summary>
        /// Outputs the payloads data to an xml node for this certificate
        /// </summary>
        /// <remarks>It does not include the "Payload" node in the XML, that is a base class function.</remarks>
        protected abstract XElement PayloadToXml();

        /// <summary>
        /// Sets the payload fields given a payload XML node. 
        /// </summary>
        /// <remarks>It does not include the "Payload" node in the XML, that is a base class function.</remarks>
        protected abstract void PayloadFromXml(XElement xmlData);

        /// <summary>
        /// Encodes the payload into a byte array. 
        /// Encoding means that it can be placed into a file on a board.
        /// </summary>
        protected abstract IEnumerable<byte> PayloadToBytes();

        /// <summary>
        /// The type of hashing and signing was used in the creation of this certificate
        /// </summary>
        [CLSCompliant(false)]
        public SigningAlgorithms SignatureType
        {
            get { return this.signatureType; }

            set
            {
                // The signature type fills the top 4 bits of the first header word, so only 0 to
                // 15 fit.
                ValidateRange((ushort)value, 0, Signature_Mask, "SignatureType");
                this.signatureType = value;
            }
        }

        /// <summary>
        /// Size of the payload in 16-bit words
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the value does not fit the certificate payload size field</exception>
        [CLSCompliant(false)]
        public ushort PayloadSizeIn16BitWords
        {
            get { return this.payloadSizeIn16BitWords; }

            protected set
            {
                // The payload size fills the low 12 bits of the first header word, so the maximum
                // is 4095 words, or 8190 bytes.
                ValidateRange(value, 0, SizeOfPayload_Mask, "PayloadSizeIn16BitWords");
                this.payloadSizeIn16BitWords = value;
            }
        }

        /// <summary>
        /// Version of the certificate
        /// </summary>
        [CLSCompliant(false)]
        public ushort CertificateVersion
        {
            get { return this.certificateVersion; }

            set
            {
                // The version fills the top 4 bits of the second header word.
                ValidateRange(value, 0x0000, 0x000F, "CertificateVersion");
                this.certificateVersion = value;
            }
        }

        /// <summary>
        /// Type of certificate
        /// </summary>
        public CertificateTypes CertificateType
        {
            get { return this.certificateType; }

            protected set
            {
                // The type fills the low 12 bits of the second header word, and zero is rejected.
                ValidateRange((uint)value, 0x0001, 0x0FFF, "CertificateType");
                this.certificateType = value;
            }
        }

        /// <summary>
        /// Type of HSM
        /// </summary>
        [CLSCompliant(false)]
        public ushort HsmType { get; set; }

        /// <summary>
        /// HSM ID
        /// </summary>
        [CLSCompliant(false)]
        public ushort HsmId { get; set; }

        /// <summary>
        /// 512 (SHA-256) or 4096 (SHA-512) bit signature of the header and payload
        /// A signature generated with the R&D ThorApp certificate can always be overwritten for devices that have entered IPC mode.
        /// The IPC check is performed regardless of what the signature validity bit is set to.
        /// </summary>
        [CLSCompliant(false)]
        public ushort[] Signature { get; set; }

        /// <summary>
        /// Constructor, initializes the signature to the unsigned value
        /// </summary>
        protected Certificate()
        {
            // No signature type has been set yet, so this uses the enum's default value;
            // Sha256Rsa512 would give 64 words of 0xFFFF.
            this.Signature = Enumerable.Repeat(UnsignedCert_Value, SignatureLengthIn16BitMapping[this.SignatureType]).ToArray();
        }

        /// <summary>
        /// Parse a certificate from the specified path
        /// </summary>
        public static Certificate Parse(string path)
        {
            // Checking first gives a FirmwareException with the path, instead of a file-system
            // exception.
            if (!File.Exists(path))
            {
                throw new FirmwareException("The path to the certificate was invalid: " + path);
            }

            Certificate cert;

            using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                cert = Parse(fileStream);
            }

            return cert;
        }

        /// <summary>
        /// Creates an object that allows a certificate to be parsed from a stream.
        /// </summary>
        /// <remarks>Closes the stream after the certificate has been extracted.</remarks>
        public static Certificate Parse(Stream stream)
        {
            Certificate tmpCert;

            // This disposes the caller's stream, so the stream cannot be reused after parsing.
            using (stream)
            {
                using (var reader = new EndianBinaryReader(stream))
                {
                    // define outside the try so that it is visible to the exception handler
                    var field = string.Empty;

                    SigningAlgorithms signType;
                    ushort size, certVersion, hsmId;
                    CertificateTypes certificateType;
                    ushort hsmType;
                    ushort[] signature;

                    try
                    {
                        field = "SignTypeAndLength";
                        var signTypeAndLength = reader.ReadUInt16();
                        // For example, the word 0x1010 gives signature type 1 and a payload size
                        // of 16 words.
                        signType = (SigningAlgorithms)(ushort)(signTypeAndLength >> SizeOfPayload_BitOffset);
                        size = (ushort)(signTypeAndLength & SizeOfPayload_Mask);

                        field = "VersionAndCertificateType";
                        var versionAndCertificateType = reader.ReadUInt16();
                        // The version is the top 4 bits and the certificate type is the low 12
                        // bits of the same word.
                        certVersion = (ushort)(versionAndCertificateType >> Version_BitOffset);
                        certificateType = (CertificateTypes)(ushort)(versionAndCertificateType & CertificateType_Mask);

                        field = "HsmType";
                        hsmType = reader.ReadUInt16();
                        field = "HsmId";
                        hsmId = reader.ReadUInt16();

                        field = "Signature";
                        // An unknown signature type throws KeyNotFoundException from the mapping,
                        // and the handlers below do not catch it.
                        signature = reader.ReadIntoArray(typeof(UInt16), SignatureLengthIn16BitMapping[signType]) as ushort[];
                    }
                    catch (EndOfStreamException ex)
                    {
                        throw new FirmwareException(EndOfStreamMessage(field), ex);
                    }
                    catch (ObjectDisposedException ex)
                    {
                        throw new FirmwareException(IoProblemMessage(field), ex);
                    }
                    catch (IOException ex)
                    {
                        throw new FirmwareException(IoProblemMessage(field), ex);
                    }

                    // The instance must exist before the header values can be assigned; the
                    // setters then range-check them and may throw ArgumentOutOfRangeException.
                    tmpCert = GetCertificateInstance(certificateType, certVersion);

                    tmpCert.SignatureType = signType;
                    tmpCert.PayloadSizeIn16BitWords = size;
                    tmpCert.CertificateVersion = certVersion;
                    // This overwrites the type set by the constructor or the factory with the type
                    // read from the stream.
                    tmpCert.CertificateType = certificateType;
                    tmpCert.HsmType = hsmType;
                    tmpCert.HsmId = hsmId;
                    tmpCert.Signature = signature;

                    // The reader sits just after the signature, where the payload begins.
                    tmpCert.ParsePayload(reader);

                    // validate the payload makes sense with the declared payload size
                    tmpCert.ValidatePayloadSize();
                }
            }

            return tmpCert;
        }

        internal static Certificate GetCertificateInstance(CertificateTypes certType, ushort version = 0)
        {
            // Several listed types deliberately throw NotImplementedException; unlisted values
            // throw FirmwareException.
            switch (certType)
            {
                case CertificateTypes.DeviceFamily:
                    return new DeviceFamilyCertificate();
                case CertificateTypes.Firmware:
                    return new FirmwareCertificate();
                case CertificateTypes.Hybrid:
                    return new HybridCertificate();
                case CertificateTypes.AirLink2CFitting:
                     // The C and S variants use the same class, and only CertificateType tells
                     // them apart.
                     return new Airlink2FittingCertificate() { CertificateType = CertificateTypes.AirLink2CFitting };
                case CertificateTypes.AirLink2SFitting:
                    return new Airlink2FittingCertificate() { CertificateType = CertificateTypes.AirLink2SFitting };
                case CertificateTypes.Tablet1Fitting:
                    return new TabletFittingCertificate() { CertificateType = CertificateTypes.Tablet1Fitting };
                case CertificateTypes.Tablet2Fitting:
                    return new TabletFittingCertificate() { CertificateType = CertificateTypes.Tablet2Fitting };
                case CertificateTypes.SecuritySettings:
                    return new SecuritySettingsCertificate();
                case CertificateTypes.AirLinkRAndDCertificate:
                    throw new NotImplementedException("AirLinkRAndDCertificates are not implemented.");
                case CertificateTypes.AirLinkFirmwareCertificate:
                    throw new NotImplementedException("AirLinkFirmareCertificates are not implemented.");
                case CertificateTypes.PricePointAndTimeCertificate:
                    return new PricePointAndTimerCertificate();
                case CertificateTypes.RftCommonPackageCertificate:
                    throw new NotImplementedException("RftCommonPackageCertificates are not implemented.");
                case CertificateTypes.RfuCommonPackageCertificate:
                    // For these types, the version selects which class to create.
                    return new RfuCertificateFactory().GetCertificate(version);
                case CertificateTypes.InProductionCertificate:
                    throw new NotImplementedException("InProductionCertificate are not implemented.");
                case CertificateTypes.InServiceRepairCertificate:
                    throw new NotImplementedException("InServiceRepairCertificate are not implemented.");
                case CertificateTypes.AccDeviceCertificate:
                    throw new NotImplementedException("AccDeviceCertificate are not implemented.");
                case CertificateTypes.DfuCertificate:
                    return new DfuCertificateFactory().GetCertificate(version);
                default:
                    throw new FirmwareException(string.Format("Unknown certificate type: {0}", certType));
            }
        }

        /// <summary>
        /// Constructs an end of stream error message for a certificate
        /// </summary>
        protected static string EndOfStreamMessage(string fieldName)
        {
            return "Failed reading the " + fieldName + " field. The firmware file is too short.";
        }

        /// <summary>
        /// Constructs an IO error message for a certificate
        /// </summary>
        protected static string IoProblemMessage(string fieldName)
        {
            return "Failed reading the " + fieldName + " field. There was an error reading the firmware file.";
        }

        /// <summary>
        /// Outputs the certificate's data to an xml node
        /// </summary>
        public virtual XElement ToXml()
        {
            // FromXml resolves this attribute with Type.GetType, which finds a bare type name only
            // in the calling assembly or mscorlib.
            var tmpElement = new XElement(XmlCertificateNodeName,
                new XAttribute("CertificateType", GetType().ToString()),
                new XElement("SignatureType", SignatureType),
                new XElement("PayloadSizeIn16BitWords", PayloadSizeIn16BitWords),
                new XElement("CertificateVersion", CertificateVersion),
                new XElement("CertificateType", CertificateType),
                new XElement("HsmType", HsmType),
                new XElement("HsmId", HsmId),
                new XElement("Signature", ArrayStringSerializer.ToString(Signature)));

            // allow the derived class to add to the XElement returned
            tmpElement.Add(PayloadToXml().Descendants());

            return tmpElement;
        }

        /// <summary>
        /// Parses an XML node into a certificate!
        /// </summary>
        public static Certificate FromXml(XElement xmlData)
        {
            var typeAttribute = xmlData.Attribute("CertificateType");
            if (typeAttribute == null)
            {
                throw new FirmwareException("The CertificateType attribute was not found. Data is corrupted.");
            }

            var certType = Type.GetType(typeAttribute.Value);
            if (certType == null)
            {
                throw new FirmwareException("The certificate type was not recognized.");
            }

            // The type needs a public parameterless constructor.
            var certificate = (Certificate)Activator.CreateInstance(certType);

            // Header values pass through the same range-checking setters used by the binary
            // parser.
            certificate.SignatureType = (SigningAlgorithms)Enum.Parse(typeof(SigningAlgorithms), GetXElementValue(xmlData, "SignatureType"));
            certificate.PayloadSizeIn16BitWords = ushort.Parse(GetXElementValue(xmlData, "PayloadSizeIn16BitWords"));
            certificate.CertificateVersion = ushort.Parse(GetXElementValue(xmlData, "CertificateVersion"));
            certificate.CertificateType = (CertificateTypes)Enum.Parse(typeof(CertificateTypes), GetXElementValue(xmlData, "CertificateType"));
            certificate.HsmType = ushort.Parse(GetXElementValue(xmlData, "HsmType"));
            certificate.HsmId = ushort.Parse(GetXElementValue(xmlData, "HsmId"));
            certificate.Signature = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "Signature"), typeof(ushort)) as ushort[];

            // The payload fields are siblings of the header elements, because ToXml flattened
            // them, so the whole certificate element is passed in.
            certificate.PayloadFromXml(xmlData);

            // validate the payload makes sense with the declared payload size
            certificate.ValidatePayloadSize();

            return certificate;
        }

        /// <summary>
        /// Extracts an XElements value. Errors out if it doesn't get one.
        /// </summary>
        protected static string GetXElementValue(XElement element, string name)
        {
            var subElement = element.Element(name);
            if (subElement == null)
            {
                throw new FirmwareException("The {0} was not found. Data is corrupted.", new object[] { name });
            }

            return subElement.Value;
        }

        /// <summary>
        /// Encodes a certificate into a byte array. 
        /// Encoding means that it can be placed into a file on a board.
        /// </summary>
        public byte[] ToBytes()
        {
            var retVal = new List<byte>();

            // For example, SignatureType 1 with 16 words gives 0x1010, the reverse of the split in
            // Parse.
            ushort signTypeAndLength = (ushort)((ushort)SignatureType << SizeOfPayload_BitOffset | PayloadSizeIn16BitWords);
            retVal.AddRange(BitConverter.GetBytes(signTypeAndLength));

            ushort versionAndCertificateType = (ushort)((CertificateVersion << Version_BitOffset) | ((ushort)CertificateType));
            retVal.AddRange(BitConverter.GetBytes(versionAndCertificateType));

            retVal.AddRange(BitConverter.GetBytes(HsmType));
            retVal.AddRange(BitConverter.GetBytes(HsmId));

            // Each signature word adds 2 bytes, so 64 words give 128 bytes.
            foreach (var sigBit in Signature)
            {
                retVal.AddRange(BitConverter.GetBytes(sigBit));
            }

            // The payload comes last, matching the read order in Parse.
            retVal.AddRange(PayloadToBytes());

            return retVal.ToArray();
        }

        private const ushort SizeOfPayload_Mask = 0x0FFF;
        private const int SizeOfPayload_BitOffset = 12;
        private const int Version_BitOffset = 12;
        private const int CertificateType_Mask = 0x0FFF;
        private const uint Signature_Mask = 0x0000000F;
        private const ushort UnsignedCert_Value = 0xFFFF;

        /// <summary>
        /// Adds a ushort to a payload
        /// </summary>
        [CLSCompliant(false)]
        protected static void AppendBytes(MemoryStream ms, ushort val)
        {
            var buff = BitConverter.GetBytes(val);
            ms.Write(buff, 0, buff.Length);
        }

        /// <summary>
        /// Adds a uint to a payload
        /// </summary>
        [CLSCompliant(false)]
        protected static void AppendBytes(MemoryStream ms, uint val)
        {
            var buff = BitConverter.GetBytes(val);
            ms.Write(buff, 0, buff.Length);
        }

        /// <summary>
        /// Validation function for data that must lie within a certain range when input to the system. 
        /// Throws an ArgumentOutOfRangeException if the value lies outside the range.
        /// </summary>
        /// <param name="value">Value to test</param>
        /// <param name="min">Minimum value allowed</param>
        /// <param name="max">Maximum value allowed</param>
        /// <param name="fieldName">Field name to display on the error</param>
        [CLSCompliant(false)]
        protected static void ValidateRange(uint value, uint min, uint max, string fieldName)
        {
            // Both bounds are inclusive.
            if (value < min || value > max)
            {
                throw new ArgumentOutOfRangeException(string.Format(
                    "{0} field cannot be outside the range ({1},{2}). Attempted to set {3}.",
                    fieldName, min, max, value));
            }
        }

        /// <summary>
        /// Determines whether the payload size is as expected
        /// </summary>
        private void ValidatePayloadSize()
        {
            // The whole payload is encoded just to measure it, so any mismatched field width shows
            // up here.
            var paylodSizeInBytes = this.PayloadToBytes().Count();
            // For example, 16 declared words must give 32 encoded bytes.
            if (this.PayloadSizeIn16BitWords * 2 != paylodSizeInBytes)
            {
                throw new FirmwareException(
                    "Certificate declares a {0} byte payload. The payload is actually {1} bytes.",
                    this.PayloadSizeIn16BitWords * 2,
                    paylodSizeInBytes);
            }
        }
    }
}
