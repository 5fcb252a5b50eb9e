/*
 * Carries one dispatched packet through the OnPacketDispatch handler chain; a handler sets Handled
 * to stop the chain and can call MatchChannel to check the packet's connection and channel.
 */
using System;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.L2CAP.Signalling
{
    public class DynamicDispatchedPacketEventArgs : EventArgs
    {
        public DynamicDispatchedPacketEventArgs(QueuedPackage packet)
        {
            Packet = packet ?? throw new ArgumentNullException(nameof(packet));
        }

        public QueuedPackage Packet { get; }

        /// <summary>
        /// Set to true to keep the dispatcher from calling the remaining handlers.
        /// </summary>
        public bool Handled { get; set; }

        public bool MatchChannel(ConnectionHandle connectionHandle, ushort channelId)
        {
            return connectionHandle == Packet.ConnectionHandle && channelId == Packet.ChannelId;
        }

        public override string ToString() => $"{nameof(Packet)}: {Packet}, {nameof(Handled)}: {Handled}";
    }
}
