namespace CyveZo.Nibelung.Core.Domain
{
    /// <summary>
    /// The first byte of every packet to and from the controller.
    /// </summary>
    public enum HciPacketType : byte
    {
        Command = 0x01,
        AclData = 0x02,
        SynchronousData = 0x03,
        Event = 0x04,
    }
}
