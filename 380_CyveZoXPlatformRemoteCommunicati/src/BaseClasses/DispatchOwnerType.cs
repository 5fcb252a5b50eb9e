namespace CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses
{
    /// <summary>
    /// The handler a dispatched packet is queued for.
    /// </summary>
    public enum DispatchOwnerType
    {
        Unknown,
        System,
        Manager,
        BleManager,
        Device,
        BleDevice,
        CustomExtension
    }
}
