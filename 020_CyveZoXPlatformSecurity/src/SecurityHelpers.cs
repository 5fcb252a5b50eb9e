/*
 * Shared byte-level helpers for the AES counter-mode and MIC code: zero padding, XOR, counter
 * increment, single-block AES encryption and hex formatting for logs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace CyveZo.XPlatform.Security
{
    internal static class SecurityHelpers
    {
        private const int ByteBlockSize = 16;
        /// <summary>
        /// Copies pld into a zeroed array of byteBlockSize bytes; pld must not be longer than that.
        /// </summary>
        public static byte[] ZeroPadByteBlock(byte[] pld, int byteBlockSize)
        {
            var outputArray = new byte[byteBlockSize];
            Buffer.BlockCopy(pld, 0, outputArray, 0, pld.Length);
            return outputArray;
        }

        /// <summary>
        /// The result has array1's length; array2 must be at least as long, and any extra bytes in
        /// it are ignored.
        /// </summary>
        public static byte[] Xor(byte[] array1, byte[] array2)
        {
            var b = new byte[array1.Length];
            for (var i = 0; i < array1.Length; i++)
            {
                b[i] = (byte) (array1[i] ^ array2[i]);
            }

            return b;
        }

        /// <summary>
        /// Performs a big-endian increment of only the last four bytes, so 00 00 00 FF becomes 00
        /// 00 01 00. When all four are FF, they wrap to zero, byte 11 is incremented and
        /// InvalidOperationException is thrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void IncrementCounter(byte[] counter)
        {
            var i = ByteBlockSize;
            do
            {
                i--;
                counter[i]++;
            } while (counter[i] == 0 && i > 11);

            if (i == 11)
            {
                throw new InvalidOperationException("AES counter overflow!");
            }
        }

        /// <summary>
        /// AES-encrypts exactly one 16-byte block taken from the start of plainText under key,
        /// returning 16 bytes.
        /// </summary>
        public static byte[] Encrypt16(byte[] plainText, byte[] key)
        {
            var engine = new AesEngine();
            engine.Init(true, new KeyParameter(key));

            using (var ms = new MemoryStream())
            {
                var data = new byte[ByteBlockSize];
                engine.ProcessBlock(plainText, 0, data, 0);
                ms.Write(data, 0, data.Length);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Formats bytes as bracketed, comma-separated uppercase hex; for example, 0x0A and 0xFF
        /// give [0A, FF], and an empty collection gives [].
        /// </summary>
        public static string ToHexString(this IReadOnlyCollection<byte> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            return "[" + string.Join(", ", data.Select(b => b.ToString("X2"))) + "]";
        }
    }
}
