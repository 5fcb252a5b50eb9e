using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;

namespace DRANOZA.Fitting.DeviceAccess.DeviceOperations;

/// <summary>
/// One communication device as the device session drives it: initialize, detect, connect, boot
/// and disconnect the instruments behind it.
/// </summary>
internal interface IDeviceCommunicator : IAsyncDisposable
{
    string DeviceId { get; }

    bool IsRegistered { get; }

    bool IsDisposed { get; }

    Task Initialize(IFittingSession fittingSession);

    Task Detect(Func<FittingNetworkNode, Task> deviceDetectedAction, IEnumerable<FittingNetworkNode>? expectedNodes, int? detectTimeout, bool isExactDetect, int? multiDetectMaxRetryCount);

    Task StopDetection();

    Task Beep(FittingNetworkNode node);

    Task Connect(IEnumerable<FittingNetworkNode> networkNodes, FittingSessionOptions? options = null);

    Task Boot(Side side);

    Task Disconnect(Side side);

    Task<bool> ShouldUpdateCommunicationDevice();

    Task<Version?> GetVersion();
}
