/*
 * Builds and masks the four-byte integrity code used by AuthEncryptionUsingMic. CalculateMac runs
 * an AES CBC-MAC over the data, starting from a header block B0 derived from the counter and the
 * data length, and keeps the first four bytes of the result. TransformMacToMic and
 * TransformMicToMac perform the same operation: an XOR with the first four bytes of the encrypted
 * counter block. Applying either one therefore undoes the other, provided both start from the same
 * counter value, and both advance the counter array they are given.
 */
using System;
using System.Linq;
using CyveZo.XPlatform.Logging;

namespace CyveZo.XPlatform.Security
{
    internal class MicCalculation
    {
        private const int ByteBlockSize = 16;
        /// <summary>
        /// A fixed nine bytes placed in B0 between the counter bytes and the length bytes.
        /// </summary>
        private static readonly byte[] Iv = { 65, 112, 112, 76, 97, 121, 101, 114, 45 };
        private static readonly byte[] Flag = { 9 };
        public static byte[] TransformMacToMic(byte[] encryptionKey, byte[] packetCounter, byte[] mac, ILogger logger)
        {
            var mic =  EncryptAndXor(encryptionKey, packetCounter, mac, logger);

            if (logger?.IsDebugEnabled ?? false)
            {
                logger.Debug($"Encrypt and XOR mac {mac.ToHexString()} into mic: {mic.ToHexString()}.");
            }

            return mic;
        }

        public static byte[] TransformMicToMac(byte[] decryptionKey, byte[] packetCounter, byte[] mic, ILogger logger)
        {
            var mac = EncryptAndXor(decryptionKey, packetCounter, mic, logger);

            if (logger?.IsDebugEnabled ?? false)
            {
                logger.Debug($"Encrypt and XOR mic {mic.ToHexString()} into mac: {mac.ToHexString()}.");
            }

            return mac;
        }

        private static byte[] EncryptAndXor(byte[] encryptionKey, byte[] packetCounter, byte[] data, ILogger logger)
        {
            // Copy taken before the increment, so the block that gets encrypted is the counter
            // value on entry.
            var plainTextBlockA0 = packetCounter.ToArray();

            if (logger?.IsDebugEnabled ?? false)
            {
                logger.Debug($"Plaintext block A0: {plainTextBlockA0.ToHexString()}");
            }

            SecurityHelpers.IncrementCounter(packetCounter);
                
            var encryptedBlockA0 = SecurityHelpers.Encrypt16(plainTextBlockA0, encryptionKey);
            // Only four keystream bytes are used, so data must be four bytes long, which is the
            // MAC and MIC size.
            return SecurityHelpers.Xor(data, encryptedBlockA0.Take(4).ToArray());
        }

        public byte[] CalculateMac(byte[] data, byte[] key, byte[] counter, ILogger logger)
        {
            var blockB0 = CalculateB0(counter, data, logger);

            if (logger?.IsDebugEnabled ?? false)
            {
                logger.Debug($"Plaintext B0: {blockB0.ToHexString()}");
            }

            var keyClone = key.ToArray();

            var cipherText = SecurityHelpers.Encrypt16(blockB0, keyClone);

            // Each 16-byte chunk, with the last one zero-padded, is XORed into the running value
            // and then encrypted. For example, 20 bytes give B0 plus two chunks, three AES calls
            // in all. Empty data leaves just the encrypted B0.
            for (var i = 0; i < data.Length; i += ByteBlockSize)
            {
                var plainText = data.Skip(i).Take(ByteBlockSize).ToArray();
                if (plainText.Length < ByteBlockSize)
                {
                    plainText = SecurityHelpers.ZeroPadByteBlock(plainText, ByteBlockSize);
                }

                cipherText = SecurityHelpers.Xor(plainText, cipherText);
                cipherText = SecurityHelpers.Encrypt16(cipherText, keyClone);
            }

            var mac = cipherText.Take(4).ToArray();
            if (logger?.IsDebugEnabled ?? false)
            {
                logger.Debug($"Calculated mac: {mac.ToHexString()}");
            }

            return mac;
        }

        private byte[] CalculateB0(byte[] packetCounter, byte[] pld, ILogger logger)
        {
            // B0 is 16 bytes: Flag (1), the counter's last four bytes (4), Iv (9) and the length
            // (2).
            var array = packetCounter.Skip(packetCounter.Length - 4).Concat(Iv).ToArray();
            // The length is truncated to 16 bits and reversed to big-endian on a little-endian
            // host; for example, 20 becomes bytes 00 14.
            var bytes = BitConverter.GetBytes((short)pld.Length);
            Array.Reverse(bytes);
            var output = Flag.Concat(array).Concat(bytes).ToArray();
            if (logger?.IsDebugEnabled ?? false)
            {
                logger.Debug($"B0: {output.ToHexString()}.");
            }

            return output;
        }
    }
}
