/*
 * Byte values choosing the DSP application image to boot; None and Normal both carry the
 * description "Normal".
 */
namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    using System.ComponentModel;

    public enum BootDspAppImage : byte
    {
        [Description("Normal")]
        None = 0x00,
        [Description("Insitu")]
        Insitu = 0x20,
        [Description("DFS")]
        DFS = 0x30,
        [Description("Normal")]
        Normal = 0x40
    }
}
