/*
 * Holds string constants in four static classes: parameter keys for the connection flow, region
 * names, and two sets of view names. Every value comes from nameof on its own field, so the string
 * always equals the identifier; for example, Connect holds "Connect". Connection states use
 * ConnectionParameter values as keys into Context.Parameters, both through the indexer and through
 * Has. Field names in one class must differ, so the keys within each class are distinct. Because
 * they are const, the values are compiled into every caller, and callers in other assemblies must
 * be rebuilt after a change.
 */
namespace CyveZo.Fuse2.Connection.Common;

/// <summary>
/// Renaming a field here also changes its key. For example, renaming Region to RegionName turns the
/// key "Region" into "RegionName", and a value stored under the old string is no longer found by
/// code built with the new one.
/// </summary>
public static class ConnectionParameter
{
    /// <summary>
    /// Connect and Reconnect are separate keys, so checking one with Has says nothing about whether
    /// the other is present.
    /// </summary>
    public const string Connect = nameof(Connect);
    public const string Reconnect = nameof(Reconnect);
    /// <summary>
    /// Left and right get their own keys instead of one shared key, so each ear's value is stored
    /// and read independently.
    /// </summary>
    public const string LeftUIDeviceImagePaths = nameof(LeftUIDeviceImagePaths);
    public const string RightUIDeviceImagePaths = nameof(RightUIDeviceImagePaths);

    /// <summary>
    /// The key name does not show the stored value's type. A reader calling GetValueAs must ask for
    /// the same type the writer stored.
    /// </summary>
    public const string DeviceMissingSide = nameof(DeviceMissingSide);
    public const string SimulateSide = nameof(SimulateSide);
    public const string LeftProduct = nameof(LeftProduct);
    public const string RightProduct = nameof(RightProduct);
    public const string LeftDeviceInformation = nameof(LeftDeviceInformation);
    public const string RightDeviceInformation = nameof(RightDeviceInformation);

    public const string Simulate = nameof(Simulate);
    public const string SimulationFailed = nameof(SimulationFailed);
    public const string DeviceDifferentSide = nameof(DeviceDifferentSide);

    /// <summary>
    /// A key of its own, distinct from FirmwareUpdateRetryRequested further down, so the two
    /// requests never share a stored value.
    /// </summary>
    public const string RetryRequested = nameof(RetryRequested);

    public const string UseConnectedSide = nameof(UseConnectedSide);
    public const string UseSessionSide = nameof(UseSessionSide);
    public const string ClientDataMismatchSide = nameof(ClientDataMismatchSide);

    public const string InitialFitSide = nameof(InitialFitSide);
    public const string NewActiveProductSide = nameof(NewActiveProductSide);

    public const string ReadSide = nameof(ReadSide);
    public const string CanUseSession = nameof(CanUseSession);
    public const string InsituRequested = nameof(InsituRequested);
    public const string InvalidAudiogramSide = nameof(InvalidAudiogramSide);
    public const string FittingDataMismatchSide = nameof(FittingDataMismatchSide);
    public const string ReconfigureSelectionSide = nameof(ReconfigureSelectionSide);
    public const string ReconfigurationFailed = nameof(ReconfigurationFailed);
    public const string RemoveFromFittingRequested = nameof(RemoveFromFittingRequested);

    public const string PhysicalPropertiesSide = nameof(PhysicalPropertiesSide);
    public const string GainAdjustmentPropertiesSide = nameof(GainAdjustmentPropertiesSide);

    public const string InitializeFittingFromSessionSide = nameof(InitializeFittingFromSessionSide);
    public const string ConnectSide = nameof(ConnectSide);
    public const string VerifyDevicesFailed = nameof(VerifyDevicesFailed);
    public const string ConnectionFailed = nameof(ConnectionFailed);
    /// <summary>
    /// InitiateLiveAssistanceSuperState only tests whether this key is present; the value stored
    /// under it is not read there.
    /// </summary>
    public const string CommunicationDeviceNotAvailable = nameof(CommunicationDeviceNotAvailable);

    public const string BinauralMismatchType = nameof(BinauralMismatchType);

    public const string DisplayOnConnectSide = nameof(DisplayOnConnectSide);
    public const string ValidatePinCodeSide = nameof(ValidatePinCodeSide);
    /// <summary>
    /// The key keeps the identifier's exact casing, "IsPermanentPinInValid". Look it up through
    /// this constant, not a retyped string.
    /// </summary>
    public const string IsPermanentPinInValid = nameof(IsPermanentPinInValid);

    public const string AudiogramMismatchSide = nameof(AudiogramMismatchSide);
    public const string UseInstrumentAudiogram = nameof(UseInstrumentAudiogram);
    public const string UseSessionAudiogram = nameof(UseSessionAudiogram);

    /// <summary>
    /// CompressionSelectionSide is followed by three separate keys, LinearFitting,
    /// SemiLinearFitting and WDRCFitting, each with its own string.
    /// </summary>
    public const string CompressionSelectionSide = nameof(CompressionSelectionSide);
    public const string LinearFitting = nameof(LinearFitting);
    public const string SemiLinearFitting = nameof(SemiLinearFitting);
    public const string WDRCFitting = nameof(WDRCFitting);

    public const string SatisfyEnabledSide = nameof(SatisfyEnabledSide);
    public const string SatisfyCompletedSide = nameof(SatisfyCompletedSide);
    public const string DeviceOptionsMismatchSide = nameof(DeviceOptionsMismatchSide);
    public const string ShouldVerifyCommunicationDevice = nameof(ShouldVerifyCommunicationDevice);
    public const string ConfigurationChangedSide = nameof(ConfigurationChangedSide);

    /// <summary>
    /// These are two per-ear keys plus one Side key. The per-ear ones are distinct strings, so left
    /// and right entries never overwrite each other.
    /// </summary>
    public const string LeftDiscoveredItemError = nameof(LeftDiscoveredItemError);
    public const string RightDiscoveredItemError = nameof(RightDiscoveredItemError);
    public const string DiscoveredItemErrorSide = nameof(DiscoveredItemErrorSide);

    public const string ReplaceInstrument = nameof(ReplaceInstrument);

    public const string LostConnectionSide = nameof(LostConnectionSide);

    public const string UpdateFirmware = nameof(UpdateFirmware);
    /// <summary>
    /// The value is "ConnectwithoutUpdatingFirmware" with a lowercase w, copied from the
    /// identifier. A retyped key with different casing is a different string.
    /// </summary>
    public const string ConnectwithoutUpdatingFirmware = nameof(ConnectwithoutUpdatingFirmware);
    public const string FirmwareUpdateAvailableSide = nameof(FirmwareUpdateAvailableSide);
    public const string FirmwareUpdateFailedSide = nameof(FirmwareUpdateFailedSide);
    public const string FirmwareVersionOkSide = nameof(FirmwareVersionOkSide);
    public const string FirmwareUpdateSkipRequested = nameof(FirmwareUpdateSkipRequested);
    public const string FirmwareUpdateRetryRequested = nameof(FirmwareUpdateRetryRequested);
    public const string FirmwareUpdateSimulate = nameof(FirmwareUpdateSimulate);
    public const string MajorFirmwareUpdateAvailableSide = nameof(MajorFirmwareUpdateAvailableSide);

    public const string DeviceInDFUModeSide = nameof(DeviceInDFUModeSide);
    public const string DeviceInDFUModeWithoutUpdateSide = nameof(DeviceInDFUModeWithoutUpdateSide);

    public const string Region = nameof(Region);

    public const string IsLiveAssistance = nameof(IsLiveAssistance);
    public const string LiveAssistanceSide = nameof(LiveAssistanceSide);

    public const string IsReadOnlyForTSGDevice = nameof(IsReadOnlyForTSGDevice);
    /// <summary>
    /// InitiateLiveAssistanceSuperState reads this as a bool. It picks the MainSystemContent region
    /// when true and ShellContent when false.
    /// </summary>
    public const string IsSessionDocked = nameof(IsSessionDocked);
    public const string InstrumentSelectionRequested = nameof(InstrumentSelectionRequested);
    public const string Replace = nameof(Replace);
    public const string SameProductAsSessionSide = nameof(SameProductAsSessionSide);
    public const string SameModelDifferentSNAndNotFreshSide = nameof(SameModelDifferentSNAndNotFreshSide);
    public const string DetectionFailedSide = nameof(DetectionFailedSide);
    public const string DetectedDeviceMajorVersionNotSupportedSide = nameof(DetectedDeviceMajorVersionNotSupportedSide);

    public const string WrongProductIDSide = nameof(WrongProductIDSide);
    public const string TechnologyLevelUpgradeSide = nameof(TechnologyLevelUpgradeSide);
    public const string TechnologyLevelChangedFromFitting = nameof(TechnologyLevelChangedFromFitting);

    /// <summary>
    /// There are four receiver keys, split by connected or session and by right or left. Each
    /// combination is stored separately.
    /// </summary>
    public const string ReceiverConnectedRight = nameof(ReceiverConnectedRight);
    public const string ReceiverConnectedLeft = nameof(ReceiverConnectedLeft);
    public const string ReceiverSessionRight = nameof(ReceiverSessionRight);
    public const string ReceiverSessionLeft = nameof(ReceiverSessionLeft);
    public const string CalibrationRequested = nameof(CalibrationRequested);
    public const string ProceedSide = nameof(ProceedSide);
    public const string ReceiverFailedSimulateRequested = nameof(ReceiverFailedSimulateRequested);
    public const string ReceiverFailedDeviceRemoveRequested = nameof(ReceiverFailedDeviceRemoveRequested);
    public const string ReceiverFailedDeviceReplaceRequested = nameof(ReceiverFailedDeviceReplaceRequested);
    public const string ReceiversConnected = nameof(ReceiversConnected);

    public const string TroubleshootRequested = nameof(TroubleshootRequested);
    public const string ReDetectReceiver = nameof(ReDetectReceiver);
    public const string ReceiverChanged = nameof(ReceiverChanged);
    public const string DifferentReceiverSide = nameof(DifferentReceiverSide);
    public const string ReplaceRequestedSide = nameof(ReplaceRequestedSide);
    public const string NoReceiverError = nameof(NoReceiverError);
    public const string NotCompatibleReceiver = nameof(NotCompatibleReceiver);
    /// <summary>
    /// Per-ear initial receiver data keys, kept apart in the same way as the left and right product
    /// keys above.
    /// </summary>
    public const string LeftInitialReceiverData = nameof(LeftInitialReceiverData);
    public const string RightInitialReceiverData = nameof(RightInitialReceiverData);
    public const string SwapSidesRequested = nameof(SwapSidesRequested);
    public const string IsSideSwappingAllowed = nameof(IsSideSwappingAllowed);
    public const string ReceiverChangedSide = nameof(ReceiverChangedSide);

    public const string ShouldMute = nameof(ShouldMute);

    public const string ChangeToPureTone = nameof(ChangeToPureTone);
    public const string RecalculateGains = nameof(RecalculateGains);

    public const string IsFromConnection = nameof(IsFromConnection);

    public const string PhysicalPropertiesChanged = nameof(PhysicalPropertiesChanged);

    public const string ClearDfsSide = nameof(ClearDfsSide);
    public const string InitialCrosTxSide = nameof(InitialCrosTxSide);
    public const string CrosTxSide = nameof(CrosTxSide);
    public const string FittingType = nameof(FittingType);
    public const string IsChangeFittingTypeRequested = nameof(IsChangeFittingTypeRequested);
    public const string FittingTypeChangedInSession = nameof(FittingTypeChangedInSession);
    public const string CrosTxSideChangedInSession = nameof(CrosTxSideChangedInSession);
    public const string UsingMonauralCrosDevice = nameof(UsingMonauralCrosDevice);

    public const string CommunicationDeviceUpdateNeeded = nameof(CommunicationDeviceUpdateNeeded);
}

/// <summary>
/// Region names, each equal to its field name. For example, MainConnectionContent is
/// "MainConnectionContent".
/// </summary>
public static class ConnectionRegionNames
{
    public const string MainConnectionContent = nameof(MainConnectionContent);
    public const string HIFirmwareUpdateMainContent = nameof(HIFirmwareUpdateMainContent);
    public const string ReceiverConnectionLostMainContent = nameof(ReceiverConnectionLostMainContent);
}

/// <summary>
/// View names for receiver detection outcomes, each equal to its identifier.
/// </summary>
public static class DetectableReceiverViewNames
{
    public const string MissingReceiverView = nameof(MissingReceiverView);
    public const string ReceiverNonCompatibleView = nameof(ReceiverNonCompatibleView);
    public const string ReceiverChangedView = nameof(ReceiverChangedView);
    public const string ReceiverSideMismatchView = nameof(ReceiverSideMismatchView);
}

/// <summary>
/// View names for firmware update screens, each equal to its identifier.
/// </summary>
public static class FirmwareUpdateViewNames
{
    public const string HIFirmwareUpdateAvailableView = nameof(HIFirmwareUpdateAvailableView);
    public const string HIFirmwareUpdateFailedView = nameof(HIFirmwareUpdateFailedView);
    public const string HIFirmwareUpdateSkippedOnFailView = nameof(HIFirmwareUpdateSkippedOnFailView);
    public const string HIFirmwareUpdateReconnectionFailedView = nameof(HIFirmwareUpdateReconnectionFailedView);
    public const string HIFirmwareUpdateRebootRequestedView = nameof(HIFirmwareUpdateRebootRequestedView);
    public const string HIFirmwareUpdateSuccessfulView = nameof(HIFirmwareUpdateSuccessfulView);
    public const string HIFirmwareUpdateView = nameof(HIFirmwareUpdateView);
    public const string DeviceDFUModeErrorView = nameof(DeviceDFUModeErrorView);
}
