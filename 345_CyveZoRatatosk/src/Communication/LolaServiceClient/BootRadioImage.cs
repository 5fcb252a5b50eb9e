/*
 * Byte values choosing which radio image to boot: none, mini DFU, DFU or the normal image.
 */
namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    using System.ComponentModel;

    public enum BootRadioImage : byte
    {
        [Description("None")]
        None = 0x00,
        [Description("Mini DFU")]
        MiniDfu = 0x20,
        [Description("DFU")]
        Dfu = 0x30,
        [Description("Normal")]
        Normal = 0x40
    }
}
