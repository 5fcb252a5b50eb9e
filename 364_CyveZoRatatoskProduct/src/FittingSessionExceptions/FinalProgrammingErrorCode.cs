namespace CyveZo.Ratatosk.Product.FittingSessionExceptions
{
    using System;

    /// <summary>
    /// Error code values for FinalProgramming exception
    /// </summary>
    [Serializable]
    public enum FinalProgrammingErrorCode
    {
        /// <summary>
        /// Unknown error
        /// </summary>
        Unknown,

        /// <summary>
        /// Multiple errors occurred while performing the operation
        /// </summary>
        MultipleErrors,

        /// <summary>
        /// Unexpected error
        /// </summary>
        UnexpectedError,

        /// <summary>
        /// Workflow is busy
        /// </summary>
        WorkflowBusy,

        /// <summary>
        /// Failed to connect
        /// </summary>
        NotConnect,

        /// <summary>
        /// Failed to validate
        /// </summary>
        ValidateException,

        /// <summary>
        /// Failed to create channel
        /// </summary>
        CreateChannelException,

        /// <summary>
        /// Failed to write mini identification item
        /// </summary>
        WriteMiniIdentificationItemException,

        /// <summary>
        /// Failed to write fitting block
        /// </summary>
        WriteFittingBlockException,

        /// <summary>
        /// Failed to finalize hearing instrument
        /// </summary>
        FinalizeHearingInstrumentException,

        /// <summary>
        /// Failed to write global properties program
        /// </summary>
        WriteGlobalPropertiesProgramException,

        /// <summary>
        /// Failed to write program
        /// </summary>
        WriteProgramException,

        /// <summary>
        /// Failed to update program bit vector
        /// </summary>
        UpdateProgramBitVectorException,

        /// <summary>
        /// Failed to modify pairing table
        /// </summary>
        WritePairingTableException,

        /// <summary>
        /// Failed to write layout item
        /// </summary>
        WriteLayoutItemException,

        ProgrammingFailed,

    }
}
