namespace CyveZo.Ratatosk.Communication.Authentication.MicMonitor
{
    /// <summary>
    /// Where a message integrity check failed.
    /// </summary>
    public enum MicErrorType
    {
        UnknownMicError,
        MasterDetectedMicError,
        MicValidationError
    }
}
