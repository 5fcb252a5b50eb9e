using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.Json;

namespace CyveZo.XPlatform.FittingRules
{
    public abstract class FittingRule : IFittingRule, IDisposable
    {
        #region Private Members

        protected CouplerTypes _CouplerType;
        protected StimulusTypes _StimulsType = StimulusTypes.PureTone;
        protected CurveCollection _CustomOffsets;

        protected DomainCurve _NaturalEarOffsetsCurve;
        protected DomainCurve _TwoCCMPOOffsets;

        private short[] _GainFrequencies;
        private short[] _TargetFrequencies;
        private double[] _NaturalEarOffsets;
        private double[] _CouplerMPO711To2CCOffsets;

        private Audiogram _Audiogram;
        private Audiogram _OtherSideAudiogram;

        protected CurveCollection _CorfigCorrection;
        protected CurveCollection _PureToneTargets;
        protected CurveCollection _SpeechTargets;
        protected CurveCollection _Coupler2ccPureToneTargets;
        protected CurveCollection _Coupler2ccSpeechTargets;
        protected CurveCollection _EarSimulatorTargets;
        protected CurveCollection _EarSimulatorSpeechTargets;

        private CurveCollection _SemiLinearTargets;
        private CurveCollection _LinearTargets;
        protected CurveCollection _AidedGainCurves;
        protected bool _CanGenerateSpeechTargets;
        protected bool _CanGenerateSpeechCouplerTargets;
        protected bool _CanGenerateCouplerTargets;
        protected bool _CanGenerateEarSimulatorTargets;
        protected DomainCurve _DeviceMPO;
        protected DomainCurve _MPO;
        protected CurveCollection _OSPLTargetOffsets;
        protected CurveCollection _RearTargetsOffsets;
        protected DomainCurve _CouplerMPOOffsets;
        protected DomainCurve _MSGCurveOffsets;

        #endregion

        #region Public Properties

        public abstract void Process();

        /// <summary>
        /// Gets or sets the CouplerType
        /// </summary>
        public CouplerTypes CouplerType
        {
            get { return _CouplerType; }
            set { _CouplerType = value; }
        }

        public StimulusTypes StimulsType
        {
            get { return _StimulsType; }
            set { _StimulsType = value; }
        }

        public CurveCollection CustomOffsets
        {
            get { return _CustomOffsets; }
            set { _CustomOffsets = value; }
        }

        public DomainCurve NaturalEarOffsets
        {
            get
            {
                return _NaturalEarOffsetsCurve;
            }
            set
            {
                _NaturalEarOffsetsCurve = value;
            }
        }

        /// <summary>
        /// Gets/ sets the curve containing 2CC MPO 711 coupler adjustments
        /// </summary>
        public DomainCurve TwoCCMPOOffsets
        {
            get
            {
                return _TwoCCMPOOffsets;
            }
            set
            {
                _TwoCCMPOOffsets = value;
            }
        }

        /// <summary>
        /// Indicates whether to use Bone conduction
        /// </summary>
        public bool UseBoneConduction { get; set; }

        /// <summary>
        /// Indicates whether to use UCL to restrict the app level of the target
        /// </summary>
        public bool UseUCL { get; set; }

        /// <summary>
        /// Indicates whether to use first fit offsets
        /// </summary>
        public bool UseFirstFitOffsets { get; set; }

        /// <summary>
        /// Indicates whether the platform can support speech targets
        /// </summary>
        public bool CanPlatformSupportSpeechTargets { get; set; }

        /// <summary>
        /// Indicates whether the Fitting Rules can support speech targets
        /// </summary>
        public virtual bool CanFittingRuleSupportSpeechTargets
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Indicates whether to use speech targets, both the platform and Fitting Rules must support speech targets
        /// </summary>
        public bool UsesSpeechTargets
        {
            get
            {
                // Speech targets are used only when the platform supports them, the rule supports
                // them, and the stimulus is Speech.
                return CanPlatformSupportSpeechTargets && CanFittingRuleSupportSpeechTargets && (StimulsType == StimulusTypes.Speech);
            }
        }

        /// <summary>
        /// Gets or sets the age in months
        /// </summary>
        public int AgeInMonths { get; set; }

        /// <summary>
        /// Gets and sets Aid Style
        /// </summary>
        public AidTypes AidType { get; set; }

        /// <summary>
        /// Gets or sets the Tube Type
        /// </summary>
        public TubeType TubeType { get; set; }

        /// <summary>
        /// Gets and sets the GainType
        /// </summary>
        public GainTypes GainType { get; set; }

        /// <summary>
        /// Gets and sets the TargetType
        /// </summary>
        public TargetTypes TargetType { get; set; }

        /// <summary>
        /// Gets and sets the ExperienceLevel
        /// </summary>
        public ExperienceLevels ExperienceLevel { get; set; }

        /// <summary>
        /// Gets and sets the AidQuantity
        /// </summary>
        public AidQuantities AidQuantity { get; set; }

        /// <summary>
        /// Gets and sets the CurveConfig
        /// </summary>
        public PowerBands CurveConfig { get; set; }

        /// <summary>
        /// Gets or sets the AudiometryType
        /// </summary>
        public Transducer AudiogramTransducer { get; set; }

        /// <summary>
        /// Gets and sets the Fit To
        /// </summary>
        public AudiometricMeasurement MeasuredIn { get; set; }

        /// <summary>
        /// Gets or sets PrescribeSafeMPO flag indiciated whether we want to prescribe SafeMPO values or not
        /// </summary>
        public bool PrescribeSafeMPO { get; set; }

        /// <summary>
        /// Gets and sets the PercenatgeValue
        /// </summary>
        public TargetPercentage Percentage { get; set; }

        /// <summary>
        /// Gets the Frequency Set
        /// </summary>
        public FrequencySet FrequencySet { get; private set; }

        /// <summary>
        /// Gets or sets the list of Frequencies this Rule supports for Aided Curves.
        /// </summary>
        /// <remarks>They may not be the actual list of frequencies as supported by Device or Target Frequencies</remarks>
        public short[] GainFrequencies
        {
            get
            {
                // Resolved from FrequencySet on first read and then cached. A later change to
                // FrequencySet does not refresh it unless the field is reset to null.
                if (_GainFrequencies == null)
                {
                    switch (FrequencySet)
                    {
                        case FrequencySet.Basic:
                            {
                                _GainFrequencies = FittingRuleConstants.DefaultGainFrequencies;
                            } break;
                        case FrequencySet.Extended:
                            {
                                _GainFrequencies = FittingRuleConstants.DefaultGainFrequenciesExtended;
                            } break;
                        default:
                            {
                                throw new NotSupportedException($"Fitting Rule does not support Frequency Set: {FrequencySet}");
                            }
                    }
                }
                return _GainFrequencies;
            }
            set
            {
                _GainFrequencies = value;
            }
        }

        /// <summary>
        /// Gets or sets the list of Frquencies this Rule supports for Target Curves
        /// </summary>
        /// <remarks>They may not be the actual list of frequencies as supported by Device or Aided Curves</remarks>
        public short[] TargetFrequencies
        {
            get
            {
                // Cached on first read, as GainFrequencies is. Setting null brings back the
                // default for the current set.
                if (_TargetFrequencies == null)
                {
                    switch (FrequencySet)
                    {
                        case FrequencySet.Basic:
                            {
                                _TargetFrequencies = FittingRuleConstants.TargetFrequencies;
                            } break;
                        case FrequencySet.Extended:
                            {
                                _TargetFrequencies = FittingRuleConstants.TargetFrequenciesExtended;
                            } break;
                        default:
                            {
                                throw new NotSupportedException($"Fitting Rule does not support Frequency Set: {FrequencySet}");
                            }
                    }
                }

                return _TargetFrequencies;
            }
            set
            {
                _TargetFrequencies = value;
            }
        }

        /// <summary>
        /// Gets or sets the list of two cc to HA1 offsets per frequency
        /// </summary>
        public double[] NaturalEarOffsetValues
        {
            get
            {
                if (_NaturalEarOffsets == null)
                {
                    _NaturalEarOffsets = FittingRuleConstants.NaturalEarOffsets;
                }
                return _NaturalEarOffsets;
            }
            set
            {
                _NaturalEarOffsets = value;
            }
        }

        /// <summary>
        /// Gets or sets the list of MPO 711 coupler to 2CC offsets per frequency
        /// </summary>
        public double[] CouplerMPO711To2CCOffsets
        {
            get
            {
                if (_CouplerMPO711To2CCOffsets == null)
                {
                    switch (FrequencySet)
                    {
                        case FrequencySet.Basic:
                            {
                                var couplerMPO711To2CCOffsets = FittingRuleConstants.CouplerMPO711To2CCOffsetsExtended.ToList();
                                // Normal uses the Extended offsets with the last entry removed.
                                // Making a list copy first keeps the shared constant array
                                // unchanged.
                                couplerMPO711To2CCOffsets.RemoveAt(FittingRuleConstants.CouplerMPO711To2CCOffsetsExtended.Length - 1);
                                _CouplerMPO711To2CCOffsets = couplerMPO711To2CCOffsets.ToArray();
                            } break;
                        case FrequencySet.Extended:
                            {
                                _CouplerMPO711To2CCOffsets = FittingRuleConstants.CouplerMPO711To2CCOffsetsExtended;
                            } break;
                        default:
                            {
                                throw new NotSupportedException($"Fitting Rule does not support Frequency Set: {FrequencySet}");
                            }
                    }
                }
                return _CouplerMPO711To2CCOffsets;
            }
            set
            {
                _CouplerMPO711To2CCOffsets = value;
            }
        }

        /// <summary>
        /// Gets or sets the Soft Target Coefficient
        /// </summary>
        public double SoftTargetCoefficient { get; set; }

        /// <summary>
        /// Gets or sets the Loud Target Coefficient
        /// </summary>
        public double LoudTargetCoefficient { get; set; }

        /// <summary>
        /// Gets and sets the Source Audiogram side 1
        /// </summary>
        public Audiogram Source
        {
            get
            {
                return _Audiogram;
            }
            set
            {
                _Audiogram = value;
            }
        }

        public Audiogram OtherSideSource
        {
            get
            {
                return _OtherSideAudiogram;
            }
            set
            {
                _OtherSideAudiogram = value;
            }
        }

        /// <summary>
        /// Gets and sets DAC/Device CORFIG Correction
        /// </summary>
        [JsonConverter(typeof(ObservableCollectionInheritedConcreteTypeJsonConverter<IDomainCurve, DomainCurve, CurveCollection>))]
        public CurveCollection CorfigCorrection
        {
            get
            {
                return _CorfigCorrection;
            }
            set
            {
                // Setters store a rounded clone, so later edits to the caller's collection do not
                // reach this rule. Null clears the value.
                _CorfigCorrection = null;
                if (value != null)
                {
                    var tempCorfigCorrection = Utils.Clone(value) as CurveCollection;
                    ConvertToIntegers(tempCorfigCorrection);
                    _CorfigCorrection = tempCorfigCorrection;
                }
            }
        }

        /// <summary>
        /// Gets and sets the Pure Tone Targets
        /// </summary>
        [JsonConverter(typeof(ObservableCollectionInheritedConcreteTypeJsonConverter<IDomainCurve, DomainCurve, CurveCollection>))]
        public CurveCollection PureToneTargets
        {
            get
            {
                return _PureToneTargets;
            }
            set
            {
                _PureToneTargets = null;
                if (value != null)
                {
                    var pure = Utils.Clone(value) as CurveCollection;
                    ConvertToIntegers(pure);
                    _PureToneTargets = pure;
                }
                // Only this setter raises TargetUpdated, and it does so even when the value is
                // null.
                OnTargetUpdated();
            }
        }

        /// <summary>
        /// Gets and sets the Speech Targets
        /// </summary>
        [JsonConverter(typeof(ObservableCollectionInheritedConcreteTypeJsonConverter<IDomainCurve, DomainCurve, CurveCollection>))]
        public CurveCollection SpeechTargets
        {
            get
            {
                return _SpeechTargets;
            }
            set
            {
                _SpeechTargets = null;
                if (value != null)
                {
                    var speech = Utils.Clone(value) as CurveCollection;
                    ConvertToIntegers(speech);
                    _SpeechTargets = speech;
                }
            }
        }

        /// <summary>
        /// Gets the Coupler Targets
        /// </summary>
        [JsonConverter(typeof(ObservableCollectionInheritedConcreteTypeJsonConverter<IDomainCurve, DomainCurve, CurveCollection>))]
        public CurveCollection Coupler2ccPureToneTargets
        {
            get
            {
                return _Coupler2ccPureToneTargets;
            }
            set
            {
                _Coupler2ccPureToneTargets = null;
                if (value != null)
                {
                    var coupler = Utils.Clone(value) as CurveCollection;
                    ConvertToIntegers(coupler);
                    _Coupler2ccPureToneTargets = coupler;
                }
            }
        }

        /// <summary>
        /// Gets and sets the 2cc Speech Targets
        /// </summary>
        [JsonConverter(typeof(ObservableCollectionInheritedConcreteTypeJsonConverter<IDomainCurve, DomainCurve, CurveCollection>))]
        public CurveCollection Coupler2ccSpeechTargets
        {
            get
            {
                return _Coupler2ccSpeechTargets;
            }
            set
            {
                _Coupler2ccSpeechTargets = null;
                if (value != null)
                {
                    var speech = Utils.Clone(value) as CurveCollection;
                    ConvertToIntegers(speech);
                    _Coupler2ccSpeechTargets = speech;
                }
            }
        }

        /// <summary>
        /// Gets and sets the SpeechWeighted Noise Offsets
        /// </summary>
        [JsonConverter(typeof(ObservableCollectionInheritedConcreteTypeJsonConverter<IDomainCurve, DomainCurve, CurveCollection>))]
        public CurveCollection SpeechWeightedOffsets { get; set; }


        /// <summary>
        /// Gets and sets the EarSimulator Targets
        /// </summary>
        [JsonConverter(typeof(ObservableCollectionInheritedConcreteTypeJsonConverter<IDomainCurve, DomainCurve, CurveCollection>))]
        public CurveCollection EarSimulatorTargets
        {
            get
            {
                return _EarSimulatorTargets;
            }
            set
            {
                _EarSimulatorTargets = null;
                if (value != null)
                {
                    var earsimulator = Utils.Clone(value) as CurveCollection;
                    ConvertToIntegers(earsimulator);
                    _EarSimulatorTargets = earsimulator;
                }
            }
        }


        /// <summary>
        /// Gets and sets the EarSimulator SpeechTargets
        /// </summary>
        [JsonConverter(typeof(ObservableCollectionInheritedConcreteTypeJsonConverter<IDomainCurve, DomainCurve, CurveCollection>))]
        public CurveCollection EarSimulatorSpeechTargets
        {
            get
            {
                return _EarSimulatorSpeechTargets;
            }
            set
            {
                _EarSimulatorSpeechTargets = null;
                if (value != null)
                {
                    var earsimulator = Utils.Clone(value) as CurveCollection;
                    ConvertToIntegers(earsimulator);
                    _EarSimulatorSpeechTargets = earsimulator;
                }
            }
        }

        /// <summary>
        /// Gets and sets the Semi Linear targets
        /// </summary>
        [JsonConverter(typeof(ObservableCollectionInheritedConcreteTypeJsonConverter<IDomainCurve, DomainCurve, CurveCollection>))]
        public CurveCollection SemiLinearTargets
        {
            get
            {
                return _SemiLinearTargets;
            }
            set
            {
                // Stored by reference, with no clone or rounding.
                _SemiLinearTargets = value;
            }
        }


        /// <summary>
        /// Gets and sets the Linear targets
        /// </summary>
        [JsonConverter(typeof(ObservableCollectionInheritedConcreteTypeJsonConverter<IDomainCurve, DomainCurve, CurveCollection>))]
        public CurveCollection LinearTargets
        {
            get
            {
                return _LinearTargets;
            }
            set
            {
                _LinearTargets = value;
            }
        }

        /// <summary>
        /// Gets and sets the Aided Gain Curves
        /// </summary>
        [JsonConverter(typeof(ObservableCollectionInheritedConcreteTypeJsonConverter<IDomainCurve, DomainCurve, CurveCollection>))]
        public CurveCollection AidedGainCurves
        {
            get
            {
                return _AidedGainCurves;
            }
            set
            {
                _AidedGainCurves = null;
                if (value != null)
                {
                    var gains = Utils.Clone(value) as CurveCollection;
                    // Aided gains are cloned but not rounded, unlike the target collections.
                    _AidedGainCurves = gains;
                }
            }
        }

        /// <summary>
        /// Gets and sets whether this FittingRule can generate speech targets
        /// </summary>
        public bool CanGenerateSpeechTargets
        {
            get { return _CanGenerateSpeechTargets; }
            set { _CanGenerateSpeechTargets = value; }
        }

        /// <summary>
        /// Gets and sets whether this FittingRule can generate speech in couplers targets
        /// </summary>
        public bool CanGenerateSpeechCouplerTargets
        {
            get { return _CanGenerateSpeechCouplerTargets; }
            set { _CanGenerateSpeechCouplerTargets = value; }
        }

        /// <summary>
        /// Gets and sets whether this FittingRule can generate Coupler targets
        /// </summary>
        public bool CanGenerateCoupler2ccPureToneTargets
        {
            get { return _CanGenerateCouplerTargets; }
            set { _CanGenerateCouplerTargets = value; }
        }

        /// <summary>
        /// Gets and sets whether this FittingRule can generate EarSimulator targets
        /// </summary>
        public bool CanGenerateEarSimulatorTargets
        {
            get { return _CanGenerateEarSimulatorTargets; }
            set { _CanGenerateEarSimulatorTargets = value; }
        }

        /// <summary>
        /// Gets or sets the Maximum Device MPO
        /// </summary>
        public DomainCurve DeviceMPO
        {
            get
            {
                return _DeviceMPO;
            }
            set
            {
                _DeviceMPO = null;
                if (value != null)
                {
                    var deviceMPO = value.Clone() as DomainCurve;
                    deviceMPO.ConvertToIntegers();
                    _DeviceMPO = deviceMPO;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Maximum Fitting Software MPO 
        /// </summary>
        public DomainCurve MPO
        {
            get
            {
                return _MPO;
            }
            set
            {
                _MPO = null;
                if (value != null)
                {
                    var mpo = value.Clone() as DomainCurve;
                    mpo.ConvertToIntegers();
                    _MPO = mpo;
                }
            }
        }

        /// <summary>
        /// Gets or sets the OSPL Curve Targets Offsets
        /// </summary>
        [JsonConverter(typeof(ObservableCollectionInheritedConcreteTypeJsonConverter<IDomainCurve, DomainCurve, CurveCollection>))]
        public CurveCollection OSPLTargetsOffsets
        {
            get { return _OSPLTargetOffsets; }
            set
            {
                _OSPLTargetOffsets = null;
                if (value != null)
                {
                    var offsets = Utils.Clone(value) as CurveCollection;
                    ConvertToIntegers(offsets);
                    _OSPLTargetOffsets = offsets;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Rear Curve Targets Offsets
        /// </summary>
        [JsonConverter(typeof(ObservableCollectionInheritedConcreteTypeJsonConverter<IDomainCurve, DomainCurve, CurveCollection>))]
        public CurveCollection RearTargetsOffsets
        {
            get { return _RearTargetsOffsets; }
            set
            {
                _RearTargetsOffsets = null;
                if (value != null)
                {
                    var offsets = Utils.Clone(value) as CurveCollection;
                    ConvertToIntegers(offsets);
                    _RearTargetsOffsets = offsets;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Coupler MPO Offsets
        /// </summary>
        public DomainCurve CouplerMPOOffsets
        {
            get { return _CouplerMPOOffsets; }
            set
            {
                _CouplerMPOOffsets = null;
                if (value != null)
                {
                    var offsets = value.Clone() as DomainCurve;
                    offsets.ConvertToIntegers();
                    _CouplerMPOOffsets = offsets;
                }
            }
        }

        /// <summary>
        /// Gets or sets the MSG Curve Offsets
        /// </summary>
        public DomainCurve MSGCurveOffsets
        {
            get { return _MSGCurveOffsets; }
            set
            {
                _MSGCurveOffsets = null;
                if (value != null)
                {
                    var offsets = value.Clone() as DomainCurve;
                    offsets.ConvertToIntegers();
                    _MSGCurveOffsets = offsets;
                }
            }
        }

        #endregion

        public event EventHandler TargetUpdated;

        public event EventHandler DisplayTargetUpdated;

        protected FittingRule()
        {
            InitializeParams();
            InititializeCurves();
        }

        /// <summary>
        /// Contructor with parameters to specify the source
        /// </summary>
        /// <param name="source">The Audiogram Source</param>
        /// <param name="frequencySet">Gets the <see cref="FrequencySet"/> the <see cref="FittingRule"/> supports</param>
        protected FittingRule(Audiogram source, FrequencySet frequencySet)
        {
            InitializeParams();
            // FrequencySet is set after InitializeParams, which reset it to Normal.
            FrequencySet = frequencySet;
            // initialize from source
            if (source != null)
            {
                Source = source;
            }
            InititializeCurves();
        }

        protected FittingRule(Audiogram source, Audiogram otherSideSource, FrequencySet frequencySet)
        {
            InitializeParams();
            FrequencySet = frequencySet;
            // initialize from source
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

        /// <summary>
        /// Initializes the default parameters
        /// </summary>
        protected void InitializeParams()
        {
            UseBoneConduction = false;
            UseUCL = false;
            UseFirstFitOffsets = false;

            AgeInMonths = -1;
            AidType = AidTypes.Custom;
            GainType = GainTypes.LowGain;
            TargetType = TargetTypes.Normal;
            ExperienceLevel = ExperienceLevels.Standard;
            AidQuantity = AidQuantities.Unilateral;
            CurveConfig = PowerBands.ThreePowerBands_507090;
            AudiogramTransducer = Transducer.TDH_HEADPHONE;
            MeasuredIn = AudiometricMeasurement.HL;
            PrescribeSafeMPO = false;
            Percentage = TargetPercentage.P100;
            FrequencySet = Common.FrequencySet.Basic;
        }

        protected void InitializeCouplerMPOOffsets()
        {
            _CouplerMPOOffsets = null;
            // initialize to 0 from 8k to 20K
            _CouplerMPOOffsets = new DomainCurve(CurveType.MPO, GainFrequencies, InputLevel.Unknown, 0);
            // An empty or missing 2cc offset curve leaves all zeros.
            if (_TwoCCMPOOffsets != null && _TwoCCMPOOffsets.AssignedFrequencies.Count > 0)
            {
                // keep values from below 8K
                _CouplerMPOOffsets.Add(_TwoCCMPOOffsets);
            }
        }

        /// <summary>
        /// Creates Common Curves Parametsrs
        /// </summary>
        protected void InitializeCommonParams()
        {
            _TwoCCMPOOffsets = new DomainCurve(CurveType.MPO);

            var couplerMPO711To2CCOffsets = CouplerMPO711To2CCOffsets;
            int nCount = 0;
            // Pairs target frequencies with the 711-to-2cc offsets by index. The Normal set's
            // offsets are one entry shorter than the Extended set's, so the lengths match.
            foreach (var freq in TargetFrequencies)
            {
                DomainPoint pt = new DomainPoint(freq, couplerMPO711To2CCOffsets[nCount++]);
                _TwoCCMPOOffsets.CurvePoints.Add(pt);
            }

            NaturalEarOffsets = CreateNaturalEarOffset();
        }

        /// <summary>
        /// Gets the Targets for the specified Target mode for Compressed Curves. Either Peak Clipped or Clipped
        /// </summary>
        /// <param name="compMode">Compression Mode</param>
        /// <returns>The Curve Collection of Targets</returns>
        public CurveCollection GetTargets(CurveCompressionMode compMode)
        {
            CurveCollection result = null;

            switch (compMode)
            {
                case CurveCompressionMode.Linear:
                    result = Utils.Clone(LinearTargets) as CurveCollection;
                    break;
                case CurveCompressionMode.SemiLinear:
                    result = Utils.Clone(SemiLinearTargets) as CurveCollection;
                    break;
                case CurveCompressionMode.WDRC:
                    // Modes not listed here return null.
                    result = Utils.Clone(GetTargets()) as CurveCollection;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Gets the Targets depending on StimulusType, returns SpeechTargets in Speech Mode
        /// </summary>
        /// <returns></returns>
        public CurveCollection GetTargets()
        {
            if (UsesSpeechTargets)
            {
                // Returns the live collection, not a copy, so callers can change the stored
                // targets.
                return _SpeechTargets;
            }

            return _PureToneTargets;
        }

        /// <summary>
        /// Sets the Device Maximum MPO
        /// </summary>
        /// <param name="curve">Curve</param>
        public virtual void SetDeviceMaximumMPO(DomainCurve curve)
        {
            if (curve != null)
            {
                // Both values get separate clones, and each setter clones and rounds once more.
                DeviceMPO = Utils.Clone(curve) as DomainCurve;
                MPO = Utils.Clone(curve) as DomainCurve;
            }
        }

        /// <summary>
        /// Sets the Stimulus Type
        /// </summary>
        /// <param name="type">Target Stimulus Type</param>
        public virtual void SetStimulusType(StimulusTypes type)
        {
            // Setting the same stimulus type again raises no event.
            if (type == _StimulsType)
            {
                return;
            }
            _StimulsType = type;
            OnDisplayTargetUpdated();
        }

        public virtual void SetCouplerType(CouplerTypes couplerType, bool forceRefresh = false)
        {
            // Offsets are rebuilt on every call, but the display event fires only when the coupler
            // changes or a refresh is forced.
            bool changed = !(_CouplerType == couplerType);
            _CouplerType = couplerType;

            // The coupler MPO offsets are rebuilt before the rear offsets. The rear offsets
            // rebuild from the pure-tone targets using the new coupler type.
            InitializeCouplerMPOOffsets();
            InitializeRearTargetsOffsets(_CouplerType);

            if (changed || forceRefresh)
            {
                OnDisplayTargetUpdated();
            }
        }

        public virtual void SetCustomRuleOffsets(CurveCollection curveOffsets)
        {
            _CustomOffsets = Utils.Clone(curveOffsets) as CurveCollection;
        }

        public void Dispose()
        {
            ClearResources();
            // Clearing the handlers drops subscriber references after resources are released.
            TargetUpdated = null;
            DisplayTargetUpdated = null;
        }

        protected void GenerateLinearsTargets()
        {
            var pureTargets = GetTargets();
            if (pureTargets != null)
            {
                CreateSemiLinearTargets(pureTargets);
                CreateLinearTargets(pureTargets);
            }
        }

        private void CreateLinearTargets(CurveCollection targets)
        {
            if (targets != null)
            {
                var linear = Utils.Clone(targets) as CurveCollection;
                // Linear targets repeat the medium curve at the soft and loud levels, which
                // removes any compression between levels.
                linear.CopyCurvesFromMidToLowAndHigh();
                LinearTargets = linear;
            }
        }

        private void CreateSemiLinearTargets(CurveCollection targets)
        {
            if (targets != null)
            {
                // Works on a clone so the soft and loud edits never touch the live targets.
                var temptargets = Utils.Clone(targets) as CurveCollection;
                CurveCollection semilinear = new CurveCollection();
                var soft = temptargets.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;
                var medium = temptargets.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;
                var loud = temptargets.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve;
                // Walks the soft curve's frequencies. Medium and loud are indexed at the same
                // frequencies, and all three curves must be present or this throws.
                foreach (var frequency in soft.AssignedFrequencies)
                {
                    // Moves soft toward medium by SoftTargetCoefficient. At 0 soft is unchanged;
                    // at 1 soft equals medium. For example, soft 30, medium 20 and coefficient 0.5
                    // give 25.
                    soft[frequency] = soft[frequency] - SoftTargetCoefficient * (soft[frequency] - medium[frequency]);
                    // Moves loud toward medium by LoudTargetCoefficient. For example, loud 10,
                    // medium 20 and coefficient 0.5 give 15. Medium stays unchanged.
                    loud[frequency] = loud[frequency] + LoudTargetCoefficient * (medium[frequency] - loud[frequency]);
                }
                semilinear.Add(soft);
                semilinear.Add(medium);
                semilinear.Add(loud);
                SemiLinearTargets = semilinear;
            }
        }

        public CurveCollection Calculate3rdPartyCORFIGOffset(DomainCurve twoccCouplerCorfig)
        {
            CurveCollection offsets = new CurveCollection();
            if (Coupler2ccPureToneTargets != null && PureToneTargets != null)
            {
                var coupler = Coupler2ccPureToneTargets.Clone() as CurveCollection;
                var audio = PureToneTargets.Clone() as CurveCollection;
                // The corfig implied by the targets is the 2cc targets minus the pure-tone
                // targets, level by level.
                var corfig = coupler.SubtractCollection(audio);
                var adjustment = GetJALVIVIK2ccCouplerOffsets(this, twoccCouplerCorfig);
                // Offset = wanted coupler corfig (the same curve copied for every target level)
                // minus the corfig implied by the targets.
                offsets = adjustment.SubtractCollection(corfig);
                offsets = SmoothCurveCollection(offsets);
                var offsetswithlowfreqmerge = new CurveCollection();
                // Used as the template for all levels below. If no soft curve exists this is null
                // and the loop throws.
                var soft = offsets.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;

                // Every input level in the result gets a copy of the smoothed soft offset curve,
                // relabelled with that level. Medium and loud offsets are thrown away. Because the
                // copy is taken after setting SoundInputLevel, each copy carries its own level.
                while (offsets.Any())
                {
                    var nextOffset = offsets.First();

                    soft.SoundInputLevel = nextOffset.SoundInputLevel;
                    offsetswithlowfreqmerge.Add(soft.Clone() as DomainCurve);
                    offsets.Remove(nextOffset);
                }

                offsets = offsetswithlowfreqmerge;
            }

            return offsets;
        }

        /// <summary>
        /// The base rule has no conversion and returns null.
        /// </summary>
        public virtual CurveCollection ConvertSpeechAndPureTone(ref CurveCollection curveOffsets, PowerBands powerBands, int sign)
        {
            return null;
        }

        public virtual bool ShouldApply3rdPartyCORFIGOffset()
        {
            return false;
        }

        /// <summary>
        /// Gets the offsets for the 2cc coupler.
        /// </summary>
        /// <param name="fittingRule">The fitting rule.</param>
        /// <param name="twoccCouplerCorfig">The 2CC coupler corfig.</param>
        /// <returns></returns>
        private CurveCollection GetJALVIVIK2ccCouplerOffsets(IFittingRule fittingRule, DomainCurve twoccCouplerCorfig)
        {
            CurveCollection JALVIVIK2ccCouplerOffsets = new CurveCollection();
            if (fittingRule != null && twoccCouplerCorfig != null)
            {
                var fittingRuleTargets = fittingRule.GetTargets();
                foreach (var target in fittingRuleTargets)
                {
                    var targetCorfig = twoccCouplerCorfig.Clone() as DomainCurve;
                    targetCorfig.SoundInputLevel = target.SoundInputLevel;
                    JALVIVIK2ccCouplerOffsets.Add(targetCorfig);
                }
            }
            return JALVIVIK2ccCouplerOffsets;
        }

        private CurveCollection SmoothCurveCollection(CurveCollection curves)
        {
            CurveCollection adjustedOffsets = curves;
            if (ShouldSmoothCurves())
            {
                adjustedOffsets = new CurveCollection();
                foreach (var curve in curves)
                {
                    DomainCurve smoothedCurve = SmoothCurve(curve as DomainCurve);
                    smoothedCurve = LimitCurveValues(smoothedCurve);
                    adjustedOffsets.Add(smoothedCurve);
                }
            }
            return adjustedOffsets;
        }

        private DomainCurve SmoothCurve(DomainCurve curve)
        {
            DomainCurve adjustedCurve = new DomainCurve();
            if (curve != null)
            {
                adjustedCurve = curve.Clone() as DomainCurve;
                // Smoothing window of 11 points (6 * 2 - 1), centred on each point: up to 5
                // neighbours on each side plus the point itself. Near the ends the window is cut
                // short and the divisor shrinks with it.
                int nCount = 6 * 2 - 1;
                // Starts at 5 because the running sum is seeded with the first 5 points, before
                // the loop adds the sixth for i = 0. From then on, half counts the points
                // currently in the window, not half of it.
                int half = nCount / 2;
                // Seeds the running sum with points 0..4. The first pass adds point 5, so for i =
                // 0 the average covers points 0..5, which is 6 points.
                var sum = curve.CurvePoints.Take(half).Sum(p => p.Intensity);
                for (int i = 0; i < curve.CurvePoints.Count; i++)
                {
                    // Index of the point that just left the window. For i = 6 it is 6 - 5 - 1 = 0,
                    // so point 0 drops out once the window spans points 1..11.
                    var prev = i - (nCount / 2) - 1;
                    // Index of the point entering the window on the right. Once it passes the last
                    // point nothing is added, and the window shrinks toward the end of the curve.
                    var next = i + (nCount / 2);
                    if (prev >= 0)
                    {
                        sum -= curve.CurvePoints[prev].Intensity;
                        half--;
                    }

                    if (next < curve.CurvePoints.Count)
                    {
                        sum += curve.CurvePoints[next].Intensity;
                        half++;
                    }

                    // Average over the points now in the window, rounded to a whole number.
                    // Rounding uses Math.Round's default banker's rounding, so 2.5 becomes 2 and
                    // 3.5 becomes 4. Results are written to the clone, so later averages still
                    // read the original values.
                    var avg = Math.Round(sum / (double) half, 0);
                    adjustedCurve.CurvePoints[i].Intensity = avg;
                }
            }
            return adjustedCurve;
        }

        private DomainCurve LimitCurveValues(DomainCurve curve)
        {
            DomainCurve adjustedCurve = new DomainCurve();
            if (curve != null)
            {
                adjustedCurve = curve.Clone() as DomainCurve;
                // The 8000 Hz value is overwritten with the smoothed 6000 Hz value. This assumes
                // both frequencies exist on the curve.
                adjustedCurve[8000] = adjustedCurve[6000];
            }
            return adjustedCurve;
        }

        private bool ShouldSmoothCurves()
        {
            return true;
        }

        /// <summary>
        /// Converts all curves in the collection to rounded whole numbers
        /// </summary>
        /// <remarks>
        /// Whole numbers are used throughout the fitting process,
        /// including calculation of targets, coupler targets, display of offsets, calculation of final gain, etc
        /// </remarks>
        /// <param name="curves"></param>
        private void ConvertToIntegers(CurveCollection curves)
        {
            foreach (DomainCurve curve in curves)
            {
                curve.ConvertToIntegers();
            }
        }

        #region Utilities Functionss

        protected static double BinauralCorrection(AidQuantities type, int i)
        {
            if (type == AidQuantities.Bilateral)
            {
                // Bilateral correction in dB, based on index i. For i = 0 it is -(4 - 1/8) =
                // -3.875; for i = 7 it is -3.0. The magnitude shrinks by 0.125 dB per step.
                return (-1) * (4.0 - (double)(i + 1) / 8.0);
            }

            // A single aid, or any non-bilateral fitting, gets no correction.
            return 0;
        }
        #endregion

        #region Event Functions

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

        protected virtual void ProcessExperienceCorrections()
        {
        }

        private void ApplySpeechWeightedNoiseOffsetsUsingGeneratedSpeechTargets(ref CurveCollection curve)
        {
            if (_SpeechTargets != null && _SpeechTargets.Count > 0 && curve != null)
            {
                foreach (DomainCurve curveToProcess in _SpeechTargets)
                {
                    InputLevel inputlevel = curveToProcess != null ? curveToProcess.SoundInputLevel : InputLevel.Unknown;
                    // Speech adjustment per level is the speech target minus the pure-tone target
                    // for the same level. Levels that are missing from either side are skipped.
                    DomainCurve pureTargets = _PureToneTargets.GetCurveByInputLevel(inputlevel) as DomainCurve;
                    DomainCurve adj = curve.GetCurveByInputLevel(inputlevel) as DomainCurve;

                    if (pureTargets != null && curveToProcess != null && adj != null)
                    {
                        DomainCurve speechAdjustments = Utils.Clone(curveToProcess) as DomainCurve;
                        speechAdjustments.Subtract(pureTargets);

                        // The adjustment is padded with empty points at the frequencies it lacks,
                        // then Prepare is called, so that Add can cover every frequency of the
                        // adjusted curve.
                        foreach (var freq in adj.AllFrequencies)
                        {
                            if (!speechAdjustments.CurvePoints.Any(p => p.Frequency == freq))
                            {
                                speechAdjustments.CurvePoints.Add(new DomainPoint(freq));
                            }
                        }

                        speechAdjustments.Prepare();
                        adj.Add(speechAdjustments);
                    }
                }
            }
        }

        private PowerBands GetCurveConfigFromCurve(CurveCollection curves)
        {
            var configToUse = CurveConfig;

            // Exactly two curves means the collection lacks one level, so Conversational is used.
            // The Count > 0 test is implied by Count == 2.
            if (curves.Count > 0 && curves.Count == 2)
            {
                configToUse = PowerBands.ThreePowerBands_507090;
            }

            return configToUse;
        }

        private void ApplySpeechWeightedNoiseOffsetsUsingSession(ref CurveCollection curve)
        {
            //Take Soft, Medium, and Loud (each one in their curve of course)...
            //subtract Medium from Soft so we have a curve of soft minus medium...
            //So if according to Table 137, for 2000 Hz the Soft curve says to 'Add 7' and the Medium curve says to 'Add 1' Soft minus Medium is 6 at 2000Hz.
            //Now divide that Soft minus Medium result by the multiplier from the Power Bands table (20 for conversational and 15 for speech)

            //So 6/20 = 0.3. We'll call that X1.

            //Now multiply that number by the offset values from table 136 (the Speech Weighted Noise Tables).
            //So from table 137 (speech weighted Soft offset), X1 * 2 = 0.6. Just round to the nearest whole number. In this case 0.6 rounds to 1.
            //So since 1 is the number in the speechweighted soft, for 2000 Hz, we will subtract 1 from that Soft value.

            //Now take medium minus loud (instead of soft minus medium) and we'll also divide that 2000 Hz for medium, minus 2000 Hz for loud number.
            //6/20 again = 0.3 we'll call X2 now. And from table 137 (speech weighted Loud offset), x2*2 is also 0.6, which will be subtracted from the Loud 2000 Hz value, rounded up. (optionally do not round (0.6)).

            //Now take soft minus medium result for 2000 Hz which was 6. But this time multiply 6 by 1 (from the soft speech weighted offsets table) Then divide 6 by 15 (power bands) and 6/15 = 0.4 which we'll call This 0.4 we call X3 which is actually 0.5 when rounded.
            //Take X3 (0.5)  and multiply that by the value in the medium speech weighted table (musical example = 1). X3 (0.5)  * 1 = 0.5. And 0.5 rounds to 1.
            //Now subtract 1 from the number found for the Soft speech gain (this was calculated when we figured out Soft299 gain according the hard coded table 60 for N5. But there the number for soft was 65.
            //But in this new step, we now subtract 1 from the soft value. ) So 65-1 = 64. So our new soft is 64.

            if (SpeechWeightedOffsets != null)
            {
                DomainCurve softAdjCurves = null;
                DomainCurve mediumAdjCurves = null;
                DomainCurve loudAdjCurves = null;

                softAdjCurves = SpeechWeightedOffsets.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;
                mediumAdjCurves = SpeechWeightedOffsets.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;
                loudAdjCurves = SpeechWeightedOffsets.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve;

                if (softAdjCurves == null || mediumAdjCurves == null || loudAdjCurves == null)
                {
                    // All three speech-weighted levels are required.
                    throw new Exception("Speech Weighted Offsets curve cannot be empty");
                }

                var type = CurveType.Unknown;
                // The curve type is taken from the soft curve alone. The later loop walks this
                // curve's frequencies, so a missing soft curve ends in the Unknown-type exception.
                var tempdomain = curve.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;
                DomainCurve noiseEarOffsets = null;

                if (tempdomain != null)
                {
                    type = tempdomain.CurveType;

                    // Noise offsets are collected only for 2cc input. They replace MSGCurveOffsets
                    // after the loop, which also rounds them to integers.
                    if (type == CurveType.Coupler2cc)
                    {
                        noiseEarOffsets = new DomainCurve(CurveType.OSPL90);
                    }
                }

                switch (type)
                {
                    case CurveType.HL:
                    case CurveType.Coupler2cc:
                    case CurveType.EarSimulator:
                        break;
                    default:
                        throw new Exception("Cannot Apply Stimulus Offsets to the Unsupported Input Curve");
                }

                // This divider is 20 for Musical and Conversational (50/70/90), and 15 for every
                // other band.
                var softSubMediumDividerForXFormula = (CurveConfig == PowerBands.Musical || CurveConfig == PowerBands.ThreePowerBands_507090) ? 20 : 15;
                //Currently the 'soft speech weighted' is the soft curve
                //Currently the 'medium speech weighted' is the medium curve
                //Currently the 'loud speech weighted' is the loud curve

                foreach (var key in tempdomain.AssignedFrequencies)
                {
                    var soft2k = 0.0;
                    var med2k = 0.0;
                    var loud2k = 0.0;
                    var addNoiseWeight = 0.0;
                    soft2k = curve.GetCurveByInputLevel(InputLevel.Soft)[key];
                    med2k = curve.GetCurveByInputLevel(InputLevel.Medium)[key];
                    loud2k = curve.GetCurveByInputLevel(InputLevel.Loud)[key];
                    // All three lines read the original soft, medium and loud values captured
                    // above, so the order of these writes does not change the results. Medium is
                    // scaled by the soft-minus-medium slope.
                    curve.GetCurveByInputLevel(InputLevel.Medium)[key] = med2k - (soft2k - med2k) * mediumAdjCurves[key] / softSubMediumDividerForXFormula;
                    // Loud is scaled by the medium-minus-loud slope. For example, medium 20, loud
                    // 14, offset 2 and divider 15 give 14 - 6*2/15 = 13.2, which is not rounded
                    // here.
                    curve.GetCurveByInputLevel(InputLevel.Loud)[key] = loud2k - (med2k - loud2k) * loudAdjCurves[key] / softSubMediumDividerForXFormula;
                    curve.GetCurveByInputLevel(InputLevel.Soft)[key] = soft2k - (soft2k - med2k) * softAdjCurves[key] / softSubMediumDividerForXFormula;
                    if (noiseEarOffsets != null)
                    {
                        // Records only the soft change, which is the new soft minus the original
                        // soft. It is computed only for 2cc input curves.
                        addNoiseWeight = soft2k - (soft2k - med2k) * softAdjCurves[key] / softSubMediumDividerForXFormula - soft2k;
                        noiseEarOffsets.CurvePoints.Add(new DomainPoint(key, addNoiseWeight));
                    }
                }

                if (noiseEarOffsets != null)
                {
                    MSGCurveOffsets = noiseEarOffsets;
                }
            }
        }

        public void ApplyCouplerCorrection(ref CurveCollection curveToCorrect, DomainCurve deviceCorfig, CouplerTypes couplerType)
        {
            CurveCollection tempDeviceCorfig = new CurveCollection();
            // One copy of the device corfig is made per pure-tone level, so that it can be matched
            // by input level below.
            foreach (DomainCurve curve in _PureToneTargets)
            {
                var tCorfig = Utils.Clone(deviceCorfig) as DomainCurve;
                tCorfig.SoundInputLevel = curve.SoundInputLevel;
                tempDeviceCorfig.Add(tCorfig);
            }

            foreach (DomainCurve target in _PureToneTargets)
            {
                var domainToAdjust = curveToCorrect.GetCurveByInputLevel(target.SoundInputLevel) as DomainCurve;
                if (domainToAdjust != null && domainToAdjust.AssignedFrequencies.Count > 0)
                {
                    var addToAdjToCorrect = tempDeviceCorfig.GetCurveByInputLevel(target.SoundInputLevel) as DomainCurve;
                    if (addToAdjToCorrect != null)
                    {
                        // When the rule can generate the relevant coupler targets, the correction
                        // is the generated coupler target minus the pure-tone target. This
                        // replaces the device corfig. If both checks fail, the device corfig is
                        // used as is.
                        if (couplerType == CouplerTypes.EarSimulator && _CanGenerateEarSimulatorTargets)
                        {
                            addToAdjToCorrect = Utils.Clone(_EarSimulatorTargets.GetCurveByInputLevel(target.SoundInputLevel)) as DomainCurve;
                            addToAdjToCorrect.Subtract(target);
                        }
                        if (couplerType == CouplerTypes._2CC && _CanGenerateCouplerTargets)
                        {
                            addToAdjToCorrect = Utils.Clone(_Coupler2ccPureToneTargets.GetCurveByInputLevel(target.SoundInputLevel)) as DomainCurve;
                            addToAdjToCorrect.Subtract(target);
                        }
                    }

                    if (addToAdjToCorrect != null)
                    {
                        // Padding with empty points at the frequencies the correction lacks,
                        // followed by Prepare, lets Add cover every frequency of the curve being
                        // adjusted.
                        foreach (var freq in domainToAdjust.AllFrequencies)
                        {
                            if (!addToAdjToCorrect.CurvePoints.Any(f => f.Frequency == freq))
                            {
                                addToAdjToCorrect.CurvePoints.Add(new DomainPoint(freq));
                            }
                        }

                        addToAdjToCorrect.Prepare();
                    }

                    domainToAdjust.Add(addToAdjToCorrect);
                }
            }
        }

        /// <summary>
        /// Applies the Speech Weighted Noise offsets
        /// </summary>
        /// <param name="curve">The input curve to apply speech weighted noise offsets to</param>
        public void ApplySpeechWeightedNoiseOffsets(ref CurveCollection curve)
        {
            // Uses generated speech targets when this rule can make them. Otherwise it uses the
            // session's SpeechWeightedOffsets table.
            if (_CanGenerateSpeechTargets)
            {
                ApplySpeechWeightedNoiseOffsetsUsingGeneratedSpeechTargets(ref curve);
            }
            else
            {
                ApplySpeechWeightedNoiseOffsetsUsingSession(ref curve);
            }
        }

        private void ClearResources()
        {
            _PureToneTargets = null;
            _SpeechTargets = null;
            _Coupler2ccPureToneTargets = null;
            _Coupler2ccSpeechTargets = null;
            _EarSimulatorTargets = null;
            _EarSimulatorSpeechTargets = null;
            _AidedGainCurves = null;
            _SemiLinearTargets = null;
            _LinearTargets = null;
            _MPO = null;
            _CouplerMPOOffsets = null;
            _RearTargetsOffsets = null;
            _MSGCurveOffsets = null;
            _CorfigCorrection = null;
        }

        /// <summary>
        /// Create Curves
        /// </summary>
        private void InititializeCurves()
        {
            // Clears, then makes fresh empty collections, so no state from an earlier fitting
            // survives.
            ClearResources();
            _PureToneTargets = new CurveCollection();
            _SpeechTargets = new CurveCollection();
            _Coupler2ccPureToneTargets = new CurveCollection();
            _EarSimulatorTargets = new CurveCollection();
            _EarSimulatorSpeechTargets = new CurveCollection();
            _Coupler2ccSpeechTargets = new CurveCollection();
            _AidedGainCurves = new CurveCollection();
            _MPO = new DomainCurve(CurveType.MPO);
            _MSGCurveOffsets = new DomainCurve(CurveType.OSPL90);
            _CouplerMPOOffsets = new DomainCurve(CurveType.MPO);
            _RearTargetsOffsets = new CurveCollection();
            _OSPLTargetOffsets = new CurveCollection();
            _CorfigCorrection = new CurveCollection();
        }

        /// <summary>
        /// Post Processes the targets 
        /// </summary>
        protected virtual void PostProcess()
        {
            // apply experiences for First Fit mode
            ProcessExperienceCorrections();

            // Apply Check Fit offsets
            ApplyCustomOffsets(_PureToneTargets);
            // Custom offsets are added in place to each target set, per level, before the linear
            // variants are derived from them.
            ApplyCustomOffsets(_Coupler2ccPureToneTargets);
            ApplyCustomOffsets(_SpeechTargets);
            ApplyCustomOffsets(_Coupler2ccSpeechTargets);

            // MPO Measuring Setup targets
            InitializeRearTargetsOffsets(_CouplerType);
            InitializeOSPLTargetsOffsets();

            // Linear Curves
            GenerateLinearsTargets();

            // reset to indicate updates
            PureToneTargets = _PureToneTargets;
        }

        /// <summary>
        /// Initializes Corfig Correction Curves. CorfigCorrection is calculated between Insert and 2CC couplers
        /// </summary>
        protected void InitializeTargetTo2CCCouplerDifferences()
        {
            // The correction is pure tone minus 2cc per level. Levels without a 2cc curve are left
            // out.
            _CorfigCorrection.Clear();
            foreach (DomainCurve pureToneCurve in _PureToneTargets)
            {
                DomainCurve couplerCurve = _Coupler2ccPureToneTargets.GetCurveByInputLevel(pureToneCurve.SoundInputLevel) as DomainCurve;
                DomainCurve diff = Utils.Clone(pureToneCurve) as DomainCurve;
                if (couplerCurve != null && diff != null)
                {
                    diff.Subtract(couplerCurve);
                    _CorfigCorrection.Add(diff);
                }
            }
        }

        /// <summary>
        /// Initializes Rear Targets
        /// </summary>
        protected void InitializeRearTargetsOffsets(CouplerTypes couplerType)
        {
            _RearTargetsOffsets.Clear();
            foreach (DomainCurve pureToneCurve in _PureToneTargets)
            {
                int inputLevel = GetInputLevelDecibels(pureToneCurve.SoundInputLevel);

                DomainCurve rearCurve = new DomainCurve(CurveType.Coupler2cc, TargetFrequencies,
                    pureToneCurve.SoundInputLevel, inputLevel);
                if (couplerType == CouplerTypes._1CC)
                {
                    // Only 1CC coupler rear offsets add the natural-ear offsets to the per-level
                    // input dB.
                    rearCurve.Add(NaturalEarOffsets);
                }
                _RearTargetsOffsets.Add(rearCurve);
            }
        }

        /// <summary>
        /// Initializes OSPL90 Setus Curves
        /// </summary>
        protected void InitializeOSPLTargetsOffsets()
        {
            _OSPLTargetOffsets.Clear();
            foreach (DomainCurve pureToneCurve in _PureToneTargets)
            {
                int inputLevel = GetInputLevelDecibels(pureToneCurve.SoundInputLevel);

                DomainCurve ospl90Curve = new DomainCurve(CurveType.Coupler2cc, TargetFrequencies,
                    pureToneCurve.SoundInputLevel, inputLevel);
                _OSPLTargetOffsets.Add(ospl90Curve);
            }
        }

        protected void ApplyCustomOffsets(CurveCollection targets)
        {
            if (_CustomOffsets != null)
            {
                foreach (var targetcurve in targets)
                {
                    if (targetcurve != null)
                    {
                        DomainCurve customOffset = _CustomOffsets.GetCurveByInputLevel(targetcurve.SoundInputLevel) as DomainCurve;
                        if (customOffset != null)
                        {
                            targetcurve.Add(customOffset);
                        }
                    }
                }
            }
        }

        #endregion

        #region Private Functions

        private double GetPercentageValue(TargetPercentage targetPercentage)
        {
            // Values not listed here use 1.0, which is 100%.
            double val = 1.0;

            switch (targetPercentage)
            {
                case TargetPercentage.P110:
                    val = 1.10;
                    break;

                case TargetPercentage.P100:
                    val = 1;
                    break;

                case TargetPercentage.P90:
                    val = 0.90;
                    break;

                case TargetPercentage.P80:
                    val = 0.80;
                    break;

                case TargetPercentage.P70:
                    val = 0.70;
                    break;

                case TargetPercentage.P60:
                    val = 0.60;
                    break;
            }

            return val;
        }

        /// <summary>
        /// Returns Ear Acoustic Audiogram from input audiogram based on presence of Bone Conduction Curve and frequency coverage
        /// </summary>
        /// <remarks>
        /// This will be used to merge user settings bone conduction. Essentially you take what a user has entered under BC and basically
        /// patch or overwrite that in the Audiogram...
        /// </remarks>
        /// <remarks>
        /// ProcessBoneConduction was changed to the below logic based on change to GR9 Target calculation.
        /// Logic may need to be examined and revised if impacted fitting rules are not GR9, P10 or REM
        /// </remarks>
		protected IAudiogramCurve GetBoneConductionCurve(Audiogram audiogram)
        {
            IAudiogramCurve result = null;
            if (audiogram != null)
            {
                var airCondx = audiogram.AirConduction as AudiogramCurve;
                var boneCondx = audiogram.BoneConduction as AudiogramCurve;
                if (boneCondx != null && boneCondx.AssignedFrequencies != null && boneCondx.AssignedFrequencies.Count > 0)
                {
                    // Sorts the bone-conduction points by frequency, in place on the audiogram, so
                    // that first and last are the lowest and highest BC frequencies.
                    var pointsOrderedByFrequency = new ObservableCollection<IPoint>(boneCondx.CurvePoints.OrderBy(i => i.Frequency));
                    boneCondx.CurvePoints = pointsOrderedByFrequency;

                    result = new AudiogramCurve(AudiogramCurveType.Ear);
                    // Compare, Copy and Interoplate frequencies
                    double firstfrequency = boneCondx.AssignedFrequencies.FirstOrDefault();
                    double lastfrequency = boneCondx.AssignedFrequencies.LastOrDefault();
                    foreach (var frequency in boneCondx.AssignedFrequencies)
                    {
                        var boneConductionPoint = boneCondx.CurvePoints.FirstOrDefault(p => p.Frequency == frequency) as AudiogramPoint;
                        // No-response BC points are dropped, and the merged value is taken from
                        // the other points. Air conduction must exist at every BC frequency, and
                        // its indexer is read here.
                        if (boneConductionPoint.IsNoResponse == false)
                        {
                            AudiogramPoint newPoint = new AudiogramPoint(frequency);
                            // At each BC frequency the smaller of the bone and air thresholds is
                            // kept.
                            newPoint.Intensity = (boneCondx[frequency] <= airCondx[frequency]) ? boneCondx[frequency] : airCondx[frequency];
                            result.CurvePoints.Add(newPoint);
                        }
                    }



                    foreach (var freq in TargetFrequencies)
                    {
                        //freq is greater then firstfreq and smaller than lastfreq from boneCondx
                        if (freq > firstfrequency && freq < lastfrequency)
                        {

                            // freq does not exist BC curve
                            if (!result.CurvePoints.Any(f => f.Frequency == freq))
                            {
                                // insert it with Double.NaN to get it interpolated
                                AudiogramPoint newPoint = new AudiogramPoint(freq);
                                result.CurvePoints.Add(newPoint);
                            }
                        }
                    }




                    // Prepare runs before air points are merged, so only frequencies within the BC
                    // span are filled from BC data.
                    result.Prepare();

                    // Frequencies outside the BC data are taken straight from air conduction.
                    foreach (var frequency in airCondx.AssignedFrequencies)
                    {
                        if (!result.CurvePoints.Any(f => f.Frequency == frequency))
                        {
                            AudiogramPoint newPoint = new AudiogramPoint(frequency, airCondx[frequency]);
                            result.CurvePoints.Add(newPoint);
                        }
                    }
                }
                else
                {
                    // With no usable BC curve, a copy of air conduction is relabelled as the ear
                    // curve. This needs AirConduction to be non-null.
                    result = Utils.Clone(airCondx) as AudiogramCurve;
                    result.Type = AudiogramCurveType.Ear;
                }
            }

            return result;
        }

        protected void InitializeCurves()
        {
            _PureToneTargets.Clear();
            _Coupler2ccPureToneTargets.Clear();
            _SpeechTargets.Clear();
            _CorfigCorrection.Clear();
            _EarSimulatorSpeechTargets.Clear();
            _Coupler2ccSpeechTargets.Clear();
            _AidedGainCurves.Clear();

            Array values = Enum.GetValues(typeof(InputLevel));
            InputLevel inputlevel = InputLevel.Unknown;

            foreach (int val in values)
            {
                // Skips Unknown and every enum value at or below it. A value above Unknown that is
                // not Soft, Medium or Loud reuses the previous level, and in that case nothing is
                // added.
                if (val > (int)InputLevel.Unknown)
                {
                    switch (val)
                    {
                        case (int)InputLevel.Soft:
                            inputlevel = InputLevel.Soft;
                            break;
                        case (int)InputLevel.Medium:
                            inputlevel = InputLevel.Medium;
                            break;
                        case (int)InputLevel.Loud:
                            inputlevel = InputLevel.Loud;
                            break;
                    }

                    // Only missing levels are added. Each collection is cleared first, so after
                    // this runs each level appears once. _OSPLTargetOffsets is not cleared, so it
                    // only gains the levels it lacks.
                    if (_PureToneTargets.GetCurveByInputLevel(inputlevel) == null)
                    {
                        _PureToneTargets.Add(new DomainCurve(CurveType.Coupler2cc, inputlevel));
                    }

                    if (_SpeechTargets.GetCurveByInputLevel(inputlevel) == null)
                    {
                        _SpeechTargets.Add(new DomainCurve(CurveType.Coupler2cc, inputlevel));
                    }

                    if (_Coupler2ccPureToneTargets.GetCurveByInputLevel(inputlevel) == null)
                    {
                        _Coupler2ccPureToneTargets.Add(new DomainCurve(CurveType.Coupler2cc, inputlevel));
                    }

                    if (_Coupler2ccSpeechTargets.GetCurveByInputLevel(inputlevel) == null)
                    {
                        _Coupler2ccSpeechTargets.Add(new DomainCurve(CurveType.Coupler2cc, inputlevel));
                    }

                    if (_EarSimulatorTargets.GetCurveByInputLevel(inputlevel) == null)
                    {
                        _EarSimulatorTargets.Add(new DomainCurve(CurveType.Coupler2cc, inputlevel));
                    }

                    if (_EarSimulatorSpeechTargets.GetCurveByInputLevel(inputlevel) == null)
                    {
                        _EarSimulatorSpeechTargets.Add(new DomainCurve(CurveType.Coupler2cc, inputlevel));
                    }

                    if (_CorfigCorrection.GetCurveByInputLevel(inputlevel) == null)
                    {
                        _CorfigCorrection.Add(new DomainCurve(CurveType.Coupler2cc, inputlevel));
                    }

                    if (_OSPLTargetOffsets.GetCurveByInputLevel(inputlevel) == null)
                    {
                        _OSPLTargetOffsets.Add(new DomainCurve(CurveType.Coupler2cc, inputlevel));
                    }

                    if (_AidedGainCurves.GetCurveByInputLevel(inputlevel) == null)
                    {
                        _AidedGainCurves.Add(new DomainCurve(CurveType.Gain, inputlevel));
                    }
                }
            }
        }

        protected int GetInputLevelDecibels(InputLevel level)
        {
            int decibels = 50;

            switch (level)
            {
                case InputLevel.Soft:
                    decibels = 50;
                    break;

                case InputLevel.Medium:
                    // Medium is 65 dB for ConversationalUnaided and 70 dB for every other band.
                    decibels = CurveConfig == PowerBands.ThreePowerBands_506580 ? 65 : 70;
                    break;

                case InputLevel.Loud:
                    // Loud is 80 dB for ConversationalUnaided and 90 dB otherwise. Soft and
                    // unknown levels are always 50 dB.
                    decibels = CurveConfig == PowerBands.ThreePowerBands_506580 ? 80 : 90;
                    break;
            }

            return decibels;
        }

        protected void GenerateAidedGainCurves()
        {
            // Add the RECD curve to the Targets
            _AidedGainCurves = GetTargets().Clone() as CurveCollection;
            Dictionary<short, double> values = new Dictionary<short, double>();
            int i = 0;
            // Pairs each extended target frequency with the REAG offset at the same index. The two
            // arrays must have equal length, and frequencies must be unique or Add throws.
            foreach (var freq in FittingRuleConstants.TargetFrequenciesExtended)
            {
                values.Add(freq, FittingRuleConstants.REAGMeasurementOffsets[i++]);
            }

            foreach (DomainCurve curve in _AidedGainCurves)
            {
                foreach (var frequency in values.Keys)
                {
                    if (curve.CurvePoints != null && curve.AssignedFrequencies != null &&
                        curve.AssignedFrequencies.Contains(frequency))
                    {
                        // Adds the offset only where the curve already has that frequency.
                        // Frequencies not in the extended set are left unchanged.
                        curve.CurvePoints.FirstOrDefault(cp => cp.Frequency == frequency).Intensity += values[frequency];
                    }
                }
            }

            // Goes through the setter, which stores a further clone.
            AidedGainCurves = _AidedGainCurves;
        }

        protected virtual DomainCurve CreateNaturalEarOffset()
        {
            DomainCurve result = new DomainCurve(CurveType.RecdEarOffset);

            var offsetValues = NaturalEarOffsetValues;
            int nCount = 0;
            // TargetFrequencies and the offset values are matched by index. Offset values must
            // have at least as many entries as there are target frequencies.
            foreach (var freq in TargetFrequencies)
            {
                DomainPoint pt = new DomainPoint(freq, offsetValues[nCount++]);
                result.CurvePoints.Add(pt);
            }

            return result;
        }

        #endregion
    }
}
