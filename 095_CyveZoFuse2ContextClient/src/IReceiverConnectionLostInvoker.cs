namespace CyveZo.Fuse2.ContextClient;

/// <summary>
/// Contract for showing the prompt when a receiver connection drops.
/// </summary>
public interface IReceiverConnectionLostInvoker
{
    /// <summary>
    /// Opens the Receiver Connection Lost prompt.
    /// </summary>
    Task BeginReceiverConnectionLost();
}
