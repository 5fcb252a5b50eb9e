/*
 * Navigation targets for the wireless flow, including the Done and Close exits.
 */
namespace CyveZo.Fuse.UI.CustomControls
{
    public enum WirelessNavigation
    {
        Accessories,
        BluetoothSmartDevices,
        Done,
        Close
    }
}
