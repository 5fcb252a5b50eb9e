namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    /// <summary>
    /// Pages of the wireless setup navigation; Done and Close end it.
    /// </summary>
    public enum WirelessNavigation
    {
        Instruments,
        Accessories,
        NetworkSummary,
        Done,
        Close,
    }
}
