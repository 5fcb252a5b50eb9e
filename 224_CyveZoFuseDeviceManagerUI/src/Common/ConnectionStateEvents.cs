namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    public enum ConnectionStateEvents
    {
        /// <summary>
        /// Continue is 0, so an unassigned event field reads as Continue, not None.
        /// </summary>
        Continue,
        Back,
        Failed,
        CommunicationDeviceSelected,
        WirelessDevicesSelected,
        DevicesDetected,
        ConnectChannelsCompleted,
        ReadInfospaceCompleted,
        InitialFitCompleted,
        ConnectHearingInstrumentsCompleted,
        ReconfigurationNeeded,
        ReconfigurationNotNeeded,
        ReconfigurationCompleted,
        DeviceUpdateNeeded,
        IgnoreDeviceUpdate,
        DeviceUpdateCompleted,
        AudiogramChangeNeeded,
        FittingDataChangeNeeded,        
        ReadDevicesCompleted,
        Retry,
        SimulateMissingDevice,
        BinauralToMonauralSession,
        ReplaceDeviceWirelessConnection,
        UseConnected,
        CreateTempActiveProductsCompleted,
        SaveDevicesCompleted,
        SynchronizeTempToInstrument,
        UseSession,
        InitialFit,
        Insitu,
        ExitFittingSoftware,
        SynchronizeTempToInstrumentCompleted,
        ReplaceInstruments,
        Cancel,
        ReadDevice,
        DetectNormally,
        CloseDialog,
        ZeroDbAudiogram,
        StartResetToFactory,
        WrongProductRemoved,
        ShowSatisfyWarning,
        Option,
        ComDeviceRefreshReconnectFailed,
        ComDeviceRefreshRepalceFailed,
        ShowWarning,
        ReConnectSucceeded,
        ShowBackupTransfer,
        ShowRestore,
        ShowConnectionLost,
        StartOver,
        /// <summary>
        /// None sits at 50, not at the start or end. Inserting a member above it shifts every later
        /// value, for example ComDeviceRefreshReconnect at 53.
        /// </summary>
        None,
        PreResetInstrumentSucceeded,
        PreResetInstrumentFailed,
        ComDeviceRefreshReconnect,
    }
}
