namespace CyveZo.Fuse2.HIFirmwareUpdate.Common
{
    /// <summary>
    /// Holds all paramerters that will be used in this application.
    /// NOTE: Use N/A for string value when name says False.
    /// </summary>
    public class HIFirmwareUpdateParameter
    {
        /// <summary>
        /// ReConfigure the side value.
        /// </summary>
        public const string ReconfigureSide = nameof(ReconfigureSide);

        /// <summary>
        /// Holds the detected side.
        /// </summary>
        public const string DetectedSide = nameof(DetectedSide);

        /// <summary>
        /// Holds the reconnect status.
        /// Only true availbale to use.
        /// N/A can be used when False.
        /// </summary>
        public const string Reconnect = nameof(Reconnect);

        /// <summary>
        /// Holds the simulate status of reconnect.
        /// Only true availbale to use.
        /// N/A can be used when False.
        /// </summary>
        public const string Simulate = nameof(Simulate);

        /// <summary>
        /// Holds the firmware update status.
        /// Only true availbale to use.
        /// N/A can be used when False.
        /// </summary>
        public const string UpdateFirmware = nameof(UpdateFirmware);

        /// <summary>
        /// Holds the firmware update simulate status
        /// Only true availbale to use.
        /// N/A can be used when False.
        /// </summary>
        public const string FirmwareUpdateSimulate = nameof(FirmwareUpdateSimulate);

        /// <summary>
        /// Holds the Connect without Updating Firmware status.
        /// Only true availbale to use.
        /// N/A can be used when False.
        /// </summary>
        public const string ConnectwithoutUpdatingFirmware = nameof(ConnectwithoutUpdatingFirmware);

        /// <summary>
        /// Holds the Firmware Update Availbale side.
        /// Right side available.
        /// Left side available.
        /// Both side avaialble.
        /// N/A can be used when not checked.
        /// </summary>
        public const string FirmwareUpdateAvailableSide = nameof(FirmwareUpdateAvailableSide);

        /// <summary>
        /// Holds the lost coonection side.
        /// Right side available.
        /// Left side available.
        /// Both side avaialble.
        /// N/A can be used when not checked.
        /// </summary>
        public const string LostConnectionSide = nameof(LostConnectionSide);

        /// <summary>
        /// Holds the Firmware Update Failed indicating side.
        /// Right side available.
        /// Left side available.
        /// Both side avaialble.
        /// N/A can be used.
        /// </summary>
        public const string FirmwareUpdateFailedSide = nameof(FirmwareUpdateFailedSide);

        /// <summary>
        /// Holds the Firmware Version Okay indicating side.
        /// This will be used when any device is connected in FW update mode.
        /// Right side available.
        /// Left side available.
        /// Both side avaialble.
        /// N/A can be used.
        /// </summary>
        public const string FirmwareVersionOkSide = nameof(FirmwareVersionOkSide);

        /// <summary>
        /// Holds failed connection flag to identify if a connection was attempted or not.
        /// The error message will be shown accordingly as below.
        /// Firmware Update Failure Case - If connection is not successfull after the firmware update has started or foumd.
        /// Connection Failure Case - If connection is not successful without firmware update.
        /// </summary>
        public const string ConnectionFailed = nameof(ConnectionFailed);

        /// <summary>
        /// New paramerter to indicate successful connection status. 
        /// Need to track AEP analytics.
        /// </summary>
        public const string ConnectionSuccess = nameof(ConnectionSuccess);

        /// <summary>
        /// Holds the retry request.
        /// Before triggering the retry feature we need to clear all flags using this paramerter.
        /// True when retry button is pressed from UI.
        /// False null
        /// </summary>
        public const string FirmwareUpdateRetryRequested = nameof(FirmwareUpdateRetryRequested);

        /// <summary>
        /// Holds the Firmware Update skip button status.
        /// True when skip button is pressed from UI.
        /// False when skip button status is null
        /// </summary>
        public const string FirmwareUpdateSkipRequested = nameof(FirmwareUpdateSkipRequested);

        /// <summary>
        /// Holds the Major Firmware Update Availbale side.
        /// Right side available.
        /// Left side available.
        /// Both side avaialble.
        /// N/A can be used.
        /// </summary>
        public const string MajorFirmwareUpdateAvailableSide = nameof(MajorFirmwareUpdateAvailableSide);

        /// <summary>
        /// High impact flag.
        /// Fitting instance will be deactived once this falg is received.
        /// True If user selected removefromfitting button from UI.
        /// False when flag status is null
        /// </summary>
        public const string RemoveFromFittingRequested = nameof(RemoveFromFittingRequested);

        /// <summary>
        /// Holds the Device In DFU Mode indicating Side.
        /// Right side available.
        /// Left side available.
        /// Both side avaialble.
        /// N/A can be used.
        /// </summary>
        public const string DeviceInDFUModeSide = nameof(DeviceInDFUModeSide);

        /// <summary>
        /// Holds the Device In DFU Mode Without FW Update indicating Side.
        /// Right side available.
        /// Left side available.
        /// Both side avaialble.
        /// N/A can be used.
        /// </summary>
        public const string DeviceInDFUModeWithoutUpdateSide = nameof(DeviceInDFUModeWithoutUpdateSide);

        /// <summary>
        /// If it is Only Update or Reconnect Targeting Failure case
        /// </summary>
        public const string OnlyUpdateAllowed = nameof(OnlyUpdateAllowed);
    }
}
