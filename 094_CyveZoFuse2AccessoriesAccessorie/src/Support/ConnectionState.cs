using System.ComponentModel.DataAnnotations;

namespace CyveZo.Fuse2.Accessories.Accessories.Support
{
    /// <summary>
    /// an enum used to describe the connection state
    /// </summary>
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected
    }
}
