namespace CyveZo.Ratatosk
{
    /// <summary>
    /// The receiver configuration that stored nodes and identification items held before
    /// DeviceConfiguration replaced it. Apart from LX, a value is one above the
    /// DeviceConfiguration it stands for.
    /// </summary>
    public enum ReceiverConfiguration : byte
    {
        NoReceiver = 0,
        LX,
        WithTransducer
    }
}
