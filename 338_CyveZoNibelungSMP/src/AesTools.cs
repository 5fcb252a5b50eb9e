using System;
using System.Security.Cryptography;

namespace CyveZo.Nibelung.SMP
{
    /// <summary>
    /// AES-128 on single blocks, the security function e of the Bluetooth specification.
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
    }
}
