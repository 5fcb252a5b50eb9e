namespace CyveZo.Ratatosk.Fitting.FittingSessionExceptions
{
    using System;

    /// <summary>
    /// Error codes of synchronising an instrument
    /// </summary>
    [Serializable]
    public enum SynchronizeErrorCode
    {
        Unknown,

        CreateChannelException,

        GetProgramException,

        ProgramSynchronizeException,

        SetPropertyValuesException,

        SideToSideSynchronizationException,

        ValidateException,

        WorkflowBusy,
    }
}
