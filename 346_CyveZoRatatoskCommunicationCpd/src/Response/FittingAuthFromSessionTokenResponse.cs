/*
 * Holds the reply to the Jalvivik get-fitting-auth-session-token command. CreateFromData turns a
 * two-byte failure reply into a response that carries only the error code. Anything else is
 * unpacked through StructPack into the five byte fields, and the packet info is attached
 * afterwards. The internal constructor enforces four 16-byte values and a 32-byte token, while a
 * failure instance leaves those fields null.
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
    /// <summary>
    /// GetFittingAuthFromSessionTokenResponse.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class FittingAuthFromSessionTokenResponse : FittingCommandResponseBase, IFittingAuthFromSessionTokenResponse
    {
        /// <summary>
        /// All five properties hold the arrays passed to the internal constructor, not copies, and
        /// they stay null on a failure response.
        /// </summary>
        public IReadOnlyCollection<byte> SessionTokenKey { get; }

        public IReadOnlyCollection<byte> SessionTokenCounter { get; }

        public IReadOnlyCollection<byte> HiSessionTokenKey { get; }

        public IReadOnlyCollection<byte> HiSessionTokenCounter { get; }

        public IReadOnlyCollection<byte> SessionToken { get; }

        /// <summary>
        /// Nulls are rejected before any length is checked, and the checks follow parameter order,
        /// so the exception names the earliest bad argument. Packet info starts as null here and is
        /// filled in by CreateFromData.
        /// </summary>
        internal FittingAuthFromSessionTokenResponse(byte status, byte[] sessionTokenKey, byte[] sessionTokenCounter, byte[] hiSessionTokenKey, byte[] hiSessionTokenCounter, byte[] sessionToken)
            : base((CommandOpcode)JalvivikCommandOpcode.JalvivikGetFittingAuthSessionToken, status, null)
        {
            if (sessionTokenKey == null)
            {
                throw new ArgumentNullException(nameof(sessionTokenKey));
            }

            if (sessionTokenCounter == null)
            {
                throw new ArgumentNullException(nameof(sessionTokenCounter));
            }

            if (hiSessionTokenKey == null)
            {
                throw new ArgumentNullException(nameof(hiSessionTokenKey));
            }

            if (hiSessionTokenCounter == null)
            {
                throw new ArgumentNullException(nameof(hiSessionTokenCounter));
            }

            if (sessionToken == null)
            {
                throw new ArgumentNullException(nameof(sessionToken));
            }

            if (sessionTokenKey.Length != 16)
            {
                throw new ArgumentException("sessionTokenKey must be 16 bytes", nameof(sessionTokenKey));
            }

            if (sessionTokenCounter.Length != 16)
            {
                throw new ArgumentException("sessionTokenCounter must be 16 bytes", nameof(sessionTokenCounter));
            }

            if (hiSessionTokenKey.Length != 16)
            {
                throw new ArgumentException("hiSessionTokenKey must be 16 bytes", nameof(hiSessionTokenKey));
            }

            if (hiSessionTokenCounter.Length != 16)
            {
                throw new ArgumentException("hiSessionTokenCounter must be 16 bytes", nameof(hiSessionTokenCounter));
            }

            if (sessionToken.Length != 32)
            {
                throw new ArgumentException("sessionToken must be 32 bytes", nameof(sessionToken));
            }

            SessionTokenKey = sessionTokenKey;
            SessionTokenCounter = sessionTokenCounter;
            HiSessionTokenKey = hiSessionTokenKey;
            HiSessionTokenCounter = hiSessionTokenCounter;
            SessionToken = sessionToken;
        }

        /// <summary>
        /// On the failure path the error code is stored as the status byte, and the five byte
        /// properties are left unset.
        /// </summary>
        private FittingAuthFromSessionTokenResponse(FittingAuthErrorCode errorCode, IncomingPacketInfo packetInfo)
            : base((CommandOpcode)JalvivikCommandOpcode.JalvivikGetFittingAuthSessionToken, (byte)errorCode, packetInfo)
        {
        }

        /// <summary>
        /// Builds a response from a reply payload starting at index. A remaining length of exactly
        /// 2 is taken as a failure reply, and only the error byte is read. Any other length is
        /// unpacked as the full success layout.
        /// </summary>
        public static FittingAuthFromSessionTokenResponse CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // An index equal to data.Length passes this check and leaves zero bytes, which go to
            // the unpack path rather than the failure branch.
            if (index < 0 || data.Length - index < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            var remainingLength = data.Length - index;
            // Only the second of the two bytes is used; the error code becomes the status that drives IsSuccess
            // and ErrorCode.
            if (remainingLength == 2) // <status><error>
            {
                // For example, a 10-byte buffer with index 8 leaves 2 bytes, so the error code is
                // data[9] and data[8] is ignored.
                return new FittingAuthFromSessionTokenResponse((FittingAuthErrorCode)data[index + 1], packetInfo);
            }

            // The format's 16, 16, 16, 16 and 32 byte groups match, in order, the lengths that the
            // internal constructor checks.
            var ret = StructPack.Unpack<FittingAuthFromSessionTokenResponse>("B-16b16b16b16b32b", data, index);
            // This is set afterwards because the success constructor passes null packet info to
            // the base.
            ret.PacketInfo = packetInfo;
            return ret;
        }

        public override string ToString()
        {
            // Failure responses skip the byte fields, which are null on that path.
            if (!IsSuccess)
            {
                return base.ToString();
            }

            // Builds on the base success description, unlike FittingAuthKeysResponse, which uses a
            // fixed header.
            return $"{base.ToString()}:\n" +
                   $"  SessionTokenKey: {SessionTokenKey.ToHexString()},\n" +
                   $"  SessionTokenCounter: {SessionTokenCounter.ToHexString()},\n" +
                   $"  HiSessionTokenKey: {HiSessionTokenKey.ToHexString()},\n" +
                   $"  HiSessionTokenCounter: {HiSessionTokenCounter.ToHexString()},\n" +
                   $"  SessionToken: {SessionToken.ToHexString()}";
        }
    }
}
