namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    /// <summary>
    /// Firmware check result; None means no check result.
    /// </summary>
    public enum FirmwareUpdateStatus
    {
        None,
        Corrupted,
        NoUpdateAvailable,
        UpdateAvailable
    }
}
