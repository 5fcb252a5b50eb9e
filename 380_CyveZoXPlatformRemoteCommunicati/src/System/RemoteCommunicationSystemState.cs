namespace CyveZo.XPlatform.RemoteCommunication.Domain.System
{
    /// <summary>
    /// State of one side of the remote link: Ready once initialized, Live after a reset has
    /// succeeded, Unknown when a reset failed.
    /// </summary>
    public enum RemoteCommunicationSystemState
    {
        Stopped,
        Starting,
        Initializing,
        Ready,
        Resetting,
        Live,
        Unknown
    }
}
