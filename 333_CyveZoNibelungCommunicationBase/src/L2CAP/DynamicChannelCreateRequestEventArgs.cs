/*
 * Event data raised when the remote side asks to open a dynamic channel, letting the handler
 * accept or reject it. The constructor seeds LocalChannelData from the requester's channel id, PDU
 * size and SDU size with zero credits. It also starts Response at NoResourcesAvailable, so a
 * request nobody handles reads as refused. AcceptConnection overwrites the local values that were
 * given, sets Success and forwards to the acceptor; RejectConnection records a non-success result
 * and forwards that.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Communication.Base.L2CAP.Response;

namespace CyveZo.Nibelung.Communication.Base.L2CAP
{
    public class DynamicChannelCreateRequestEventArgs : EventArgs
    {
        private readonly IDynamicChannelCreateRequestAcceptor _acceptor;

        public LeCreditBasedConnectionResult Response { get; private set; }
        public byte Identifier { get; }
        public ushort Psm { get; }
        public DynamicChannelData DestinationChannelData { get; }
        public MutableDynamicChannelData LocalChannelData { get; }

        /// <summary>
        /// Derived from Response, so it becomes true only after AcceptConnection sets Success.
        /// </summary>
        public bool IsConnectionAccepted => Response == LeCreditBasedConnectionResult.Success;
        public bool IsConnectionRejected { get; private set; }
        public bool IsHandledByClient { get; private set; }

        public DynamicChannelCreateRequestEventArgs(IDynamicChannelCreateRequestAcceptor acceptor, byte identifier, ushort psm, DynamicChannelData destinationChannelData)
        {
            _acceptor = acceptor;
            Identifier = identifier;
            Psm = psm;
            DestinationChannelData = destinationChannelData ?? throw new ArgumentNullException(nameof(destinationChannelData));
            ushort maximumPduPayloadSize = destinationChannelData.PduSize;
            ushort maximumSduSize = destinationChannelData.SduSize;
            // Mind the argument order: the SDU size goes before the PDU size, and the PDU size
            // ends up as MpsSize.
            LocalChannelData = new MutableDynamicChannelData(DestinationChannelData.Cid, maximumSduSize, maximumPduPayloadSize, 0);
            Response = LeCreditBasedConnectionResult.NoResourcesAvailable;
        }

        /// <summary>
        /// A null argument keeps the value copied from the requester; for example
        /// AcceptConnection(null, null, null, 10) keeps the Cid and both sizes but grants 10
        /// credits instead of 0.
        /// </summary>
        public IConnectionOrientedChannel AcceptConnection(ushort? cid, ushort? pduSize, ushort? sduSize, ushort? credits)
        {
            IsHandledByClient = true;
            if (cid.HasValue)
                LocalChannelData.Cid = cid.Value;
            if (pduSize.HasValue)
                LocalChannelData.MpsSize = pduSize.Value;
            if (sduSize.HasValue)
                LocalChannelData.SduSize = sduSize.Value;
            if (credits.HasValue)
                LocalChannelData.Credits = credits.Value;
            Response = LeCreditBasedConnectionResult.Success;

            // With no acceptor this returns null, even though Response has already been set to
            // Success.
            return _acceptor?.AcceptConnection(LocalChannelData);
        }

        public void RejectConnection(LeCreditBasedConnectionResult result)
        {
            // Success would make IsConnectionAccepted true, so it is refused as a reject reason
            // before any state changes.
            if (result == LeCreditBasedConnectionResult.Success)
                throw new ArgumentException("Cannot specify Success as reject reason");
            IsHandledByClient = true;
            Response = result;
            IsConnectionRejected = true;
            _acceptor?.RejectConnection(result);
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"{nameof(Response)}: {Response}, {nameof(Identifier)}: {Identifier}, {nameof(Psm)}: {Psm}, Destination: [{DestinationChannelData}], Local: [{LocalChannelData}] {nameof(IsConnectionAccepted)}: {IsConnectionAccepted}";
        }
    }
}
