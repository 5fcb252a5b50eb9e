/*
 * Coarse signal levels; Uninitialized is the default value, zero.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    public enum SignalStrength
    {
        Uninitialized,
        Weak,
        Medium,
        Strong
    }
}
