/*
 * Builds random device addresses from fresh CryptoToolbox random bytes, with the top two bits of
 * the first byte set differently for each kind. The resolvable form also appends a hash of its
 * random part, keyed by a caller-supplied 16-byte identity key. Each method works alone and
 * returns a new RandomDeviceAddress.
 */
using NLog;
using System;
using System.Linq;
using Nibelung.Domain;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.SMP
{
    public static class SecurityAddressHelpers
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        // Note the fiddling with endianness in this
        public static Address GenerateResolvableRandomAddress(byte[] irk)
        {
            if (irk == null)
            {
                throw new ArgumentNullException("irk");
            }
            if (irk.Length != 128 / 8)
            {
                throw new ArgumentException("Must be 128 bits/16 bytes", "irk");
            }

            // Reverse builds a new array, so only this local copy is flipped before hashing, and
            // the caller's key keeps its byte order.
            irk = irk.Reverse().ToArray();
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("GenerateResolvableRandomAddress({0})", irk.DebugBufferToString());
            }
            var prand = CryptoToolbox.GetRandomNumber(3);
            // Keeps the low six bits and forces the top two to 01; for example, 0xFF becomes 0x7F
            // and 0x00 becomes 0x40.
            prand[0] = (byte)((prand[0] & 0x3f) | 0x40);

            var hash = CryptoToolbox.Ah(irk, prand);

            var randomAddress = new byte[6];
            Array.Copy(prand, 0, randomAddress, 0, 3);
            // The address is the three prand bytes followed by the first three bytes of the hash.
            Array.Copy(hash, 0, randomAddress, 3, 3);
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("prand: {0}, hash: {1}, randomAddress: {2}", prand.DebugBufferToString(), hash.DebugBufferToString(), randomAddress.DebugBufferToString());
            }

            var addr = new Address(AddressType.RandomDeviceAddress, randomAddress);
            Logger.Debug("GenerateRandomStaticAddress() returns {0}", addr);
            return addr;
        }

        public static Address GenerateNonResolvablePrivateAddress()
        {
            var random = CryptoToolbox.GetRandomNumber(6);
            // Clears the top two bits to 00; for example, 0xC5 becomes 0x05.
            random[0] &= 0x3f;
            var addr = new Address(AddressType.RandomDeviceAddress, random);
            Logger.Debug("GenerateNonResolvablePrivateAddress() returns {0}", addr);
            return addr;
        }

        public static Address GenerateStaticRandomAddress()
        {
            var random = CryptoToolbox.GetRandomNumber(6);
            // Sets the top two bits to 11; for example, 0x05 becomes 0xC5.
            random[0] |= 0xc0;
            var addr = new Address(AddressType.RandomDeviceAddress, random);
            Logger.Debug("GenerateStaticRandomAddress() returns {0}", addr);
            return addr;
        }
    }
}
