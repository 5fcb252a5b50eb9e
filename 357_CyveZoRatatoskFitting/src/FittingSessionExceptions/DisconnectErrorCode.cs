namespace CyveZo.Ratatosk.Fitting.FittingSessionExceptions
{
    using System;

    /// <summary>
    /// Error codes of disconnecting an instrument
    /// </summary>
    [Serializable]
    public enum DisconnectErrorCode
    {
        Unknown,

        DisconnectFailed,

        StopMonitoringFailed,
    }
}
