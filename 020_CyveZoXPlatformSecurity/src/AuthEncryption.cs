/*
 * Encrypts and decrypts messages with AES-128 in counter mode, with no integrity check.
 * EncryptDecrypt encrypts successive counter blocks and XORs the resulting keystream over the
 * data, so the same routine serves both directions. Encrypt uses the encryption key and counter,
 * and Decrypt uses the separate decryption pair. The counter arrays are the caller's own arrays
 * and are advanced in place on every call. Each message therefore continues the keystream where
 * the previous one stopped, and the peer's counter must advance in step. Dispose zeroes the
 * caller's key and counter arrays.
 */
using System;
using System.IO;
using CyveZo.XPlatform.Logging;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace CyveZo.XPlatform.Security
{
    internal class AuthEncryption : IMessageEncryption
    {
        private readonly byte[] _encryptionKey;
        /// <summary>
        /// Held by reference, not copied, so EncryptDecrypt's in-place increments persist between
        /// messages and are visible to whoever supplied the array.
        /// </summary>
        private readonly byte[] _encryptionCounter;
        private readonly byte[] _decryptionKey;
        private readonly byte[] _decryptionCounter;
        private readonly ILogger _logger;
        /// <summary>
        /// AES block size in bytes, and also the required length of every key and counter, so keys
        /// are AES-128.
        /// </summary>
        private const int ByteBlockSize = 16;

        public AuthEncryption(byte[] encryptionKey, byte[] encryptionCounter, byte[] decryptionKey, byte[] decryptionCounter, ILogger logger = null)
        {
            _encryptionKey = encryptionKey ?? throw new ArgumentNullException(nameof(encryptionKey));
            _encryptionCounter = encryptionCounter ?? throw new ArgumentNullException(nameof(encryptionCounter));
            _decryptionKey = decryptionKey ?? throw new ArgumentNullException(nameof(decryptionKey));
            _decryptionCounter = decryptionCounter ?? throw new ArgumentNullException(nameof(decryptionCounter));

            if (encryptionKey.Length != ByteBlockSize)
            {
                throw new ArgumentException($"{nameof(encryptionKey)} must be {ByteBlockSize} bytes", nameof(encryptionKey));
            }

            if (encryptionCounter.Length != ByteBlockSize)
            {
                throw new ArgumentException($"{nameof(encryptionCounter)} must be {ByteBlockSize} bytes", nameof(encryptionCounter));
            }

            if (decryptionKey.Length != ByteBlockSize)
            {
                throw new ArgumentException($"{nameof(decryptionKey)} must be {ByteBlockSize} bytes", nameof(decryptionKey));
            }

            if (decryptionCounter.Length != ByteBlockSize)
            {
                throw new ArgumentException($"{nameof(decryptionCounter)} must be {ByteBlockSize} bytes", nameof(decryptionCounter));
            }

            _logger = logger;
        }

        public byte[] Encrypt(byte[] plainText)
        {
            if (plainText == null)
            {
                throw new ArgumentNullException(nameof(plainText));
            }

            _logger?.Debug("Encrypting...");

            if (_logger?.IsDebugEnabled ?? false)
            {
                _logger.Debug($"Plaintext: {plainText.ToHexString()}, counter: {_encryptionCounter.ToHexString()}.");
            }

            // Advances _encryptionCounter by one per started 16-byte block, so the log below
            // already shows the counter the next message will start from.
            var cipherText = EncryptDecrypt(plainText, _encryptionKey, _encryptionCounter);

            if (_logger?.IsDebugEnabled ?? false)
            {
                _logger.Debug($"Ciphertext: {cipherText.ToHexString()}, counter: {_encryptionCounter.ToHexString()}.");
            }

            return cipherText;
        }

        public byte[] Decrypt(byte[] cipherText)
        {
            if (cipherText == null)
            {
                throw new ArgumentNullException(nameof(cipherText));
            }

            _logger?.Debug("Decrypting...");

            if (_logger?.IsDebugEnabled ?? false)
            {
                _logger.Debug($"Ciphertext: {cipherText.ToHexString()}, counter: {_encryptionCounter.ToHexString()}.");
            }

            // The decryption key and counter are independent of the encryption pair, so each
            // direction keeps its own keystream position.
            var plainText = EncryptDecrypt(cipherText, _decryptionKey, _decryptionCounter);

            if (_logger?.IsDebugEnabled ?? false)
            {
                _logger.Debug($"Ciphertext: {plainText.ToHexString()}, counter: {_encryptionCounter.ToHexString()}.");
            }

            return plainText;
        }

        /// <summary>
        /// For a 20-byte input the loop runs twice (remaining 20, then 4, then -12) and produces 32
        /// keystream bytes from counter values c and c+1, leaving the counter at c+2. Xor then
        /// keeps only the first 20 bytes. An empty input runs no blocks, leaves the counter
        /// unchanged and returns an empty array.
        /// </summary>
        internal static byte[] EncryptDecrypt(byte[] data, byte[] key, byte[] counter)
        {
            byte[] output;
            var engine = new AesEngine();
            // Initialised for forward encryption even when decrypting, because counter mode only
            // ever encrypts counter blocks.
            engine.Init(true, new KeyParameter(key));

            using (var dataStream = new MemoryStream())
            {
                var remainingByteCount = data.Length;
                var outputBytes = new byte[ByteBlockSize];
                while (remainingByteCount > 0)
                {
#pragma warning disable IDE0059 // Unnecessary assignment of a value
                    remainingByteCount -= ByteBlockSize;
#pragma warning restore IDE0059 // Unnecessary assignment of a value
                    engine.ProcessBlock(counter, 0, outputBytes, 0);
                    dataStream.Write(outputBytes, 0, outputBytes.Length);
                    // Throws InvalidOperationException once the counter's last four bytes wrap
                    // around.
                    SecurityHelpers.IncrementCounter(counter);
                }

                output = dataStream.ToArray();
            }

            return SecurityHelpers.Xor(data, output);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // These are the very arrays passed to the constructor, so the caller's arrays are
                // zeroed too.
                Array.Clear(_encryptionKey, 0, _encryptionKey.Length);
                Array.Clear(_encryptionCounter, 0, _encryptionCounter.Length);
                Array.Clear(_decryptionKey, 0, _decryptionKey.Length);
                Array.Clear(_decryptionCounter, 0, _decryptionCounter.Length);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
