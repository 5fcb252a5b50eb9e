namespace CyveZo.Ratatosk.Product
{
    using System;

    /// <summary>
    /// Error code for GetFittingBlockInfo
    /// </summary>
    [Serializable]
    public enum FittingBlockInfoErrorCode
    {
        /// <summary>
        /// An unknown error occurred
        /// </summary>
        Unknown,

        /// <summary> 
        /// An exception occurred when validating the input arguments
        /// </summary>
        ValidateArguments,

        /// <summary>
        /// Multiple errors occurred
        /// </summary>
        MultipleErrors,

        /// <summary>
        /// Invocation of a blackboard command failed 
        /// </summary>
        BlackboardCommand,

        /// <summary>
        /// The requested fitting block was not found
        /// </summary>
        MissingFittingBlock,

        /// <summary>
        /// Reading the fitting block information failed
        /// </summary>
        GetBlockInfoError,

        /// <summary>
        /// The operation is not valid in the instrument's state
        /// </summary>
        InvalidOperation,

        /// <summary>
        /// The instrument's shell reported an error
        /// </summary>
        BlueShellError,

        /// <summary>
        /// An argument was not valid
        /// </summary>
        ArgumentException,
    }
}
