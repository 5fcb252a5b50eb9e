/*
 * Byte-coded scan mode: passive is 0 and active is 1.
 */
namespace CyveZo.Nibelung.HCI.Domain
{
    public enum ScanType : byte
    {
        Passive = 0,
        Active  = 1
    }
}
