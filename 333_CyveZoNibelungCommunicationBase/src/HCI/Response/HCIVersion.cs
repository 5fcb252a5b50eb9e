/*
 * Byte codes of HCI versions, one per core release, from 4.0 at 6 to 5.2 at 11.
 */
namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
	public enum HCIVersion : byte
    {
        Bluetooth4_0      =   6,
        Bluetooth4_1      =   7,
        Bluetooth4_2      =   8,
        Bluetooth5_0      =   9,
        Bluetooth5_1      =   10,
        Bluetooth5_2      =   11
    }
}
