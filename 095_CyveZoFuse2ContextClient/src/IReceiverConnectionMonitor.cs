namespace CyveZo.Fuse2.ContextClient;

/// <summary>
/// Watches the receiver link separately from the instrument connection monitor, with its own start,
/// stop and state.
/// </summary>
public interface IReceiverConnectionMonitor
{
    void MonitorReceiverConnectionLoss();

    void StopMonitoringReceiverConnectionLoss();

    /// <summary>
    /// Gets a value indicating whether we are actively monitoring, for instance after a fitting session has started.
    /// </summary>
    bool IsMonitoringReceiverConnectionLoss { get; }
}
