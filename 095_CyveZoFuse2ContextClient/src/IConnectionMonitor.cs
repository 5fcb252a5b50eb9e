namespace CyveZo.Fuse2.ContextClient;

/// <summary>
/// Starts and stops watching for instrument connection loss during a session.
/// </summary>
public interface IConnectionMonitor
{
    /// <summary>
    /// The property below reports whether this watch is currently active.
    /// </summary>
    void MonitorConnectionLoss();

    void StopMonitoringConnectionLoss();

    /// <summary>
    /// Gets a value indicating whether we are actively monitoring, for instance after a fitting session has started.
    /// </summary>
    bool IsMonitoringConnectionLoss { get; }
}
