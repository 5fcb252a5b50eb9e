/*
 * Lists bridge states: idle, calibrating and the measurement phases.
 */
namespace CyveZo.Fuse2.AutoREM2.Backend
{
    public enum RemState
    {
        Idle,
        Calibrating,
        Reuring,
        Reiring,
        AutoRemReiring
    }
}
