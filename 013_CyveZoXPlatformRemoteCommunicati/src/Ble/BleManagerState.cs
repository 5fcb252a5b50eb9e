/*
 * Names the two states, Off and On, that a BLE manager reports.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    public enum BleManagerState
    {
        Off,
        On
    }
}
