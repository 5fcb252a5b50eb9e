/*
 * None is 0, and the others count up from 1 to 10 in order, so reordering the members renumbers
 * them.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum ReceiverMismatchState
    {
        None = 0,
        PowerMismatch,
        TypeChangedToMaRIEMismatch,
        TypeMismatch,
        SideMismatch,
        SizeMismatch,
        RedetectFailedMismatch,
        SerialNumberMismatch,
        SizeAndPowerLevelMismatch,
        OneReceiverMissingOnePresent,
        BothReceiversMissing
    }
}
