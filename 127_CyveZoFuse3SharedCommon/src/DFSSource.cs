namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// None is the default, meaning no DFS data source.
    /// </summary>
    public enum DFSSource
    {
        None,
        Noah,
        HearingInstrument,
    }

    /// <summary>
    /// Values are explicit status codes; only zero means success, every non-zero code is a failure
    /// or state.
    /// </summary>
    public enum DFSStatusCodes
    {
        /// <summary>
        /// DFS system detected no fault in the measurement
        /// </summary>
        DFSInitSuccess                   = 0,
        //  DFS system not (yet) initialized
        DFSInitNotInitialized            = 1,
        //  DFS measurements forced to exit (large noise level)
        DFSInitAborted                   = 2,
        //  DFS measurements noisy (affecting stimulus measurement)
        DFSInitNoisyF                    = 3,
        //  DFS measurements noisy (affecting respond measurement)
        DFSInitNoisyR                    = 4,
        //  DFS measurements noisy (affecting microphone response measurement)
        DFSInitNoisyMie                  = 5,
        //  Some unspecific matlab error
        DFSInitMathError                 = 6,
        //  Generic file error
        DFSInitWriteLogError             = 7,
        //  Measurement failed
        DFSInitFailed                    = 8,
        //  Measurement had too high group delay
        DFSInitDelayTooLarge             = 9,
        //  Measured response not steady enough
        DFSInitUnstableDevice            = 10,
        //  Acoustic/vent modeling is disabled 
        DFSInitModelingDisabled          = 11,
        //  Acoustic/vent modeling was disabled due to bad measurements
        DFSInitProblemInOmniModel        = 12,
        //  Unknown/not specified problem
        DFSInitTypeNotSpecified          = 13,
        //  Probe tube not connected
        DFSInitNotSynchronized           = 14,
        //  Low battery has occurred during measuring
        DFSInitLowBatteryOccured         = 15,
        /// <summary>
        /// This code has no description; it follows the low battery code as 16.
        /// </summary>
        DFSDisconnected                  = 16
    }
}
