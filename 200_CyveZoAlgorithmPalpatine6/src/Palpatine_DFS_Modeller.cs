/*
 * Declares three enums with explicit integer values: a front/rear choice, a four-member style
 * selector, and result codes for a DFS modeller's initialisation.
 */
using CyveZo.Algorithm.Palpatine6;

namespace CyveZo.Algorithm.Palpatine6
{
    public enum HiMicrophone
    {
        Front = 0,
        Rear = 1,
    }

    public enum FreqStyle
    {
        LS = 0,
        LSQP = 1,
        IWLSQP = 2,
        IGN = 3,
    }

    ///******************************
    /// DFS Modeller Result Codes
    ///******************************
    public enum DfsInitErrorCode
    {
        /// <summary>
        /// Zero is the only success value, and each nonzero member names a different failure or
        /// status.
        /// </summary>
        DFSInitSuccess = 0,
        DFSInitNotInitialized = 1,
        DFSInitAborted = 2,
        DFSInitNoisyF = 3,
        DFSInitNoisyR = 4,
        DFSInitMathError = 5,
        DFSInitWriteLogError = 6,
        DFSInitFailed = 7,
        DFSInitDelayTooLarge = 8,
        DFSInitUnstableDevice = 9,
    }


}
