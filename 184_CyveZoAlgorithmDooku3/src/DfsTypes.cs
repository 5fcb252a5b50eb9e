namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// List of possible HI microphone configurations.
    /// </summary>
    public enum HiMicrophone
    {
        /// <summary>
        /// Front microphone as the hearing instrument microphone.
        /// </summary>
        Front,
        /// <summary>
        /// Rear microphone as the hearing instrument microphone.
        /// </summary>
        Rear,
        /// <summary>
        /// Middle-in-ear microphone.
        /// </summary>
        Mie
    }

    /// <summary>
    /// List of possible error codes for the DFS1 initialization function.
    /// </summary>
    public enum DfsInitErrorCode
    {
        /// <summary>
        /// Zero is success, so a default or zero-filled value reads as success rather than as not
        /// initialized; anything that must start unset has to be assigned DFSInitNotInitialized
        /// explicitly.
        /// </summary>
        DFSInitSuccess = 0,
        DFSInitNotInitialized = 1,
        DFSInitAborted = 2,
        /// <summary>
        /// The three noise codes pair with the Front, Rear and Mie members of HiMicrophone.
        /// </summary>
        DFSInitNoisyF = 3,
        DFSInitNoisyR = 4,
        DFSInitNoisyMie = 5,
        DFSInitMathError = 6,
        DFSInitWriteLogError = 7,
        DFSInitFailed = 8,
        DFSInitDelayTooLarge = 9,
        DFSInitUnstableDevice = 10,
        /// <summary>
        /// Values are numbered explicitly, so reordering keeps each code's number, and any new code
        /// needs an unused number.
        /// </summary>
        DFSInitModelingDisabled = 11,
        /// <summary>
        /// The device measured no noise (its init scale is zero), so no response can be modelled.
        /// </summary>
        DFSInitZeroNoise = 12,
    }

    /// <summary>
    /// List of possible fitting-frequency algorithms.
    /// </summary>
    public enum FreqStyle
    {
        /// <summary>
        /// For Dooku2.
        /// </summary>
        LS,

        /// <summary>
        /// QP without constraints.
        /// </summary>
        LSQP,

        /// <summary>
        /// Iterative LSQP that handles a-priori weights.
        /// </summary>
        IWLSQP,

        /// <summary>
        /// Don't apply any fitting-frequency ranges.
        /// </summary>
        IGN
    }

}
