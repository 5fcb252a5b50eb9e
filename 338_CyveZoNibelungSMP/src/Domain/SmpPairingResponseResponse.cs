/*
 * Holds the fields of a pairing response and can build them from the six bytes of its payload. The
 * public constructor reads byte 0 as IO capabilities, byte 1 as OOB data flags, byte 2 as auth
 * requirements through DecodeAuthReq, and byte 3 as the maximum encryption key size. It reads
 * bytes 4 and 5 as initiator and responder key distribution through DecodeKeyDistFormat. The
 * internal constructor sets the same properties from values that are already decoded.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.SMP.Exceptions;

namespace CyveZo.Nibelung.SMP.Domain
{
    public class SmpPairingResponseResponse : SmpResponseBase
    {
        public IoCapabilities IoCapabilities { get; }

        public OobDataFlags OobDataFlags { get; }

        public NibelungSecurityCapabilities AuthReq { get; }

        public byte MaxEncryptionKeySize { get; }

        public LeKeyDistributionFormats InitiatorKeyFormats { get; }

        public LeKeyDistributionFormats ResponderKeyFormats { get; }

        public SmpPairingResponseResponse(System.Collections.Generic.IEnumerable<byte> value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // The sequence is copied to an array once, so that it can be measured and indexed.
            var values = value.ToArray();

            // Fewer than six bytes throws SmpException; any bytes after the sixth are ignored.
            if (values.Length < 6)
            {
                throw new SmpException("Invalid packet size");
            }

            // The enum casts do not check the value, so a byte with no named member is kept as its
            // plain number.
            IoCapabilities = (IoCapabilities)values[0]; //一个字节
            OobDataFlags = (OobDataFlags)values[1]; //一个字节
            AuthReq = EncodingHelpers.DecodeAuthReq(values[2]);
            MaxEncryptionKeySize = values[3]; //一个字节
            InitiatorKeyFormats = EncodingHelpers.DecodeKeyDistFormat(values[4]);
            ResponderKeyFormats = EncodingHelpers.DecodeKeyDistFormat(values[5]);
        }

        internal SmpPairingResponseResponse(IoCapabilities ioCapabilities,
            OobDataFlags oobDataFlags,
            NibelungSecurityCapabilities authReq,
            byte maxEncryptionKeySize,
            LeKeyDistributionFormats initiatorKeyFormats,
            LeKeyDistributionFormats responderKeyFormats)
        {
            IoCapabilities = ioCapabilities;
            OobDataFlags = oobDataFlags;
            AuthReq = authReq;
            MaxEncryptionKeySize = maxEncryptionKeySize;
            InitiatorKeyFormats = initiatorKeyFormats;
            ResponderKeyFormats = responderKeyFormats;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString() =>
            $"IoCapabilities: {IoCapabilities}, OobDataFlags: {OobDataFlags}, AuthReq: {AuthReq}, MaxEncryptionKeySize: {MaxEncryptionKeySize}, initiatorKeyFormats: {InitiatorKeyFormats}, responderKeyFormats: {ResponderKeyFormats}";
    }
}
