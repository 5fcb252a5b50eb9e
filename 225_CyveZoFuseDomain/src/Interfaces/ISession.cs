using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DomainSupport.Interfaces;
using CyveZo.Fuse.Domain.DomainSupport;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.TextBaseWizard;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CyveZo.Fuse.Domain.Interfaces
{
    /// <summary>
    /// Fitting session contract: patient, audiograms, left and right products, preferences,
    /// real-ear data and binaural features.
    /// </summary>
    public interface ISession : INotifyPropertyChanged
    {
        FuseAccessories Accessories { get; set; }
        /// <summary>
        /// Left and right curves come in pairs; the dB SPL, UCL and threshold members are set per
        /// side.
        /// </summary>
        SysCurve RightHearingLossLevelInDBSPL { get; set; }
        SysCurve LeftEstimatedUCL { get; set; }
        SysCurve RightEstimatedUCL { get; set; }
        SysCurve LeftThresoldsInDBSPL { get; set; }
        SysCurve RightThresoldsInDBSPL { get; set; }
        SysCurve LeftHearingLossLevelInDBSPL { get; set; }
        event Action SessionReset;
        /// <summary>
        /// WR members store curves per side plus a binaural one; WRN exists only per side.
        /// </summary>
        SysCurve WRRight { get; set; }
        SysCurve WRLeft { get; set; }
        SysCurve WRBinaural { get; set; }
        SysCurve WRNRight { get; set; }
        SysCurve WRNLeft { get; set; }
        bool IsInDesignMode { get; }
        bool IsCompModeSelected { get; set; }
        ActiveProduct ActiveProductLeft { get; }
        ActiveProduct ActiveProductRight { get; }
        /// <summary>
        /// Products are keyed by EarSide in a SortedDictionary, so iteration follows EarSide's
        /// order.
        /// </summary>
        SortedDictionary<EarSide, ActiveProduct> ActiveProductsMap { get; }
        string ActiveProgramName { get; set; }
        NotifyProcess AdjustingBinauralWLProgramsHandler { get; set; }
        bool AlwaysPromptCalibration { get; }
        Audiograms Audiograms { get; }
        Audiograms NoahAudiograms { get; }
        PreferenceValue AutorelateSaveOption { get; }
        BASSController BassController { get; }
        /// <summary>
        /// BinauralCorrection is a short value used when both sides are fitted.
        /// </summary>
        short BinauralCorrection { get; set; }
        string Brand { get; set; }
        /// <summary>
        /// Returns a CanFitBinaural result and not a bool, so callers must handle each outcome.
        /// </summary>
        CanFitBinaural CanDevicesBeFitBinaurally(Product productLeft, Product productRight);
        bool CanReadDevices();
        bool CanSynchronize { get; }
        void ClearActiveProducts();
        void ClearActiveProducts(EarSide side);
        /// <summary>
        /// EarSide.BOTH_EARS is the default, so a call without an argument clears the temporary products
        /// of both sides.
        /// </summary>
        void ClearTempProducts(EarSide side = EarSide.BOTH_EARS);
        void CloseLogWatcher();
        PreferenceEnum CommDevicePreference { get; }
        PreferenceValue CouplerType { get; set; }

        /// <summary>
        /// Flag for the "do not boot" message dialog on generic HW
        /// We want to wait until the first program handling event occurs rather than at 
        /// attach since it is not know in DFM if the product will do extended dynamics such
        /// as DAI and DFS.
        /// </summary>
        bool DoNotBootFlagSet { get; set; }
        string ExtractRemTargets();
        List<IFeatureManager> FeatureManagers { get; }
        Preference FindPreference(string key);
        FittingRuleManager FittingRuleManager { get; }
        ActiveProduct GetActiveProduct(EarSide et);
        ActiveProduct GetTempProduct(EarSide et);
        PreferenceValue GetAutorelateSaveOption();
        PreferenceEnum GetCommDevicePreference();
        /// <summary>
        /// Nullable, so null means no instrument timestamp exists for that side.
        /// </summary>
        DateTimeOffset? GetHITimestamp(EarSide side);
        Preference GetUserExperiencePref();
        Preference GetUserHIExperiencePref();
        bool HasBoneConduction { get; }
        bool HasBoneConductionLeft { get; }
        bool HasBoneConductionRight { get; }
        event Session.WebEventHandler HasConnectionEvent;
        bool HasLoudnessDiscomfort { get; }
        bool HasLoudnessDiscomfortLeft { get; }
        bool HasLoudnessDiscomfortRight { get; }
        bool HasWebConnection { get; set; }
        bool HaveProductsSerialNumber();
        bool HasNoActiveProducts();
        IHost Host { get; set; }
        event EventHandler HostLoaded;

        /// <summary> Gets the host fitting data for the session(new or loaded from file). </summary>
        XFittingData HostFittingData { get; set; }
        bool IgnorePrivateLabelCheck { get; }

        /// <summary> Get/Set the flag to know if the pin is valid for the right device. </summary>
        bool IsPinValidRight { get; set; }
        /// <summary> Get/Set the flag to know if the pin is valid for the left device. </summary>
        bool IsPinValidLeft { get; set; }

        /// <summary>
        /// True if application should read devices to initialize pin lock, behavior etc. as soon as they are connected.
        /// </summary>
        bool ReadOnConnect { get; }
        string InstallVersion { get; }
        bool IsBinaural { get; }
        bool IsCalibrating { get; set; }
        bool IsDAISwappingInProgress { get; set; }
        bool IsJALLERIXClosing { get; set; }
        /// <summary>
        /// The Suspended flags pause gain, MPO or program handling; callers that set one must clear
        /// it again or recalculation stays off.
        /// </summary>
        bool IsGainsRecalculateSuspended { get; set; }
        /// <summary>
        /// Nullable, so null means the host has not said whether the fit is binaural.
        /// </summary>
        bool? IsHostBinaural { get; }
        bool IsLoadingFromHost { get; set; }
        bool IsMPORecalculateSuspended { get; set; }

        /// <summary>
        /// This is used to control the number of programs for devices sold in Denmark.
        /// </summary>
        bool IsNordicMarket { get; set; }
        bool IsProgramHandlingSuspended { get; set; }
        bool IsProgramSyncInProgress { get; }
        bool IsReadingFromDevice { get; set; }
        /// <summary>
        /// Holds the side now recalculating, as an EarSide and not a bool.
        /// </summary>
        EarSide IsRecalculatingSide { get; set; }
        bool IsTranslationModeEnabled { get; set; }
        bool IsDFSLogEnabled { get; set; }
        bool IsReconfiguring { get; set; }
        bool IsReOrdering { get; set; }
        bool IsReadingADL { get; set; }
        bool IsOnlyOneSideLinear { get; }
        bool WasUILinked { get; }
        bool IsUILinked { get; set; }
        bool IsUILinkSuspended { get; set; }
        string Language { get; set; }
        bool LaunchCounselingTool();
        void LaunchLogWatcherForDevelopers(string filename);
        bool LeftProductActivated { get; set; }
        void LoadAudiogramsFromHost();


		/// <summary> Get or set if factory presets should be loaded. In the expert mode. </summary>
		bool LoadFactoryPresets { get; set; }
        bool LoadFromHost();
        FittingMode Mode { get; set; }
        ClientFittingMode ClientFittingMode { get; set; }
        string NotesContent { get; set; }
        string NotesSubject { get; set; }
        event EventHandler OnActiveProductsCleared;
        event EventHandler<EventArgs<EarSide>> OnActiveProductCleared;

		/// <summary> Call by <see cref="Preference"/> when telewireless is disabled. To inform the main window that a message should be shown. </summary>
		void OnTelWirelessDisabled();
        Patches Patches { get; }
        Patient Patient { get; set; }
        Preferences Preferences { get; set; }
        PediatricsPreferences PediatricsPreferences { get; set; }
        event EventHandler ProductActivated;

        /// <summary>
        /// Flag for whether the product to be fit on event loading or changing.
        /// </summary>
        bool ProductFitOnActivate { get; set; }
        void ReInitializeAudiograms();
        void ReInitializeNoahAudiograms();
        RemStates RemState { get; set; }
        bool RightProductActivated { get; set; }
        bool SaveToHost();
        bool SetUpRave();
        bool ShowInputLevel65 { get; }
        bool ShowWirelessDisabledNotification { get; set; }
        ResponseOffset SpeechWeightedOffsets { get; set; }
        StimulusTypes StimulusType { get; set; }
        object StimulusTypeName { get; }
        void SynchronizePrograms();
        void SynchronizePrograms(EarSide addedSide);
        /// <summary>
        /// bCreateFittingRule controls whether a fitting rule is built; UCL and bone-conduction
        /// validation are off by default.
        /// </summary>
        void ReGenerateTargets(bool bCreateFittingRule, bool validateUCL = false, bool validateBC = false);
        RulePreferenceValue TargetRule { get; set; }
        event EventHandler TelWirelessDisabled;
        TextWizardCategories TextWizardCategories { get; }
        /// <summary>
        /// Per-side instrument, host and save timestamps; null means the event has not happened.
        /// </summary>
        DateTimeOffset? TimestampHIDataLeft { get; set; }
        DateTimeOffset? TimestampHIDataRight { get; set; }
        DateTimeOffset? TimestampHostData { get; set; }
        DateTimeOffset? TimestampSave { get; set; }
        bool UseBoneConduction { get; set; }
        bool UseGainClamping { get; set; }
        bool UseUCL { get; set; }
        VersionInfoCollection VersionInfoColl { get; }
        EnvironmentMapper EnvironmentMapper { get; set; }
        LegacyEnvironmentMapper LegacyEnvironmentMapper { get; set; }
        LegacyMigrateEnvironmentMapper LegacyMigrateEnvironmentMapper { get; set; }
        /// <summary>
        /// Raised when the order or number of programs changes;
        /// RaiseOrderOrNumberOfProgramsChangeEvent fires it.
        /// </summary>
        event EventHandler ZeroAGChanged;
        event EventHandler OrderOrNumberOfProgramsChanged;
        void SendAutorelateCompleted();
        event EventHandler AutorelateCompleted;
        void SendSatisfyWindowClosed();
        event EventHandler SatisfyWindowClosed;
        bool IsRemActive();
        bool IsE2EEnabledFittingInProgress();
        void UpdateDates();
        FittingRuleProperties FittingRuleProperties { get; }
        bool CanConnect { get; set; }
        bool CanLoadFromHost();
        bool IsAccessoryUpdaterAvailable { get; }
        bool IsFittedSameAsLoaded();
        void LaunchAccessoryUpdater();
        short UserPLCode { get; }

        /// <summary> Get/Set a dirty flag for the Nucleus host. </summary>
        bool IsHostDirty { get; set; }

        /// <summary> Get/Set a dirty flag for the hearing instruments. </summary>
        bool IsHIDirty { get; set; }

        /// <summary> Flag to know if the new REM Vent corrections from 2.20 are already applied. </summary>
        bool ApplyVentCorrections { get; set; }

        /// <summary> Get a dictionary with RECD Vent Adj corrections for both sides. </summary>
        SortedDictionary<EarSide, RealEarMeasurementData> RECDMap { get; }

        /// <summary> Get a dictionary with RECD Raw UserGain corrections for both sides. </summary>
        SortedDictionary<EarSide, RealEarMeasurementData> REUGMap { get; }

        /// <summary> Get the Complete RECD (VentAdj) MeasData from session for the left side. </summary>
        RealEarMeasurementData RECDLeft { get; }

        /// <summary> Get the Complete RECD (VentAdj) MeasData from session for the right side. </summary>
        RealEarMeasurementData RECDRight { get; }

        /// <summary> Clear a dirty flag for all programs and all side. </summary>
        void ClearAllDirtyFlags(DirtyFlag dirtyFlag);

        /// <summary> Get the Raw UserGain MeasData from session for the left side. </summary>
        RealEarMeasurementData REUGLeft { get; }

        /// <summary> Get the Raw UserGain MeasData from session for the right side. </summary>
        RealEarMeasurementData REUGRight { get; }

        /// <summary>
        /// Gets or sets the type of transducer that the audiogram was taken on.
        /// </summary>
        Transducer AudiogramTransducer { get; set; }

        /// <summary>
        /// Gets or sets the flag indicating whether the audiograms are measured with an adult pad or a child pad.
        /// This flag is only referred to when the couper type is one of the child pads so as to apply the age correction accordingly.
        /// </summary>
        AudiometricMeasurement AudiogramMeasuredIn { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating if pediatric fitting mode is to be enabled by age correction.
        /// </summary>
        bool IsPediatricFittingModeEnabled { get; set; }

        /// <summary> Gets or sets the different dirty flag for new clinical mode. </summary>
        DirtyFlagMeasurementData MeasurementDataDirtyFlag { get; set; }

        /// <summary>
		/// Recalcuate the outputs depending on the REM type. NOTE : We need to order calculation according to REM types.
		/// First we need to recalculate for REUG, then RECD and finally RECR.
		/// </summary>
		/// <param name="side">left or right side</param>
		/// <param name="reCalculateAll">recalculate all REM types</param>
		void ReCalculate(EarSide side, bool reCalculateAll);
        /// <summary>
        /// Reports whether a monaural fit is becoming binaural.
        /// </summary>
        bool IsMonauralToBinaural();
        void EnableAutoSteeringInEnvironmentsForSyncSoftSwitching();
        bool IsSoftSwitchingSetOnBothSidesForAnyProgram();
        bool IsE2EAvailable();

        /// <summary>
        /// Determines wether the single button feature value should be shown as right and left 
        /// like when both sides are disconnected (or both sides are connected) or as Volume Sync FV.
        /// If both sides are connected volume sync returns true and all other just one Feature Value.
        /// </summary>
        bool HasMultiButtonPresentWithDifferentValuesSetEachSide();
        bool HasMultiButtonPresentWithDifferentVolumeSetEachSide();
        void EnableOrDisableEarToEarFeatures(bool enable);
        /// <summary>
        /// ignoreCouplerCheck skips the coupler-type check that AudiogramMeasuredIn depends on.
        /// </summary>
        bool ShouldApplyPediatricAgeCorrection(bool ignoreCouplerCheck = false);
        bool ShouldApplyDSL5PediatricAgeCorrection();

        /// <summary>
        /// Gets and sets the audiograms used in fitting (only the age-corrected audiograms where applicable, i.e. only for pediatrics, all others will be null).
        /// </summary>
        Audiograms AudiogramsCorrected { get; set; }
        /// <summary>
        /// Stores real-ear data for one side under a REM data type; see ReCalculate for the order
        /// it must then be processed in.
        /// </summary>
        void SetRealEarMeasurementData(EarSide side, RemDataType dataType, RealEarMeasurementData data);
        bool HasConnectedProducts();
        void SendActiveProductNotifications(EarSide side);
        void SendActiveProductModeandActivatedEvent(EarSide side);
        EarSide GetActivatedProductSide();
        /// <summary>
        /// Temporary products sit next to the active ones; SwitchActiveProduct moves one side
        /// between them.
        /// </summary>
        ActiveProduct TempActiveProductLeft { get; set; }
        ActiveProduct TempActiveProductRight { get; set; }
        void SwitchActiveProduct(EarSide side);
        EarSide GetConnectedSide();
        EarSide GetDisconnectedSide();
        /// <summary>
        /// The EarSide overload defaults to Both; the other checks a single product.
        /// </summary>
        bool IsOneSideConnectedOneSideSimulated(EarSide side = EarSide.BOTH_EARS);
        bool IsOneSideConnectedOneSideSimulated(IActiveProduct product);
        string GetSerialNumber(EarSide side);
        void InitializeParamsAfterLoadFromHost();
        void ApplyMutePreference();
        string GetRecommendedReconfiguration(EarSide side, IProduct product);
        /// <summary>
        /// restoreSessionE2E defaults to false, so the ear-to-ear state is rebuilt unless told
        /// otherwise.
        /// </summary>
        void UpdateBinauralFeatures(EarSide newlyAddedSide, bool restoreSessionE2E = false);
        void UpdateBinauralFeaturesForTempProduct(ActiveProduct productInSession, ActiveProduct productAddedNew);
        void UpdateBinauralFeatures(ActiveProduct productInSession, ActiveProduct productAddedNew, bool restoreSessionE2E = false);
        void InitializeDefaultsForInitialFit();
        void SetCanConnect();
        /// <summary>
        /// The argument is a raw coupler configuration value read from Noah.
        /// </summary>
        void UpdateCouplerConfigFromNoah(string corfigValue);
        /// <summary>
        /// Nullable, so null means no device information exists for that side.
        /// </summary>
        DetectedDeviceInformation? GetDeviceInfoFromActiveProduct(EarSide side);
        bool DoesRecalculationInNeedForRealEarMeasurementDataChanges();
        void ValidateAutoPhoneEnvironment();
        bool IsBassCurrentEnvironmentForP1();
        bool IsInComparisonMode { get; }
        bool IsInTestMode { get; set; }

        /// <summary> Gets or sets a value indicating whether this session is comparing the <see cref="ComparisonVirtualProgram" /> with the <see cref="Program" />. </summary>
        bool IsInComparisonVirtualMode { get; set; }
        /// <summary>
        /// applyToAllPrgs defaults to false, so only the current program is changed unless it is
        /// set.
        /// </summary>
        void SetFeatureToOneOfItsValues(EarSide side, string featureId, string featureValueId, bool applyToAllPrgs = false);
        FitPageViewMode CurrentFitPageViewMode { get; set; }
        /// <summary>
        /// SetFeatureValue and GetFeatureValue are generic, so T must match the feature's stored
        /// value type.
        /// </summary>
        void SetFeatureValue<T>(EarSide side, string featureId, T value, bool applyToAllPrgs = false);
        T GetFeatureValue<T>(EarSide side, string featureId);
        /// <summary>
        /// Disable and Enable UI refresh are sent as a pair per side; fromInitialFit marks calls
        /// made during an initial fit.
        /// </summary>
        void SendDisableUIRefreshEvent(EarSide side, bool fromInitialFit = false);
        void SendEnableUIRefreshEvent(EarSide side, bool fromInitialFit = false);
        event EventHandler DisableUIRefreshEvent;
        event EventHandler EnableUIRefreshEvent;
        InstrumentStatus RightInstrumentStatus { get; set; }
        InstrumentStatus LeftInstrumentStatus { get; set; }
        int AssistAppVersion { get; }
        /// <summary>
        /// Fully qualified name for MediaPlayerManager in DomainSupport.
        /// </summary>
        CyveZo.Fuse.Domain.DomainSupport.MediaPlayerManager MediaPlayerManager { get; }

        /// <summary>
        /// To cache presets and volume controls features before having them masked by the physical volume and presets switching features.
        /// </summary>
        Dictionary<EarSide, List<IFeature>> CachedPhysicalPropertiesFeatures { get; set; }

        /// <summary>
        /// Clears and reconstructs the physical switching and volume features cache for both sides.
        /// </summary>
        void ClearAndInitializePhysicalPropertiesCache();

        /// <summary>
        /// Clears and reconstructs the physical switching and volume features cache for the given side.
        /// </summary>
        /// <param name="side">The ear side of the hearing aid for which the physical properties cache is to be reinitialized.</param>
        void ClearAndInitializePhysicalPropertiesCache(EarSide side);

        /// <summary>
        /// Returns the <see cref="IFeature" /> object for the side and feature id supplied.
        /// </summary>
        IFeature GetCachedPhysicalPropertyFeature(EarSide side, string featureID);

        /// <summary>
        /// To cache IsUsingInSitu curves status in Satisfy before becoming dirty by user input
        /// </summary>
        Dictionary<EarSide, bool> CachedUsingInSituCurves { get; set; }

        /// <summary>
        /// Defines if the curves used in the satisfy screen are measured in situ
        /// </summary>
        void ClearAndSetCachedUsingInSituCurves(EarSide side, bool value);

        /// <summary>
        /// Gets the flag indicating whether the Satisfy screen was opened with curves which have IsUsingInSitu set to True.
        /// </summary>
        void GetCachedUsingInSituCurves();
        /// <summary>
        /// index picks one frequent environment; ClearFrequentEnvironmentsChanges resets what
        /// NeedRecalculateFrequentEnvironments reports.
        /// </summary>
        PreferenceEnum GetFrequentEnvironment(int index);
        bool NeedRecalculateFrequentEnvironments();
        void ClearFrequentEnvironmentsChanges();
        void ShowSinglePushButtonFeatureValuesBasedOnInstruments();
        /// <summary>
        /// volumeSync defaults to true, so one shared volume value is shown unless the caller asks
        /// otherwise.
        /// </summary>
        void ShowSinglePushButtonFeatureValuesBasedOnE2E(bool volumeSync = true);
        bool HasWirelessProductsConnected();
        void SetSoftSwitchingNameOnCurrentEnvironments(bool sync);
        void SetSoftSwitchingNameOnCurrentEnvironment(Environment rightEnvironment, Environment leftEnvironment);
        /// <summary>
        /// preserveE2EState defaults to false, so the ear-to-ear state is updated too unless the
        /// caller keeps it.
        /// </summary>
        void UpdateCurrentEnvironmentBinauralFeatures(Environment rightEnvironment, Environment leftEnvironment, bool preserveE2EState = false);
        /// <summary>
        /// Compares the right and left environments to see if the BASS value has the same id on
        /// both sides.
        /// </summary>
        bool SameRatatoskIdForBassValueOnSides(Environment rightEnvironment, Environment leftEnvironment);

        /// <summary>
        /// Set to true when paste operation is in progress to refrain feature to maintain or update certain state accordingly
        /// </summary>
        bool IsPasteInProgress { get; set; }
        /// <summary>
        /// resetRecommended defaults to false, so the recommended value is kept unless reset is
        /// asked for.
        /// </summary>
        void SetBassRecommendedValue(Environment environmentRight, Environment environmentLeft, bool resetRecommended = false);
        TargetPercentage TargetPercentageValue { get; set; }
        void RaiseOrderOrNumberOfProgramsChangeEvent();
        bool ShowNoProgramChangeFunctionMessage();
        /// <summary>
        /// checkVisibility defaults to false, so visibility is not checked unless the caller asks.
        /// </summary>
        void ProcessBassRecommendedValue(IFeature feature, bool checkVisibility = false);
        bool IsOneSideConnectedOneSideDisconnected { get; set; }
        /// <summary>
        /// Noah audiogram display is controlled for both sides and per side separately.
        /// </summary>
        bool ShowNoahAudiograms { get; set; }
        bool ShouldShowNoahAudiogramRight { get; set; }
        bool ShouldShowNoahAudiogramLeft { get; set; }
    }
}
