/*
 * Carries an incoming request for a connection-oriented channel and lets the handler answer it
 * once, by accepting or by rejecting. The request holds the peer device, the source parameters and
 * the destination parameters. The answer goes to the acceptor given at construction. Every
 * AcceptConnection overload funnels into the five-argument one, which checks state and sizes,
 * builds the parameters and asks the acceptor for the channel. State is kept in IsAccepted and
 * RejectReason, so a second accept, or a reject with a different reason, throws.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using NLog;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.L2CAP;

namespace Nibelung.CPD.Device.COC
{
    public class CoCConnectionRequestArgs
    {
        private readonly ICoCConnectionAcceptor _acceptor;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public IBleDevice Device { get; }
        public SourceCoCConnectionParms Source { get; }
        public CoCConnectionParms Destination { get; }
        public ConnectionRejectReason RejectReason { get; private set; }

        public bool IsAccepted { get; private set; }
        /// <summary>
        /// A rejection is recorded only through RejectReason, with None meaning not rejected, which
        /// is why RejectConnection refuses None as a reason.
        /// </summary>
        public bool IsRejected { get { return RejectReason != ConnectionRejectReason.None; } }

        public CoCConnectionRequestArgs(IBleDevice device, ICoCConnectionAcceptor acceptor,
            SourceCoCConnectionParms sourceCoCParms, CoCConnectionParms destinationParms)
        {
            Device = device ?? throw new ArgumentNullException("device");
            _acceptor = acceptor ?? throw new ArgumentNullException("acceptor");
            Source = sourceCoCParms ?? throw new ArgumentNullException("sourceCoCParms");
            Destination = destinationParms ?? throw new ArgumentNullException("destinationParms");
            RejectReason = ConnectionRejectReason.None;
        }

        /// <summary>
        /// Takes the PDU size from the request's destination parameters and passes no callbacks.
        /// </summary>
        public ICoChannel AcceptConnection(ushort sduSize, ushort initialCredits)
        {
            return AcceptConnection(sduSize, Destination.PduSize, initialCredits, null, null);
        }

        public ICoChannel AcceptConnection(ushort sduSize, ushort pduSize, ushort initialCredits)
        {
            return AcceptConnection(sduSize, pduSize, initialCredits, null, null);
        }

        public ICoChannel AcceptConnection(ushort sduSize, ushort initialCredits, CoCDataReceivedDelegate incomingDataCallback, CoCCreditsAvailableDelegate creditsCallback)
        {
            return AcceptConnection(sduSize, Destination.PduSize, initialCredits, incomingDataCallback, creditsCallback);
        }

        public ICoChannel AcceptConnection(ushort sduSize, ushort pduSize, ushort initialCredits, 
            CoCDataReceivedDelegate incomingDataCallback, CoCCreditsAvailableDelegate creditsCallback)
        {
            ApiLoggingHelpers.LogApiCall(Logger,
                $"{nameof(AcceptConnection)}(sduSize: {sduSize}, pduSize: {pduSize}, credits: {initialCredits})");
            
            if (IsAccepted)
                throw new InvalidOperationException("Connection already accepted");
            if (IsRejected)
                throw new InvalidOperationException("Connection already rejected");

            // Both sizes must be at least 23 bytes. For example, sduSize 20 throws before any
            // state changes, so the request can still be answered afterwards.
            if (sduSize < 23)
            {
                throw new ArgumentOutOfRangeException("sduSize", 
                    "SDU size must be at least 23 bytes");
            }
            if (pduSize < 23)
            {
                throw new ArgumentOutOfRangeException("pduSize", 
                    "PDU size must be at least 23 bytes");
            }

            // The channel id always comes from Destination; only the sizes and credits are the
            // caller's choice.
            var parms = new CoCConnectionParms(Destination.Cid, sduSize, pduSize, initialCredits);
            // IsAccepted is set before the acceptor is called, so if the acceptor throws, the
            // request still counts as accepted and cannot be accepted again or rejected.
            IsAccepted = true;
            return _acceptor.AcceptConnection(Source.Psm, parms, incomingDataCallback, creditsCallback);
        }

        public void RejectConnection(ConnectionRejectReason reason)
        {
            ApiLoggingHelpers.LogApiCall(Logger, $"RejectConnection(reason: {reason}");
            
            // Enum.IsDefined catches integers cast to the enum that are not named members.
            if (!Enum.IsDefined(typeof(ConnectionRejectReason), reason))
                throw new ArgumentException($"Invalid value for {nameof(ConnectionRejectReason)} : '{reason}'");
            if (reason == ConnectionRejectReason.None)
                throw new ArgumentException("Must specific value for ConnectionRejectReason other than None");

            if (IsAccepted)
                throw new InvalidOperationException("Connection already accepted");

            // Repeating the same reason returns quietly, so the acceptor is told only once; a
            // different reason throws.
            if (IsRejected)
            {
                if (RejectReason == reason)
                    return;
                throw new InvalidOperationException("Connection already rejected with different reason");
            }

            // The reason is stored before the acceptor is called, so IsRejected reads true even if
            // that call throws.
            RejectReason = reason;
            _acceptor.RejectConnection(reason);
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // Both branches cannot apply at once, because each answer method refuses when the
            // other answer was already given.
            if (IsAccepted)
            {
                return $"Accepted: {nameof(Source)}: {Source}, {nameof(Destination)}: {Destination} (device: {Device.Address})";
            }
            if (IsRejected)
            {
                return $"Rejected: PSM: {Source.Psm} (device: {Device.Address})";
            }

            return $"{nameof(Source)}: {Source}, {nameof(Destination)}: {Destination} (device: {Device.Address})";
        }
    }

}
