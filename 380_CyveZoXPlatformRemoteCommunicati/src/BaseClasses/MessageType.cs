namespace CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses
{
    /// <summary>
    /// The kind of packet a transport name belongs to.
    /// </summary>
    public enum MessageType
    {
        Command,
        Response,
        Event
    }
}
