/*
 * Two scan states reported through ScanStateChangedEventArgs: Scanning and NotScanning.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    public enum ScanState
    {
        Scanning,
        NotScanning
    }
}
