// Stand-in for AuthenticodeExaminer, the library that reads the Authenticode signatures of a
// signed program file, not served as a package. The About page (140, AboutViewModel) takes the
// first signature timestamp of the program as its manufacturing date. It keeps only the calls
// made: it reads the certificate table of the PE file and decodes each signature with
// System.Security.Cryptography.Pkcs, taking the RFC 3161 timestamps and the signing times of the
// counter-signatures.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;

namespace AuthenticodeExaminer
{
    public class FileInspector
    {
        private const string Rfc3161TimestampOid = "1.3.6.1.4.1.311.3.3.1";
        private const string SigningTimeOid = "1.2.840.113549.1.9.5";

        private readonly string _FilePath;

        public FileInspector(string filePath)
        {
            _FilePath = filePath;
        }

        /// <summary>
        /// The signatures of the file's certificate table; none for an unsigned file.
        /// </summary>
        public IEnumerable<AuthenticodeSignature> GetSignatures()
        {
            var signatures = new List<AuthenticodeSignature>();
            foreach (var certificate in ReadCertificateTable())
            {
                var cms = new SignedCms();
                try
                {
                    cms.Decode(certificate);
                }
                catch (CryptographicException)
                {
                    continue;
                }

                foreach (var signer in cms.SignerInfos)
                {
                    signatures.Add(new AuthenticodeSignature(ReadTimestamps(signer)));
                }
            }

            return signatures;
        }

        private static IReadOnlyList<TimestampSignature> ReadTimestamps(SignerInfo signer)
        {
            var timestamps = new List<TimestampSignature>();
            foreach (var attribute in signer.UnsignedAttributes)
            {
                if (attribute.Oid.Value != Rfc3161TimestampOid)
                    continue;
                foreach (var value in attribute.Values)
                {
                    if (Rfc3161TimestampToken.TryDecode(value.RawData, out var token, out _))
                        timestamps.Add(new TimestampSignature(token.TokenInfo.Timestamp));
                }
            }

            foreach (var counterSigner in signer.CounterSignerInfos)
            {
                foreach (var attribute in counterSigner.SignedAttributes)
                {
                    if (attribute.Oid.Value != SigningTimeOid)
                        continue;
                    foreach (var value in attribute.Values)
                    {
                        timestamps.Add(new TimestampSignature(new DateTimeOffset(new Pkcs9SigningTime(value.RawData).SigningTime)));
                    }
                }
            }

            return timestamps;
        }

        /// <summary>
        /// The certificates (PKCS #7 blobs) of the PE security directory, each WIN_CERTIFICATE
        /// entry aligned on 8 bytes.
        /// </summary>
        private IEnumerable<byte[]> ReadCertificateTable()
        {
            var certificates = new List<byte[]>();
            var bytes = File.ReadAllBytes(_FilePath);
            if (bytes.Length < 0x40 || bytes[0] != 'M' || bytes[1] != 'Z')
                return certificates;

            int pe = BitConverter.ToInt32(bytes, 0x3C);
            if (pe < 0 || pe + 24 > bytes.Length || BitConverter.ToUInt32(bytes, pe) != 0x00004550)
                return certificates;

            int optionalHeader = pe + 24;
            ushort magic = BitConverter.ToUInt16(bytes, optionalHeader);
            int directories = optionalHeader + (magic == 0x20B ? 112 : 96);
            int securityEntry = directories + 4 * 8;
            if (securityEntry + 8 > bytes.Length)
                return certificates;

            int offset = BitConverter.ToInt32(bytes, securityEntry);
            int size = BitConverter.ToInt32(bytes, securityEntry + 4);
            if (offset <= 0 || size <= 0 || (long)offset + size > bytes.Length)
                return certificates;

            int end = offset + size;
            while (offset + 8 <= end)
            {
                int length = BitConverter.ToInt32(bytes, offset);
                if (length <= 8 || offset + length > end)
                    break;
                var certificate = new byte[length - 8];
                Array.Copy(bytes, offset + 8, certificate, 0, certificate.Length);
                certificates.Add(certificate);
                offset += (length + 7) & ~7;
            }

            return certificates;
        }
    }

    public class AuthenticodeSignature
    {
        public AuthenticodeSignature(IReadOnlyList<TimestampSignature> timestampSignatures)
        {
            TimestampSignatures = timestampSignatures;
        }

        public IReadOnlyList<TimestampSignature> TimestampSignatures { get; }
    }

    public class TimestampSignature
    {
        public TimestampSignature(DateTimeOffset? timestampDateTime)
        {
            TimestampDateTime = timestampDateTime;
        }

        public DateTimeOffset? TimestampDateTime { get; }
    }
}
