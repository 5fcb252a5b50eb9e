namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    /// <summary>
    /// Comparison result for one setting during transfer between devices.
    /// </summary>
    public enum TransferSettingStates
    {
        Waiting,
        Match,
        Mismatch,
        UnSupported
    }
}
