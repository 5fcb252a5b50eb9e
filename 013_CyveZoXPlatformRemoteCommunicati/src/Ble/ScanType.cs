/*
 * Scan modes passed to StartScanning: Active or Passive.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    public enum ScanType
    {
        Active,
        Passive
    }
}
