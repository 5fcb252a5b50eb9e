namespace CyveZo.Ratatosk
{
    /// <summary>
    /// The receiver fitted to a device, the form older layouts and files store instead of the device
    /// configuration: a value above NoReceiver is the device configuration plus one.
    /// </summary>
    public enum ReceiverConfiguration : byte
    {
        NoReceiver = 0,
        LX = 1,
        WithTransducer = 2
    }
}
