/*
 * Signalling modes: Off is zero, then On and AlwaysReject.
 */
namespace CyveZo.Nibelung.Communication.Base.L2CAP {
    public enum L2CapSignallingMode
    {
        Off = 0,
        On=1,
        AlwaysReject = 2
    }
}
