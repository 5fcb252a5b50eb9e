namespace CyveZo.Ratatosk.Fitting.FittingSessionExceptions
{
    using System;

    /// <summary>
    /// Error codes of connecting to an instrument
    /// </summary>
    [Serializable]
    public enum ConnectErrorCode
    {
        Unknown,

        AlreadyConnected,

        AuthenticationTokenNeeded,

        FailedToBleBond,

        FailedToBleConnect,

        FailedToNegotiateMtuSize,

        FailedToStartProgram,

        MicNotSupported,

        ReadingFittingBlockFailed,

        SettingsTransferRequired,

        SwitchToFittingModeAndReadBlockException,

        SwitchToFittingModeException,

        SwitchToFittingModeFailed,

        Validation,

        WorkFlowBusy,
    }
}
