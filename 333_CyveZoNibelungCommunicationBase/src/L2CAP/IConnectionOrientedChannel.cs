/*
 * Declares one credit-based L2CAP channel between a source and a destination endpoint: it sends
 * data, disconnects, grants the peer more receive credits, and raises events for credits received,
 * incoming data and disconnection.
 */
using System;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.L2CAP {
    public interface IConnectionOrientedChannel : IDisposable
    {
        event EventHandler<DynamicChannelAdditionalCreditsEventArgs> OnAdditionalCredits;
        event EventHandler<DynamicChannelDataReceivedEventArgs> OnDataReceived;
        event EventHandler<ConnectionOrientedChannelDisconnectEventArgs> OnDisconnected;
        DynamicChannelData Source { get; }
        DynamicChannelData Destination { get; }
        void Send(byte[] data, TimeSpan? timeout = null );
        System.Threading.Tasks.Task SendAsync(byte[] data, TimeSpan? timeout = null);
        void Disconnect(TimeSpan? timeout = null);
        void AddReceiverCredits(ushort deltaCredits);
    }
}
