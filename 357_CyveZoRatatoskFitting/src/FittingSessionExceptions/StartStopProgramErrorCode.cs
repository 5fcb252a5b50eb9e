namespace CyveZo.Ratatosk.Fitting.FittingSessionExceptions
{
    using System;

    /// <summary>
    /// Error codes of starting or stopping a program
    /// </summary>
    [Serializable]
    public enum StartStopProgramErrorCode
    {
        Unknown,

        BlackboardError,

        MultipleErrors,

        ProductException,

        SettingsTransferRequiredException,

        Timeout,

        ValidateException,

        WorkflowBusy,
    }
}
