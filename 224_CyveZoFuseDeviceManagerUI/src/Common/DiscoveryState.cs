namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    /// <summary>
    /// Progress of searching for a device.
    /// </summary>
    public enum DiscoveryState
    {
        Undiscovered,
        Discovering,
        Discovered,
        Failed
    }
}
