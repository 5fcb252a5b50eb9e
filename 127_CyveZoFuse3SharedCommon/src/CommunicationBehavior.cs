using System.ComponentModel;

namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Several strings carry a ":0" suffix while Hipro and NoahLink do not, so comparisons must use
    /// the exact string for each device.
    /// </summary>
    public static class CommunicationDeviceTypeStrings
    {
        public const string Hipro = "Hipro";
        public const string HiproUSB = "Hipro:0";
        public const string NoahLink = "NoahLink";
        public const string SpeedLink = "SpeedLink:0";
        public const string FittingDongle = "FittingDongle:0";
        public const string WebLink = "WebLink:0";
    }
    
    /// <summary>
    /// Values are explicit and sparse; NotSet is -1 so zero stays a real device, Hipro.
    /// </summary>
    public enum CommunicationDeviceTypes
    {
        //"use this enumeration value when not set to an actual communication device. 
        //Should normally be replaced with the communication device that was detected
        NotSet = -1,
        //"the device type name will be at resource string 828. prior to windows mobile it migh also be HiPro
        [Description("828")]
        Hipro = 0, //CommunicationDeviceTypeStrings.Hipro  
        //"the device type name will be at resource string 829
        [Description("829")]
        NoahLink = 1,  //CommunicationDeviceTypeStrings.NoahLink  
        //"the device type name will be at resource string 830
        [Description("830")]
        SpeedLink = 2,
        //Used in Remote Scenarios
        [Description("9022")]
        FittingDongle = 4,
        /// <summary>
        /// The Description holds a resource string number for the display name, not the name
        /// itself.
        /// </summary>
        [Description("10337")]
        WebLink = 8, //Web Link Is only used in Remote Scenarios
        OpenVocaWireless = 16,
        IronWireless = 32,
        OnlySoftware = 64,
        NoiOS = 128,
        HelixNfmi = 256,
    }
    /// <summary>
    /// Members take implicit values in order, so inserting one renumbers every later status; add
    /// new ones at the end.
    /// </summary>
    public enum CommunicationStatusMessage
    {
        //"We've selected the comminucations Device, and now after booting it we can read the device"
        Success,
        //"Channel was not created When selecting specified communication device"
        ChannelNotCreated,
        //"Platform Initialization returned false"
        InvalidPlatformConfiguration,
        //"where boot fails for some reason other than low battery."
        BootChannelFailed,
        //"No communication device is selected! Try selecting manually"
        NoCommunicationDeviceSelected,
        //"No communication device is attached"
        NoCommunicationDeviceAttached,
        //"Instrument does not have correct domeType"
        UnknownInstrument,
        //"Instrument has a DoNotBootFlag set"
        DoNotBootFlagSetFinalProgramming,
        //"Instrument has a DoNotBootFlag set"
        DoNotBootFlagSetDfsCalibration,
        //"Instrument has a DoNotBootFlag set"
        DoNotBootFlagSetDeviceUpdateRight,
        //"Instrument has a DoNotBootFlag set"
        DoNotBootFlagSetDeviceUpdateLeft,
        //"Instrument does not have a DU or needs an update"
        DeviceUpdateNotNeeded,
        //"Instrument has a DU that needs an update"
        DeviceUpdateRightNeeded,
        //"Instrument has a DU that needs an update"
        DeviceUpdateLeftNeeded,
        //"Instrument has a DU that needs an update"
        DeviceUpdateBothNeeded,
        //"The Communication dongle needs an update"
        CommunicationDeviceUpdateNeeded,
        //"A slipchannel boot command failed"
        CommandFailed,
        //"BatteryLow"
        BatteryLow,
        //"Device was not connected as expected after the Connect was finished "
        DeviceNotConnected,
        //"Instrument returned an invalid access error "
        InvalidPinCode,
        //General Nak
        UnsupportedDeviceVersion,
        //"User canceled boot reading Connect dialog box"
        Canceled,
        //Instruments cannot be combined
        ProductsCannotBeFitBinaurally,
        /// <summary>
        /// Set when the connection context reports it was aborted, distinct from a user cancel.
        /// </summary>
        Aborted,//connectionContext.IsAborted is true
        DetectFailed,
        DetectCancel,
        AuthenticationException,
        FailedDeviceNeedsUnpairing,
        //"Instrument had a soft bit crashed and requested a reboot."
        FailedDeviceNeedsReboot,
        FailedDeviceNeedsToBeRemovedFromCharger,
        DeviceSerialNumberMismatch,
        DeviceConfigurationMismatch,
        Connected,
        //"Instrument has TSG turned off, it will need to be turned on manually in he patient view to proceed.
        TsgTurnedOff,
        /// <summary>
        /// Success states are Success, Connected and this one; the others report a failure or
        /// needed action.
        /// </summary>
        ConnectionSuccessWithAnyDeviceInDFUMode,
        ApplicationError,
        BondingIssue,
        Communication_Disconnect_EXTERNAL,
        CommunicationsFailure,
        ConsentReadTimedOutMessage,
        ConsentTimedOutMessage,
        DeviceConnectedInDFUMode,
        Error,
        FailedToStartPrograms,
        Failure,
        FatalError,
        GainsSelectionOutOfSync,
        GeneralError,
        HiSerialNumberMismatchMessage,
        HwCommunicationErrorMessage,
        INSTRUMENT_DATA_TRANSFER_ERROR,
        NoResponse,
        None,
        SelectedHIsConfigurationsDoNotMatch,
        SideUpdatingProperty,
        SwitchOffDeviceCommandResponseError,
        SynchronizeError,
        TransferSettingsFailed,
        TsgRestrictionHit,
        ConnectFailed,
        DeviceInformationValidating,
        FirmwareUpdateFailed,
        ConnectionUnavailable,
        ValidationInterruptedByUnknownError,
    }

    /// <summary>
    /// Simulate is explicitly zero, so an unset window state means simulation, not Connect.
    /// </summary>
    public enum ConnectionWindowState
    {
        //remote simulation
        Simulate = 0,
        Connect,
        LostConnection,
        //"Used for targeting in on the ReceiverLostConnectionOrBatteryIsLow after build 250
        ReceiverLostConnection,
        Reconfigure,
        DfsCalibration,
        ExpressFitFull,
        ExpressFitNoCalibration,
        ExpressFitNoAutoREM,
        ExpressFitBasic,
        ExitFittingSoftware,
        FactoryReset,
        Read,
        Save,
        HITest,
        FirmwareUpdate,
        ExpressFitReconfigure,
        DfsCalibrationAndSave,
        DfsCalibrationAndExitFittingSoftware
    }
}
