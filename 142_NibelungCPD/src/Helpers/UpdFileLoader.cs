/*
 * Unpacks an update package in three stages. DecryptAcp checks the framing and decrypts the
 * payload, Decompress gunzips it, and UnpackUpdateData parses the result into a version plus the
 * firmware, bootloader, security-module and certificate blobs of a Horn2UpdateData. All parsing
 * reads forward through a ByteBuffer, so fields must be read in exactly the order the data lays
 * them out. A header, version or footer mismatch throws InvalidOperationException.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Numerics;
using System.Linq;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.SMP;

namespace Nibelung.CPD.Helpers
{
    internal static class UpdFileLoader
    {
        public class UnpackedUpdate
        {
            public Version Version { get; }
            public Horn2UpdateData UpdateData { get; }

            public UnpackedUpdate(Version version, Horn2UpdateData updateData)
            {
                Version = version;
                UpdateData = updateData;
            }
        }

        public static UnpackedUpdate UnpackUpd(byte[] content)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            var unpacked = UnpackUpdateData(Decompress(DecryptAcp(content)), out var version);
            return new UnpackedUpdate(version, unpacked);
        }

        private static Horn2UpdateData UnpackUpdateData(byte[] packed, out Version version)
        {
            var bb = new ByteBuffer(packed);

            // The first two bytes are the major and minor version numbers.
            version = new Version(bb.ReadByte(), bb.ReadByte());

            // Object initializer assignments run in textual order, which here is also the read
            // order of the sections. Reordering them would hand the wrong bytes to each property.
            return new Horn2UpdateData
            {
                PicFirmware = ReadUpdateData(bb),
                NrfBootloader = ReadUpdateData(bb),
                SecurityModule = ReadUpdateData(bb),
                SecurityModuleCertificate = ReadBuffer(bb),
                NrfFirmware = ReadUpdateData(bb),
                NrfFirmwareCertificate = ReadBuffer(bb)
            };
        }

        private static byte[] ReadBuffer(ByteBuffer bb)
        {
            var length = bb.ReadInt();
            return bb.ReadBytes(length);
        }

        /// <summary>
        /// Each section is a count followed by that many records, each made of an id, a length and
        /// that many bytes.
        /// </summary>
        private static UpdateData[] ReadUpdateData(ByteBuffer bb)
        {
            var nrOfItems = bb.ReadInt();
            var raw = new UpdateData[nrOfItems];
            for (var i=0;i<nrOfItems;i++)
            {
                var id = bb.ReadInt();
                var length = bb.ReadInt();
                var contents = bb.ReadBytes(length);
                raw[i] = new UpdateData(contents, id);
            }

            return raw;
        }

        private static byte[] DecryptAcp(byte[] encrypted)
        {
            var bb = new ByteBuffer(encrypted);

            // Expected layout is a ushort header, a version byte, two ignored bytes, a key length
            // and RSA-encrypted key, a 16-byte IV, a data length and data, then a ushort footer.
            var header = bb.ReadUshort();
            if (header != ImageHeader)
            {
                throw new InvalidOperationException("Header mismatch");
            }
            var version = bb.ReadByte();
            if (version != ImageVersion)
            {
                throw new InvalidOperationException("Version mismatch");
            }
            _ = bb.ReadByte();
            _ = bb.ReadByte();
            var cryptoLength = bb.ReadInt();

            var cryptoKey = RsaDecrypt(bb.ReadBytes(cryptoLength));
            var iv = bb.ReadBytes(16);

            var dataLength = bb.ReadInt();

            var data = bb.ReadBytes(dataLength);
            var footer = bb.ReadUshort();
            if (footer != ImageFooter)
            {
                throw new InvalidOperationException("Footer mismatch");
            }

            // The footer is checked before decryption, so a package whose framing does not line up
            // fails before AES runs.
            return AesTools.DecryptBigBuffer(data, cryptoKey, iv);
        }

        private static byte[] RsaDecrypt(byte[] content)
        {
            // The BigInteger constructor reads bytes as little-endian two's complement, and
            // ToByteArray also returns little-endian. The result is trimmed of its last five bytes
            // and reversed into big-endian order.
            var input = new BigInteger(content);
            var decrypted = BigInteger.ModPow(input, Exp, Mod);
            var ba = decrypted.ToByteArray();
            return ba.Take(ba.Length -5).Reverse().ToArray();
        }

        private static readonly BigInteger Exp = new BigInteger(65537);
        // Placeholder: insert the RSA modulus bytes here.
        private static readonly BigInteger Mod = new BigInteger(new byte[] { 0x00 });

        private const ushort ImageHeader = 0x5055;
        private const ushort ImageFooter = 0x5550;
        private const byte ImageVersion = 1;

        private const int CompressionBufferSize = 64 * 1024;
        private static byte[] Decompress(byte[] content)
        {
            using (var inputStream = new MemoryStream(content))
            {
                using (var ms = new MemoryStream())
                {
                    // GZipStream is opened with leaveOpen set to true. The input stream is still
                    // disposed by the outer using block.
                    using (var stream = new BufferedStream(new GZipStream(inputStream, CompressionMode.Decompress, true), CompressionBufferSize))
                    {
                        stream.CopyTo(ms);
                    }

                    return ms.ToArray();
                }
            }
        }
    }
}
