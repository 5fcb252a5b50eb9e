namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    /// <summary>
    /// Overall link state of the connection to the instruments.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected        
    }
}
