/*
 * Byte values choosing the DSP operating-system boot target, from stopped (0x00) through DFU mode
 * to normal boot (0x40).
 */
namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    using System.ComponentModel;

    public enum BootDspOsImage : byte
    {
        [Description("DPS Stopped")]
        BootDspStopped = 0x00,
        [Description("Wait after OS Init")]
        BootInit = 0x10,
        [Description("DFU Mode")]
        BootToDfu = 0x30,
        [Description("Normal")]
        BootNormal = 0x40
    }
}
