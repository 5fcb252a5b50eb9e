/*
 * Computes hearing aid fitting targets by turning this rule's settings and audiograms into inputs
 * for the NALNL3 native library and mapping its results back into domain curves. Process builds a
 * user, the input levels, a device for each ear, thresholds for both ears and real-ear acoustics.
 * It then calls the real-ear generator twice and the coupler generator twice, switching the input
 * signal type of one shared TargetParameters object between pure tone and weighted speech before
 * each call. The REIG, REAG, MPO, 2cc and SSPL curves it gets back are stored in fields.
 * PostProcess then applies offsets and corrections and publishes the targets through the base
 * properties. Measured RECD and REUG are used only for the ear on Source's side; the other ear
 * always gets predicted values.
 */
using System;
using System.Linq;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.FittingRules.ThirdParty.Extensions;
using CyveZo.XPlatform.FittingRules.ThirdParty.Native;

namespace CyveZo.XPlatform.FittingRules.ThirdParty
{
    /// <summary>
    /// Fitting rule whose Process fills the base class target fields from NALNL3 real-ear and
    /// coupler results for the ear on Source's side.
    /// </summary>
    public class NAL_NL3 : ThirdPartyFittingRule
    {
        /// <summary>
        /// Delegates with null audiograms, so client type and frequency set take their defaults.
        /// </summary>
        public NAL_NL3()
            : this(null, null)
        {
        }

        #region Private fields

        /// <summary>
        /// Fixed wide-band compression threshold handed to TargetParameters in Process; no shown
        /// code changes it.
        /// </summary>
        private readonly int _WideBandCompressionThreshold = 52;

        /// <summary>
        /// Default age copied to AgeInMonths at construction; CreateUser splits 200 into AgeYears
        /// 16 (200 / 12) and AgeMonths 8 (200 % 12).
        /// </summary>
        private readonly int _AgeInMonths = 200;

        /// <summary>
        /// Default channel count copied to Channels; every HearingAid device built in Process takes
        /// Channels.
        /// </summary>
        private readonly int _Channels = 18;

        /// <summary>
        /// REAG from the pure-tone real-ear run; it becomes AidedGainCurves when speech targets are
        /// not used.
        /// </summary>
        private CurveCollection _PureToneREAG;

        /// <summary>
        /// REAG from the weighted-speech real-ear run; it becomes AidedGainCurves when
        /// UsesSpeechTargets is true.
        /// </summary>
        private CurveCollection _SpeechREAG;

        #endregion Private fields
     


        /// <summary>
        /// Audiograms and frequency set go to the base; ClientType later decides the age group in
        /// CreateUser and whether speech targets are supported.
        /// </summary>
        public NAL_NL3(
            Audiogram audiogram = default,
            Audiogram otherSideAudiogram = default,
            AdultChild clientType = default,
            FrequencySet frequencySet = CommonConstants.DefaultFrequencySet,
            string path = "") : base(audiogram, otherSideAudiogram, frequencySet)
        {
            ClientType = clientType;
            // Runs last, so these defaults are in place after construction; properties set
            // afterwards override them.
            InitializeNLParams();
        }

        #region Private methods



        /// <summary>
        /// Initializes the NL fitting rule parameters to values that don't need to be customized.
        /// </summary>
        private void InitializeNLParams()
        {
            // Enables every target kind; speech target support is further limited to adults by
            // CanFittingRuleSupportSpeechTargets.
            _CanGenerateSpeechTargets = true;
            _CanGenerateCouplerTargets = true;
            _CanGenerateSpeechCouplerTargets = true;
            _CanGenerateEarSimulatorTargets = true;

            // AidQuantity starts Unilateral, so Process builds a hearing aid only for Source's
            // side unless this is changed to Bilateral.
            UseFirstFitOffsets = false;
            AgeInMonths = _AgeInMonths;
            Channels = _Channels;
            AidQuantity = AidQuantities.Unilateral;
            Tubing = Tubings.StandardSlimTip;
        }

        /// <summary>
        /// Evaluates a specific audiogram curve from the source audiogram of a specific ear side.
        /// </summary>
        /// <param name="curveType">The type of curve to retrieve</param>
        /// <param name="fromOtherSide">True if curve to retrieve is from the other ear side's audiogram, False if curve to retrieve
        /// is from <see cref="Source"/> </param>
        /// <returns>An audiogram curve</returns>
        /// <remarks>
        /// If AirConduction is specified the air conduction audiogram values will be retrieved.
        /// If BoneConductionVibrator is specified, the bone conduction values are only retrieved when bone conduction is used.
        /// Assigned values are clipped to the range -10 to 130.
        /// </remarks>
        private AudiogramCurve GetAudiogramCurve(AudiogramCurveType curveType, bool fromOtherSide)
        {
            // Stays null and is returned as null for any curve type other than air or bone
            // conduction.
            AudiogramCurve curve = null;

            if (curveType == AudiogramCurveType.AirConduction || curveType == AudiogramCurveType.BoneConduction)
            {
                // Every NAL input frequency starts at 999 and keeps that value unless one of the
                // branches below fills it.
                curve = new AudiogramCurve(curveType, FittingRuleNALConstants.NALInputFrequencies, 999);
                var source = fromOtherSide ? OtherSideSource : Source;
                if (source != null)
                {
                    // Air conduction is read straight from the chosen audiogram; bone conduction
                    // goes through GetBoneConductionCurve.
                    IAudiogramCurve inCurve = curveType == AudiogramCurveType.AirConduction ? source.AirConduction : GetBoneConductionCurve(source);
                    // Bone conduction values are copied only when UseBoneConduction is set;
                    // otherwise the bone curve keeps 999 at every frequency.
                    if ((curveType == AudiogramCurveType.BoneConduction && UseBoneConduction) ||
                        curveType == AudiogramCurveType.AirConduction)
                    {
                        if (inCurve != null && inCurve.AssignedFrequencies.Count > 0)
                        {
                            foreach (var freq in FittingRuleNALConstants.NALInputFrequencies)
                            {
                                if (inCurve.AssignedFrequencies.Contains(freq))
                                {
                                    // Clamps measured values to -10..130, e.g. 135 becomes 130 and
                                    // -15 becomes -10.
                                    curve[freq] = Math.Min( Math.Max(inCurve[freq], -10) , 130);
                                }
                                else if (freq <= 500 || freq == 2000)
                                {
                                    // For frequencies the input curve has not assigned, those at
                                    // or below 500 Hz and exactly 2000 Hz take the input curve's
                                    // indexer value unclamped; every other unassigned frequency
                                    // keeps 999.
                                    curve[freq] = inCurve[freq];
                                }
                            }
                        }
                    }
                }
            }

            return curve;
        }

        /// <summary>
        /// Recreates the coupler MPO offsets on every call; for an HA2Comply coupler each offset is
        /// couplerMPO minus mpo at that frequency, and for other couplers the new curve is left as
        /// created. couplerMPO itself is converted to integers in place first.
        /// </summary>
        private void Process2ccCouplerMPO(DomainCurve mpo, DomainCurve couplerMPO)
        {
            _CouplerMPOOffsets = null;
            _CouplerMPOOffsets = new DomainCurve(CurveType.Standard, GainFrequencies);
            if (couplerMPO != null && couplerMPO.AssignedFrequencies.Count > 0)
            {
                couplerMPO.ConvertToIntegers();
                if (_CouplerType == CouplerTypes.HA2Comply)
                {
                    _CouplerMPOOffsets.Add(couplerMPO);
                    _CouplerMPOOffsets.Subtract(mpo);
                }
            }
        }

        #endregion Private methods

        #region Public methods

        /// <summary>
        /// Reads Source.Side first and dereferences REUG and RECD through GetREUR and GetRECD, so
        /// Source, REUG and RECD must be set before calling.
        /// </summary>
        public override void Process()
        {
            var side = Source.Side;

            // Curves are initialized before any field is assigned from NALNL3 results below.
            InitializeCurves();

            var user = CreateUser();
            var levels = GetLevels();
            var nl3Module = default(NALNL3.NL3Module);
            var compSpeed = Extensions.NALNL3Extensions.ToCompressionSpeed(CompressionSpeed);
            // Levels arrive in the order medium, soft, loud, as built by GetLevels.
            var targetParams = new NALNL3.TargetParameters(levels, nl3Module,
                compSpeed, _WideBandCompressionThreshold, Extensions.NALNL3Extensions.ToInputSignalType(StimulsType));
            var limiting = Extensions.NALNL3Extensions.ToLimiting(Limiting);
            var channels = Channels;
            NALNL3.Device hearingAidLeft = new NALNL3.NoDevice();
            NALNL3.Device hearingAidRight = new NALNL3.NoDevice();
            // Bilateral gives both ears a hearing aid; otherwise only the ear matching Source.Side
            // gets one and the other stays NoDevice.
            if (AidQuantity == AidQuantities.Bilateral)
            {
                hearingAidLeft = new NALNL3.HearingAid(limiting, channels);
                hearingAidRight = new NALNL3.HearingAid(limiting, channels);
            }
            else
            {
                if (side == EarSide.Left)
                {
                    hearingAidLeft = new NALNL3.HearingAid(limiting, channels);
                }
                if (side == EarSide.Right)
                {
                    hearingAidRight = new NALNL3.HearingAid(limiting, channels);
                }
            }

            var devices = new NALNL3.Devices(hearingAidLeft, hearingAidRight);
            // Thresholds are built for both ears even in a unilateral fitting; the ear opposite
            // Source is read from OtherSideSource.
            var thresholdsLeft = GetAudiometricThresholds(EarSide.Left);
            var thresholdsRight = GetAudiometricThresholds(EarSide.Right);
            var measuredThresholds = new NALNL3.AudiometricMeasures(thresholdsLeft, thresholdsRight);
            var reurLeft = GetREUR(EarSide.Left, user);
            var reurRight = GetREUR(EarSide.Right, user);
            var realEarAcoustics = new NALNL3.RealEarAcoustics(reurLeft, reurRight);

            // The pure-tone run must come first because it alone supplies MPO; it also yields the
            // pure-tone REIG and REAG.
            targetParams.InputSignalType = NALNL3.InputSignalType.PureTone;
            var realEarResults = NALNL3.NL3.GenerateRealEarTargets(user, targetParams, measuredThresholds, devices, realEarAcoustics);
            _PureToneTargets = Extensions.NALNL3Extensions.GetREIG(realEarResults, side, TargetFrequencies);
            _PureToneREAG = Extensions.NALNL3Extensions.GetREAG(realEarResults, side, TargetFrequencies);
            _MPO = Extensions.NALNL3Extensions.GetMPO(realEarResults, side, TargetFrequencies);

            // Same parameters, devices and acoustics, so only the signal type differs between the
            // two real-ear runs.
            targetParams.InputSignalType = NALNL3.InputSignalType.WeightedSpeech;
            realEarResults = NALNL3.NL3.GenerateRealEarTargets(user, targetParams, measuredThresholds, devices, realEarAcoustics);
            _SpeechTargets = Extensions.NALNL3Extensions.GetREIG(realEarResults, side, TargetFrequencies);
            _SpeechREAG = Extensions.NALNL3Extensions.GetREAG(realEarResults, side, TargetFrequencies);

            // The ear on Source's side may get a measured RECD; the other ear always gets a
            // predicted one.
            var recdLeft = GetRECD(EarSide.Left, user);
            var recdRight = GetRECD(EarSide.Right, user);
            var couplerAcoustics = new NALNL3.CouplerAcoustics(recdLeft, recdRight);
            targetParams.InputSignalType = NALNL3.InputSignalType.PureTone;
            var couplerResults = NALNL3.NL3.GenerateCouplerTargets(user, targetParams, measuredThresholds, devices, couplerAcoustics, realEarAcoustics);
            _Coupler2ccPureToneTargets = Extensions.NALNL3Extensions.GetTwoCCValues(couplerResults, side, TargetFrequencies);

            // The pure-tone SSPL is kept only locally and is later passed to Process2ccCouplerMPO
            // as the coupler MPO.
            DomainCurve pureToneSSPL = Extensions.NALNL3Extensions.GetSSPL(couplerResults, side, TargetFrequencies);

            targetParams.InputSignalType = NALNL3.InputSignalType.WeightedSpeech;
            couplerResults = NALNL3.NL3.GenerateCouplerTargets(user, targetParams, measuredThresholds, devices, couplerAcoustics, realEarAcoustics);
            _Coupler2ccSpeechTargets = Extensions.NALNL3Extensions.GetTwoCCValues(couplerResults, side, TargetFrequencies);

            // Coupler MPO offsets are derived after common parameters are set and before
            // PostProcess consumes the targets.
            InitializeCommonParams();
            Process2ccCouplerMPO(MPO, pureToneSSPL);

            PostProcess();
        }

        /// <summary>
        /// REAR offsets are always rebuilt for the given coupler, but the display event fires only
        /// when the type actually changed or forceRefresh is true.
        /// </summary>
        public override void SetCouplerType(CouplerTypes couplerType, bool forceRefresh = false)
        {
            var raiseDisplay = (couplerType != _CouplerType);
            _CouplerType = couplerType;
            InitializeRearTargetsOffsets(_CouplerType);
            if (raiseDisplay || forceRefresh)
            {
                OnDisplayTargetUpdated();
            }
        }
        #endregion Public methods

        #region Protected methods

        /// <summary>
        /// Custom offsets change the pure-tone 2cc field before linear targets, REAR and OSPL
        /// offsets, experience corrections and coupler differences are worked out from the fields.
        /// </summary>
        protected override void PostProcess()
        {
            ApplyCustomOffsets(_Coupler2ccPureToneTargets);

            GenerateLinearsTargets();

            InitializeRearTargetsOffsets(_CouplerType);
            InitializeOSPLTargetsOffsets();

            ProcessExperienceCorrections();
            InitializeTargetTo2CCCouplerDifferences();
            GenerateAidedGainCurves();

            // The public properties are assigned last, so they receive the values after all the
            // steps above.
            SpeechTargets = _SpeechTargets;
            Coupler2ccPureToneTargets = _Coupler2ccPureToneTargets;
            PureToneTargets = _PureToneTargets;
        }

        /// <summary>
        /// Returns a clone of the measured or estimated REUG, depending on UsingMeasured, so later
        /// changes to the offset leave REUG untouched; falls back to the base offset when REUG is
        /// null.
        /// </summary>
        protected override DomainCurve CreateNaturalEarOffset()
        {
            DomainCurve natEarOffset;

            if (REUG != null)
            {
                if (REUG.UsingMeasured)
                {
                    natEarOffset = REUG.Measured.Clone() as DomainCurve;
                }
                else
                {
                    natEarOffset = REUG.Estimated.Clone() as DomainCurve;
                }
            }
            else
            {
                natEarOffset = base.CreateNaturalEarOffset();
            }

            return natEarOffset;
        }

        #endregion Protected methods

        #region Public properties

        /// <summary>
        /// True only for adult clients and only while speech target generation is enabled.
        /// </summary>
        public override bool CanFittingRuleSupportSpeechTargets
        {
            get 
            { 
                return (ClientType == AdultChild.Adult && _CanGenerateSpeechTargets); 
            }
        }

        #endregion

        /// <summary>
        /// The third-party CORFIG offset is applied exactly when 2cc pure-tone coupler targets can
        /// be generated.
        /// </summary>
        public override bool ShouldApply3rdPartyCORFIGOffset()
        {
            return this.CanGenerateCoupler2ccPureToneTargets;
        }

        /// <summary>
        /// Always returns a predicted RECD with an open earpiece from the current settings, even
        /// when a measured RECD exists.
        /// </summary>
        public DomainCurve GetEstimatedRECDMeasurementCurve()
        {
            var user = CreateUser();
            var tubing = CalculateTubing();
            var vent = Extensions.NALNL3Extensions.ToVent(VentType);
            var fittingDepth = Extensions.NALNL3Extensions.ToFittingDepth(Depth);
            var aidType = CalculateAidType();

            NALNL3.RECD recd = new NALNL3.PredictedRECD(user, tubing, vent, fittingDepth, aidType, NALNL3.Earpiece.Open);
            return NALNL3Extensions.GetDomainCurve(recd, TargetFrequencies);
        }

        /// <summary>
        /// Always returns a predicted REUR for the current user, mic position and orientation.
        /// </summary>
        public DomainCurve GetEstimatedREUGMeasurementCurve()
        {
            var user = CreateUser();
            var micPosition = Extensions.NALNL3Extensions.ToMicPosition(MicPosition);
            var micOrientation = Extensions.NALNL3Extensions.ToMicDirection(Orientation);

            NALNL3.REUR reur = new NALNL3.PredictedREUR(user, micPosition, micOrientation);
            return NALNL3Extensions.GetDomainCurve(reur, TargetFrequencies);
        }

        #region Private methods

        /// <summary>
        /// Maps client type, gender, experience and language into NALNL3 terms and splits
        /// AgeInMonths into whole years and leftover months.
        /// </summary>
        private NALNL3.User CreateUser()
        {
            var ageGroup = ClientType.ToAgeGroup();
            var gender = Extensions.NALNL3Extensions.ToGender(Gender);
            var experience = Extensions.NALNL3Extensions.ToExperience(ExperienceLevel);
            var language = Extensions.NALNL3Extensions.ToLanguage(LanguageOption);
            var user = new NALNL3.User(ageGroup, gender, experience, language)
            {
                AgeYears = AgeInMonths / 12,
                AgeMonths = AgeInMonths % 12
            };

            return user;
        }

        /// <summary>
        /// The order medium, soft, loud is the order TargetParameters receives in Process.
        /// </summary>
        private double[] GetLevels()
        {
            var levelRMS = GetInputLevelDecibels(InputLevel.Medium);
            var levelSoft = GetInputLevelDecibels(InputLevel.Soft);
            var levelLoud = GetInputLevelDecibels(InputLevel.Loud);

            return new double[] { levelRMS, levelSoft, levelLoud };
        }

        /// <summary>
        /// Reads from the other side's audiogram when the requested ear differs from Source.Side.
        /// Thresholds include bone conduction only when both curves exist, use air conduction alone
        /// when the bone curve is null, and get null arrays when the air curve is null.
        /// </summary>
        private NALNL3.AudiometricThresholds GetAudiometricThresholds(EarSide side)
        {
            NALNL3.AudiometricThresholds thresholds = null;
            var fromOtherSide = Source.Side != side;

            double[] airConductionFrequencies = Array.Empty<double>(); // No Air Conduction present
            double[] airConductionIntensities = Array.Empty<double>();

            var airConductionSource = GetAudiogramCurve(AudiogramCurveType.AirConduction, fromOtherSide);
            if (airConductionSource != null)
            {

                // Frequencies come back as shorts and are widened to doubles for the NALNL3
                // arrays.
                airConductionFrequencies = Array.ConvertAll(airConductionSource.GetFrequencies().ToArray<short>(), s => (double)s);
                airConductionIntensities = airConductionSource.GetIntensities().ToArray<double>();
            }

            double[] boneConductionFrequencies = Array.Empty<double>();
            double[] boneConductionIntensities = Array.Empty<double>();

            var boneConductionSource = GetAudiogramCurve(AudiogramCurveType.BoneConduction, fromOtherSide);

            if (boneConductionSource != null)
            {
                boneConductionFrequencies = Array.ConvertAll(boneConductionSource.GetFrequencies().ToArray<short>(), s => (double)s);
                boneConductionIntensities = boneConductionSource.GetIntensities().ToArray<double>();
            }

            if (airConductionSource != null && boneConductionSource == null)
            {
                thresholds = new NALNL3.AudiometricThresholds(airConductionFrequencies, airConductionIntensities);
            }
            else if (airConductionSource != null && boneConductionSource != null)
            {
                thresholds = new NALNL3.AudiometricThresholds(airConductionFrequencies, airConductionIntensities, boneConductionFrequencies, boneConductionIntensities);
            }
            else if (airConductionSource == null)
            {
                thresholds = new NALNL3.AudiometricThresholds(null, null);
            }
            return thresholds;
        }

        /// <summary>
        /// Measured only when RECD.UsingMeasured is true and side equals Source.Side; e.g. with
        /// Source on the left, the right ear always gets PredictedRECD.
        /// </summary>
        private NALNL3.RECD GetRECD(EarSide side, NALNL3.User user)
        {
            NALNL3.RECD recd = null;
            var measured = Source.Side == side;
            var tubing = CalculateTubing();
            var vent = Extensions.NALNL3Extensions.ToVent(VentType);
            var fittingDepth = Extensions.NALNL3Extensions.ToFittingDepth(Depth);
            var aidType = CalculateAidType();

            if (RECD.UsingMeasured & measured)
            {
                // The RECD transducer is mapped to the NALNL3 coupler used to interpret the
                // measured values.
                var couplerCaliberation = Extensions.NALNL3Extensions.ToCoupler(RECD.Transducer);
                var recdValues = Extensions.NALNL3Extensions.GetRealEarMeasuredValues(RECD);
                recd = new NALNL3.MeasuredRECD(recdValues, couplerCaliberation, tubing, vent, fittingDepth, aidType, NALNL3.Earpiece.Open);
            }
            else
            {
                recd = new NALNL3.PredictedRECD(user, tubing, vent, fittingDepth, aidType, NALNL3.Earpiece.Open);
            }

            return recd;
        }

        /// <summary>
        /// Uses the same rule as GetRECD: measured REUG values only for Source's side when
        /// REUG.UsingMeasured is true, predicted otherwise.
        /// </summary>
        private NALNL3.REUR GetREUR(EarSide side, NALNL3.User user)
        {
            NALNL3.REUR reur = null;
            var measured = Source.Side == side;
            var micPosition = Extensions.NALNL3Extensions.ToMicPosition(MicPosition);
            var micOrientation = Extensions.NALNL3Extensions.ToMicDirection(Orientation);

            if (REUG.UsingMeasured & measured)
            {
                var reugValues = Extensions.NALNL3Extensions.GetRealEarMeasuredValues(REUG);
                reur = new NALNL3.MeasuredREUR(reugValues, micPosition, micOrientation);
            }
            else
            {
                reur = new NALNL3.PredictedREUR(user, micPosition, micOrientation);
            }

            return reur;
        }

        /// <summary>
        /// The implantable middle ear check comes first, so it forces NoTubing even when TubeType
        /// is Custom.
        /// </summary>
        private NALNL3.Tubing CalculateTubing()
        {
            NALNL3.Tubing tubing = Extensions.NALNL3Extensions.ToTubing(Tubing);
            if (AidType == AidTypes.ImplantableMiddleEar)
            {
                tubing = NALNL3.Tubing.NoTubing;
            }
            else if (TubeType == TubeType.Custom)
            {
                tubing = NALNL3.Tubing.BetterHearingTipTube;
            }

            return tubing;
        }

        /// <summary>
        /// Implantable middle ear aids always use this fixed NALNL3 aid type in place of the mapped
        /// one.
        /// </summary>
        private NALNL3.AidType CalculateAidType()
        {
            NALNL3.AidType aidType = Extensions.NALNL3Extensions.ToAidType(AidType);
            if (AidType == AidTypes.ImplantableMiddleEar)
            {
                aidType = NALNL3.AidType.Comply_50_200_5k_1_0_0_0;
            }
            return aidType;
        }

        /// <summary>
        /// The choice follows UsesSpeechTargets, so the REAG of the matching real-ear run from
        /// Process becomes AidedGainCurves.
        /// </summary>
        private void GenerateAidedGainCurves()
        {
            if (UsesSpeechTargets)
            {
                AidedGainCurves = _SpeechREAG;
            }
            else
            {
                AidedGainCurves = _PureToneREAG;
            }
        }
        #endregion

    }
}
