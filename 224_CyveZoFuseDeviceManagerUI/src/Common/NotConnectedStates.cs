namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    /// <summary>
    /// Options for an expected instrument that is not connected.
    /// </summary>
    public enum NotConnectedStates
    {
        Retry,
        Replace,
        Remove,
        Simulate,
        UseConnected
    }
}
