/*
 * The values run 0 to 15 with no gaps. OK is 12 rather than 0, so a default or zero value means
 * NotSet, not success.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    // Matches RcStatus on host
    public enum RemoteChannelStatus
    {
        NotSet = 0,
        Initialized = 1,
        RatatoskMismatch = 2,
        InitializationTimeout = 3,
        Airlink2NotInitialized = 4,
        Airlink1NotSupported = 5,
        Airlink2UpdateNeeded = 6,
        Reset = 7,
        Disconnect = 8,
        SaveFailed = 9,
        RebootFailed = 10,
        RemoteChannelDisposed = 11,
        OK = 12,
        Failed = 13,
        SessionFailed = 14,
        WeblinkTimeout = 15
    }
}
