namespace CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses
{
    /// <summary>
    /// The object on the peripheral a command, response or event is addressed to.
    /// </summary>
    public enum MessageOwner
    {
        System,
        BleManager,
        BleDevice,
        BleService,
        BleCharacteristic,
        BleDescriptor,
        LocalClasses,
        CustomExtension
    }
}
