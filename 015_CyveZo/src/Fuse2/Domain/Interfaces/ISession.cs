using System;
using System.Collections.Generic;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.Fuse2.Domain.Interfaces
{
    /// <summary>
    /// Session-wide fitting state shared by both ears. Most per-ear data comes as Left/Right pairs
    /// or takes an EarSide, so a change for one ear should be mirrored for the other.
    /// </summary>
    public interface ISession
    {
        #region Events

        event EventHandler<AudiogramChangeEventArgs> AudiogramChanged;

        #endregion Events

        #region Attributes

        bool IsGainViewVisible { get; set; }

        bool DisplayVentOffsets { get; set; }

        bool IsDisplayVentOffsetsEnabled { get; }

        bool IsDFSCalibrationCurveVisible { get; set; }

        bool IsSpeechBananaVisible { get; set; }

        bool UseGainClamping { get; set; }

        bool UseBoneConduction { get; set; }

        bool UseUCL { get; set; }

        RulePrefValue TargetRule { get; set; }

        CouplerTypes CouplerType { get; set; }

        //From the code can be seen that it is saved CouplerType on connect from the device(saved on CachedCouplerType) and used when update device(from uvy document). Otherwise the CouplerType used is cached
        CouplerTypes CachedCouplerType { get; set; }

        StimulusTypes StimulusType { get; set; }

        bool CanConnect { get; set; }

        bool CanReadDevice { get; set; }

        bool IsGainClampingVisible { get; }
        
        Preference FindPreference(string key);

        TargetPercentage TargetPercentageValue { get; set; }

        #endregion

        Dictionary<AlgoPackage, CurveCollection> SpeechWeightedOffsets { get; set; }
        Dictionary<AlgoPackage, CurveCollection> SpeechWeightedOutputOffsets { get; set; }


        MeasurementMethod AudiogramMeasurementMethod { get; set; }

        Transducer AudiogramTransducer { get; set; }

        AudiometricMeasurement AudiogramMeasuredIn { get; set; }

        Limits Limit { get; set; }

        MicPositions MicDirection { get; set; }

        Orientations Orientation { get; set; }

        /// <summary>
        /// Audiograms here are separate from AudiogramsCorrected and HostAudiograms, so pick the
        /// set that matches the data source a change needs.
        /// </summary>
        Audiograms Audiograms { get; }

        Audiograms AudiogramsCorrected { get; }

        NAL_Gender NAL_NL2ParamGender { get; set; }

        FittingDepth Depth { get; set; }

        NAL_Language LanguageOption { get; set; }

        AidQuantities AidQuantity { get; }

        AdultChild NAL_NL2ClientType { get; set; }

        Int16 Channels { get; set; }

        Boolean IsCompModeSelected { get; set; }

        IActiveProduct RightActiveProduct { get; set; }
        IActiveProduct LeftActiveProduct { get; set; }

        // -------------------------------------------------------------------------
        // Bluetooth
        //
        DateTimeOffset? TimestampHIDataLeft { get; set; }

        DateTimeOffset? TimestampHIDataRight { get; set; }

        DateTimeOffset? TimestampHostData { get; set; }

        DateTimeOffset? TimestampSave { get; set; }

        InstrumentStatus RightInstrumentStatus { get; set; }

        InstrumentStatus LeftInstrumentStatus { get; set; }

        String Notes { get; set; }

        // Read from TAC
        //
        String NotesSubject { get; set; }
        // -------------------------------------------------------------------------
        // End Bluetooth
        // -------------------------------------------------------------------------

        FittingMode Mode { get; set; }

        Boolean IsNordicMarket { get; set; }

        Boolean ReadOnConnect { get; set; }

        //Used for Simulator purpose
        IFittingRuleManager FittingRuleManager { get; }

        IActiveProduct GetActiveProduct(EarSide side);
        IProduct GetProductFromAnySide();
        Boolean IsMonauralToBinaural { get; set; }

        /// <summary>
        /// True if Session has Right and Left initialize to detect the device
        /// </summary>
        bool IsBinaural { get; }

        bool IsEarToEarEnabled { get; set; }

        //Transferred from Session 3
        IPatient Patient { get; set; }

        IFittingDataFactory FittingDataFactory { get; set; }

        IAudiogram LeftAudiogram { get; set; }

        IAudiogram RightAudiogram { get; set; }

        RealEarMeasurementData RECDRight { get; set; }

        RealEarMeasurementData RECDLeft { get; set; }

        RealEarMeasurementData REUGRight { get; set; }

        RealEarMeasurementData REUGLeft { get; set; }

        IDomainCurve CurvenHLToeHL { get; set; } //MeasuredRange		

        Boolean IsValidPinCodeOnRight { get; set; }

        Boolean IsValidPinCodeOnLeft { get; set; }

        IADL LeftADL { get; set; } //Audio Data Log
        IADL RightADL { get; set; } //Audio Data Log

        // Used in the FUSE OPEN Export module
        byte[] LeftRawAdlData { get; set; }

        byte[] RightRawAdlData { get; set; }

        IConfigMan ConfigMan { get; }

        //These accessories are selected on the ENV_ACCESSORIES screen and used in the Fitting session
        FuseAccessoriesCollection Accessories { get; set; }

        #region DSFM_ESMERALDA

        IFittingRule CreateFittingRule(EarSide side);
        #endregion

        //new app settings in FUSE 3.6.1.0
        List<PreferenceValue> FrequentEnvironments { get; set; }

        void InitializeFrequentEnvironments();

        //new app settings in FUSE 3.6.1.0
        Boolean IsTAInSession { get; set; }
        Boolean IsRFTInSession { get; set; }

        GpsState GpsState { get; set; }

        // -------------------------------------------------------------------------
        // Patient Department Management
        //
        bool IgnorePrivateLabelCheck { get; }
        /// <summary>
        /// Paired with GetDisconnectedSide, so a monaural session can find the ear to act on.
        /// </summary>
        EarSide GetConnectedSide();
        EarSide GetDisconnectedSide();
        DateTimeOffset? GetHITimestamp(EarSide side);
        /// <summary>
        /// Removes active product for a side, and clear the pin code validity state is clearPinValid is true
        /// </summary>
        void ClearActiveProducts(EarSide side, Boolean clearPinValid = true);

        /// <summary>
        /// Determines whethe the provided rule can apply Binaural corrections
        /// </summary>
        /// <param name="rule"></param>
        /// <returns></returns>
        bool CanApplyBinauralCorrection(FittingRuleTypes rule);

        AidTypes GetAidTypeFromFormFactor(FormFactor formFactoryType);

        /// <summary>
        /// Sets the property SessionAuthenticationKey for one EarSide
        /// </summary>
        void SetSessionAuthenticationKey(EarSide earSide, FittingSessionToken fittingSessionToken);

        /// <summary>
        /// Supported only on Privevex when fitted with HI_5 and HI_6 (Sebring121, Argentino121) and on Sebring212IE, Siena222IE and Argentino212
        /// </summary>
        CurveCompressionMode GetInitialCompressionMode(EarSide side);

        PowerBands CurveConfiguration { get; }

        #region FUSE_CONFIG

        ClientTypeFittingMode ClientFittingMode { get; set; }

        #endregion FUSE_CONFIG

        string GetBandSplitLevelDefault(EarSide side);

        //The side if BinauralProfileSettings is enabled and the side with BandSplitConfig preferences is Different(BandSplitPref). OtherwiseINVALID until all the hard fitting was created (isValid)
        EarSide NeedDfsCalibrationSide { get; set; }
        // -------------------------------------------------------------------------
        bool IsSessionDirty();

        #region hdma to ahAlgo

        Dictionary<long, IObservation> GetObservations();
        /// <summary>
        /// Two overloads: one takes the ADL data from the caller, one does not. Both return
        /// observations keyed by a long id, like GetObservations.
        /// </summary>
        Dictionary<long, IObservation> CalculateObservations();
        Dictionary<long, IObservation> CalculateObservations(IADL adlLeft, IADL adlRight);

        void SetProgramsForADL(EarSide side);

        bool CanApplyProductTargetOffsets { get; } //NetCalibration CSS

        #endregion hdma to ahAlgo

        #region
        bool CanDisplayDummyProgram { get; }
        FittingSessionToken RightSessionAuthenticationKey { get; set; }
        FittingSessionToken LeftSessionAuthenticationKey { get; set; }
        #endregion

        #region FUSE_CONFIG

        Dictionary<EarSide, InstrumentConnectionStatus> InstrumentsConnectionStatus { get; set; }

        #endregion
        Boolean IsRftServiceEnabled();
        Boolean IsRfuServiceEnabled();
        TeleaudiologyStatus TeleaudiologyStatus { get; set; }

        RftRestriction CanMakeRemoteFineTuningSession(EarSide side);

        Boolean IsBimodalFittingEnabled { get; set; }
        bool HasBoneConductionLeft { get; }
        bool HasBoneConductionRight { get; }
        bool HasLoudnessDiscomfortLeft { get; }
        bool HasLoudnessDiscomfortRight { get; }
        string Brand { get; }

        bool IsForcedNoahShutDown { get; set; }

        #region Update Fitting Session Per Side using device session identifier

        /// <summary>
        /// Must run before the device is read, since it only seeds the default consonant emphasis.
        /// </summary>
        void InitializeTargetPercentageFromPreferences(); //Default ConsonantEmphasis In Session before reading from the device

        void InitializeCoupler(); //depend on Hi2

        /// <summary>
        /// Meant to run once per session; calling it again could overwrite values already read from
        /// the device.
        /// </summary>
        void InitializeDefaultPreferences(); //Only once

        /// <summary>
        /// Depends on the side, so it is re-run when the fitting is read from the device.
        /// </summary>
        void InitializePediatricsPreferences(); //Depend on the side, re-read it when is Read from the device at fitting()

        void InitializeRealEarMeasurementData(EarSide side, RemDataType dataType); //REUG and RECD

        void ReloadInitialFitPreferences();

        Audiograms HostAudiograms { get; }

        IAudiogram HostLeftAudiogram { get; set; }
        IAudiogram HostRightAudiogram { get; set; }

        #endregion

        string GetFrequencyLoweringRecommendedFeatureValueID(EarSide side);

        void SetCouplerType(CouplerTypes couplerType);
        void SetStimulusType(StimulusTypes stimulusType);


        /// <summary>
        /// The curve is passed by ref and a curve is also returned, so callers should not assume
        /// the corrected result is only in the return value or only in the argument.
        /// </summary>
        CurveCollection ApplyCouplerCorrection(EarSide side, ref CurveCollection curveToCorrect);
        /// <summary>
        /// Same ref-and-return shape as the coupler correction; keep one convention at call sites
        /// so a correction is not applied twice to the same curve.
        /// </summary>
        CurveCollection ApplySpeechWeightedNoiseOffsets(EarSide side, ref CurveCollection curveToCorrect);

        void InitializeSession();

        void SetRealEarMeasurementData(List<RealEarMeasurementData> realEarMeasurements);

        ProgramMismatchState ProgramMismatchState { get; set; }

        Preference TargetRulePreference { get; }

        bool IsPediatricFitting { get; }

        /// <summary>
        /// Sets HI.NonRFUFeature.AidsConfigure. The only AidQuantity.TwoIndep should be set when binaural devices is Connected.
        /// Is Caller responsability to offer list of <AidQuantity>
        /// </summary>
        void SetAidQuantity(AidQuantities aidQuantity);

        bool IsDetectableReceiverSupported { get; }

        #region Pincode

        /// <summary>
        /// PIN state is held separately per ear. Keep the Left and Right groups in step when adding
        /// fields.
        /// </summary>
        short PinCodeRight { get; set; }
        byte PinCodeTrialPeriodRight { get; set; }
        /// <summary>
        /// Signed byte, so the lock count can hold negative values, while the trial period beside
        /// it is an unsigned byte.
        /// </summary>
        sbyte LockCountRight { get; set; }
        DateTimeOffset PinCodeTrialSavedDateRight { get; set; }

        short PinCodeLeft { get; set; }
        byte PinCodeTrialPeriodLeft { get; set; }
        sbyte LockCountLeft { get; set; }
        DateTimeOffset PinCodeTrialSavedDateLeft { get; set; }

        #endregion

        //it is like this one to create objects on the fly FuseCore. It should work because Session have the AidQuantity property (dependon HILUC)
        FittingTypes FittingType { get; set; }

        #region
        CallanoTypes CallanoType { get; set; }
        EarSide CallanoEarSide { get; set; }
        string CallanoDeviceName { get; set; }
        #endregion


        #region Autodetect DR

        bool DoNotShowRECDSnackbar { get; set; }

        #endregion Autodetect DR
        bool HasCloudSession();

        /// <summary>
        /// Implements a getter and a setter for the session Audiograms collection
        /// </summary>
        List<Audiograms> HostSessionAudiograms { get; set; }

        void InitializeIsPediatric();
    }
}
