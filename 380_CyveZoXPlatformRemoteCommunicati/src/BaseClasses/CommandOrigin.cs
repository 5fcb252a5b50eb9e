namespace CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses
{
    /// <summary>
    /// Which side of the remote channel sent a packet batch.
    /// </summary>
    public enum CommandOrigin
    {
        Central,
        Peripheral
    }
}
