namespace CyveZo.Ratatosk.Fitting.FittingSessionExceptions
{
    using System;

    /// <summary>
    /// Error codes of detecting instruments
    /// </summary>
    [Serializable]
    public enum DetectErrorCode
    {
        Unknown,

        AlreadyDetecting,

        DetectionProtocolsAreNotSupported,

        FatalScanError,

        MultipleErrors,

        NotAllNodesFound,

        StartDetectFailed,

        StopDetectFailed,

        UnexpectedError,

        WorkflowBusy,
    }
}
