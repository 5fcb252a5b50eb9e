using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Round-trips through a hex string of BitConverter bytes, so the byte order is the machine's
    /// native one.
    /// </summary>
    public class BleAuthenticationToken
    {
        private const int TokenBaseKeyLength = 32;

        /// <summary>
        /// Pairing index
        /// </summary>
        public int SharedIndex { get; set; }

        /// <summary>
        /// PAKI-encrypted AES base key
        /// </summary>
        public byte[] TokenBaseKey { get; set; }

        /// <summary>
        /// Public key from client side used to authenticate hybrid fittings
        /// </summary>
        public byte[] HybridIdentifier { get; set; }

        /// <summary>
        /// Version of the base key, to be included in initial attribute read
        /// </summary>
        public int AesBaseKeyVersion { get; set; }

        /// <summary>
        /// Index of the base key bag
        /// </summary>
        public int FittingKeyIndex { get; set; }

        /// <summary>
        /// 0:BTE_111_R, 1:BTE_112_R, 2:ITE_111_R, 3:ITE_112_R, 4:BTE_MT, 5:BTE_MTE, 6:ITE
        /// </summary>
        public int FittingType { get; set; }

        /// <summary>
        /// Validates if this token has the correct contents
        /// </summary>
        /// <returns>True if token is valid</returns>
        public bool IsValid => this.TokenBaseKey?.Length == TokenBaseKeyLength && this.SharedIndex >= 0;

        /// <summary>
        /// Returns null for null or empty text. A trailing odd hex digit is ignored; bad hex digits
        /// throw FormatException from byte.Parse before the try block.
        /// </summary>
        public static BleAuthenticationToken CreateFromString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            // Two hex characters per byte, e.g. "0a000000" gives bytes 0a 00 00 00, a SharedIndex
            // of 10 on little-endian machines.
            var bytes = Enumerable.Range(0, text.Length / 2).Select(i => byte.Parse(text.Substring(2 * i, 2), NumberStyles.HexNumber)).ToArray();

            try
            {
                int index = 0;
                var token = new BleAuthenticationToken
                {
                    SharedIndex = BitConverter.ToInt32(bytes, index)
                };

                index += sizeof(int);
                // Each byte array is preceded by a two-byte length; a length of zero reads back as
                // null, not an empty array.
                short length = BitConverter.ToInt16(bytes, index);
                index += sizeof(short);
                // Take does not fail on short input, so a truncated key yields fewer bytes; only
                // the later fixed-size reads throw.
                token.TokenBaseKey = length == 0 ? null : bytes.Skip(index).Take(length).ToArray();

                index += length;
                length = BitConverter.ToInt16(bytes, index);
                index += sizeof(short);
                token.HybridIdentifier = length == 0 ? null : bytes.Skip(index).Take(length).ToArray();

                index += length;
                token.AesBaseKeyVersion = BitConverter.ToInt32(bytes, index);

                index += sizeof(int);
                token.FittingKeyIndex = BitConverter.ToInt32(bytes, index);

                index += sizeof(int);
                token.FittingType = BitConverter.ToInt32(bytes, index);

                // Layout: SharedIndex(4), key length(2), key, hybrid length(2), hybrid,
                // AesBaseKeyVersion(4), FittingKeyIndex(4), FittingType(4). With a 32-byte key and
                // no hybrid identifier this is 52 bytes, 104 hex digits.
                return token;
            }
            catch (Exception ex)
            {
                // Out-of-range reads surface as ArgumentException with the original as inner
                // exception.
                throw new ArgumentException("Not a valid string representation.", nameof(text), ex);
            }
        }

        /// <summary>
        /// String representation of this token
        /// </summary>
        /// <returns>String of hexadecimal digits</returns>
        public override string ToString()
        {
            var bytes = new List<byte>();
            bytes.AddRange(BitConverter.GetBytes(this.SharedIndex));

            // Lengths are written as short, so arrays longer than 32767 bytes would not
            // round-trip. Must stay in the same field order as CreateFromString.
            var length = TokenBaseKey == null ? (short)0 : (short)TokenBaseKey.Length;
            bytes.AddRange(BitConverter.GetBytes(length));
            if (TokenBaseKey != null)
            {
                bytes.AddRange(TokenBaseKey);
            }

            length = HybridIdentifier == null ? (short)0 : (short)HybridIdentifier.Length;
            bytes.AddRange(BitConverter.GetBytes(length));
            if (HybridIdentifier != null)
            {
                bytes.AddRange(HybridIdentifier);
            }

            bytes.AddRange(BitConverter.GetBytes(AesBaseKeyVersion));
            bytes.AddRange(BitConverter.GetBytes(FittingKeyIndex));
            bytes.AddRange(BitConverter.GetBytes(FittingType));

            // Lower-case hex, two digits per byte; CreateFromString accepts either case.
            return string.Join(string.Empty, bytes.Select(d => d.ToString("x2")));
        }
    }
}
