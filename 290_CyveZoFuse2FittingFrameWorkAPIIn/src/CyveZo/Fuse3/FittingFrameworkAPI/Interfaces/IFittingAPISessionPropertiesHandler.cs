using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using DRANOZA.Fitting.Preferences;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

/// <summary>
/// Session-wide state of a fitting: the active products, audiograms, patient, modes and instrument status of both ears.
/// </summary>
public interface IFittingAPISessionPropertiesHandler
{
    int SavedLeftSatisfyProgress { get; set; }
    int SavedRightSatisfyProgress { get; set; }
    ConcurrentDictionary<CyveZo.XPlatform.Common.EarSide, CyveZo.XPlatform.Common.PowerBands> InstrumentTransferPowerBands { get; set; }
    string Brand { get; }
    bool IsDetectableReceiverSupported { get; }
    string JALLERIXVersion { get; }
    bool IsTAInSession { get; }
    bool IsRFTInSession { get; }
    GpsState GpsState { get; set; }
    IDummyUIProgram RightDummyUIProgram { get; set; }
    IDummyUIProgram LeftDummyUIProgram { get; set; }
    bool IsDummyProgramActive { get; }
    bool CanDisplayDummyProgram { get; }
    bool IsInAutoFit { get; set; }
    bool CanPerformLiveAssist();
    Task SynchronizeE2EBeforeSave();
    void Initialize();
    IProduct GetProduct(EarSide side);
    IProduct GetSessionProduct(EarSide side);
    RulePrefValue GetTargetRule();
    StimulusTypes GetStimulusType();
    IProduct GetCurrentSessionProduct(EarSide side);
    EarSide GetActiveProductSide();
    EarSide GetSessionOrHostProductSide();
    void SetActiveProductsStateForSessionMisMatch(EarSide side);
    string GetSerialNumber(EarSide side);
    string GetCurrentCDIDisplayVersion(EarSide side);
    Task<string> GetCrypticFirmwareVersion(EarSide side);
    string GetProductVersion(EarSide side);
    Task SetDFSValueToRecommendedOnSide(EarSide side, bool setDefaultValue = false);
    FirmwareUpdateData GetFirmwareUpdateData(EarSide side);
    string GetNetworkAddress(EarSide side);
    string GetOtherNetworkAddress(EarSide side);
    bool IsOneSideConnectedOneSideSimulated();
    Task RemoveFittingForSideAsync(EarSide side, bool validateBinauralFeatures = false, bool removeHostTimeStamp = true, bool clearLoadedProductForSide = true);
    void CacheRestoreToFactorySettingsValues();
    bool IsCICWireless(IProduct prod);
    InstrumentStatus GetInstrumentStatus(EarSide side);
    void ClearInstrumentStatus(EarSide side, InstrumentStatus clearStatus);
    void SetInstrumentStatus(EarSide side, InstrumentStatus setStatus);
    void ResetInstrumentStatus(EarSide side);
    InstrumentConnectionStatus GetInstrumentConnectionStatus(EarSide earSide);
    void SetInstrumentConnectionStatus(EarSide side, InstrumentConnectionStatus setStatus);
    void ClearInstrumentConnectionStatus(EarSide side, InstrumentConnectionStatus clearStatus);
    void ClearInstrumentConnectionStatus();
    void UpdateCanReadDevice();
    void UpdateCanConnect(bool canConnect = true);
    ActiveProductState GetActiveProductState(EarSide side);
    IActiveProduct GetActiveProduct(EarSide side);
    IActiveProduct GetActiveProduct(string serialNumber);
    bool GetIsConnected(EarSide side);
    bool HaveProductsSerialNumber();
    bool GetIsMuted(EarSide side);
    Task SetIsMuted(EarSide side, bool isMuted, bool forceMute = false, bool notifyChange = true);
    CurveCollection GetTargets(EarSide side);
    void SetREUGCurve(EarSide side, DomainCurve reugCurve);
    RealEarMeasurementData GetRealEarMeasurementData(EarSide side);
    Task ReGenerateTargetsAsync(bool bCreateFittingRule, bool validateUCL = false, bool validateBC = false);
    Task<bool> SetFrequentEnvironments(List<PreferenceValue> frequentEnvironments, bool recalculate = false);
    List<PreferenceValue> GetFrequentEnviornments();
    PowerBands GetCurveConfiguration();
    void ApplySpeechWeightedOffsets(EarSide side, CurveCollection curve);
    Task<bool> ResetToInitialFitAsync(EarSide side = EarSide.Both, IProgress<TaskProgress> taskProgress = null, bool keepAccessories = false);
    Task<bool> IsMonauralReadFromBinaurallyPairedDevice();
    bool HasValidFittedProduct();
    IAudiogram? GetDeviceInfoSpaceAudiogram(EarSide side);
    DateTimeOffset? GetHITimestamp(EarSide side);
    DateTimeOffset? GetHostTimestamp();
    RemoteServiceRequestModel GetRemoteServiceRequestModel();
    bool IsRftServiceEnabled();
    bool IsRfuServiceEnabled();
    bool IsRftServiceAllowed();
    bool IsRfuServiceAllowed();
    bool PatientFineTuneInitialStatus();
    bool PatientFirmwareUpdateInitialStatus();
    void LaunchRemoteServiceRequest(RemoteServiceRequestModel model);
    void ClearRemoteServiceRequest();
    EarSide GetConnectedSide();
    EarSide GetCrosTxSide();
    EarSide GetSimulatedSide();
    byte[]? GetFittingBlock(EarSide side);
    uint GetLastFittedId(EarSide side);
    FittingSessionToken? GetSessionAuthenticationToken(EarSide side);
    void ClearFittingSessionToken(EarSide side);
    RftRestriction GetRemoteFineTuningRestriction();
    bool CurrentSessionHasRFTRestriction();
    IUIDeviceImagePaths? GetDeviceImagePaths(EarSide side);
    IList<IButtonPositions>? GetButtonPositions(EarSide side);
    Task Reset();
    string GetPatientAppCurrentPassCode();
    void ChangePatientAppPassCode(string passcode);
    bool CanApplyBinauralCorrection();
    bool CanApplyProductTargetOffsets { get; }
    ProgramMismatchState ProgramMismatchState { get; }
    IList<ICurve> GetAudiogramCurvesForAudiogram(IAudiogram audiogram);
    IList<ICurve> GetAudiogramCurvesForSide(EarSide side);
    IAudiogram GetAudiogramForSide(EarSide side);
    IList<ICurve> GetInstrumentAudiogramCurvesForSide(EarSide side);
    Task ChooseDeviceAudiogramAsync(EarSide side, bool useDeviceTargetRule = true);
    Task ChooseSessionAudiogramAsync( EarSide side, EarSide ignoreTargetRuleChangedSide = EarSide.None);
    bool IsFirstFit(EarSide side = EarSide.Both);
    EnvironmentMapper CreateEnvironmentMapper();
    Dictionary<ButtonPressTypes, Tuple<int, ButtonEvents>> GetButtonEventMappings(EarSide side);
    bool HasSynchronizedUpDownLongButtonPush(EarSide side);
    void TargetPercentageFromPreferences();
    DeviceConfiguration GetCurrentDeviceConfiguration(EarSide side);
    string GetProductIdentificationString(EarSide side);
    short[] GainFrequencies(EarSide side);
    void ValidateRemoteControlDisplayNames(IActiveProduct ap);
    bool HasAudiogramForSide(EarSide side, bool isRequiredForFitting = false);
    bool SideHasAudiogramWithMinimumPoints(EarSide side, int minimum);
    IDeviceInformation GetDeviceInfoFromActiveProduct(EarSide side);
    string GetActiveProductDeviceName(EarSide side);
    bool IsBatteryOK(EarSide side);
    int? GetBatteryLevel(EarSide side);
    bool IsTsgEditingRestricted();
    bool IsTsgRestricted(IProduct leftProduct = null, IProduct rightProduct = null);
    bool IsTsgEnabled(EarSide side);
    Task<bool> ApplyTsgRestrictions();
    Task SyncTsgIfNeeded();
    Version GetDeviceFirmwareVersion(EarSide side);
    Preference GetTargetRulePreference();
    bool CanSaveFittingToCloud();
    AidTypes GetFirstAidTypeFromActiveProduct();
    AidTypes GetAidTypeFromFormFactor(FormFactor formFactoryType);
    bool IsUserSignedIn { get; set; }
    void ClearDummyPrograms();
    void RaiseCurrentProgramResponseChanged ();
    void SetSessionAudiogram(IAudiogram audiogram);
    List<Audiograms> GetHostAudiograms();
    bool IsRFUSupportedInProducts();
    bool IsRFTSupportedInProducts();
    bool HasValidMainCurvePoints();
    object GetFittingData(EarSide side);
    void SetTAIsInSession(bool value);
    bool IsCloudDataMismatched();
    void ResetMonauralOtherNetworkAddress();
    List<HearingInstrumentDataModel> GetLastFittedHearingInstrumentDataModels(bool checkLastFittedId = true);
    HearingInstrumentDataModel GetHearingInstrumentDataModel(EarSide side);
    DetectableReceiverData GetReceiverData(EarSide side);
    Task ApplyPrescribedFirstFitOnInitialFit(EarSide side = EarSide.Both, int programIndex = -1);
    Task ApplyPFFExperienceLevelOnAdvancedFeatures(ExperienceLevels experienceLevel, EarSide side = EarSide.Both, int programIndex = -1);
    Task ApplyPFFAudiogramOnAdvancedFeatures(EarSide side = EarSide.Both, int programIndex = -1);
    Version LeftCloudHIFirmwareVersion { get; }
    Version RightCloudHIFirmwareVersion { get; }
    Version GetCloudHIFirmwareVersion(EarSide side);
    bool IsReadingDevice { get; }
    void SetCloudHIFirmwareVersions(HearingInstrumentDataModelCollection cloudHiDataModelCollection);
    bool HasCloudFWVersionMismatch();
    EarSide GetDisplayCloudHIFirmwareMismatchSide();
    Task UpdateSessionToCurrentMajorFWVersion();
    bool IsCloudMajorFirmwareVersionSupported();
    EarSide GetCloudMajorFirmwareVersionNotSupportedSide();
    Task ReloadMSGCurvesForInputMode();
    bool AddingInSituForLeftSide { get; set; }
    bool AddingInSituForRightSide { get; set; }
    Version GetMaximumFirmwareVersion(Version versionA, Version versionB);
    Version GetMinimumFirmwareVersion(Version versionA, Version versionB);
    Task SynchronizeDomainToInstruments();
    Task UpdateTeleaudiologyStatus(TelekeyStatus telekeyStatus);
    void SwitchSpecFile(IActiveProduct activeProduct, bool standardToLong);
    ObjectName GetRemoveBinauralEnvironmentWarning();
    bool IsSideRestrictedByFittingType(EarSide side);
    Task SetSessionFittingType(FittingTypes fittingType);
    Task SwapCrosTxSide(bool performInitialFit);
    bool IsMeasuredRECDAvailable();
    bool DoNotShowRECDSnackbar { get; set; }
    double GetMinimumGainLimit(EarSide side);
    List<FittingRangeValue> GetFittingRangeValues(Product product, DeviceCalibration calibration);
    Task SaveFittedDisplayOnConnectPlusProducts();
    bool IsFittingRuleNAL_NL3();
    IActiveProduct LeftActiveProduct { get; }
    IActiveProduct RightActiveProduct { get; }
    bool IsBinaural { get; }
    bool IsForcedNoahShutDown { get; }
    TargetPercentage TargetPercentageValue { get; }
    bool IsEarToEarAvailable { get; }
    bool IsWirelessSupported { get; }
    bool IsRechargeableSupported { get; }
    bool HasBoneConductionLeft { get; }
    bool HasBoneConductionRight { get; }
    bool HasLoudnessDiscomfortLeft { get; }
    bool HasLoudnessDiscomfortRight { get; }
    ClientTypeFittingMode ClientFittingMode { get; }
    bool HasMultipleAudiograms { get; }
    bool HasAnyAudiogram { get; }
    bool IsSessionDirty();
    bool IsSessionDirtyNoOESCoupler();
    bool InSituAudiogramUsedRight { get; set; }
    bool InSituAudiogramUsedLeft { get; set; }
    bool IsPediatricFitting { get; }
    void SetInSituAudiogramTypeToUse(EarSide side, bool usingInSituCurves, bool bWithInfo = true);
    Task SetUseGainClamping(bool useGainClamping);
    Task SynchronizeWithDevice();
    Task VerifyDirectionalityValues();
    bool HasMaRIEReceivers();
    string GetReceiverSerialNumber(EarSide side);
    bool IsFlexDevice(EarSide side, CyveZo.Fuse3.DomainSupport.Interfaces.IProduct product);
    ReceiverType GetReceiverType(EarSide side);
    bool SupportsDooku1OrNewer { get; }
    string CurrentMediaFilePath { get; set; }
    string CachedAuthenticationTokenLeft { get; }
    string CachedAuthenticationTokenRight { get; }
    string CachedWirelessConnectionSNLeft { get; }
    string CachedWirelessConnectionSNRight { get; }
    bool CachedLedStatusRight { get; }
    bool CachedLedStatusLeft { get; }
    EarSide CachedResetAccessoriesSide { get; set; }
    CyveZo.Fuse3.Domain.Interfaces.IPatient Patient { get; set; }
    IAudiogram RightAudiogram { get; set; }
    IAudiogram LeftAudiogram { get; set; }
    IAudiogram HostRightAudiogram { get; }
    IAudiogram HostLeftAudiogram { get; }
    CyveZo.Fuse3.Domain.Interfaces.IFittingDataFactory FittingDataFactory { get; set; }
    FittingMode Mode { get; set; }
    FittingTypes FittingType { get; set; }
    bool IsNordicMarket { get; set; }
    bool ReadOnConnect { get; set; }
    string Notes { get; set; }
    string NotesSubject { get; set; }
    FuseAccessoriesCollection Accessories { get; set; }
    AidQuantities AidQuantity { get; set; }
    Task SetBinauralCorrectionAsync(AidQuantities newValue, bool applyTargetsToGains = true);
    bool UseGainClamping { get; }
    bool IsGainClampingVisible { get; }
    bool UseBoneConduction { get; set; }
    bool IsEarToEarEnabled { get; }
    bool UseUCL { get; set; }
    CouplerTypes CouplerType { get; set; }
    CouplerTypes GetCachedCouplerType();
    void SetCachedCouplerType(CouplerTypes couplerType);
    StimulusTypes StimulusType { get; }
    Task SetStimulusType(StimulusTypes value);
    bool IsGainViewVisible { get; set; }
    bool DisplayVentOffsets { get; set; }
    bool IsDisplayVentOffsetsEnabled { get; }
    bool IsDFSCalibrationCurveVisible { get; set; }
    bool IsSpeechBananaVisible { get; set; }
    PowerBands CurrentCurveConfiguration { get; set; }
    bool WasTsg70dbWarningShown { get; set; }
    bool IsBimodalFittingEnabled { get; set; }
    bool UseMaRIEFeaturesAndRestrictions();
    bool UseMaRIEFeaturesAndRestrictionsForSide(EarSide side);
    bool CanModifySession { get; set; }
    bool IsMonauralToBinaural { get; set; }
    TeleaudiologyStatus TeleaudiologyStatus { get; set; }
}
