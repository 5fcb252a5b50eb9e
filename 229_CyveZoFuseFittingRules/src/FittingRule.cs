/*
 * Turns an audiogram and a set of fitting parameters into per-input-level target curves, and holds
 * the offsets used to move those targets between ear, coupler and speech forms. A subclass fills
 * the protected curve fields in Process, and PostProcess then applies custom offsets, experience
 * corrections and percentage scaling. PostProcess also builds rear offsets and the linear and
 * semi-linear variants, and publishes the results through rounding setters that raise
 * TargetUpdated. Setters for stimulus and coupler type raise DisplayTargetUpdated instead. Most
 * methods loop over InputLevel, so SetInputLevels must run first; it also wipes every curve, so it
 * belongs before Process.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.FittingRules
{
    public abstract class FittingRule : IFittingRule, IDisposable
    {
        #region Fields
        /// <summary>
        /// Changed only through SetStimulusType, which raises DisplayTargetUpdated when the value
        /// differs.
        /// </summary>
        protected StimulusTypes _StimulsType = StimulusTypes.PureTone;
        /// <summary>
        /// Chooses which offsets InitializeCouplerOffsets and InitializeRearTargetsOffsets build,
        /// and which target difference ApplyCouplerCorrection uses.
        /// </summary>
        protected CouplerTypes _CouplerType;
        /// <summary>
        /// Kept by reference as passed to SetCustomRuleOffsets; ApplyCustomOffsets adds its curves
        /// to the targets level by level.
        /// </summary>
        protected CurveCollection _CustomOffsets;
        /// <summary>
        /// One offset per TargetFrequencies entry, built in InitializeCommonParams; added to each
        /// rear target curve when the coupler type is Unknown.
        /// </summary>
        protected SysCurve NaturalEarOffsets;

        // NOTE: These will be used when we convert from source to target and from target to source.
        protected bool CanGenerateSpeechTargets;
        protected bool CanGenerateCouplerTargets;
        protected bool CanGenerateEarSimulatorTargets;
        protected bool _IsDifferentInputLevel = false;

        /// <summary>
        /// Built from CouplerMPO711To2CCOffsets in InitializeCommonParams, and copied into
        /// _CouplerMPOOffsets only for the TwoCCGain coupler.
        /// </summary>
        private SysCurve _TwoCCMPOOffsets;
        protected Audiogram _Audiogram;
        protected Audiogram _OtherSideAudiogram;
        /// <summary>
        /// Filled by InitializeTargetTo2CCCouplerDifferences with each target curve minus the
        /// coupler target at the same input level.
        /// </summary>
        protected CurveCollection _CorfigCorrection;

        /// <summary>
        /// Working target set. PostProcess edits it in place and then reassigns it through the
        /// Targets setter, which swaps in a rounded clone.
        /// </summary>
        protected CurveCollection _Targets;
        protected CurveCollection _SatisfyTargets;
        protected CurveCollection _SpeechTargets;
        protected CurveCollection _CouplerTargets;
        protected CurveCollection _EarSimulatorTargets;
        /// <summary>
        /// Derived from _Targets by GenerateLinearsTargets; stored as built, without the rounding
        /// the other setters apply.
        /// </summary>
        private CurveCollection _SemiLinearTargets;
        private CurveCollection _LinearTargets;
        protected SysCurve _DeviceMPO;
        protected SysCurve _MPO;
        protected CurveCollection _RearOrOSPLTargetsOffsets;
        protected SysCurve _CouplerMPOOffsets;
        /// <summary>
        /// Set by the session speech-weighted path when the session 50 dB curve is a SoundOnSound
        /// pure-tone curve; it then holds the change applied to that curve.
        /// </summary>
        protected SysCurve _MSGCurveOffsets;

        /// <summary>
        /// Subclasses compute the target curves here; the shared finishing steps are in
        /// PostProcess.
        /// </summary>
        public abstract void Process();
        #endregion

        #region  Properties
        public bool UseBoneConduction { get; set; }
        public bool UseUCL { get; set; }
        public int AgeInMonths { get; set; }
        public AidTypes AidType { get; set; }
        public GainTypes GainType { get; set; }
        public TargetTypes TargetType { get; set; }
        public ExperienceLevels ExperienceLevel { get; set; }
        /// <summary>
        /// Passed to the target curve calculator as the soft-level coefficient in
        /// CreateSemiLinearTargets; LoudTargetCoefficient is passed the same way for the loud
        /// level.
        /// </summary>
        public double SoftTargetCoefficient { get; set; }
        public double LoudTargetCoefficient { get; set; }
        public AidQuantities AidQuantity { get; set; }
        public PowerBands CurveConfig { get; set; }
        public Transducer AudiogramTransducer { get; set; }
        public AudiometricMeasurement MeasuredIn { get; set; }
        /// <summary>
        /// Null after InitializeParams. ApplyCouplerCorrection, the generated-speech path and
        /// ApplyCustomOffsets (once custom offsets are set) enumerate it, and a foreach over null
        /// throws.
        /// </summary>
        public List<InputLevels> InputLevel { get; set; }
        /// <summary>
        /// Read only by the session speech-weighted path, which needs SpeechWeightedNoise with a 50
        /// dB offset curve.
        /// </summary>
        public ResponseOffset SpeechWeightedOffsets { get; set; }
        public RealEarMeasurementData RECD { get; set; }
        public RealEarMeasurementData REUG { get; set; }
        public SysCurve CurvenHLToeHL { get; set; }
        public Tubings Tubing { get; set; }
        public Vents VentType { get; set; }
        public MicPositions MicPosition { get; set; }
        public int Channels { get; set; }
        public Limits Limiting { get; set; }
        public Orientations Orientation { get; set; }
        public NAL_NL2_Gender Gender { get; set; }
        public FittingDepth Depth { get; set; }
        public NL2Language LanguageOption { get; set; }
        public bool PrescribeSafeMPO { get; set; }
        /// <summary>
        /// Mapped to a multiplier by GetPercentageValue and applied in ApplyTargetPercentage.
        /// </summary>
        public TargetPercentage Percentage { get; set; }

        public Audiogram Source
        {
            get { return _Audiogram; }
            set { _Audiogram = value; }
        }

        public Audiogram OtherSideSource
        {
            get { return _OtherSideAudiogram; }
            set { _OtherSideAudiogram = value; }
        }


        /// <summary>
        /// A null value just clears the field. Otherwise every point of the Utils.Clone result is
        /// rounded with Math.Round, whose default mid-point rounding is to even: 2.5 becomes 2 and
        /// 3.5 becomes 4.
        /// </summary>
        public CurveCollection CorfigCorrection
        {
            get { return _CorfigCorrection; }
            set
            {
                _CorfigCorrection = null;
                if (value != null)
                {
                    var curveCollection = Utils.Clone(value) as CurveCollection;
                    ConvertToIntegers(curveCollection);
                    _CorfigCorrection = curveCollection;
                }
            }
        }

        /// <summary>
        /// Rounds like CorfigCorrection, then always raises TargetUpdated, even when null was
        /// assigned.
        /// </summary>
        public CurveCollection Targets
        {
            get { return _Targets; }
            protected set
            {
                #region Target Curve
                _Targets = null;

                if (value != null)
                {
                    var curveCollection = Utils.Clone(value) as CurveCollection;
                    ConvertToIntegers(curveCollection);
                    _Targets = curveCollection;
                }
                #endregion

                OnTargetUpdated();
            }
        }

        /// <summary>
        /// Rounds like Targets but raises no event; PostProcess assigns it after the custom offsets
        /// are added.
        /// </summary>
        public CurveCollection SatisfyTargets
        {
            get { return _SatisfyTargets; }
            protected set
            {
                _SatisfyTargets = null;

                if (value != null)
                {
                    var curveCollection = Utils.Clone(value) as CurveCollection;
                    ConvertToIntegers(curveCollection);
                    _SatisfyTargets = curveCollection;
                }
            }
        }

        protected CurveCollection SpeechTargets
        {
            get { return _SpeechTargets; }
            set
            {
                _SpeechTargets = null;

                if (value != null)
                {
                    var curveCollection = Utils.Clone(value) as CurveCollection;
                    ConvertToIntegers(curveCollection);
                    _SpeechTargets = curveCollection;
                }
            }
        }


        /// <summary>
        /// Public, unlike the speech and ear-simulator sets, and, unlike Targets, it raises no
        /// event.
        /// </summary>
        public CurveCollection CouplerTargets
        {
            get { return _CouplerTargets; }
            set
            {
                _CouplerTargets = null;

                if (value != null)
                {
                    var curveCollection = Utils.Clone(value) as CurveCollection;
                    ConvertToIntegers(curveCollection);
                    _CouplerTargets = curveCollection;
                }
            }
        }


        protected CurveCollection EarSimulatorTargets
        {
            get { return _EarSimulatorTargets; }
            set
            {
                _EarSimulatorTargets = null;

                if (value != null)
                {
                    var curveCollection = Utils.Clone(value) as CurveCollection;
                    ConvertToIntegers(curveCollection);
                    _EarSimulatorTargets = curveCollection;
                }
            }
        }


        /// <summary>
        /// These two store the value as given, with no clone or rounding.
        /// </summary>
        protected CurveCollection SemiLinearTargets
        {
            get { return _SemiLinearTargets; }
            set { _SemiLinearTargets = value; }
        }

        protected CurveCollection LinearTargets
        {
            get { return _LinearTargets; }
            set { _LinearTargets = value; }
        }
        /// <summary>
        /// Uses the SysCurve clone and its own ConvertToIntegers, so the stored curve holds whole
        /// numbers; null clears it.
        /// </summary>
        public SysCurve DeviceMPO
        {
            get { return _DeviceMPO; }
            protected set
            {
                _DeviceMPO = null;

                if (value != null)
                {
                    var curveCollection = value.Clone();
                    curveCollection.ConvertToIntegers();
                    _DeviceMPO = curveCollection;
                }
            }
        }


        /// <summary>
        /// Set together with DeviceMPO by SetDeviceMaximumMPO. Unlike _DeviceMPO, ClearResources
        /// resets it.
        /// </summary>
        public SysCurve MPO
        {
            get { return _MPO; }
            protected set
            {
                _MPO = null;

                if (value != null)
                {
                    var curveCollection = value.Clone();
                    curveCollection.ConvertToIntegers();
                    _MPO = curveCollection;
                }
            }
        }


        public CurveCollection RearOrOSPLTargetsOffsets
        {
            get { return _RearOrOSPLTargetsOffsets; }
            protected set
            {
                _RearOrOSPLTargetsOffsets = null;

                if (value != null)
                {
                    var curveCollection = Utils.Clone(value) as CurveCollection;
                    ConvertToIntegers(curveCollection);
                    _RearOrOSPLTargetsOffsets = curveCollection;
                }
            }
        }


        public SysCurve CouplerMPOOffsets
        {
            get { return _CouplerMPOOffsets; }
            protected set
            {
                _CouplerMPOOffsets = null;

                if (value != null)
                {
                    var curveCollection = value.Clone();
                    curveCollection.ConvertToIntegers();
                    _CouplerMPOOffsets = curveCollection;
                }
            }
        }


        public SysCurve MSGCurveOffsets
        {
            get { return _MSGCurveOffsets; }
            protected set
            {
                _MSGCurveOffsets = null;

                if (value != null)
                {
                    var curveCollection = value.Clone();
                    curveCollection.ConvertToIntegers();
                    _MSGCurveOffsets = curveCollection;
                }
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Of the three constructors, only this one runs InitializeCommonParams, which builds the
        /// 2cc MPO offsets and natural-ear offsets.
        /// </summary>
        protected FittingRule()
        {
            InitializeParams();
            InititializeCurves();
            InitializeCommonParams();
        }

        /// <summary>
        /// Does not run InitializeCommonParams, so _TwoCCMPOOffsets and NaturalEarOffsets stay null
        /// unless a subclass calls it. A null source leaves Source unset.
        /// </summary>
        protected FittingRule(Audiogram source)
        {
            InitializeParams();

            if (source != null)
            {
                Source = source;
            }

            InititializeCurves();
        }

        /// <summary>
        /// Same order as the single-audiogram constructor; each null audiogram is skipped rather
        /// than stored.
        /// </summary>
        protected FittingRule(Audiogram source, Audiogram otherSideSource)
        {
            InitializeParams();

            if (source != null)
            {
                Source = source;
            }

            if (otherSideSource != null)
            {
                OtherSideSource = otherSideSource;
            }

            InititializeCurves();
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Resets the fitting options to fixed defaults. AgeInMonths starts at -1, a value no real
        /// age takes. The coefficients, Channels and the ear-measurement data are left as they are.
        /// </summary>
        protected void InitializeParams()
        {
            InputLevel = null;
            UseBoneConduction = false;
            UseUCL = false;
            AgeInMonths = -1;
            AidType = AidTypes.CIC;
            GainType = GainTypes.REIG;
            TargetType = TargetTypes.REIG;
            ExperienceLevel = ExperienceLevels.FirstTimeUser;
            AidQuantity = AidQuantities.Unilateral;
            CurveConfig = PowerBands.TwoPowerBands_5080;
            AudiogramTransducer = Transducer.Undefined;
            MeasuredIn = AudiometricMeasurement.dbHL;
            Gender = NAL_NL2_Gender.Unknown;
            Depth = FittingDepth.Standard;
            LanguageOption = NL2Language.NonTonal;
            PrescribeSafeMPO = false;
            Percentage = TargetPercentage.Hundred;
        }

        /// <summary>
        /// Always starts from a curve on the DSL frequencies seeded with 0. The 2cc offsets are
        /// added only for the TwoCCGain coupler and only if that curve has assigned frequencies; in
        /// every other case the offsets stay zero.
        /// </summary>
        private void InitializeCouplerOffsets()
        {
            _CouplerMPOOffsets = null;
            _CouplerMPOOffsets = new SysCurve(FittingRuleConstants.DSLFrequencies, CurveTypes.Response, InputLevels.Undefined, 0);

            if (_TwoCCMPOOffsets != null)
            {
                if (_TwoCCMPOOffsets.AssignedFrequencies.Count > 0 && _CouplerType == CouplerTypes.TwoCCGain)
                {
                    _CouplerMPOOffsets.Add(_TwoCCMPOOffsets);
                }
            }
        }

        /// <summary>
        /// Reads each constant table by position in step with TargetFrequencies, so every table
        /// must have at least as many entries as there are target frequencies. Pairs is keyed by
        /// frequency.
        /// </summary>
        protected void InitializeCommonParams()
        {
            _TwoCCMPOOffsets = new SysCurve(CurveTypes.Response);
            int i = 0;
            foreach (double freq in FittingRuleConstants.TargetFrequencies)
            {
                SysCurvePoint couplerMPOPoint = new SysCurvePoint(freq, FittingRuleConstants.CouplerMPO711To2CCOffsets[i++]);
                _TwoCCMPOOffsets.Pairs.Add(freq, couplerMPOPoint);
            }

            NaturalEarOffsets = new SysCurve(CurveTypes.Offset);
            i = 0;
            foreach (double freq in FittingRuleConstants.TargetFrequencies)
            {
                SysCurvePoint NaturalEarPoint = new SysCurvePoint(freq, FittingRuleConstants.NaturalEarOffsets[i++]);
                NaturalEarOffsets.Pairs.Add(freq, NaturalEarPoint);
            }
        }

        #endregion

        #region Public Method
        /// <summary>
        /// WDRC returns the working targets. Linear and SemiLinear return the derived sets, which
        /// stay null until GenerateLinearsTargets has run. Any other mode returns null.
        /// </summary>
        public CurveCollection GetTargets(CurveCompressionMode compMode)
        {
            CurveCollection targets = null;
            switch (compMode)
            {
                case CurveCompressionMode.Linear:
                    targets = LinearTargets;
                    break;

                case CurveCompressionMode.SemiLinear:
                    targets = SemiLinearTargets;
                    break;

                case CurveCompressionMode.WDRC:
                    targets = _Targets;
                    break;
            }
            return targets;
        }
        /// <summary>
        /// DeviceMPO and MPO each receive their own clone and are rounded by their setters. A null
        /// curve leaves both unchanged.
        /// </summary>
        public virtual void SetDeviceMaximumMPO(SysCurve curve)
        {
            if (curve != null)
            {
                DeviceMPO = curve.Clone();
                MPO = curve.Clone();
            }
        }

        public virtual void SetStimulusType(StimulusTypes type)
        {
            if (type != _StimulsType)
            {
                _StimulsType = type;
                OnDisplayTargetUpdated();
            }
        }

        /// <summary>
        /// Rebuilds the coupler MPO offsets and rear target offsets on every call, even when the
        /// type is unchanged. forceRefresh only forces the display event. Rear offsets come from
        /// the current _Targets, so calling this after Process reflects those targets.
        /// </summary>
        public virtual void SetCouplerType(CouplerTypes couplerType, bool forceRefresh = false)
        {
            var needToRefresh = !couplerType.Equals(_CouplerType);
            _CouplerType = couplerType;
            InitializeCouplerOffsets();
            InitializeRearTargetsOffsets();

            if (needToRefresh || forceRefresh)
            {
                OnDisplayTargetUpdated();
            }
        }

        /// <summary>
        /// InititializeCurves runs before the levels are stored. It replaces every target, MPO and
        /// offset collection with an empty one and leaves the linear and semi-linear sets null. Any
        /// earlier Process results are lost.
        /// </summary>
        public virtual void SetInputLevels(List<InputLevels> levels)
        {
            _IsDifferentInputLevel = true;
            InititializeCurves();
            InputLevel = levels;
        }

        /// <summary>
        /// Stored without copying; PostProcess adds these offsets to the satisfy targets and the
        /// working targets.
        /// </summary>
        public virtual void SetCustomRuleOffsets(CurveCollection curveOffsets)
        {
            _CustomOffsets = curveOffsets;
        }
        /// <summary>
        /// The base version returns null and leaves both the ref argument and the sign unused; only
        /// an override does any conversion.
        /// </summary>
        public virtual CurveCollection ConvertSpeechAndPureTone(ref CurveCollection curveOffsets, PowerBands powerBands, int sign)
        {
            return null;
        }
        /// <summary>
        /// Drops the curve sets and detaches all handlers from both events; the audiograms, device
        /// MPO and custom offsets stay referenced.
        /// </summary>
        public void Dispose()
        {
            ClearResources();
            TargetUpdated = null;
            DisplayTargetUpdated = null;
        }
        #endregion

        #region Private and Protected Methods
        public event EventHandler TargetUpdated;

        public event EventHandler DisplayTargetUpdated;

        /// <summary>
        /// Does nothing when _Targets is null. Otherwise both derived sets are rebuilt from clones,
        /// so _Targets itself is not altered.
        /// </summary>
        protected void GenerateLinearsTargets()
        {
            if (_Targets != null)
            {
                CreateSemiLinearTargets();
                CreateLinearTargets();
            }
        }

        /// <summary>
        /// Runs CopyCurvesFromMidToLowAndHigh on a clone of the targets.
        /// </summary>
        private void CreateLinearTargets()
        {
            CurveCollection collection = Utils.Clone(_Targets) as CurveCollection;
            collection.CopyCurvesFromMidToLowAndHigh();
            LinearTargets = collection;
        }

        /// <summary>
        /// Sorts the cloned curves by input level and gives them Soft, then the next enum value,
        /// then the next, by position. For curves at 50, 65 and 80 dB that means Soft, Medium and
        /// Loud. With two curves only Soft and Medium are keyed, and with more than three the later
        /// curves get values past those three names. The medium call passes 0 because the medium
        /// calculation takes no coefficient.
        /// </summary>
        private void CreateSemiLinearTargets()
        {
            CurveCollection cloneTargets = Utils.Clone(_Targets) as CurveCollection;
            CurveCollection curveCollection = new CurveCollection();
            var source = (from x in cloneTargets orderby x.SoundInputLevel select x).ToList();
            Dictionary<CompressionModeConverter.CurveInputLevel, SysCurve> targetCurves = new Dictionary<CompressionModeConverter.CurveInputLevel, SysCurve>();
            CompressionModeConverter.CurveInputLevel inLevel = CompressionModeConverter.CurveInputLevel.Soft;
            foreach (var target in source)
            {
                targetCurves.Add(inLevel, target);
                inLevel = (CompressionModeConverter.CurveInputLevel) ((int) inLevel + 1);
            }

            SysCurve curveTemp1 = CalculateSemiLinearTargetCurve(CompressionModeConverter.CurveInputLevel.Soft, targetCurves, SoftTargetCoefficient);
            SysCurve curveTemp2 = CalculateSemiLinearTargetCurve(CompressionModeConverter.CurveInputLevel.Medium, targetCurves, 0);
            SysCurve curveTemp3 = CalculateSemiLinearTargetCurve(CompressionModeConverter.CurveInputLevel.Loud, targetCurves, LoudTargetCoefficient);
            curveCollection.Add(curveTemp1);
            curveCollection.Add(curveTemp2);
            curveCollection.Add(curveTemp3);
            SemiLinearTargets = curveCollection;
        }

        /// <summary>
        /// A new calculator is made for every call. Any level other than Soft, Medium or Loud
        /// returns null.
        /// </summary>
        public SysCurve CalculateSemiLinearTargetCurve(CompressionModeConverter.CurveInputLevel level, Dictionary<CompressionModeConverter.CurveInputLevel, SysCurve> targetCurves, double coef)
        {
            TargetCurveCalculator calculator = new TargetCurveCalculator();
            SysCurve calcCurve = null;
            switch (level)
            {
                case CompressionModeConverter.CurveInputLevel.Soft:
                    calcCurve = calculator.CalculateSoftTargetCurve(targetCurves, coef);
                    break;
                case CompressionModeConverter.CurveInputLevel.Medium:
                    calcCurve = calculator.CalculateMediumTargetCurve(targetCurves);
                    break;
                case CompressionModeConverter.CurveInputLevel.Loud:
                    calcCurve = calculator.CalculateLoudTargetCurve(targetCurves, coef);
                    break;
            }
            return calcCurve;
        }

        /// <summary>
        /// Keys come from a separate SysCurve built from crv.Pairs, so the loop does not enumerate
        /// the collection it writes to. Rounding follows Math.Round's default of rounding to even.
        /// </summary>
        private void ConvertToIntegers(CurveCollection Curves)
        {
            foreach (SysCurve crv in Curves)
            {
                var localFreqList = new SysCurve(crv.Pairs).Pairs.Keys;
                foreach (double freq in localFreqList)
                {
                    crv[freq] = Math.Round(crv[freq]);
                }
            }
        }

        /// <summary>
        /// Bilateral fittings get a negative correction that shrinks as the index grows: i = 0
        /// gives -(4 - 1/8) = -3.875, i = 7 gives -3.0, and i = 31 gives 0. Unilateral fittings
        /// always get 0.
        /// </summary>
        protected static double BinauralCorrection(AidQuantities type, int i)
        {
            if (type == AidQuantities.Bilateral)
            {
                return -1 * (4.0 - ((i + 1) / 8.0));
            }

            return 0;
        }

        protected void OnTargetUpdated()
        {
            if (TargetUpdated != null)
            {
                TargetUpdated(this, new EventArgs());
            }
        }

        protected void OnDisplayTargetUpdated()
        {
            if (DisplayTargetUpdated != null)
            {
                DisplayTargetUpdated(this, new EventArgs());
            }
        }
        
        /// <summary>
        /// Hook for subclasses. PostProcess calls it after the satisfy targets are published and
        /// before custom offsets and percentage are applied to _Targets.
        /// </summary>
        protected virtual void ProcessExperienceCorrections() { }

        /// <summary>
        /// For each input level, the difference between the generated speech target and the
        /// original target is added to the session curve. Levels missing any of the three curves
        /// are skipped. The difference gets a default point at every session frequency it lacks and
        /// is prepared before the add, so the addition covers the session's full frequency set.
        /// </summary>
        private void ApplySpeechWeightedNoiseOffsetsUsingGeneratedSpeechTargets(ref CurveCollection curve)
        {
            if (_SpeechTargets != null && _SpeechTargets.Count > 0)
            {
                foreach (var level in InputLevel)
                {
                    SysCurve originalTarget = _Targets.GetCurveByInputLevel(level);
                    SysCurve speechTarget = _SpeechTargets.GetCurveByInputLevel(level);
                    SysCurve cs220OutputCurve = curve.GetCurveByInputLevel(level);

                    if (originalTarget != null && speechTarget != null && cs220OutputCurve != null)
                    {
                        SysCurve speechDifference = speechTarget.Clone();
                        speechDifference.Subtract(originalTarget);

                        foreach (var freq in cs220OutputCurve.Pairs.Keys)
                        {
                            if (!speechDifference.Pairs.ContainsKey(freq))
                            {
                                speechDifference.Pairs.Add(freq, new SysCurvePoint(freq));
                            }
                        }

                        speechDifference.Prepare();
                        cs220OutputCurve.Add(speechDifference);
                    }
                }
            }
        }

        /// <summary>
        /// Exactly two curves always means the 50/80 two-band layout, whatever CurveConfig says;
        /// any other count falls back to CurveConfig.
        /// </summary>
        private PowerBands GetCurveConfigFromCurve(CurveCollection curves)
        {
            var retval = CurveConfig;

            if (curves.Count > 0 && curves.Count == 2)
            {
                retval = PowerBands.TwoPowerBands_5080;
            }

            return retval;
        }

        /// <summary>
        /// Each session curve is moved by the drop in output from the next lower band, scaled by
        /// that band's offset over the dB gap between the two bands. For example, with output50 =
        /// 30, output80 = 15 and an 80 dB offset of 2, the 80 dB curve becomes 15 - 15 * 2 / D,
        /// where D is ThirtyDbInputDifference. Nothing happens when the band layout is Unknown or
        /// no speech-weighted noise offsets are loaded. Missing offset curves throw.
        /// </summary>
        private void ApplySpeechWeightedNoiseOffsetsUsingSession(ref CurveCollection curve)
        {
            var powerBands = GetCurveConfigFromCurve(curve);

            if (powerBands != PowerBands.Unknown && SpeechWeightedOffsets != null && SpeechWeightedOffsets.SpeechWeightedNoise != null)
            {
                #region
                SysCurve crv50 = null;
                SysCurve crv65 = null;
                SysCurve crv70 = null;
                SysCurve crv80 = null;
                SysCurve crv90 = null;

                crv50 = SpeechWeightedOffsets.SpeechWeightedNoise.Offsets.GetCurveByInputLevel(InputLevels.DB50);

                if (crv50 == null)
                {
                    throw new Exception("Speech Weighted Offsets curve for 50dbSPL Input Curve was not loaded for the product");
                }

                switch (powerBands)
                {
                    case PowerBands.ThreePowerBands_506580:
                    case PowerBands.TwoPowerBands_5080:
                        crv80 = SpeechWeightedOffsets.SpeechWeightedNoise.Offsets.GetCurveByInputLevel(InputLevels.DB80);

                        if (crv80 == null)
                        {
                            throw new Exception("Speech Weighted Offsets curve for 80dbSPL Input Curve was not loaded for the product");
                        }

                        if (powerBands == PowerBands.ThreePowerBands_506580)
                        {
                            crv65 = SpeechWeightedOffsets.SpeechWeightedNoise.Offsets.GetCurveByInputLevel(InputLevels.DB65);

                            if (crv65 == null)
                            {
                                throw new Exception("Speech Weighted Offsets curve for 65dbSPL Input Curve was not loaded for the product");
                            }
                        }

                        break;

                    case PowerBands.ThreePowerBands_507090:
                        crv70 = SpeechWeightedOffsets.SpeechWeightedNoise.Offsets.GetCurveByInputLevel(InputLevels.DB70);
                        crv90 = SpeechWeightedOffsets.SpeechWeightedNoise.Offsets.GetCurveByInputLevel(InputLevels.DB90);

                        if (crv70 == null || crv90 == null)
                        {
                            throw new Exception("Speech Weighted Offsets curve for 70dbSPL or 90dbSPL Input Curve was not loaded for the product");
                        }

                        break;
                    case PowerBands.OnePowerBand_65:
                        // Speech conversion needs a lower band to form the slope, so the one-band
                        // layout is rejected.
                        throw new Exception("Puretone to Speech cannot be possible for One Power Band(65 dbSPL Input) Products at this time");
                }

                // The session's 50 dB curve decides the accepted curve types. Only the
                // SoundOnSound pure-tone type also records the change to the 50 dB curve into
                // fitCorfigCurve. A missing 50 dB curve leaves Undefined, which the default case
                // rejects.
                CurveTypes curveType = CurveTypes.Undefined;

                SysCurve sessionCurveCrv50 = curve.GetCurveByInputLevel(InputLevels.DB50);

                SysCurve fitCorfigCurve = null;

                if (sessionCurveCrv50 != null)
                {
                    curveType = sessionCurveCrv50.Type;

                    if (curveType == CurveTypes.SoundOnSoundPureToneCurveInputLevel50)
                    {
                        fitCorfigCurve = new SysCurve(CurveTypes.Offset);
                    }
                }

                switch (curveType)
                {
                    case CurveTypes.PureTone50dBInputLevelCurveForNAL:
                    case CurveTypes.PureTone50dBInputLevelCurveForNL2:
                        break;

                    case CurveTypes.SoundOnSoundPureToneCurveInputLevel50:
                        break;

                    default:
                        throw new Exception("Cannot Apply Stimulus Offsets to the Unsupported Input Curve");
                }

                // Iterates the frequencies of the 50 dB offset curve. Each output is read into a
                // local before any write, so every band is adjusted from the original, not the
                // already shifted, values.
                foreach (var freq in crv50.AssignedFrequencies)
                {
                    double output50 = 0;
                    double output65 = 0;
                    double output70 = 0;
                    double output80 = 0;
                    double output90 = 0;
                    double corfigCorrVal50 = 0;

                    output50 = curve.GetCurveByInputLevel(InputLevels.DB50)[freq];

                    if (powerBands == PowerBands.ThreePowerBands_507090)
                    {
                        output70 = curve.GetCurveByInputLevel(InputLevels.DB70)[freq];
                        output90 = curve.GetCurveByInputLevel(InputLevels.DB90)[freq];

                        curve.GetCurveByInputLevel(InputLevels.DB70)[freq] = output70 - ((output50 - output70) * crv70[freq] / (FittingRuleConstants.TwentyDbInputDifference));
                        curve.GetCurveByInputLevel(InputLevels.DB90)[freq] = output90 - ((output70 - output90) * crv90[freq] / (FittingRuleConstants.TwentyDbInputDifference));

                        // using lower power band
                        curve.GetCurveByInputLevel(InputLevels.DB50)[freq] = output50 - ((output50 - output70) * crv50[freq] / (FittingRuleConstants.TwentyDbInputDifference));

                        if (fitCorfigCurve != null)
                        {
                            // Equals the amount just subtracted from the 50 dB curve, with the
                            // sign of that change, so the stored offset reproduces the adjustment.
                            corfigCorrVal50 = output50 - ((output50 - output70) * crv50[freq] / (FittingRuleConstants.TwentyDbInputDifference)) - output50;
                            fitCorfigCurve.Pairs.Add(freq, new SysCurvePoint(freq, corfigCorrVal50));
                        }
                    }
                    else if (powerBands == PowerBands.ThreePowerBands_506580)
                    {
                        output65 = curve.GetCurveByInputLevel(InputLevels.DB65)[freq];
                        output80 = curve.GetCurveByInputLevel(InputLevels.DB80)[freq];

                        curve.GetCurveByInputLevel(InputLevels.DB65)[freq] = output65 - ((output50 - output65) * crv65[freq] / (FittingRuleConstants.FifteenDbInputDifference));
                        curve.GetCurveByInputLevel(InputLevels.DB80)[freq] = output80 - ((output65 - output80) * crv80[freq] / (FittingRuleConstants.FifteenDbInputDifference));

                        // using lower power band
                        curve.GetCurveByInputLevel(InputLevels.DB50)[freq] = output50 - ((output50 - output65) * crv50[freq] / (FittingRuleConstants.FifteenDbInputDifference));

                        if (fitCorfigCurve != null)
                        {
                            corfigCorrVal50 = output50 - ((output50 - output65) * crv50[freq] / (FittingRuleConstants.FifteenDbInputDifference)) - output50;
                            fitCorfigCurve.Pairs.Add(freq, new SysCurvePoint(freq, corfigCorrVal50));
                        }
                    }
                    else
                    {
                        output80 = curve.GetCurveByInputLevel(InputLevels.DB80)[freq];

                        // Covers the two-band layout. Both curves use the single 50-to-80 slope,
                        // each scaled by its own offset.
                        curve.GetCurveByInputLevel(InputLevels.DB80)[freq] = output80 - ((output50 - output80) * crv80[freq] / (FittingRuleConstants.ThirtyDbInputDifference));
                        curve.GetCurveByInputLevel(InputLevels.DB50)[freq] = output50 - ((output50 - output80) * crv50[freq] / (FittingRuleConstants.ThirtyDbInputDifference));

                        if (fitCorfigCurve != null)
                        {
                            corfigCorrVal50 = output50 - ((output50 - output80) * crv50[freq] / (FittingRuleConstants.ThirtyDbInputDifference)) - output50;
                            fitCorfigCurve.Pairs.Add(freq, new SysCurvePoint(freq, corfigCorrVal50));
                        }
                    }
                }

                if (fitCorfigCurve != null)
                {
                    // Goes through the MSGCurveOffsets setter, so the stored offsets are a rounded
                    // copy.
                    MSGCurveOffsets = fitCorfigCurve;
                }
                #endregion
            }
        }

        /// <summary>
        /// Builds one default correction per input level from the device curve. For a non-empty
        /// session curve, that default is replaced by the coupler or ear-simulator target minus the
        /// original target when the matching coupler type is set and the subclass can generate that
        /// set. If no original target exists, the device curve is used. The correction is padded to
        /// the session frequencies and prepared, then added to the session curve in place.
        /// </summary>
        public void ApplyCouplerCorrection(ref CurveCollection curveToCorrect, SysCurve deviceCorfig)
        {
            CurveCollection correction = new CurveCollection();

            foreach (var level in InputLevel)
            {
                var curve = new SysCurve(CurveTypes.Offset, level);
                curve.CopyPairs(deviceCorfig);
                ((Collection<SysCurve>)correction).Add(curve);
            }
            foreach (var level in InputLevel)
            {
                SysCurve coreveToCorrect = curveToCorrect.GetCurveByInputLevel(level);

                if (coreveToCorrect != null && coreveToCorrect.AssignedFrequencies.Count > 0)
                {
                    SysCurve originalTarget = _Targets.GetCurveByInputLevel(level);
                    SysCurve correctionSpeceficCurve = correction.GetCurveByInputLevel(level);

                    if (originalTarget != null)
                    {
                        if (_CouplerType == CouplerTypes.Coupler_OES && CanGenerateEarSimulatorTargets)
                        {
                            correctionSpeceficCurve = _EarSimulatorTargets.GetCurveByInputLevel(level).Clone();
                            correctionSpeceficCurve.Subtract(originalTarget);
                        }
                        else if (_CouplerType == CouplerTypes.TwoCCGain && CanGenerateCouplerTargets)
                        {
                            correctionSpeceficCurve = _CouplerTargets.GetCurveByInputLevel(level).Clone();
                            correctionSpeceficCurve.Subtract(originalTarget);
                        }
                    }

                    if (correctionSpeceficCurve != null)
                    {
                        foreach (var freq in coreveToCorrect.Pairs.Keys)
                        {
                            if (!correctionSpeceficCurve.Pairs.ContainsKey(freq))
                            {
                                correctionSpeceficCurve.Pairs.Add(freq, new SysCurvePoint(freq));
                            }
                        }

                        correctionSpeceficCurve.Prepare();
                    }

                    coreveToCorrect.Add(correctionSpeceficCurve);
                }
            }
        }
        /// <summary>
        /// Uses the generated speech targets when the subclass can produce them. Otherwise it
        /// converts using the product's speech-weighted noise offsets from the session.
        /// </summary>
        public void ApplySpeechWeightedNoiseOffsets(ref CurveCollection curve)
        {
            if (CanGenerateSpeechTargets)
            {
                ApplySpeechWeightedNoiseOffsetsUsingGeneratedSpeechTargets(ref curve);
            }
            else
            {
                ApplySpeechWeightedNoiseOffsetsUsingSession(ref curve);
            }
        }

        /// <summary>
        /// Leaves _DeviceMPO, the custom offsets and both audiograms untouched.
        /// </summary>
        private void ClearResources()
        {
            _Targets = null;
            _SpeechTargets = null;
            _CouplerTargets = null;
            _EarSimulatorTargets = null;
            _SatisfyTargets = null;
            _SemiLinearTargets = null;
            _LinearTargets = null;
            _MPO = null;
            _CouplerMPOOffsets = null;
            _RearOrOSPLTargetsOffsets = null;
            _MSGCurveOffsets = null;
            _CorfigCorrection = null;
        }

        /// <summary>
        /// Leaves the linear and semi-linear sets null; only GenerateLinearsTargets fills them.
        /// </summary>
        private void InititializeCurves()
        {
            ClearResources();
            _Targets = new CurveCollection();
            _SpeechTargets = new CurveCollection();
            _CouplerTargets = new CurveCollection();
            _EarSimulatorTargets = new CurveCollection();
            _SatisfyTargets = new CurveCollection();
            _MPO = new SysCurve(CurveTypes.Response);
            _MSGCurveOffsets = new SysCurve(CurveTypes.Offset);
            _CouplerMPOOffsets = new SysCurve(CurveTypes.Response);
            _RearOrOSPLTargetsOffsets = new CurveCollection();
            _CorfigCorrection = new CurveCollection();
        }

        /// <summary>
        /// Step order matters. Satisfy targets fall back to a clone of the targets, get the custom
        /// offsets, and are rounded by their setter before the experience hook runs. Percentage
        /// scaling then multiplies already rounded satisfy values, so 25 at 90% becomes 22.5. The
        /// linear sets are derived from _Targets before the final Targets assignment rounds it and
        /// raises TargetUpdated.
        /// </summary>
        protected virtual void PostProcess()
        {
            if (_SatisfyTargets == null || _SatisfyTargets.Count == 0)
            {
                _SatisfyTargets = _Targets.Clone() as CurveCollection;
            }
            ApplyCustomOffsets(_SatisfyTargets);
            SatisfyTargets = _SatisfyTargets;

            ProcessExperienceCorrections();

            ApplyCustomOffsets(_Targets);
            ApplyTargetPercentage();

            InitializeRearTargetsOffsets();

            //Logs curve data before generating linear and semi-linear curves.
            foreach (var curveItem in _Targets)
            {
                Logger.LogDebugData("FittingRule PostProcess(" + this.GetType().Name + ") :" + curveItem.ToString());

            }

            GenerateLinearsTargets();
            Targets = _Targets;
        }

        /// <summary>
        /// Each result is the target minus the coupler target at the same input level; for example,
        /// 20 against 28 gives -8. Levels without a coupler curve are skipped. Results are added to
        /// _CorfigCorrection directly, so they bypass the rounding setter.
        /// </summary>
        protected void InitializeTargetTo2CCCouplerDifferences()
        {
            _CorfigCorrection.Clear();

            foreach (var curve in _Targets)
            {
                SysCurve diffcurve = null;
                SysCurve coupler2ccCurve = null;

                diffcurve = _CouplerTargets.GetCurveByInputLevel(curve.SoundInputLevel);
                coupler2ccCurve = new SysCurve(curve.Pairs, CurveTypes.SoundOnSoundPureToneCurveInputLevel50, curve.SoundInputLevel);

                if ((diffcurve != null) && (coupler2ccCurve != null))
                {
                    coupler2ccCurve.Subtract(diffcurve);
                    _CorfigCorrection.Add(coupler2ccCurve);
                }
            }
        }

        /// <summary>
        /// Makes one curve per target level on the target frequencies, seeded with that curve's
        /// input level as a number. The natural-ear offsets are added only when the coupler type is
        /// Unknown.
        /// </summary>
        protected void InitializeRearTargetsOffsets()
        {
            _RearOrOSPLTargetsOffsets.Clear();
            foreach (var curve in _Targets)
            {
                SysCurve rearTarget = new SysCurve(FittingRuleConstants.TargetFrequencies, CurveTypes.SoundOnSoundPureToneCurveInputLevel50, curve.SoundInputLevel, Convert.ToDouble(curve.GetInputLevel()));

                if (_CouplerType == CouplerTypes.Unknown)
                {
                    rearTarget.Add(NaturalEarOffsets);
                }

                _RearOrOSPLTargetsOffsets.Add(rearTarget);
            }
        }

        /// <summary>
        /// Adds offsets only where both a target and an offset exist for the level; does nothing
        /// until SetCustomRuleOffsets has stored offsets.
        /// </summary>
        protected void ApplyCustomOffsets(CurveCollection targets)
        {
            if (_CustomOffsets != null)
            {
                foreach (var level in InputLevel)
                {
                    SysCurve target = targets.GetCurveByInputLevel(level);
                    SysCurve offset = _CustomOffsets.GetCurveByInputLevel(level);

                    if (target != null && offset != null)
                    {
                        target.Add(offset);
                    }
                }
            }
        }

        /// <summary>
        /// Any value not listed, as well as Hundred, gives 1, so the targets stay unscaled.
        /// </summary>
        private double GetPercentageValue(TargetPercentage targetPercentage)
        {
            double val = 1;

            switch (targetPercentage)
            {
                case TargetPercentage.HunderedAnd10: //110
                    val = 1.1;
                    break;
                case TargetPercentage.Hundred: //100
                    val = 1;
                    break;
                case TargetPercentage.Ninety: //90
                    val = 0.9;
                    break;
                case TargetPercentage.Eighty: //80
                    val = 0.8;
                    break;
                case TargetPercentage.Seventy: //70
                    val = 0.7;
                    break;
                case TargetPercentage.Sixty: //60
                    val = 0.6;
                    break;
            }
            return val;
        }

        /// <summary>
        /// Multiplies every point by the chosen factor; for example, 30 at Eighty becomes 24. Null
        /// or empty sets are left alone.
        /// </summary>
        private void ApplyTargetPercentage(ref CurveCollection curves)
        {
            if (curves != null && curves.Count > 0)
            {
                double val = 1;
                val = GetPercentageValue(Percentage);
                foreach (var crv in curves)
                {
                    foreach (double freq in crv.Pairs.Keys)
                    {
                        crv[freq] = (crv[freq] * val);
                    }
                }
            }
        }

        /// <summary>
        /// The working and satisfy targets are always scaled. The coupler, ear-simulator and speech
        /// sets are scaled only if the subclass can generate them.
        /// </summary>
        protected void ApplyTargetPercentage()
        {
            ApplyTargetPercentage(ref _Targets);
            ApplyTargetPercentage(ref _SatisfyTargets);

            if (CanGenerateCouplerTargets)
            {
                ApplyTargetPercentage(ref _CouplerTargets);
            }

            if (CanGenerateEarSimulatorTargets)
            {
                ApplyTargetPercentage(ref _EarSimulatorTargets);
            }

            if (CanGenerateSpeechTargets)
            {
                ApplyTargetPercentage(ref _SpeechTargets);
            }
        }
        
        /// <summary>
        /// Returns null for a null audiogram. With no bone data, the result is a copy of air
        /// conduction. Otherwise each responding bone frequency takes the lower of bone and air:
        /// bone 20 with air 35 gives 20, and bone 40 with air 30 gives 30. Target frequencies
        /// strictly between the first and last bone frequency that are still missing get NaN points
        /// before Prepare. Any air frequency still missing afterwards takes its air value.
        /// </summary>
        protected SysCurve GetBoneConductionCurve(Audiogram audiogram)
        {
            SysCurve boneConductionRepresentationCurve = null;

            if (audiogram != null)
            {
                boneConductionRepresentationCurve = new SysCurve(CurveTypes.BoneConduction);
                SysCurve airConductionCurve = audiogram.AirConduction;
                SysCurve boneConductionCurve = audiogram.BoneConduction;

                if (boneConductionCurve != null && boneConductionCurve.AssignedFrequencies != null && boneConductionCurve.AssignedFrequencies.Count > 0)
                {
                    double firstFrequency = boneConductionCurve.AssignedFrequencies.FirstOrDefault();
                    double lastFrequency = boneConductionCurve.AssignedFrequencies.LastOrDefault();

                    foreach (double freq in boneConductionCurve.AssignedFrequencies)
                    {
                        if (!boneConductionCurve.Pairs[freq].IsNoResponse)
                        {
                            SysCurvePoint crvPoint = new SysCurvePoint(freq, Double.NaN);
                            crvPoint.Intensity = (boneConductionCurve[freq] <= airConductionCurve[freq]) ? boneConductionCurve[freq] : airConductionCurve[freq];
                            boneConductionRepresentationCurve.Pairs.Add(freq, crvPoint);
                        }
                    }

                    foreach (var freq in FittingRuleConstants.TargetFrequencies)
                    {
                        if (freq > firstFrequency && freq < lastFrequency && !boneConductionRepresentationCurve.Pairs.ContainsKey(freq))
                        {
                            SysCurvePoint crvPoint = new SysCurvePoint(freq, Double.NaN);
                            boneConductionRepresentationCurve.Pairs.Add(freq, crvPoint);
                        }
                    }

                    boneConductionRepresentationCurve.Prepare();

                    foreach (double freq in airConductionCurve.AssignedFrequencies)
                    {
                        if (!boneConductionRepresentationCurve.Pairs.ContainsKey(freq))
                        {
                            SysCurvePoint crvPoint = new SysCurvePoint(freq, airConductionCurve[freq]);
                            boneConductionRepresentationCurve.Pairs.Add(freq, crvPoint);
                        }
                    }
                }
                else
                {
                    boneConductionRepresentationCurve.CopyPairs(airConductionCurve);
                }
            }

            return boneConductionRepresentationCurve;
        }
        #endregion
    }
}
