/*
 * Contract for a disposable wireless session that discovers fitting network nodes and connects to
 * and authenticates BLE devices. Discovery is exposed through the list DetectAsync returns, the
 * FittingNetworkNodes collection and the FittingNetworkNodeDiscovered event. Detection can be
 * paused and resumed, fatal connect-and-read errors during detection are reported through
 * OnFatalDetectionError, and connect overloads take options and a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Communication.BLE;
using CyveZo.Ratatosk.FittingAuthentication;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication
{
    public interface IWirelessSession : IDisposable
    {
        IReadOnlyCollection<FittingNetworkNode> FittingNetworkNodes { get; }

        event EventHandler<FittingNetworkNodeDiscoveredEventArgs> FittingNetworkNodeDiscovered;

        event EventHandler<FatalConnectAndReadErrorEventArgs> OnFatalDetectionError;

        Task<IReadOnlyList<FittingNetworkNode>> DetectAsync(WirelessSessionDetectionOptions options);

        Task<IReadOnlyList<FittingNetworkNode>> DetectAsync(WirelessSessionDetectionOptions options, CancellationToken cancellationToken);

        Task PauseDetectAsync();

        Task ResumeDetectAsync();

        Task<WirelessConnectionResult> ConnectAsync(IBleDevice bleDevice);

        Task<WirelessConnectionResult> ConnectAsync(IBleDevice bleDevice, WirelessSession.WirelessSessionConnectionOptions options, CancellationToken cancellationToken);

        Task<IGNAuthenticationResult> AuthenticateAsync(IBleDevice device);
    }
}
