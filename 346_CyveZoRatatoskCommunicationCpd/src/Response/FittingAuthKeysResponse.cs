/*
 * Holds the reply to the Jalvivik get-fitting-auth-keys command: encryption and decryption keys
 * with their counters, plus a 32-byte token base key. It is built the same way as
 * FittingAuthFromSessionTokenResponse. CreateFromData treats a two-byte remainder as a failure
 * carrying an error code, unpacks anything else through StructPack, and then attaches the packet
 * info. The internal constructor enforces the 16-byte and 32-byte lengths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Nibelung.Domain;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Ratatosk.Communication.Authentication;
using CyveZo.Ratatosk.Communication.Cpd.Stack;

namespace CyveZo.Ratatosk.Communication.Cpd.Response
{
    [ExcludeFromCodeCoverage]
    public class FittingAuthKeysResponse : FittingCommandResponseBase, IFittingAuthKeysResponse
    {
        /// <summary>
        /// These explicit implementations give callers that hold the interface the base status as a
        /// byte and the base packet info text.
        /// </summary>
        byte IFittingAuthKeysResponse.Status => (byte)Status;

        string IFittingAuthKeysResponse.PacketInfoString => PacketInfoString;

        /// <summary>
        /// Each property holds the array passed to the constructor, not a copy, and is null on a
        /// failure response.
        /// </summary>
        public IReadOnlyCollection<byte> EncryptionKey { get; }
        public IReadOnlyCollection<byte> EncryptionCounter { get; }
        public IReadOnlyCollection<byte> DecryptionKey { get; }
        public IReadOnlyCollection<byte> DecryptionCounter { get; }
        public IReadOnlyCollection<byte> TokenBaseKey { get; }

        /// <summary>
        /// Null checks for all five arrays come before any length check. Packet info starts as
        /// null, and CreateFromData sets it.
        /// </summary>
        internal FittingAuthKeysResponse(byte status, byte[] encryptionKey, byte[] encryptionCounter, byte[] decryptionKey, byte[] decryptionCounter, byte[] tokenBaseKey)
            : base((CommandOpcode)JalvivikCommandOpcode.JalvivikGetFittingAuthKeys, status, null)
        {
            if (encryptionKey == null)
            {
                throw new ArgumentNullException(nameof(encryptionKey));
            }

            if (encryptionCounter == null)
            {
                throw new ArgumentNullException(nameof(encryptionCounter));
            }

            if (decryptionKey == null)
            {
                throw new ArgumentNullException(nameof(decryptionKey));
            }

            if (decryptionCounter == null)
            {
                throw new ArgumentNullException(nameof(decryptionCounter));
            }

            if (tokenBaseKey == null)
            {
                throw new ArgumentNullException(nameof(tokenBaseKey));
            }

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

            if (tokenBaseKey.Length != 32)
            {
                throw new ArgumentException("tokenBaseKey must be 32 bytes", nameof(tokenBaseKey));
            }

            EncryptionKey = encryptionKey;
            EncryptionCounter = encryptionCounter;
            DecryptionKey = decryptionKey;
            DecryptionCounter = decryptionCounter;
            TokenBaseKey = tokenBaseKey;
        }

        /// <summary>
        /// On the failure path the error code becomes the status byte, and no key material is set.
        /// </summary>
        private FittingAuthKeysResponse(FittingAuthErrorCode errorCode, IncomingPacketInfo packetInfo)
            : base((CommandOpcode)JalvivikCommandOpcode.JalvivikGetFittingAuthKeys, (byte)errorCode, packetInfo)
        {
        }

        public static FittingAuthKeysResponse CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // The index may equal data.Length, and the empty remainder then reaches Unpack rather
            // than the failure branch.
            if (index < 0 || data.Length - index < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            var remainingLength = data.Length - index;
            // The error code is read from the second of the two bytes.
            if (remainingLength == 2) // <status><error>
            {
                // With 20 bytes and index 18, remainingLength is 2 and data[19] is taken as the
                // error code.
                return new FittingAuthKeysResponse((FittingAuthErrorCode)data[index + 1], packetInfo);
            }

            // Uses the same layout string as the session token response: four 16-byte groups and
            // one 32-byte group, in constructor order.
            var ret = StructPack.Unpack<FittingAuthKeysResponse>("B-16b16b16b16b32b", data, index);
            ret.PacketInfo = packetInfo;
            return ret;
        }
        public override string ToString()
        {
            // Prevents printing the null key fields of a failure response.
            if (!IsSuccess)
            {
                return base.ToString();
            }

            // Uses a fixed header instead of base.ToString(), so command, status and packet info
            // are not printed on success.
            return "FittingAuthKeysResponse:\n" +
                    "  EncryptionKey    : " + EncryptionKey.ToHexString() + ",\n" +
                    "  EncryptionCounter: " + EncryptionCounter.ToHexString() + ",\n" +
                    "  DecryptionKey    : " + DecryptionKey.ToHexString() + ",\n" +
                    "  DecryptionCounter: " + DecryptionCounter.ToHexString() + ",\n" +
                    "  TokenBaseKey     : " + TokenBaseKey.ToHexString();
        }
    }
}
