/*
 * Builds and checks the cryptographic messages of the RFT and RFU exchanges. It encrypts an
 * initial RFT message with RSA PKCS#1 v1.5, decrypts a fitting block key in AES counter mode and
 * checks it against its SHA-256 checksum, and verifies RSA SHA-256 signatures on packages laid out
 * as an 8-byte header, a 256-byte signature, then the data. Four RSA public keys live in static
 * fields. Each public setter overrides its built-in key for every later call in the process, and
 * setting null falls back to the built-in key. Counter mode is built from single AES block
 * encryptions of a counter that is written back to the caller, so consecutive calls continue one
 * keystream.
 */
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CyveZo.XPlatform.Helpers
{
    /// <summary>
    /// Encrypt and Decrypt, sign and verify, generate and manage the keys for the operations
    /// </summary>
    public static class EncryptDecrptHelpers
    {
        /// <summary>
        /// A 2048-bit RSA signature is 256 bytes, and in each package it sits right after the
        /// 8-byte header.
        /// </summary>
        private const UInt16 RSA2K_SIGNATURE_BYTE_SIZE = 256;
        private const UInt16 CERTIFICATE_HEADER_BYTE_SIZE = 8;
        private const UInt16 SHA2_HASH_BYTE_SIZE = 32;
        private const UInt16 AES_KEY_BYTE_SIZE = 16;
        private const UInt16 AES_COUNTER_BYTE_SIZE = 16;
        /// <summary>
        /// The encrypted fitting block key is 64 bytes: the 32-byte key followed by its 32-byte
        /// SHA-256 checksum.
        /// </summary>
        private const UInt16 JALLERIX_SESSIONKEY_ENCRYPTED_RFT_FITTING_BLOCK_KEY_BYTE_SIZE = 64;

        private readonly static byte[] Exponent = new byte[] { 1, 0, 1 };
        // placeholder: 128-byte production modulus
        private readonly static byte[] Modulus = new byte[128];
        /// <summary>
        /// Built once when the type loads; BigInteger(1, bytes) reads each array as an unsigned
        /// big-endian number.
        /// </summary>
        private static readonly RsaKeyParameters ProductionPublicKey =
           new RsaKeyParameters(false, new BigInteger(1, Modulus), new BigInteger(1, Exponent));

        /// <summary>
        /// Null means no override; the field is static, so one value is shared by every caller in
        /// the process.
        /// </summary>
        private static RsaKeyParameters CustomPublicKey = null;

        /// <summary>
        /// Write-only from outside: assigning a key redirects every later RFT initial-message
        /// encryption, and assigning null restores the built-in key.
        /// </summary>
        public static RsaKeyParameters PublicEncryptionKey
        {
            private get
            {
                //the custom public key will be used when provided otherwise fall back to production key
                return CustomPublicKey == null ? ProductionPublicKey : CustomPublicKey;
            }
            set { CustomPublicKey = value; }
        }

        private readonly static byte[] RftExponent = new byte[] { 1, 0, 1 };
        // placeholder: 256-byte production modulus
        private readonly static byte[] RftModulus = new byte[256];
        private static readonly RsaKeyParameters ProductionRftKey =
           new RsaKeyParameters(false, new BigInteger(1, RftModulus), new BigInteger(1, RftExponent));

        private static RsaKeyParameters CustomRftKey = null;

        /// <summary>
        /// Same override rule as PublicEncryptionKey; this key checks both the RFT initial and the
        /// RFT final packages.
        /// </summary>
        public static RsaKeyParameters RftSigningKey
        {
            private get
            {
                //the custom key will be used when provided otherwise fall back to production key
                return CustomRftKey == null ? ProductionRftKey : CustomRftKey;
            }
            set { CustomRftKey = value; }
        }

        private readonly static byte[] RfuExponent = new byte[] { 1, 0, 1 };
        // placeholder: 256-byte production modulus
        private readonly static byte[] RfuModulus = new byte[256];
        private static readonly RsaKeyParameters ProductionRfuKey =
           new RsaKeyParameters(false, new BigInteger(1, RfuModulus), new BigInteger(1, RfuExponent));

        private static RsaKeyParameters CustomRfuKey = null;

        /// <summary>
        /// Same override rule; this key checks RFU packages when isBle is false.
        /// </summary>
        public static RsaKeyParameters RfuSigningKey
        {
            private get
            {
                //the custom key will be used when provided otherwise fall back to production key
                return CustomRfuKey == null ? ProductionRfuKey : CustomRfuKey;
            }
            set { CustomRfuKey = value; }
        }
        private readonly static byte[] BleRfuExponent = new byte[] { 1, 0, 1 };
        // placeholder: 256-byte production modulus
        private readonly static byte[] BleRfuModulus = new byte[256];

        private static readonly RsaKeyParameters ProductionBleRfuKey =
           new RsaKeyParameters(false, new BigInteger(1, BleRfuModulus), new BigInteger(1, BleRfuExponent));

        private static RsaKeyParameters CustomBleRfuKey = null;
        /// <summary>
        /// Same override rule; this key checks RFU packages when isBle is true.
        /// </summary>
        public static RsaKeyParameters BleRfuSigningKey
        {
            private get
            {
                //the custom key will be used when provided otherwise fall back to production key
                return CustomBleRfuKey == null ? ProductionBleRfuKey : CustomBleRfuKey;
            }
            set { CustomBleRfuKey = value; }
        }

        /// <summary>
        /// This method generates the encrypted initial message sent to the hsm for RFT
        /// </summary>
        /// <param name="preFitted"></param>
        /// <param name="sharedIndex"></param>
        /// <param name="tokenBaseKey"></param>
        /// <param name="sessionKeyAndCounter"></param>
        /// <returns></returns>
        public static Byte[] GenerateRemoteFineTuningInitialEncryptedMessage(byte preFitted, byte sharedIndex, byte[] tokenBaseKey, byte[] sessionKeyAndCounter)
        {
            if (tokenBaseKey == null) { throw new ArgumentNullException(nameof(tokenBaseKey)); }
            if (tokenBaseKey.Length != 32) { throw new ArgumentException("Wrong length. Must be 32.", nameof(tokenBaseKey)); }
            if (sessionKeyAndCounter == null) { throw new ArgumentNullException(nameof(sessionKeyAndCounter)); }
            if (sessionKeyAndCounter.Length != 32) { throw new ArgumentException("Wrong length. Must be 32.", nameof(sessionKeyAndCounter)); }

            // The four leading bytes plus the two 32-byte arrays give a 68-byte plaintext.
            List<byte> preEncryptOutput = new List<byte>()
            {
                //Cmd
                1,
                //PreFittedFlag
                preFitted,
                //SharedIndex
                sharedIndex,
                //Dummy byte for alignment
                0
            };
            preEncryptOutput.AddRange(tokenBaseKey);
            preEncryptOutput.AddRange(sessionKeyAndCounter);

            // PKCS#1 v1.5 encryption accepts at most k - 11 bytes for a k-byte modulus, so the 68
            // bytes need a modulus of at least 79 bytes; the output is one block as long as the
            // modulus.
            var pkcs1Encoder = new Pkcs1Encoding(new RsaEngine());
            pkcs1Encoder.Init(true, PublicEncryptionKey);

            return pkcs1Encoder.ProcessBlock(preEncryptOutput.ToArray(), 0, preEncryptOutput.Count);
        }

        /// <summary>
        /// This method decrypts the RFT fitting block key and verifies its integrety as received from HSM
        /// </summary>
        /// <param name="encryptedKeyAndChecksum"></param>
        /// <param name="sessionKeyAndCounter"></param>
        /// <returns></returns>
        public static Byte[] DecryptAndVerifyRftFittingBlockKeyFromHsm(Byte[] encryptedKeyAndChecksum, Byte[] sessionKeyAndCounter)
        {
            Byte[] keyDecrypted = new Byte[JALLERIX_SESSIONKEY_ENCRYPTED_RFT_FITTING_BLOCK_KEY_BYTE_SIZE];

            // Counter mode decrypts by encrypting. The key is bytes 0-15 of sessionKeyAndCounter
            // and the counter is bytes 16-31. The 64 bytes take four keystream blocks, so the
            // counter is advanced by four and written back into the caller's array.
            // encryptedKeyAndChecksum must hold at least 64 bytes.
            AesEncryptData(encryptedKeyAndChecksum, 0, JALLERIX_SESSIONKEY_ENCRYPTED_RFT_FITTING_BLOCK_KEY_BYTE_SIZE, sessionKeyAndCounter, 0, ref sessionKeyAndCounter, AES_KEY_BYTE_SIZE, ref keyDecrypted, 0);

            Byte[] checksumCalculated;

            Byte[] checksumDecrypted = new Byte[SHA2_HASH_BYTE_SIZE];
            byte[] rftFittingBlockKey = new Byte[SHA2_HASH_BYTE_SIZE];

            // The first 32 decrypted bytes are the key and the next 32 are its checksum.
            Array.Copy(keyDecrypted, 0, rftFittingBlockKey, 0, rftFittingBlockKey.Length);
            Array.Copy(keyDecrypted, rftFittingBlockKey.Length, checksumDecrypted, 0, checksumDecrypted.Length);

            checksumCalculated = HashingHelper.GetByteHashValue(rftFittingBlockKey);

            // The SHA-256 of the decrypted key must equal the decrypted checksum; a wrong session
            // key or counter yields scrambled bytes that fail here, so the method throws instead
            // of returning a key.
            if (!checksumCalculated.SequenceEqual(checksumDecrypted))
            {
                throw new Exception("Data integrity problem! Key can not be trusted!");
            }

            return rftFittingBlockKey;
        }

        /// <summary>
        /// This method verifies the digital signature of the RFT initial common package
        /// </summary>
        /// <param name="rftInitialCertificate"></param>
        /// <returns></returns>
        public static bool VerifyRftInitialCommonPackageFromHsm(Byte[] rftInitialCertificate)
        {
            return VerifyCertificate(rftInitialCertificate, RftSigningKey);
        }

        /// <summary>
        /// Authenticate the digital signature of RFT final common package
        /// </summary>
        /// <param name="rftFinalCertificate"></param>
        /// <returns></returns>
        public static bool VerifyRftFinalCommonPackageFromHsm(Byte[] rftFinalCertificate)
        {
            // Same check and same key as for the initial package.
            return VerifyCertificate(rftFinalCertificate, RftSigningKey);
        }

        /// <summary>
        /// This method verifies the digital signature of the RFU common package if its verified returns the data part, if not returns a zero-filled array of the same length
        /// </summary>
        /// <param name="rfuCertificate"></param>
        /// <param name="isBle"></param>
        /// <returns></returns>
        public static byte[] GetRFUCommonPackageCertificate(byte[] rfuCertificate, bool isBle = false)
        {
            // GetCertificate runs before verification, so input shorter than the 264 bytes of
            // header and signature throws instead of returning a result.
            byte[] certificate = GetCertificate(rfuCertificate);
            var result = VerifyRFUCommonPackageCertificate(rfuCertificate, isBle);
            if (result == false)
            {
                // Both paths return the same length: a 300-byte package yields 36 bytes, here all
                // zero.
                return new byte[certificate.Length - CERTIFICATE_HEADER_BYTE_SIZE];
            }
            var certificateAfterHeaderRemoved = new byte[certificate.Length - CERTIFICATE_HEADER_BYTE_SIZE];
            // Skips the header inside header-plus-data, which leaves package bytes 264 to the end.
            Array.Copy(certificate, CERTIFICATE_HEADER_BYTE_SIZE, certificateAfterHeaderRemoved, 0, certificateAfterHeaderRemoved.Length);
            return certificateAfterHeaderRemoved;
        }

        /// <summary>
        /// This method verifies the digital signature of the RFU common package
        /// </summary>
        /// <param name="rfuCertificate"></param>
        /// <param name="isBle"></param>
        /// <returns></returns>
        public static bool VerifyRFUCommonPackageCertificate(byte[] rfuCertificate, bool isBle = false)
        {
            if (isBle)
            {
                return VerifyCertificate(rfuCertificate, BleRfuSigningKey);
            }
            return VerifyCertificate(rfuCertificate, RfuSigningKey);
        }

        /// <summary>
        /// The signed content is the header followed by the data, with the signature bytes cut out.
        /// RsaDigestSigner hashes it with SHA-256, checks a PKCS#1 v1.5 signature and returns false
        /// on a mismatch.
        /// </summary>
        private static bool VerifyCertificate(byte[] recievedCertificate, RsaKeyParameters rsaKeyParameters)
        {
            Byte[] certificateDataReceived = GetCertificate(recievedCertificate);
            Byte[] certificateSignatureReceived = GetCertificateSignature(recievedCertificate);

            RsaDigestSigner signer = new RsaDigestSigner(new Sha256Digest());
            signer.Init(false, rsaKeyParameters);
            signer.BlockUpdate(certificateDataReceived, 0, certificateDataReceived.Length);

            return signer.VerifySignature(certificateSignatureReceived);
        }

        private static Byte[] GetCertificate(Byte[] recievedCertificate)
        {
            // The package is header, signature, data. For a 300-byte package the result is 44
            // bytes: package bytes 0-7 followed by bytes 264-299.
            Byte[] recievedData = new Byte[recievedCertificate.Length - RSA2K_SIGNATURE_BYTE_SIZE];

            Array.Copy(recievedCertificate, recievedData, CERTIFICATE_HEADER_BYTE_SIZE);
            Array.Copy(recievedCertificate, CERTIFICATE_HEADER_BYTE_SIZE + RSA2K_SIGNATURE_BYTE_SIZE, recievedData, CERTIFICATE_HEADER_BYTE_SIZE, recievedCertificate.Length - RSA2K_SIGNATURE_BYTE_SIZE - CERTIFICATE_HEADER_BYTE_SIZE);

            return recievedData;
        }

        private static Byte[] GetCertificateSignature(Byte[] recievedCertificate)
        {
            Byte[] recievedSignature = new Byte[RSA2K_SIGNATURE_BYTE_SIZE];

            // The signature is package bytes 8-263.
            Array.Copy(recievedCertificate, CERTIFICATE_HEADER_BYTE_SIZE, recievedSignature, 0, RSA2K_SIGNATURE_BYTE_SIZE);

            return recievedSignature;
        }

        /// <summary>
        /// This method provides decryption functionality, which internally calls encryption methods for decryption
        /// </summary>
        /// <param name="cipherText"></param>
        /// <param name="cipherTextIndex"></param>
        /// <param name="cipherTextLength"></param>
        /// <param name="key"></param>
        /// <param name="keyIndex"></param>
        /// <param name="counter"></param>
        /// <param name="counterIndex"></param>
        /// <param name="plainText"></param>
        /// <param name="plainTextIndex"></param>
        public static void AesDecryptData(Byte[] cipherText, UInt16 cipherTextIndex, UInt16 cipherTextLength, byte[] key, UInt16 keyIndex, ref byte[] counter, UInt16 counterIndex, ref byte[] plainText, UInt16 plainTextIndex)
        {
            // XOR with the same keystream undoes itself, so this routine also decrypts. The
            // counter must start at the value used for encryption.
            AesEncryptData(cipherText, cipherTextIndex, cipherTextLength, key, keyIndex, ref counter, counterIndex, ref plainText, plainTextIndex);
        }

        /// <summary>
        /// This method encrypts the data given to it
        /// </summary>
        /// <param name="plainText"></param>
        /// <param name="plainTextIndex"></param>
        /// <param name="plainTextLength"></param>
        /// <param name="key"></param>
        /// <param name="keyIndex"></param>
        /// <param name="counter"></param>
        /// <param name="counterIndex"></param>
        /// <param name="cipherText"></param>
        /// <param name="cipherTextIndex"></param>
        public static void AesEncryptData(Byte[] plainText, UInt16 plainTextIndex, UInt16 plainTextLength, byte[] key, UInt16 keyIndex, ref byte[] counter, UInt16 counterIndex, ref byte[] cipherText, UInt16 cipherTextIndex)
        {
            byte[] stream = null;

            byte[] keyTemp = new byte[AES_KEY_BYTE_SIZE];
            // Only 16 key bytes from keyIndex are used, which makes this AES-128. Both key and
            // counter need 16 bytes available from their indexes.
            Array.Copy(key, keyIndex, keyTemp, 0, AES_KEY_BYTE_SIZE);
            byte[] counterTemp = new byte[AES_COUNTER_BYTE_SIZE];
            Array.Copy(counter, counterIndex, counterTemp, 0, AES_COUNTER_BYTE_SIZE);

            // ECB on single counter blocks gives the raw AES block function, and the loop below
            // builds counter mode from it.
            var cipher = CipherUtilities.GetCipher("AES/ECB/NoPadding");
            var keyParameter = ParameterUtilities.CreateKeyParameter("AES", keyTemp);
            cipher.Init(true, keyParameter);

            // Rounds the length up to whole 16-byte blocks. For 20 bytes, 20 & ~15 is 16, and the
            // remainder of 4 adds one more block, giving 32, or two keystream blocks. A length of
            // 32 stays 32, and 0 produces no blocks.
            int processedLength = (plainTextLength) & (~(AES_KEY_BYTE_SIZE - 1));
            if ((plainTextLength & (AES_KEY_BYTE_SIZE - 1)) > 0)
            {
                processedLength += 16;
            }
            using (var outputStream = new MemoryStream())
            {
                for (int i = 0; i < processedLength; i += AES_KEY_BYTE_SIZE)
                {
                    byte[] processedBytes = new byte[AES_KEY_BYTE_SIZE];
                    // Each keystream block is the AES encryption of the current counter, and the
                    // counter is incremented after every block.
                    processedBytes = cipher.ProcessBytes(counterTemp);
                    outputStream.Write(processedBytes, 0, AES_KEY_BYTE_SIZE);
                    IncrementCounter(ref counterTemp);
                }
                stream = outputStream.ToArray();
            }
            // Only plainTextLength bytes are XORed, so the unused tail of the last keystream block
            // is dropped. cipherText must have room for that many bytes from cipherTextIndex.
            for (int i = 0; i < plainTextLength; i++)
            {
                cipherText[cipherTextIndex + i] = (Byte)(plainText[plainTextIndex + i] ^ stream[i]);
            }
            // Writes the advanced counter back so a following call continues the keystream; after
            // 20 bytes the counter is two higher.
            Array.Copy(counterTemp, 0, counter, counterIndex, AES_COUNTER_BYTE_SIZE);
        }

        public static string GetBigIntString(byte[] byteValue)
        {
            // Sign 1 reads the bytes as an unsigned big-endian magnitude, so {0x01, 0x00} gives
            // "256".
            var bigInt = new BigInteger(1, byteValue);
            return bigInt.ToString();
        }

        private static void IncrementCounter(ref byte[] counter)
        {
            // Only the last four bytes change. They are incremented big-endian with carry, so
            // ...00 00 00 FF becomes ...00 00 01 00. When all four are FF they wrap to zero and
            // the carry reaches byte 11.
            UInt16 i = AES_COUNTER_BYTE_SIZE;
            do
            {
                i--;
                counter[i]++;
            } while ((counter[i] == 0x00) && (i > 11));

            // AesEncryptData increments a local copy and copies it back only after its loop, so
            // this exception leaves the caller's counter as it was.
            if (i == 11)
            {
                throw new Exception("AES counter overflow!");
            }

        }

        /// <summary>
        /// This method prefixes the AES key and counter with the value of one
        /// protector.
        /// </summary>
        /// <param name="keyAndCounter"></param>
        public static void PrefixAesCounter(ref Byte[] keyAndCounter)
        {
            if (keyAndCounter == null) { throw new ArgumentNullException(nameof(keyAndCounter)); }
            if (keyAndCounter.Length < 31) { throw new ArgumentException("Wrong length.", nameof(keyAndCounter)); }

            // In a 32-byte key-and-counter array, bytes 28-31 are the four counter bytes that
            // IncrementCounter changes. They are set to 01 00 00 00, and the first increment makes
            // them 01 00 00 01.
            keyAndCounter[28] = 1;
            keyAndCounter[29] = 0;
            keyAndCounter[30] = 0;
            keyAndCounter[31] = 0;
        }

        public static UInt16 Store16LE(byte[] dest, int index, UInt16 value)
        {
            if (dest == null)
            {
                throw new ArgumentNullException(nameof(dest));
            }
            if (index < 0 || index > dest.Length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            // The low byte goes first: 0x1234 at index 0 gives dest[0] = 0x34 and dest[1] = 0x12.
            // The returned 2 is the byte count, for advancing a write offset.
            dest[index] = (byte)(value & 0x00FF);
            dest[index + 1] = (byte)((value & 0xFF00) >> 8);

            return 2;
        }

        public static UInt16 Store32LE(byte[] dest, int index, UInt32 value)
        {
            if (dest == null)
            {
                throw new ArgumentNullException(nameof(dest));
            }
            if (index < 0 || index > dest.Length + 3)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            // 0x12345678 is written as 78 56 34 12 from index; the returned 4 is the byte count.
            dest[index] = (byte)(value & 0x000000FF);
            dest[index + 1] = (byte)((value & 0x0000FF00) >> 8);
            dest[index + 2] = (byte)((value & 0x00FF0000) >> 16);
            dest[index + 3] = (byte)((value & 0xFF000000) >> 24);

            return 4;
        }

        public static UInt16 Read16LE(byte[] source, int index)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (index < 0 || index > source.Length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            UInt16 value = source[index];
            // This reverses Store16LE: bytes 34 12 give 0x1234.
            value |= (UInt16)(source[index + 1] << 8);

            return value;
        }

        public static UInt32 Read32LE(byte[] source, int index)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (index < 0 || index > source.Length + 3)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            UInt32 value = source[index];
            value |= (UInt32)(source[index + 1] << 8);
            value |= (UInt32)(source[index + 2] << 16);
            // The shift is computed as an int, so a top byte of 0x80 or more gives a negative int,
            // and the unchecked cast to UInt32 keeps the intended bits: 78 56 34 12 gives
            // 0x12345678.
            value |= (UInt32)(source[index + 3] << 24);

            return value;
        }

        public static UInt16 GetVersionMSBValue(byte input)
        {
            // Returns the upper four bits, so 0x3A gives 3.
            int response = (input >> 4) & (0x0F);
            return (UInt16)response;
        }

        public static string GetStringFromBytes(byte[] data, int startPosition, int length)
        {
            string response = string.Empty;
            // Returns empty when data is null, the start is negative, or the range runs past the
            // end; otherwise it decodes the bytes as UTF-8.
            if (data != null && startPosition >= 0 && data.Length >= startPosition + length)
            {
                var stringBytes = new byte[length];
                Array.Copy(data, startPosition, stringBytes, 0, length);
                response = Encoding.UTF8.GetString(stringBytes, 0, length);
            }
            return response;
        }

        public static byte[] GetBytesFromString(string stringData, int arrayLength)
        {
            // The result is padded with the ASCII digit '0' (0x30). If the string is empty or
            // its UTF-8 bytes are longer than arrayLength, the result is all padding.
            var descriptionB = Enumerable.Repeat<byte>(0x30, arrayLength).ToArray();
            // The check uses the UTF-8 byte count, so multi-byte characters count in full. Shorter
            // input is left-aligned: "AB" with length 4 gives 41 42 30 30.
            if (!string.IsNullOrEmpty(stringData) && Encoding.UTF8.GetByteCount(stringData) <= arrayLength)
            {
                var strBytes = Encoding.UTF8.GetBytes(stringData);
                Array.Copy(strBytes, 0, descriptionB, 0, strBytes.Length);
            }
            return descriptionB;
        }
    }
}
