/*
 * Byte DFU status codes: request next data or all checks passed.
 */
namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    public enum DfuStatus : byte
    {
        RequestNextData = 0x01,
        AllCheckPassed = 0x0E,
    }
}
