/*
 * Connection states of a BLE device: Disconnected, Connecting, Connected.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    public enum DeviceState
    {
        Disconnected,
        Connecting,
        Connected
    }
}
