namespace CyveZo.Ratatosk.Fitting.FittingSessionExceptions
{
    using System;

    /// <summary>
    /// Error codes of monitoring an instrument
    /// </summary>
    [Serializable]
    public enum MonitorErrorCode
    {
        Unknown,

        InvalidOperationException,

        NotSupportedException,
    }
}
