/*
 * Encrypts and decrypts messages with AES-128 counter mode plus a four-byte message integrity
 * code. On encryption, a CBC-MAC is computed over the plaintext with the current counter c and
 * masked into a MIC with the keystream of c. The data is then encrypted starting from c+1, and the
 * MIC is appended after the ciphertext. Decryption reverses these steps, recomputes the MAC over
 * the recovered plaintext and throws MicValidationException on a mismatch. The caller's counter
 * arrays are advanced in place, so sender and receiver counters must stay in step message by
 * message.
 */
using System;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using CyveZo.XPlatform.Logging;

namespace CyveZo.XPlatform.Security
{
    internal class AuthEncryptionUsingMic : IMessageEncryption
    {
        /// <summary>
        /// Recomputes the MAC over the decrypted plaintext using tempCounter and compares it byte
        /// by byte with the unmasked MAC. tempCounter must be the counter value from before the MIC
        /// was unmasked.
        /// </summary>
        internal static void VerifyMac(byte[] key, byte[] plainText, byte[] tempCounter, byte[] mac, ILogger logger = null)
        {
            logger?.Debug("Verifying mac...");
            var micCalculation = new MicCalculation();
            var expectedMac = micCalculation.CalculateMac(plainText, key, tempCounter, logger);

            if (logger?.IsDebugEnabled ?? false)
            {
                logger.Debug($"Actual mac: {mac.ToHexString()}. Expected mac: {expectedMac.ToHexString()}.");
            }

            if (!mac.SequenceEqual(expectedMac))
            {
                throw new MicValidationException("Validation of MIC failed!");
            }
        }

        private readonly byte[] _encryptionKey;
        private readonly byte[] _encryptionCounter;
        private readonly byte[] _decryptionKey;
        private readonly byte[] _decryptionCounter;
        private readonly ILogger _logger;

        public AuthEncryptionUsingMic(byte[] encryptionKey, byte[] encryptionCounter, byte[] decryptionKey, byte[] decryptionCounter, ILogger logger = null)
        {
            _encryptionKey = encryptionKey ?? throw new ArgumentNullException(nameof(encryptionKey));
            _encryptionCounter = encryptionCounter ?? throw new ArgumentNullException(nameof(encryptionCounter));
            _decryptionKey = decryptionKey ?? throw new ArgumentNullException(nameof(decryptionKey));
            _decryptionCounter = decryptionCounter ?? throw new ArgumentNullException(nameof(decryptionCounter));

            if (encryptionKey.Length != 16)
            {
                throw new ArgumentException("encryptionKey must be 16 bytes", nameof(encryptionKey));
            }

            if (encryptionCounter.Length != 16)
            {
                throw new ArgumentException("encryptionCounter must be 16 bytes", nameof(encryptionCounter));
            }

            if (decryptionKey.Length != 16)
            {
                throw new ArgumentException("decryptionKey must be 16 bytes", nameof(decryptionKey));
            }

            if (decryptionCounter.Length != 16)
            {
                throw new ArgumentException("decryptionCounter must be 16 bytes", nameof(decryptionCounter));
            }

            _logger = logger;
        }

        public byte[] Encrypt(byte[] plainText)
        {
            if (plainText == null)
            {
                throw new ArgumentNullException(nameof(plainText));
            }

            // An empty message comes back as a fresh empty array, with no MIC and no counter
            // change; Decrypt mirrors this.
            if (plainText.Length == 0)
            {
                return plainText.ToArray();
            }

            _logger?.Debug("Encrypting...");

            if (_logger?.IsDebugEnabled ?? false)
            {
                _logger.Debug($"Plaintext: {plainText.ToHexString()}. Encryption counter: {_encryptionCounter.ToHexString()}.");
            }

            var micCalculation = new MicCalculation();
            // CalculateMac only reads the counter, so the MAC is built with the current value c.
            var mac = micCalculation.CalculateMac(plainText, _encryptionKey, _encryptionCounter, _logger);
            // Masks the MAC with the first four bytes of AES(key, c) and advances the counter to
            // c+1. This must run before EncryptDecrypt so that the data keystream starts at c+1
            // and does not reuse block c.
            var mic = MicCalculation.TransformMacToMic(_encryptionKey, _encryptionCounter, mac, _logger);
            var cipherText = EncryptDecrypt(plainText, _encryptionKey, _encryptionCounter);

            if (_logger?.IsDebugEnabled ?? false)
            {
                _logger.Debug($"Cipher text with mic: {cipherText.Concat(mic).ToArray().ToHexString()}. Encryption counter: {_encryptionCounter.ToHexString()}.");
            }

            // The output is the ciphertext, the same length as the plaintext, followed by the four
            // MIC bytes. For example, 20 bytes in gives 24 bytes out and moves the counter from c
            // to c+3.
            return cipherText.Concat(mic).ToArray();
        }

        public byte[] Decrypt(byte[] cipherText)
        {
            if (cipherText == null)
            {
                throw new ArgumentNullException(nameof(cipherText));
            }

            if (cipherText.Length == 0)
            {
                return cipherText.ToArray();
            }

            // Any non-empty input must hold the four trailing MIC bytes plus at least one data
            // byte.
            if (cipherText.Length < 5)
            {
                throw new MicValidationException("cipherText must contain 4 mic bytes plus data!");
            }

            _logger?.Debug("Decrypting...");

            if (_logger?.IsDebugEnabled ?? false)
            {
                _logger.Debug($"Ciphertext with mic: {cipherText.ToHexString()}. \nDecryption counter: {_decryptionCounter.ToHexString()}.");
            }

            var arrayLength = cipherText.Length;

            var cipherTextWithoutMic = cipherText.Take(arrayLength - 4).ToArray();
            // Copy of the counter taken before TransformMicToMac advances it, because VerifyMac
            // needs the original value c that the sender's CalculateMac used.
            var counter = _decryptionCounter.ToArray();

            var mic = cipherText.Skip(arrayLength - 4).ToArray();
            // XORing with the same AES(key, c) bytes removes the mask, recovers the MAC and
            // advances the counter to c+1.
            var mac = MicCalculation.TransformMicToMac(_decryptionKey, _decryptionCounter, mic, _logger);

            var plainText = EncryptDecrypt(cipherTextWithoutMic, _decryptionKey, _decryptionCounter);

            if (_logger?.IsDebugEnabled ?? false)
            {
                _logger.Debug($"Plain text: {plainText.ToHexString()}. \nDecryption counter: {_decryptionCounter.ToHexString()}.");
            }

            // Runs after decryption, so when the check fails the counter has already moved past
            // this message and the exception replaces the plaintext.
            VerifyMac(_decryptionKey, plainText, counter, mac, _logger);

            return plainText;
        }

        /// <summary>
        /// One keystream block per started 16 bytes of data, advancing the counter in place; the
        /// result has the same length as data.
        /// </summary>
        private static byte[] EncryptDecrypt(byte[] data, byte[] key, byte[] counter)
        {
            byte[] output;
            var engine = new AesEngine();
            engine.Init(true, new KeyParameter(key));

            using (var dataStream = new MemoryStream())
            {
                var length = data.Length;
                var outputBytes = new byte[16];
                for (var i = 0; i < length; i += 16)
                {
                    engine.ProcessBlock(counter, 0, outputBytes, 0);
                    dataStream.Write(outputBytes, 0, outputBytes.Length);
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
                // Zeroes the caller's own key and counter arrays, which the instance holds by
                // reference.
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
