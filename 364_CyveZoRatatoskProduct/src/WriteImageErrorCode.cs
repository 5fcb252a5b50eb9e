namespace CyveZo.Ratatosk.Product
{
    using System;

    /// <summary>
    /// Error code values for WriteImage exception
    /// </summary>
    [Serializable]
    public enum WriteImageErrorCode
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
        /// The HI application needs a currently unavailable support mode package
        /// </summary>
        MissingSupportMode,

        /// <summary>
        /// Write image failed and device connected may not be the same type as original write image
        /// </summary>
        IncompatibleDevice,

        /// <summary>
        /// Write image failed in the middle due to invalid firmware version
        /// </summary>
        InvalidFirmwareVersion,

        /// <summary>
        /// Layout item is missing
        /// </summary>
        MissingLayoutItem,

        /// <summary>
        /// Invalid mtu size. Example being Mtu size less then the threshold for a mtu change request request
        /// </summary>
        InvalidMtu,

        /// <summary>
        /// Device detected and connected while writing. This may interupt the write image
        /// </summary>
        DetectedWhileWriting,

        /// <summary>
        /// Time Out Of Writing
        /// </summary>
        TimeoutOfWriting,

        /// <summary>
        /// Communication state is wrong
        /// </summary>
        NotConnectedException,

        /// <summary>
        /// A communication error occurred
        /// </summary>
        CommunicationException,

        /// <summary>
        /// An argument exception occurred
        /// </summary>
        ArgumentException,

        /// <summary>
        /// An argument null exception occurred
        /// </summary>
        ArgumentNullException,

        /// <summary>
        /// A product exception occurred
        /// </summary>
        ProductException,

        /// <summary>
        /// Write image failed in the middle due to Timeout. Per instructions, wait for device reboot and retry
        /// </summary>
        TimeoutException,

        /// <summary>
        /// Invalid certificate
        /// </summary>
        InvalidCertificate,

        /// <summary>
        /// Invalid chunk data
        /// </summary>
        InvalidChunkData,

        /// <summary>
        /// Service error
        /// </summary>
        ServiceError,

        /// <summary>
        /// Connection error
        /// </summary>
        ConnectException,

        /// <summary>
        /// Write error
        /// </summary>
        WriteError,
        
        /// <summary>
        /// Error in bonding or authentication process
        /// </summary>
        BondingAuthException,

        /// <summary>
        /// Error in rebooting the device
        /// </summary>
        RebootFailed,

        /// <summary>
        /// The update file does not fit the device
        /// </summary>
        IncompatibleFile,

        /// <summary>
        /// The update archive could not be created
        /// </summary>
        CreateArchiveException,

        /// <summary>
        /// The device runs a newer firmware than the files to load
        /// </summary>
        FirmwareNewerThanFilesToLoad,

        /// <summary>
        /// The device was not found again after the update
        /// </summary>
        UnableToFindRepaired,
    }
}
