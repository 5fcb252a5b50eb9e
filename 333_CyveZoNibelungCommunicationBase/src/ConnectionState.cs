/*
 * Connection states. Disconnected is listed first, so it is the default value.
 */
namespace CyveZo.Nibelung.Communication.Base
{
    public enum ConnectionState
    {
        Disconnected,
        Connected,
        Pairing,
        Paired,
        Starting
    }
}
