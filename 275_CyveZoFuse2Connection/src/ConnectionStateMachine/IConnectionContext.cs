using CyveZo.Fuse2.StateMachineCore;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine;

/// <summary>
/// The context passed to connection states, which read and set its Parameters using
/// ConnectionParameter keys.
/// </summary>
public interface IConnectionContext : IFuseContext , IDisposable
{
    Task InitiateConnection();
    /// <summary>
    /// Entry point that drives the flow handled by InitiateLiveAssistanceSuperState.
    /// </summary>
    Task InitiateLiveAssistanceConnection();
    Task BeginChangeFittingType(bool isRequestedFromMenu);

    Task BeginChangeTechnologyLevel();
    void ResetCurrentSuperState();
    void EnablePreviousTransition();

    /// <summary>
    /// Starts monitoring connection loss if not already running.
    /// </summary>
    void StartMonitoringConnectionLoss();

    /// <summary>
    /// Stops monitoring connection loss.
    /// </summary>
    void StopMonitoringConnectionLoss();
}
