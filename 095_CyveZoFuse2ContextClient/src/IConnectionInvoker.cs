namespace CyveZo.Fuse2.ContextClient;

/// <summary>
/// Entry points that start a connection flow. The dynamic results give callers no compile-time
/// shape to rely on.
/// </summary>
public interface IConnectionInvoker
{
    /// <summary>
    /// Determines if a valid connection can be made to the hardware and/or simulation.
    /// If the connection is valid, the application continues to the screen requested by NOAH.
    /// </summary>
    /// <returns>An object indicating whether the connection is valid.</returns>
    Task<dynamic?> BeginConnection();

    /// <summary>
    /// Begin HIs connection for Live Assistance
    /// </summary>
    /// <returns>An object indicating whether the connection is valid.</returns>
    Task<dynamic?> BeginLiveAssistanceConnection();

    /// <summary>
    /// Same signature as the simulation invoker's method, so one class can serve both interfaces.
    /// </summary>
    Task BeginChangeFittingType(bool isRequestedFromMenu);
    Task BeginChangeTechnologyLevel();
}
