/*
 * None is 0, and the remaining states take 1 to 6 in declaration order.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum ProgramMismatchStates
    {
        None = 0,
        InitialFit, 
        Read,
        Connect,
        SyncBinauralPrograms,
        SyncHighMidLow,
        MasterApplied
    }
}
