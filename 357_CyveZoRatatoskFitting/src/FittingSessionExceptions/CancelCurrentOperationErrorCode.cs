namespace CyveZo.Ratatosk.Fitting.FittingSessionExceptions
{
    using System;

    /// <summary>
    /// Error codes of cancelling the current operation
    /// </summary>
    [Serializable]
    public enum CancelCurrentOperationErrorCode
    {
        Unknown,

        CancelCurrentOperationFailure,
    }
}
