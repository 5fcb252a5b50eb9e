/*
 * Byte codes that tell a waiting notice from a DFU status notice.
 */
namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    public enum BleDfuNotifyType : byte
    {
        Waiting = 0x01,
        DfuStatus = 0x20
    }
}
