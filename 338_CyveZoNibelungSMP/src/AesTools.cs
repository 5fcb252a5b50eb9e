using System;
using System.Security.Cryptography;

namespace CyveZo.Nibelung.SMP
{
    /// <summary>
    /// AES-128 on single blocks, the security function e of the Bluetooth specification, and AES
    /// in counter mode on whole buffers.
    /// </summary>
    internal static class AesTools
    {
        /// <summary>
        /// Encrypts one 16-byte block with a 16-byte key (ECB, no padding).
        /// </summary>
        public static byte[] Encrypt(byte[] plaintextData, byte[] key)
        {
            if (plaintextData == null) throw new ArgumentNullException(nameof(plaintextData));
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (plaintextData.Length != 16) throw new ArgumentException("Expected a 16 byte block", nameof(plaintextData));
            if (key.Length != 16) throw new ArgumentException("Expected a 16 byte key", nameof(key));

            using (var aes = Aes.Create())
            {
                aes.Key = key;
                return aes.EncryptEcb(plaintextData, PaddingMode.None);
            }
        }

        /// <summary>
        /// Encrypts a buffer of any length in counter mode: each 16-byte block is XORed with the
        /// key's encryption of the counter, which starts at counter and counts up by one per block.
        /// </summary>
        public static byte[] EncryptBigBuffer(byte[] data, byte[] key, byte[] counter)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (counter == null) throw new ArgumentNullException(nameof(counter));
            if (counter.Length != 16) throw new ArgumentException("Expected a 16 byte counter", nameof(counter));

            var result = new byte[data.Length];
            var block = (byte[])counter.Clone();
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                for (var offset = 0; offset < data.Length; offset += 16)
                {
                    var keyStream = aes.EncryptEcb(block, PaddingMode.None);
                    for (var i = 0; i < 16 && offset + i < data.Length; i++)
                    {
                        result[offset + i] = (byte)(data[offset + i] ^ keyStream[i]);
                    }

                    for (var i = 15; i >= 0 && ++block[i] == 0; i--)
                    {
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Counter mode decrypts with the same steps as it encrypts.
        /// </summary>
        public static byte[] DecryptBigBuffer(byte[] data, byte[] key, byte[] counter)
        {
            return EncryptBigBuffer(data, key, counter);
        }
    }
}
