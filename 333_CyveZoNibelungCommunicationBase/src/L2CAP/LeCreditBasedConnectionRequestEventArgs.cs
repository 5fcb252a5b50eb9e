/*
 * Immutable event data for an incoming LE credit based connection request: the signalling
 * identifier, the PSM, the requester's source channel id, the SDU and PDU sizes and the initial
 * credits. All are stored exactly as given, with no range checks. Unlike
 * DynamicChannelCreateRequestEventArgs, it offers no way to accept or reject the request.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Nibelung.Communication.Base.L2CAP
{
    public class LeCreditBasedConnectionRequestEventArgs : EventArgs
    {
        public byte Identifier { get; }
        public ushort Psm { get; }
        public ushort SourceCid { get; }
        public ushort SduSize { get; }
        public ushort PduSize { get; }
        public ushort InitialCredits { get; }

        public LeCreditBasedConnectionRequestEventArgs(byte identifier, ushort psm, ushort sourceCid, ushort sduSize, ushort pduSize, ushort initialCredits)
        {
            Identifier = identifier;
            Psm = psm;
            SourceCid = sourceCid;
            SduSize = sduSize;
            PduSize = pduSize;
            InitialCredits = initialCredits;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"{nameof(Identifier)}: {Identifier}, {nameof(Psm)}: {Psm}, {nameof(SourceCid)}: {SourceCid}, {nameof(SduSize)}: {SduSize}, {nameof(PduSize)}: {PduSize}, {nameof(InitialCredits)}: {InitialCredits}";
        }
    }
}
