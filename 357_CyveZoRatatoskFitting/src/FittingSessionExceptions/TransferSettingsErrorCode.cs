namespace CyveZo.Ratatosk.Fitting.FittingSessionExceptions
{
    using System;

    /// <summary>
    /// Error codes of transferring the settings of one instrument to another
    /// </summary>
    [Serializable]
    public enum TransferSettingsErrorCode
    {
        Unknown,

        MultipleErrors,

        ValidateException,

        CreateChannelException,

        ConnectException,

        FinalProgrammingException,

        BlackboardException,

        UnableToAlignPrograms,

        UnableToReadFittingBlock,

        UnableToCreateHearingInstrument,

        UnableToCreateBleIdentifier,

        UnableToConvertBleIdentifier,

        UnableToMapDeviceNameToXdi,

        UpdateTheGattPageVersionException,

        TransferSettingsFallbackException,
    }
}
