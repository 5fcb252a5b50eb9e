/*
 * Lists the three states an accessory connection can be in.
 */
namespace CyveZo.Fuse2.AccessoryPairing.Models
{
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected
    }
}
