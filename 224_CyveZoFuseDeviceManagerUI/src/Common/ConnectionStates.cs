namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    public enum ConnectionStates
    {
        SelectCommDevice,
        NoCommDevice,
        DetectWireless,
        Detect,
        DetectDone,
        DeviceMissing,
        ClientDataMismatch,
        ConnectChannels,
        ConnectHearingInstruments,
        DeviceDifferent,
        UseConnectedFittingDataMismatch,
        DeviceCorrupt,
        DeviceFactoryCorrupt,
        InitialFit,
        BinauralToMonaural,
        BinauralToMonauralDeviceMissing,
        BinauralToMonauralDeviceDifferent,
        SimulateMissingDevice,
        CreateTempProducts,
        CreateTempProductSideTransfer,
        TransferTempToActiveProducts,
        Directionality,
        ReconfigureCheck,
        CompressionSelection,
        ReconfigureRecommend,
        Reconfigure,
        PhysicalProperties,
        DeviceUpdateCheck,
        DeviceUpdate,
        DeviceUpdateIgnore,
        FittingDateMismatch,
        AudiogramMissing,
        AudiogramMismatch,
        Read,
        ReadAdl,
        ReadInfoSpace, 
        ValidatePinCode,
        Save,
        RecalculateGains,
        SetZeroDbAudioGram,
        SatisfyCheck,
        AutoREM,
        FirstFitDone,
        DfsCalibration,
        SetStateMachineProperties,
        VerifyWiredDevices,
        /// <summary>
        /// Warning members form one consecutive run from 46 to 53, and Error members follow
        /// directly from 54 to 61.
        /// </summary>
        WarningOtherMarket,
        WarningDb,
        WarningDeviceSwapped,
        WarningProgramMismatch,
        WarningMissingOptions,
        WarningBinauralMismatch,
        WarningSatisfyCompletion,
        WarningAccessoryMismatch,
        ErrorDetect,
        ErrorConnect,
        ErrorDeviceUpdate,
        ErrorReconfigure,
        ErrorInitialFit,
        ErrorRead,
        ErrorSave,
        ErrorMonauralToBinaural,
        LostConnection,
        LostConnectionExpressFit,
        MonauralToBinaural,
        ReplaceWireless,
        CloseDialog,
        ExitFittingSoftware,        
        /// <summary>
        /// TD steps run consecutively from TDStart at 68 to TDConnectionLost at 76.
        /// </summary>
        TDStart,
        TDSelection,
        TDBackupTransfer,
        TDTransfering,
        TDTest,
        TDRestore,
        TDRestoring,
        TDWarning,
        TDConnectionLost,
        PreSave,
        AutoRelate,        
        /// <summary>
        /// Factory and firmware reset steps come in pairs with the factory member first. The last
        /// pair reverses this, with FirmwareClearSession before FactoryClearSession.
        /// </summary>
        FactoryResetCommDevice,
        FirmwareResetCommDevice,
        FactoryPreResetInstrument,
        FirmwarePreResetInstrument,
        FactoryResetSetProperties,
        FirmwareResetSetProperties,
        ResetInstrumentPinCode,
        FactoryReset,
        FirmwareReset,
        InvalidPinWarning,
        InitializeExplicitRead,
        ExplicitRead,
        FirmwareInfo,
        FirmwareClearSession,
        /// <summary>
        /// FactoryClearSession is the last member, at 93.
        /// </summary>
        FactoryClearSession
    }
}
