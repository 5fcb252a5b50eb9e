namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    /// <summary>
    /// Status shown for a single connection progress step; None means nothing to show.
    /// </summary>
    public enum ConnectionProgressStates
    {
        Waiting,
        Progress,
        Good,
        Question,
        Error,
        Warning,
        Information,
        None,
    }
}
