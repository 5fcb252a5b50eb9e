/*
 * A credit grant queued for one channel on one connection.
 * L2CapSignallingController.ActivateChannel adds its DeltaCredits to the channel's receiver
 * credits.
 */
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.L2CAP.Signalling
{
    public class QueuedCreditPackage : QueuedPackage
    {
        public byte RemoteIdentifier { get; }
        /// <summary>
        /// The number of credits added, not a new total.
        /// </summary>
        public ushort DeltaCredits { get; }

        public QueuedCreditPackage(ConnectionHandle connectionHandle, ushort channelId, byte remoteIdentifier, ushort deltaCredits) : base(connectionHandle, channelId)
        {
            RemoteIdentifier = remoteIdentifier;
            DeltaCredits = deltaCredits;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"{nameof(QueuedCreditPackage)}: {nameof(RemoteIdentifier)}: {RemoteIdentifier}, {nameof(DeltaCredits)}: {DeltaCredits}";
        }
    }
}
