namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    /// <summary>
    /// Dialog page the connection view model shows; several workflow states map onto one page.
    /// </summary>
    public enum ConnectionViewModelStates
    {
        CommunicationInterface,
        DetectWireless,
        Connect,        
        Directionality,
        ValidatePinCode,
        CompressionSelection,
        DFS,
        /// <summary>
        /// Progress is the shared page for the steps that have no page of their own.
        /// </summary>
        Progress,
        Disconnect,
        Save,
        AutoREM,
        Warning,
        CloseWindow,
        TDStart,
        TDSelection,
        TDBackupTransfer,
        TDTransfering,
        TDTest,
        TDConnectionLost,
        TDWarning,
        TDRestore,
        TDRestoring,
        ExitFittingSoftware,
        AutoRelate,
        FirmwareInfo,
        ResetInstrumentPinCode,
        ResetInstrumentCommDevice,
        FactoryReset,
        InvalidPinWarning,
        ExplicitRead
    }
}
