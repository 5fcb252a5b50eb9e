/*
 * Ushort codes for receiver configuration state, compared by equality and not as flags.
 */
namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    public enum EpsonFlashParameterStatus : ushort
    {
        RhiEpsonRxNotVerified = 0x0000,
        RhiEpsonRxConfigOutdated = 0x0031,
        RhiEpsonRxConfigUpdating = 0x0054,
        RhiEpsonRxConfigUpdated = 0x0084,
        RhiEpsonRxConfigOk = 0x00B0
    }
}
