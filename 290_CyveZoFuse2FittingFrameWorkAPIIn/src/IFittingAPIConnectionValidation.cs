/*
 * Declares the checks run on detected and connected hearing instruments against the session data.
 * These cover freshness, PIN locks, serial and product mismatches, reconfiguration needs,
 * audiograms, calibration, DFU mode, CROS setup and streamer names. Most checks return an EarSide
 * naming the affected ears, and the rest return bool. Some methods take the right product first
 * and others the left, so argument order must be checked per method.
 */
using System.Threading.Tasks;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

public interface IFittingAPIConnectionValidation
{
    bool FirstFit();

    /// <summary>
    /// The left calibration comes first, then the right.
    /// </summary>
    bool ProductExceedsMaxMPO(IDeviceCalibration leftDeviceCalibration, IDeviceCalibration rightDeviceCalibration);

    /// <summary>
    /// skipValidation defaults to false here and in GetFreshInstrumentSide.
    /// </summary>
    bool GetIsFreshInstrument(EarSide earSide, bool skipValidation = false);

    EarSide GetFreshInstrumentSide(bool skipValidation = false);

    bool IsSessionDeviceFresh(EarSide earSide);

    bool IsBinauralWirelessDualMicConnection();

    Task<bool> IsMonauralReadFromBinaurallyPairedDevice(EarSide side);

    bool IsDeviceLockedByPinCode(EarSide side);

    /// <summary>
    /// It is overloaded to take the PIN as either a string or a short, and each version is checked
    /// for one ear side.
    /// </summary>
    bool IsPinCodeValid(string pincode, EarSide side);

    bool IsPinCodeValid(short pincode, EarSide side);

    bool IsClientPinCodeValid(EarSide side);

    bool IsDeviceLockedByTrialPin(EarSide side);

    EarSide GetDeviceWrongSerialSide();

    EarSide SerialNumberExistsAndSameSide();

    /// <summary>
    /// minimum is the number of audiogram points used as the threshold.
    /// </summary>
    EarSide GetMissingAudiogramMinimumPointsSide(int minimum);

    EarSide AudiogramMismatch();

    EarSide ReconfigurationRecommended(EarSide initialFitSide);

    bool IsFreshInstrumentOnSide(EarSide side);

    EarSide ReconfigurationRecommendedExpressFit();

    EarSide GetBinauralDisconnectedSide();

    /// <summary>
    /// Both options are passed by ref, with the right ear first, so the method can replace the
    /// caller's variables.
    /// </summary>
    EarSide MissingTelDAIOptions(ref DeviceOptions rightHIOptions, ref DeviceOptions leftHIOptions);

    EarSide GetFactoryCorruptside();

    /// <summary>
    /// The right product comes first here, unlike GetDeviceDifferentSide below. checkConnecteSide
    /// defaults to true.
    /// </summary>
    EarSide WrongProductId(IProduct rightProduct, IProduct leftProduct, bool checkConnecteSide = true);

    /// <summary>
    /// The left product comes first, followed by the side being simulated.
    /// </summary>
    EarSide GetDeviceDifferentSide(IProduct leftProduct, IProduct rightProduct, EarSide simulatingSide);

    bool AreDevicesSwapped(IDeviceInformation leftDeviceInformation, IDeviceInformation rightDeviceInformation);

    bool IsDeviceSwapped(EarSide side);

    /// <summary>
    /// The right product comes first, as it does in CanDevicesBeFitBinaurally and
    /// PlatformForSpeechTargetSupportChangedSide.
    /// </summary>
    EarSide ReconfigurationNeeded(IProduct rightProduct, IProduct leftProduct);

    EarSide GetDatabaseToHiMismatchSide();

    CanFitBinaural CanDevicesBeFitBinaurally(IProduct rightProduct, IProduct leftProduct);

    EarSide FindDeviceSessionDataMismatchSide();

    bool IsAnyAccessoriesUnpaired();

    /// <summary>
    /// The left product comes first, as it does in GetShouldSetupPhysicalPropertiesSide and
    /// SameProductIDAndConfigurationSideBetweenSessionAndDetected.
    /// </summary>
    EarSide ConfigurationChangedinSimulation(IProduct leftProduct, IProduct rightProduct);

    EarSide GetValidatePinCodeSide(EarSide readSide, EarSide addedSide);

    EarSide GetCompressionSelectionAvailableSide(IDeviceCalibration leftCalibration,
                                                 IDeviceCalibration rightCalibration);

    EarSide GetMismatchedTelDAIOptionsSide();

    bool CalibrationDataExists();

    /// <summary>
    /// The parameters are named first and second rather than left and right.
    /// </summary>
    EarSide GetShouldReconfigureSide(IProduct firstProduct, IProduct secondProduct);

    bool HasSessionAudiogram(EarSide side);

    bool HasInstrumentAudiogram(EarSide side);

    EarSide GetConnectedReceiverSide();

    bool CalibrationExistsForSide(EarSide side);

    /// <summary>
    /// This is the only check in this interface that returns an EarSide asynchronously.
    /// </summary>
    Task<EarSide> ConnectedDeviceInDFUModeWithoutFirmwareUpdateAvailableSide();

    EarSide GetReconfigurationAvailableSide();

    EarSide GetShouldSetupPhysicalPropertiesSide(IProduct leftProduct, IProduct rightProduct);

    EarSide PlatformForSpeechTargetSupportChangedSide(IProduct rightProduct, IProduct leftProduct);

    /// <summary>
    /// By default it checks both ears, as ConnectedDevicesHaveNoCrosWhileSessionHasCros also does.
    /// </summary>
    bool CanSessionPlatformSupportSpeechTargets(EarSide side = EarSide.Both);

    bool CanSessionFittingRuleSupportSpeechTargets();

    EarSide GetCrosMismatchingSide();

    bool ConnectedDevicesHaveNoCrosWhileSessionHasCros(EarSide side = EarSide.Both);

    EarSide SameProductIDAndConfigurationSideBetweenSessionAndDetected(IProduct leftProduct, IProduct rightProduct);

    bool CanReadCrosDevices(EarSide fittingDataMismatchSide);

    bool HasSessionOrSavedCROS();

    bool ConnectedDevicesCrosEnabled(EarSide side);

    bool DeviceAddedToSession();

    /// <summary>
    /// It returns a string array, so callers should take the names from the result.
    /// </summary>
    string[] ValidateStreamerNames(string[] streamerNames);

    string[] GetDefaultStreamerNames();

    bool ConnectedMonaurallyTxDevice(EarSide readSide);

    bool ConnectedMonaurallyRxDevice(EarSide readSide);

    EarSide GetValidTxSide();

    /// <summary>
    /// It is overloaded: this version takes explicit left and right products, and the one below
    /// takes none.
    /// </summary>
    void ValidateDedicatedBimodal(IProduct leftProduct, IProduct rightProduct);

    void ValidateDedicatedBimodal();
}
