/*
 * Bundles the byte-level cryptographic helpers used for pairing: resolving a private address
 * against a key, computing confirm and short-term key values from AES block encryption, masking a
 * key to a negotiated size, drawing random bytes, and deriving keys and numeric check values with
 * AES-CMAC. Ah, C1 and S1 take arrays least significant byte first, reverse them before calling E
 * and reverse the result back, while F4, F5, F6 and G2 use their inputs as given, most significant
 * byte first. TryResolveIdentity builds on Ah, F5 chains AesCmac three times, and G2 reduces an
 * AesCmac result through CreatePositiveBigInteger and LeastSignificantByteArrayNormaliser. All
 * methods are static and share no state beyond the Logger and the HiddenSecret placeholder.
 */
using System;
using System.Linq;
using CyveZo.Nibelung.Core;
using Nibelung.Domain;
using System.Numerics;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Engines;
using NLog;
using System.Security.Cryptography;

namespace CyveZo.Nibelung.SMP
{
    internal static class CryptoToolbox
    {
        /// <summary>
        /// Written to the logs in place of the irk and k arguments, so key bytes are not formatted
        /// into log output by Ah, C1 or TryResolveIdentity.
        /// </summary>
        private const string HiddenSecret = "<hidden>";

        /// <summary>
        /// Returns true when the address's hash part equals Ah(irk, prand) recomputed from the
        /// address's own prand part; a null or wrongly sized argument, or a public or static random
        /// address, throws instead of returning false.
        /// </summary>
        public static bool TryResolveIdentity(Address address, byte[] irk)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }
            if( address.IsPublicOrStaticRandomAddress )
            {
                throw new ArgumentException("Expected a private address");
            }
            if( irk == null )
            {
                throw new ArgumentNullException("irk");
            }
            if( irk.Length != 16 )
            {
                throw new ArgumentException("Must be 128 bits/16 bytes","irk");
            }
            // Reversed so that, taking ToByteArray's order as given, the first three bytes are
            // treated as the hash and the next three as prand, both in the byte order Ah accepts
            // and returns.
            var addressData = address.ToByteArray().Reverse().ToArray();
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("TryResolveIdentity({0}, {1})", addressData.DebugBufferToString(), HiddenSecret);
            }
            var hash = addressData.Take(3).ToArray();
            var prand = addressData.Skip(3).Take(3).ToArray();
            var localHash = Ah(irk, prand);
            // SequenceEqual compares all three bytes; Ah returns its hash in the same order it
            // accepted prand, so no further reversal is needed here.
            var result = hash.SequenceEqual(localHash);
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace("prand: {0}, hash: {1}, localHash: {2}, Match: {3}", prand.DebugBufferToString(), hash.DebugBufferToString(), localHash.DebugBufferToString(), result);
            }
            return result;
        }

        /// <summary>
        /// Takes a 16-byte irk and a 3-byte prand, least significant byte first, and returns a
        /// 3-byte hash in that same order: both inputs are reversed, prand becomes the last three
        /// bytes of an otherwise zero 16-byte block, the block is encrypted under irk, and the last
        /// three ciphertext bytes are reversed back.
        /// </summary>
        public static byte[] Ah(byte[] irk, byte[] prand)
        {
            ValidateAhParameters(irk, prand);
            // Reassigning the parameters to reversed copies leaves the caller's arrays untouched.
            irk = irk.Reverse().ToArray();
            prand = prand.Reverse().ToArray();
            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                ApiLoggingHelpers.LogApiCall(Logger, "Ah():\r\n\tirk         : {0}\r\n\tprand       : {1}\r\n",
                    HiddenSecret, prand.DebugBufferToString());
            }

            var r = new byte[16];
            // Prand has to be present in the LSBs of the plaintext (see 7.1.1.4)
            Array.Copy(prand, 0, r, 13, prand.Length);
            // For prand given as [a, b, c], r ends with [c, b, a]; if the ciphertext ends with [x,
            // y, z], the result is [z, y, x].
            var result = E(irk, r).Skip(13).Take(3).Reverse().ToArray();

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Result: {0}", result.DebugBufferToString());
            }
            return result;
        }

        /// <summary>
        /// Derives the random-address flags from the address types; random identity addresses count
        /// as random.
        /// </summary>
        public static byte[] C1(byte[] k, byte[] r, byte[] pres, byte[] preq, Address initiatingAddress, Address respondingAddress)
        {
            // Only the four buffers are checked here; the 6-byte address arrays are checked by the
            // other overload.
            ValidateC1Parameters(k, r, pres, preq);
            var iatRandom = initiatingAddress.AddressType == AddressType.RandomDeviceAddress || initiatingAddress.AddressType == AddressType.RandomIdentityAddress;
            var ratRandom = respondingAddress.AddressType == AddressType.RandomDeviceAddress || respondingAddress.AddressType == AddressType.RandomIdentityAddress;
            // Address bytes go over exactly as ToByteArray returns them, because the other
            // overload copies ia and ra without reversing them.
            return C1(k, r, pres, preq, iatRandom, initiatingAddress.ToByteArray(), ratRandom, respondingAddress.ToByteArray());
        }
        /// <summary>
        /// Computes E(k, E(k, r XOR p1) XOR p2) over 16-byte blocks, where p1 packs pres, preq and
        /// the two random-address flags and p2 packs ia and ra after four zero bytes; k, r, pres
        /// and preq are reversed on entry and the result is reversed on exit, but ia and ra are
        /// used in the order given.
        /// </summary>
        public static byte[] C1(byte[] k, byte[] r, byte[] pres, byte[] preq, bool iatRandom, byte[] ia, bool ratRandom, byte[] ra)
        {
            // k and r must be 16 bytes, pres and preq 7, ia and ra 6; any null or wrong size
            // throws before any work is done.
            ValidateC1Parameters(k, r, pres, preq, ia, ra);
            k = k.Reverse().ToArray();
            r = r.Reverse().ToArray();
            pres = pres.Reverse().ToArray();
            preq = preq.Reverse().ToArray();
            var iatRandomByte = iatRandom ? (byte)0x01 : (byte)0x00;
            var ratRandomByte = ratRandom ? (byte)0x01 : (byte)0x00;

            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                ApiLoggingHelpers.LogApiCall(Logger, "C1():\r\n\tk         : {0}\r\n\tr         : {1}\r\n\tpres      : {2}\r\n\tpreq      : {3}\r\n\tiatRandom : {4}\r\n\tia        : {5}\r\n\tratRandom : {6}\r\n\tra        : {7}\r\n",
                    HiddenSecret, r.DebugBufferToString(), pres.DebugBufferToString(), preq.DebugBufferToString(), iatRandom ? "1" : "0", ia.DebugBufferToString(), ratRandom ? "1" : "0", ra.DebugBufferToString());
            }

            // Layout after reversal: pres in bytes 0-6, preq in 7-13, the responding flag in byte
            // 14 and the initiating flag in byte 15, so the flags occupy the least significant end
            // of the big-endian block.
            var p1Array = new byte[16];
            p1Array[15] = iatRandomByte;
            p1Array[14] = ratRandomByte;
            Array.Copy(preq, 0, p1Array, 7, 7);
            Array.Copy(pres, 0, p1Array, 0, 7);
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("p1Array = {0} ({1})", p1Array.DebugBufferToString(), p1Array.Length);
            }

            // Bytes 0-3 stay zero, ia fills bytes 4-9 and ra fills bytes 10-15, so ra sits at the
            // least significant end.
            var p2Array = new byte[16];
            Array.Copy(ia, 0, p2Array, 4, 6);
            Array.Copy(ra, 0, p2Array, 10, 6);
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("p2Array = {0} ({1})", p2Array.DebugBufferToString(), p2Array.Length);
            }

            var input1 = new byte[16];
            // r here is already a reversed copy, so the XOR into a new array leaves the caller's
            // buffer unchanged.
            for (int i = 0; i < 16; i++)
            {
                input1[i] = (byte)(r[i] ^ p1Array[i]);
            }
            var encR = E(k, input1);
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("E(k, r ^ p1) = {0}", encR.DebugBufferToString());
            }
            // p2 is XORed into the first ciphertext in place before the second encryption under
            // the same key.
            for (int i = 0; i < 16; i++)
            {
                encR[i] ^= p2Array[i];
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("E(k, r ^ p1) ^ p2 = {0}", encR.DebugBufferToString());
            }
            var result = E(k, encR);

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("E(k, E(k, r ^ p1) ^ p2) = {0}", result.DebugBufferToString());
            }

            // Reversed back so the caller receives the 16-byte value least significant byte first,
            // matching the order of its inputs.
            result = result.Reverse().ToArray();
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Result: {0}", result.DebugBufferToString());
            }
            return result;
        }
        /// <summary>
        /// Returns E(k, r), where r joins the least significant halves of r1 and r2: after
        /// reversal, bytes 8-15 of each reversed input hold that half, copied from r1 into r[0..7]
        /// and from r2 into r[8..15]. For r1 given as [a0 ... a15], r starts with [a7, a6, ...,
        /// a0]. The 16-byte result is reversed back to least significant byte first.
        /// </summary>
        public static byte[] S1(byte[] k, byte[] r1, byte[] r2)
        {
            ValidateS1Parameters(k, r1, r2);
            k = k.Reverse().ToArray();
            r1 = r1.Reverse().ToArray();
            r2 = r2.Reverse().ToArray();
            var r = new byte[16];
            Array.Copy(r1, 8, r, 0, 8);
            Array.Copy(r2, 8, r, 8, 8);
            return E(k, r).Reverse().ToArray();
        }
        /// <summary>
        /// Returns a copy of stk whose bytes from index actualKeySize to 15 are zeroed, keeping the
        /// first actualKeySize bytes; for actualKeySize 7 the last nine bytes become zero, and for
        /// 16 the copy is unchanged. Sizes outside 7-16 throw.
        /// </summary>
        public static byte[] MaskStkWithKeySize(byte[] stk, int actualKeySize)
        {
            if (stk == null)
            {
                throw new ArgumentNullException("stk");
            }
            if (stk.Length != 16)
            {
                throw new ArgumentException("Must be 128 bits/16 bytes", "stk");
            }
            if (actualKeySize < 7 || actualKeySize > 16)
            {
                throw new ArgumentOutOfRangeException("actualKeySize");
            }

            // ToArray makes a copy, so stk itself is never modified.
            var actualKey = stk.ToArray();
            if (actualKeySize != 16)
            {
                for (int i = actualKeySize; i < 16; i++)
                {
                    actualKey[i] = 0x00;
                }
            }
            return actualKey;
        }

        /// <summary>
        /// Fills a new array of byteSize bytes from a RandomNumberGenerator that is created and
        /// disposed on each call; a size below 1 throws.
        /// </summary>
        public static byte[] GetRandomNumber(int byteSize)
        {
            if (byteSize < 1)
            {
                throw new ArgumentOutOfRangeException("byteSize");
            }
            using (var rng = RandomNumberGenerator.Create())
            {
                var data = new byte[byteSize];
                rng.GetBytes(data);
                return data;
            }
        }

        /// <summary>
        /// Passes plaintext first and key second to AesTools.Encrypt; callers in this class hand it
        /// 16-byte keys and blocks and do any byte reversal themselves.
        /// </summary>
        internal static byte[] E(byte[] key, byte[] plaintextData)
        {
            return AesTools.Encrypt(plaintextData, key);
        }

        /// <summary>
        /// Requires u and v of 32 bytes, x of 16 and z of exactly one byte, then returns the
        /// 16-byte AES-CMAC keyed by x over u, v and z packed by PackingHelpers.Combine; no input
        /// is reversed.
        /// </summary>
        internal static byte[] F4(byte[] u, byte[] v, byte[] x, byte[] z)
        {
                if (u == null)
                {
                    throw new ArgumentNullException("u");
                }
                if (u.Length != 32)
                {
                    throw new ArgumentException("Must be 32 bytes.", "u");
                }
                if (v == null)
                {
                    throw new ArgumentNullException("v");
                }
                if (v.Length != 32)
                {
                    throw new ArgumentException("Must be 32 bytes.", "v");
                }
                if (x == null)
                {
                    throw new ArgumentNullException("x");
                }
                if (x.Length != 16)
                {
                    throw new ArgumentException("Must be 16 bytes.", "x");
                }
                if (z == null)
                {
                    throw new ArgumentNullException("z");
                }
                if (z.Length != 01)
                {
                    throw new ArgumentException("Must be 1 byte.", "z");
                }
                var m = PackingHelpers.Combine(u, v, z);
                return AesCmac(x, m);
            }

        /// <summary>
        /// Computes the AES-CMAC of all of m under key k with BouncyCastle's CMac over AesEngine,
        /// writing the tag into a new 16-byte array; k is not length-checked here, so its size is
        /// left to the AES engine to accept or reject.
        /// </summary>
        internal static byte[] AesCmac(byte[] k, byte[] m)
        {
            var mac = new byte[16];

            var key = new KeyParameter(k);
            // The 128 is the MAC size in bits, which gives the full 16-byte tag written by
            // DoFinal.
            var engine = new CMac(new AesEngine(), 128);
            engine.Init(key);

            engine.BlockUpdate(m, 0, m.Length);
            engine.DoFinal(mac, 0);
            return mac;
        }

        /// <summary>
        /// Derives a key pair from w in two steps: t is the CMAC of w under a fixed 16-byte key,
        /// then t keys two CMACs over the same 53-byte message counter, keyId, n1, n2, a1, a2,
        /// length (1+4+16+16+7+7+2 bytes) that differ only in the counter byte. Counter 0 yields
        /// MacKey and counter 1 yields LTK.
        /// </summary>
        internal static LongTermKey F5(byte[] w, byte[] n1, byte[] n2, byte[] a1, byte[] a2)
        {
            // Input vectors are used as given, in big endian format.
            // key_id: ascii "btle"
            // Length: Two octets, value 256, most significant octet first
            if (w == null)
            {
                throw new ArgumentNullException("w");
            }
            if (w.Length != 32)
            {
                throw new ArgumentException("Must be 32 bytes. Was " + w.Length, "w");
            }
            if (n1 == null)
            {
                throw new ArgumentNullException("n1");
            }
            if (n1.Length != 16)
            {
                throw new ArgumentException("Must be 16 bytes. Was " + n1.Length, "n1");
            }
            if (n2 == null)
            {
                throw new ArgumentNullException("n2");
            }
            if (n2.Length != 16)
            {
                throw new ArgumentException("Must be 16 bytes. Was " + n2.Length, "n2");
            }
            if (a1 == null)
            {
                throw new ArgumentNullException("a1");
            }
            if (a1.Length != 7)
            {
                throw new ArgumentException("Must be 7 bytes. Was " + a1.Length, "a1");
            }
            if (a2 == null)
            {
                throw new ArgumentNullException("a2");
            }
            if (a2.Length != 7)
            {
                throw new ArgumentException("Must be 7 bytes. Was " + a2.Length, "a2");
            }
            // if an error is returned here, the input parameters might have been reversed prior to being passed to this method
            var t = AesCmac(new byte[] {0x6c, 0x88, 0x83, 0x91, 0xaa, 0xf5, 0xa5, 0x38, 0x60, 0x37, 0x0b , 0xdb, 0x5a, 0x60, 0x83, 0xbe }, w);
            var keyId = new byte[] { 0x62, 0x74, 0x6c, 0x65 };
            // On a little-endian host GetBytes gives [0x00, 0x01] for 256, so the reversal yields
            // [0x01, 0x00].
            var length = BitConverter.GetBytes((ushort)256).Reverse().ToArray();

            // Held in a one-byte array so it can be concatenated and then changed for the second
            // message.
            var counter = new byte[] { 0x00 };
            var macKey = AesCmac(t, counter.Concat(keyId).Concat(n1).Concat(n2).Concat(a1).Concat(a2).Concat(length).ToArray());
            // Changing counter is safe only because ToArray already materialised the first
            // message; the lazy Concat chain would otherwise read the new value.
            counter[0] = 0x01;
            var ltk = AesCmac(t, counter.Concat(keyId).Concat(n1).Concat(n2).Concat(a1).Concat(a2).Concat(length).ToArray());
            return new LongTermKey(ltk, macKey);
        }

        /// <summary>
        /// Returns the AES-CMAC keyed by the 16-byte w over the 65-byte message n1, n2, r, ioCap,
        /// a1, a2 (16+16+16+3+7+7 bytes); any null or wrongly sized argument throws an exception
        /// naming it.
        /// </summary>
        internal static byte[] F6(byte[] w, byte[] n1, byte[] n2, byte[] r, byte[] ioCap, byte[] a1, byte[] a2)
        {
            // NOTE Arrays are NOT reversed.
            if (w == null)
            {
                throw new ArgumentNullException("w");
            }
            if (w.Length != 16)
            {
                throw new ArgumentException("Expected 16 bytes. Was " + w.Length, "w");
            }
            if (n1 == null)
            {
                throw new ArgumentNullException("n1");
            }
            if (n1.Length != 16)
            {
                throw new ArgumentException("Expected 16 bytes. Was " + n1.Length, "n1");
            }
            if (n2 == null)
            {
                throw new ArgumentNullException("n2");
            }
            if (n2.Length != 16)
            {
                throw new ArgumentException("Expected 16 bytes. Was " + n2.Length, "n2");
            }
            if (r == null)
            {
                throw new ArgumentNullException("r");
            }
            if (r.Length != 16)
            {
                throw new ArgumentException("Expected 16 bytes. Was " + r.Length, "r");
            }
            if (ioCap == null)
            {
                throw new ArgumentNullException("ioCap");
            }
            if (ioCap.Length != 3)
            {
                throw new ArgumentException("Expected 3 bytes. Was " + ioCap.Length, "ioCap");
            }
            if (a1 == null)
            {
                throw new ArgumentNullException("a1");
            }
            if (a1.Length != 7)
            {
                throw new ArgumentException("Expected 7 bytes. Was " + a1.Length, "a1");
            }
            if (a2 == null)
            {
                throw new ArgumentNullException("a2");
            }
            if (a2.Length != 7)
            {
                throw new ArgumentException("Expected 7 bytes. Was " + a2.Length, "a2");
            }
            // if an error is returned here, the input parameters might have been reversed prior to being passed to this method
            var m = n1.Concat(n2).Concat(r).Concat(ioCap).Concat(a1).Concat(a2).ToArray();
            return AesCmac(w, m);
        }

        /// <summary>
        /// Computes a 4-byte value: the AES-CMAC keyed by x over u, v and y packed with
        /// PackingHelpers.Combine, read as an unsigned big-endian number and reduced modulo 2^32,
        /// which keeps its last four bytes.
        /// </summary>
        internal static byte[] G2(byte[] u, byte[] v, byte[] x, byte[] y)
        {
            if (u == null)
            {
                throw new ArgumentNullException("u");
            }
            if (u.Length != 32)
            {
                throw new ArgumentException("Must be 32 bytes.", "u");
            }
            if (v == null)
            {
                throw new ArgumentNullException("v");
            }
            if (v.Length != 32)
            {
                throw new ArgumentException("Must be 32 bytes.", "v");
            }
            if (x == null)
            {
                throw new ArgumentNullException("x");
            }
            if (x.Length != 16)
            {
                throw new ArgumentException("Must be 16 bytes.", "x");
            }
            if (y == null)
            {
                throw new ArgumentNullException("y");
            }
            if (y.Length != 16)
            {
                throw new ArgumentException("Must be 16 bytes.", "y");
            }
            var m = PackingHelpers.Combine(u, v, y);
            // BigInteger.ToByteArray returns the reduced value least significant byte first and in
            // minimal length, so it is padded or cut to four bytes and then reversed. For 0x123:
            // [0x23, 0x01] becomes [0x23, 0x01, 0x00, 0x00], then [0x00, 0x00, 0x01, 0x23]; for
            // 0x80000000 the fifth sign byte from ToByteArray is dropped.
            return LeastSignificantByteArrayNormaliser((CreatePositiveBigInteger(AesCmac(x, m), false) % new BigInteger(4294967296)).ToByteArray(), 4).Reverse().ToArray();
        }
        /// <summary>
        /// Reads a as a non-negative integer: big-endian input is first reversed to little-endian,
        /// then a zero byte is appended as the most significant byte so the sign bit is clear.
        /// [0xFF] gives 255 instead of -1, and an empty array gives 0.
        /// </summary>
        internal static BigInteger CreatePositiveBigInteger(byte[] a, bool isLittleEndian = true)
        {
            if (a == null)
            {
                throw new ArgumentNullException("a");
            }
            var array = a;
            if (!isLittleEndian)
            {
                array = array.Reverse().ToArray();
            }
            array = array.Concat(new byte[1]).ToArray();
            return new BigInteger(array);
        }

        /// <summary>
        /// Fits a to returnLength bytes while keeping its least significant end: little-endian
        /// input keeps its first bytes or gains zeros at the end, big-endian input keeps its last
        /// bytes or gains zeros at the front. For [1,2,3,4,5] and length 4 that is [1,2,3,4] or
        /// [2,3,4,5].
        /// </summary>
        internal static byte[] LeastSignificantByteArrayNormaliser(byte[] a, int returnLength, bool isLittleEndian = true)
        {
            if (a == null)
            {
                throw new ArgumentNullException("a");
            }
            if (a.Length >= returnLength)
            {
                if (!isLittleEndian)
                {
                    return a.Skip(a.Length - returnLength).ToArray();
                }
                return a.Take(returnLength).ToArray();
            }
            if (!isLittleEndian)
            {
                return new byte[returnLength - a.Length].Concat(a).ToArray();
            }
            return a.Concat(new byte[returnLength - a.Length]).ToArray();
        }
        /// <summary>
        /// Throws for the first null or wrongly sized argument in parameter order, so Ah never sees
        /// bad lengths.
        /// </summary>
        private static void ValidateAhParameters(byte[] irk, byte[] prand)
        {
            if (irk == null)
            {
                throw new ArgumentNullException("irk");
            }
            if (irk.Length != 16)
            {
                throw new ArgumentException("Must be 128 bits/16 bytes", "irk");
            }
            if (prand == null)
            {
                throw new ArgumentNullException("prand");
            }
            if (prand.Length != 3)
            {
                throw new ArgumentException("Must be 24 bits/3 bytes", "prand");
            }
        }
        /// <summary>
        /// Same pattern for S1: all three buffers must be exactly 16 bytes.
        /// </summary>
        private static void ValidateS1Parameters(byte[] k, byte[] r1, byte[] r2)
        {
            if (k == null)
            {
                throw new ArgumentNullException("k");
            }
            if (k.Length != 16)
            {
                throw new ArgumentException("Must be 128 bits/16 bytes", "k");
            }
            if (r1 == null)
            {
                throw new ArgumentNullException("r1");
            }
            if (r1.Length != 16)
            {
                throw new ArgumentException("Must be 128 bits/16 bytes", "r1");
            }
            if (r2 == null)
            {
                throw new ArgumentNullException("r2");
            }
            if (r2.Length != 16)
            {
                throw new ArgumentException("Must be 128 bits/16 bytes", "r2");
            }
        }
        /// <summary>
        /// Checks the buffers shared by both C1 overloads; the address-based overload calls it
        /// directly and again through the six-argument check.
        /// </summary>
        private static void ValidateC1Parameters(byte[] k, byte[] r, byte[] pres, byte[] preq)
        {
            if (k == null)
            {
                throw new ArgumentNullException("k");
            }
            if (k.Length != 16)
            {
                throw new ArgumentException("Must be 128 bits/16 bytes", "k");
            }
            if (r == null)
            {
                throw new ArgumentNullException("r");
            }
            if (r.Length != 16)
            {
                throw new ArgumentException("Must be 128 bits/16 bytes", "r");
            }
            if (pres == null)
            {
                throw new ArgumentNullException("pres");
            }
            if (pres.Length != 7)
            {
                throw new ArgumentException("Must be 56 bits/7 bytes", "pres");
            }
            if (preq == null)
            {
                throw new ArgumentNullException("preq");
            }
            if (preq.Length != 7)
            {
                throw new ArgumentException("Must be 56 bits/7 bytes", "preq");
            }
        }

        /// <summary>
        /// Runs the four-buffer checks first, so a bad k, r, pres or preq is reported before ia or
        /// ra.
        /// </summary>
        private static void ValidateC1Parameters(byte[] k, byte[] r, byte[] pres, byte[] preq, byte[] ia, byte[] ra)
        {
            ValidateC1Parameters(k, r, pres, preq);
            if (ia == null)
            {
                throw new ArgumentNullException("ia");
            }
            if (ia.Length != 6)
            {
                throw new ArgumentException("Must be 48 bits/6 bytes", "ia");
            }
            if (ra == null)
            {
                throw new ArgumentNullException("ra");
            }
            if (ra.Length != 6)
            {
                throw new ArgumentException("Must be 48 bits/6 bytes", "ra");
            }
        }

        /// <summary>
        /// Declared last but initialised before its first use; logging calls in this class first
        /// test IsDebugEnabled, IsTraceEnabled or ApiLoggingHelpers.IsApiLogEnabled, so buffers are
        /// only formatted when that level is on.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
