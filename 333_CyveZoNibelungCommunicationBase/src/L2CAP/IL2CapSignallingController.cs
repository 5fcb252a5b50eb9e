/*
 * Declares the L2CAP signalling side of a connection: opening credit-based channels, raising an
 * event for incoming channel requests, and activating or removing channels.
 */
using System;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core.Domain;


namespace CyveZo.Nibelung.Communication.Base.L2CAP {
    public interface IL2CapSignallingController : IController, IDisposable
    {
        ConnectionOrientedChannelSettings Settings { get; set; }
        IConnectionOrientedChannel SendLeCreditBasedConnectionRequest(StandardPsm lePsm, ushort sourceCid, ushort maxSduSize, ushort maxPduSize, ushort initialCredits, TimeSpan connectTimeout );

        /// <summary>
        /// Same as the StandardPsm overload but takes a raw ushort PSM, for values outside that
        /// enum.
        /// </summary>
        IConnectionOrientedChannel SendLeCreditBasedConnectionRequest(ushort lePsm, ushort sourceCid, ushort maxSduSize, ushort maxPduSize, ushort initialCredits, TimeSpan connectTimeout );

        event EventHandler<DynamicChannelCreateRequestEventArgs> OnCreateChannelRequest;

        void ActivateChannel(IConnectionOrientedChannel channel);

        void RemoveChannel(ushort destinationCid);
    }
}
