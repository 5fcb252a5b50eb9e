using System;
using System.Collections.Generic;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// Describes wireless operations.
    /// </summary>
    public interface IWireless
    {
        /// <summary>
        /// Enables the possibility to find the HiEyes wearing the Hi device.
        /// </summary>
        void DiscoverStart(DiscoverStartOptions discoverStartOptions);

        /// <summary>
        /// Discover start.
        /// </summary>
        void DiscoverStart();

        /// <summary>
        /// Disables the possibility to find the HiEyes wearing the Hi device.
        /// </summary>
        void DiscoverStop();

        /// <summary>
        /// Gets a list of discovered Hi devices.
        /// </summary>
        /// <returns>A list of found Hi devices.</returns>
        List<FittingNetworkNode> GetDiscoveredFittingNetworkNodes();

        /// <summary>
        /// Subscribes to status events happening in the MFPConnectChannel call.
        /// </summary>
        /// <param name="handler">The callback to call on a status event.</param>
        void SubscribeConnectProgressEventHandler(EventHandler<ConnectChannelProgressEventArgs> handler);

        /// <summary>
        /// unSubscribes to status events happening in the MFPConnectChannel call.
        /// </summary>
        /// <param name="handler">The callback to call on a status event.</param>
        void UnsubscribeConnectProgressEventHandler(EventHandler<ConnectChannelProgressEventArgs> handler);

        /// <summary>
        /// Makes the specified HiEyes to beep.
        /// </summary>
        /// <param name="node">The node to beep with.</param>
        void Beep(FittingNetworkNode node);

        /// <summary>
        /// Haves the device try to reestablish connection with a Hi in wireless mode
        /// </summary>
        void ReEstablishConnection();

        /// <summary>
        /// Sets the current Hi mode
        /// </summary>
        /// <param name="mode">The mode to set Hi to</param>
        void SetMode(WirelessConnectionMode mode);

        /// <summary>
        /// Gets the current Hi mode
        /// </summary>
        /// <returns>The current Hi mode</returns>
        WirelessConnectionMode GetMode();

        /// <summary>
        /// Reads the signal strength
        /// </summary>
        /// <returns>The signal strength as a SignalStrength value</returns>
        SignalStrength GetSignalStrength();
    }
}
