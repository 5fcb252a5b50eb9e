/*
 * Computes hearing-aid fitting targets by loading audiogram, client and device settings into one
 * NAL_NL2Wrapper bound to NAL-NL2.dll, then copying the gain and MPO curves it returns into the
 * base class's target collections. Process fixes the order: common parameters, date of birth,
 * wrapper settings, audiograms, each target family, MPO, 2cc MPO offsets, then PostProcess. The
 * wrapper is shared mutable state. Each target step sets TargetType, Selection and BandWidth,
 * calls ApplySettingstoWrapper, then loops over input levels calling GainAt. Order matters because
 * later steps read wrapper values and flags set by earlier ones.
 */
namespace CyveZo.XPlatform.FittingRules.ThirdParty
{
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Curves;
    using CyveZo.XPlatform.FittingRules.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    public class NAL_NL2 : ThirdPartyFittingRule
    {
        /// <summary>
        /// Created once in the constructor and reused by every step, so each step's TargetType,
        /// Selection, BandWidth and InputLevel stay in place until the next step overwrites them.
        /// </summary>
        private NAL_NL2Wrapper _NL2wrapper;

        /// <summary>
        /// Default tubing sent to the wrapper. SetTubingStyle replaces it only for CROS aids or
        /// closed tubes.
        /// </summary>
        private readonly NAL_Tubing _Tubing = NAL_Tubing.Deep;
        private readonly Vents _Vent;

        /// <summary>
        /// Fixed values copied into the wrapper by ApplySettings on every Process run.
        /// </summary>
        private readonly int _WideBandCompressionThreshold = 52;
        /// <summary>
        /// Stored in the same yyyyMMdd integer form that SetupClientsDateofBirth builds. It is used
        /// only when AgeInMonths is zero or negative.
        /// </summary>
        private readonly int _DefaultDateOfBirth = 19700101;
        /// <summary>
        /// Default for the AgeInMonths property, assigned in InitializeNL2Params. Callers may
        /// change the property before Process.
        /// </summary>
        private readonly int _AgeInMonths = 200;
        private readonly int _Channels = 18;
        /// <summary>
        /// Applied in ApplySettings, but each target step then sets BandWidth itself: 1 for
        /// pure-tone and ear-simulator targets, 0 for speech targets.
        /// </summary>
        private readonly int _BandWidth = 1;
        /// <summary>
        /// Full path to NAL-NL2.dll, built by SetDllPath and passed to GetVersion at the start of
        /// ApplySettings.
        /// </summary>
        public string DllPath { get; private set; }

        /// <summary>
        /// Uses no audiograms, an adult client, the extended frequency set and an empty path, so
        /// the DLL is looked for in the application base directory.
        /// </summary>
        public NAL_NL2() : this(null, null, AdultChild.Adult, FrequencySet.Extended, "")
        {

        }

        /// <summary>
        /// The wrapper is created before anything else so later setup can use it. An empty or
        /// whitespace path falls back to the application base directory before SetDllPath appends
        /// the DLL file name.
        /// </summary>
        public NAL_NL2(Audiogram audiogram = null, Audiogram otherSideAudiogram = null, AdultChild clientType = AdultChild.Adult, FrequencySet frequencySet = FrequencySet.Extended, string path = "") : base(audiogram, otherSideAudiogram, frequencySet)
        {
            _NL2wrapper = new NAL_NL2Wrapper();

            ClientType = clientType;
            InitializeNL2Params();

            if (string.IsNullOrWhiteSpace(path))
            {
                path = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).FullName;
            }

            SetDllPath(path);
        }

        /// <summary>
        /// Only sets defaults (capability flags, age, 18 channels, bilateral aids). The wrapper is
        /// not touched until ApplySettings runs during Process.
        /// </summary>
        private void InitializeNL2Params()
        {
            _CanGenerateSpeechTargets = true;
            _CanGenerateCouplerTargets = true;
            _CanGenerateEarSimulatorTargets = true;
            UseFirstFitOffsets = false;
            AgeInMonths = _AgeInMonths;
            Channels = _Channels;
            AidQuantity = AidQuantities.Bilateral;
        }

        /// <summary>
        /// Resets every RECD, REDD and REUG type flag to 0 and RefCoupler to 1, then turns on
        /// measured data where it exists. The flags left here decide, in ApplySettingstoWrapper,
        /// whether the wrapper's individual values are fetched or the measured ones are kept.
        /// </summary>
        private void ApplyPediatricRelatedParams()
        {
            _NL2wrapper.RECDtType = 0;
            _NL2wrapper.RECDhType = 0;
            _NL2wrapper.REDDType = 0;
            _NL2wrapper.REUGType = 0;
            _NL2wrapper.RECDmeasType = 0;
            _NL2wrapper.EarPiece = 0;
            _NL2wrapper.RefCoupler = 1;
            if (RECD != null)
            {
                // OE standard transducers select RefCoupler 0 and PES transducers select 1.
                // EarPiece becomes 1 only for the Adjusted variant of either pair. Any other
                // transducer keeps RefCoupler 1 and EarPiece 0.
                switch (RECD.Transducer)
                {
                    case Acoustic_Transform_Procedures.Measured_WithOEStandardTransducerDescription:
                    case Acoustic_Transform_Procedures.Adjusted_WithOEStandardTransducerDescription:
                        _NL2wrapper.RefCoupler = 0;
                        _NL2wrapper.EarPiece = (RECD.Transducer == Acoustic_Transform_Procedures.Adjusted_WithOEStandardTransducerDescription) ? 1 : 0;
                        break;
                    case Acoustic_Transform_Procedures.Measured_WithPESMindhearTransducerDescription:
                    case Acoustic_Transform_Procedures.Adjusted_WithPESMindhearTransducerDescription:
                        _NL2wrapper.RefCoupler = 1;
                        _NL2wrapper.EarPiece = (RECD.Transducer == Acoustic_Transform_Procedures.Adjusted_WithPESMindhearTransducerDescription) ? 1 : 0;
                        break;
                }

                // Measured RECD counts only when it is in use, non-null and has at least one
                // assigned frequency. The three flags set to 1 make ApplySettingstoWrapper skip
                // GetRECDtindiv9 and GetRECDhindiv9.
                if (RECD.UsingMeasured && RECD.Measured != null && RECD.Measured.AssignedFrequencies.Count > 0)
                {
                    _NL2wrapper.RECDtType = 1;
                    _NL2wrapper.RECDmeasType = 1;
                    _NL2wrapper.RECDhType = 1;
                    SetMeasuredCurveValues(RECD.Measured, RemDataType.RECD);
                }
            }

            // Uses the same test as RECD. REUGType 1 makes ApplySettingstoWrapper skip
            // GetREURindiv9, so the measured REUG sent here is what SetREURindiv9 pushes.
            if ((REUG != null) && REUG.UsingMeasured && (REUG.Measured != null) && REUG.Measured.AssignedFrequencies.Count > 0)
            {
                _NL2wrapper.REUGType = 1;
                SetMeasuredCurveValues(REUG.Measured, RemDataType.REUG);
            }
        }

        /// <summary>
        /// GetVersion with DllPath comes first, ahead of every setter. ApplyPediatricRelatedParams
        /// must run before any ApplySettingstoWrapper call, because the type flags it sets are read
        /// there.
        /// </summary>
        private void ApplySettings()
        {
            _NL2wrapper.GetVersion(DllPath);
            ApplyPediatricRelatedParams();
            _NL2wrapper.FittingDepth = (int)Depth;
            SetTubingStyle();
            _NL2wrapper.Vent = (int)_Vent;
            _NL2wrapper.Direction = (int)Orientation;
            _NL2wrapper.AidQuantity = (int)AidQuantity;
            _NL2wrapper.Limiting = (int)Limiting;
            _NL2wrapper.Channels = Channels;
            _NL2wrapper.BandWidth = _BandWidth;
            _NL2wrapper.WideBandCompressionThreshold = _WideBandCompressionThreshold;
            _NL2wrapper.Selection = (int)GainType;
            _NL2wrapper.Mic = (int)MicPosition;
            SetHearingAidStyle();
            _NL2wrapper.AdultChild = (int)ClientType;
            _NL2wrapper.TonalLanguage = (int)LanguageOption;
            InitializeCurves();
        }

        /// <summary>
        /// CROS takes precedence over a closed tube. Any other aid keeps the Deep default.
        /// </summary>
        private void SetTubingStyle()
        {
            NAL_Tubing nal_Tubing = _Tubing;
            if (AidType == AidTypes.CROS)
            {
                nal_Tubing = NAL_Tubing.CROS;
            }
            else if (TubeType == TubeType.Closed)
            {
                nal_Tubing = NAL_Tubing.Closed;
            }

            _NL2wrapper.Tubing = (int)nal_Tubing;
        }

        /// <summary>
        /// The wrapper's AidType receives Receiver_in_the_Ear for a CROS aid. The CROS choice
        /// itself reaches the wrapper only through Tubing in SetTubingStyle.
        /// </summary>
        private void SetHearingAidStyle()
        {
            var aidType = AidType;
            if (AidType == AidTypes.CROS)
            {
                aidType = AidTypes.Receiver_in_the_Ear;
            }

            _NL2wrapper.AidType = (int)aidType;
        }

        /// <summary>
        /// Returns null for any curve type other than air or bone conduction. Otherwise it returns
        /// a curve on the NAL input frequencies, prefilled with NALDefaultIntensity, which stays
        /// fully default when the chosen audiogram is null, or when bone conduction is requested
        /// while UseBoneConduction is false. Assigned frequencies are clamped to the range
        /// NALRelMinImpl to NALRelMaxImpl. Unassigned frequencies at or below 500 or equal to 2000
        /// take the source curve's indexer value unclamped. Other unassigned frequencies keep the
        /// default.
        /// </summary>
        private AudiogramCurve GetAudiogramCurve(AudiogramCurveType curveType, bool bUseOther)
        {
            AudiogramCurve audiogramCurve = null;
            if (curveType == AudiogramCurveType.AirConduction || curveType == AudiogramCurveType.BoneConduction)
            {
                audiogramCurve = new AudiogramCurve(curveType, FittingRuleNALConstants.NALInputFrequencies, FittingRuleNALConstants.NALDefaultIntensity);
                var audiogram = bUseOther ? OtherSideSource : Source;
                if (audiogram != null)
                {
                    var curve = curveType == AudiogramCurveType.AirConduction ? audiogram.AirConduction : GetBoneConductionCurve(audiogram);
                    if (curveType == AudiogramCurveType.BoneConduction && UseBoneConduction || curveType == AudiogramCurveType.AirConduction)
                    {
                        if (curve != null && curve.AssignedFrequencies.Count > 0)
                        {
                            foreach (var frequency in FittingRuleNALConstants.NALInputFrequencies)
                            {
                                if (curve.AssignedFrequencies.Contains(frequency))
                                {
                                    // A threshold above NALRelMaxImpl is stored as NALRelMaxImpl,
                                    // and one below NALRelMinImpl as NALRelMinImpl. Values inside
                                    // the range pass through unchanged.
                                    audiogramCurve[frequency] = Math.Min(Math.Max(curve[frequency], FittingRuleNALConstants.NALRelMinImpl), FittingRuleNALConstants.NALRelMaxImpl);
                                }
                                else
                                {
                                    if (frequency <= 500 || frequency == 2000)
                                    {
                                        audiogramCurve[frequency] = curve[frequency];
                                    }
                                }
                            }
                        }
                    }

                }
            }

            return audiogramCurve;

        }

        /// <summary>
        /// Also returns true for a null or empty curve. This lets InititalizeAudiograms ignore a
        /// bone curve that carries no real thresholds.
        /// </summary>
        private bool IsCurveContainsAllIntensityasNALUndefined(AudiogramCurve curve)
        {
            bool isIntensityAllNALUndefined = true;
            if (curve != null && curve.AssignedFrequencies.Count > 0)
            {
                foreach (short frequency in curve.AssignedFrequencies)
                {
                    if (curve[frequency] != FittingRuleNALConstants.NALDefaultIntensity)
                    {
                        isIntensityAllNALUndefined = false;
                        break;
                    }
                }
            }

            return isIntensityAllNALUndefined;
        }
        /// <summary>
        /// Must run after ApplySettings, because the conversion reads REDD and REUG values from the
        /// configured wrapper. The converted air curve is first sent as both air and bone
        /// conduction. Bone conduction is then replaced only when the bone curve has at least one
        /// non-default value. The other side's air curve is sent without conversion.
        /// </summary>
        private void InititalizeAudiograms()
        {
            var acCurve = GetAudiogramCurve(AudiogramCurveType.AirConduction, false);
            var boneCurve = GetAudiogramCurve(AudiogramCurveType.BoneConduction, false);
            var otherCurve = GetAudiogramCurve(AudiogramCurveType.AirConduction, true);

            if (acCurve != null)
            {
                var acCurveTot = ConvertToAdultEquivalentHL(acCurve);
                _NL2wrapper.AirConduction = acCurveTot.GetIntensities().ToList();
                _NL2wrapper.BoneConduction = acCurveTot.GetIntensities().ToList();
            }

            if (boneCurve != null && !IsCurveContainsAllIntensityasNALUndefined(boneCurve))
            {
                _NL2wrapper.BoneConduction = boneCurve.GetIntensities().ToList();
            }

            if (otherCurve != null)
            {
                _NL2wrapper.AirConductionOther = otherCurve.GetIntensities().ToList();
            }
        }

        /// <summary>
        /// Works on a clone, so the caller's curve is left untouched. ApplySettingstoWrapper runs
        /// first so the individual and average values read below are current. TDH50P in HL, and any
        /// combination not matched below, is returned unchanged. Insert phones in HL get REDD
        /// corrections, listed bone or RadioEar transducers in HL get REUG corrections, and TDH39P
        /// or TDH49P in EquivalentSPL get the Option8 offsets.
        /// </summary>
        private AudiogramCurve ConvertToAdultEquivalentHL(AudiogramCurve air)
        {
            ApplySettingstoWrapper();
            var usa = air.Clone() as AudiogramCurve;
            if (AudiogramTransducer != Transducer.TDH50P ||
                MeasuredIn != AudiometricMeasurement.HL)
            {
                if ((AudiogramTransducer == Transducer.Insert_Phone_ER2 ||
                    AudiogramTransducer == Transducer.Insert_Phone_EarBuds) &&
                    MeasuredIn == AudiometricMeasurement.HL)
                {
                    var REDD = GetREDDindiv();
                    var originalClientType = ClientType;
                    // AdultChild is switched to Adult only long enough to read the adult average
                    // REDD, then restored, so the client type in force afterwards is unchanged.
                    _NL2wrapper.AdultChild = (int)AdultChild.Adult;
                    var REDDadult_avg = _NL2wrapper.REDDadult_avg;
                    _NL2wrapper.AdultChild = (int)originalClientType;
                    for (int i = 0; i < usa.CurvePoints.Count; i++)
                    {
                        var pt = usa.CurvePoints[i];
                        // Corrections are matched by index, so the REDD lists must follow the
                        // order of the curve points. Default-intensity points are skipped. For
                        // example, 40 with REDD 12 and an adult average of 10 becomes 42.
                        if (pt != null && pt.Intensity != FittingRuleNALConstants.NALDefaultIntensity) pt.Intensity = pt.Intensity + REDD[i] - REDDadult_avg[i];
                    }
                }
                else
                {
                    if (
                        (AudiogramTransducer == Transducer.RadioEar_DD450 ||
                        AudiogramTransducer == Transducer.RadioEar_B71 ||
                        AudiogramTransducer == Transducer.Bone_Vibrator) &&
                        MeasuredIn == AudiometricMeasurement.HL)
                    {
                        if (MeasuredIn == AudiometricMeasurement.HL)
                        {
                            var REUG = _NL2wrapper.REUGindiv;
                            var REUGadult_avg = _NL2wrapper.REUGadult_avg;
                            for (int i = 0; i < usa.CurvePoints.Count; i++)
                            {
                                var pt = usa.CurvePoints[i];
                                // Applies the same index-aligned correction using the individual
                                // REUG minus the adult average REUG. Default-intensity points
                                // again keep their value.
                                if (pt != null && pt.Intensity != FittingRuleNALConstants.NALDefaultIntensity) pt.Intensity = pt.Intensity + REUG[i] - REUGadult_avg[i];
                            }
                        }
                    }
                    else
                    {
                        if ((!(AudiogramTransducer == Transducer.Insert_Phone_ER2 ||
                            AudiogramTransducer == Transducer.Insert_Phone_EarBuds)
                            || MeasuredIn != AudiometricMeasurement.HL))
                        {
                            if (((AudiogramTransducer == Transducer.TDH39P && MeasuredIn == AudiometricMeasurement.EquivalentSPL) ||
                              (AudiogramTransducer == Transducer.TDH49P && MeasuredIn == AudiometricMeasurement.EquivalentSPL)))
                            {
                                // Listed frequencies receive their offset from the table entry at
                                // the same index. Every other point, and any point at default
                                // intensity, becomes NaN before Prepare is called on the curve.
                                foreach (var pt in usa.CurvePoints)
                                {
                                    var freq = pt.Frequency;
                                    if (FittingRuleNALConstants.NAL2_Option8_Frequencies.Contains(freq) && pt.Intensity != FittingRuleNALConstants.NALDefaultIntensity)
                                    {
                                        var index = Array.IndexOf(FittingRuleNALConstants.NAL2_Option8_Frequencies, freq);
                                        var offset = FittingRuleNALConstants.NAL2_Option8_Offsets[index];
                                        pt.Intensity += offset;
                                    }
                                    else
                                    {
                                        pt.Intensity = double.NaN;
                                    }
                                }
                                usa.Prepare();
                            }
                        }
                    }
                }
            }

            return usa;
        }

        /// <summary>
        /// Computes REDD element-wise as the adult average REDD plus the individual RECDt minus the
        /// adult average RECD. For example, 5 + 8 − 6 gives 7. Both averages are read while
        /// AdultChild is forced to Adult. The individual RECDt is read after the client type is
        /// restored.
        /// </summary>
        private List<double> GetREDDindiv()
        {
            List<double> REDD = new List<double>();
            var originalClientType = ClientType;
            _NL2wrapper.AdultChild = (int)AdultChild.Adult;
            var REDDadult_avg = _NL2wrapper.REDDadult_avg;
            var RECDadult_avg = _NL2wrapper.RECDadult_avg;
            _NL2wrapper.AdultChild = (int)originalClientType;
            var RECDt_indiv = _NL2wrapper.RECDt_indiv;
            REDD = REDDadult_avg.Add(RECDt_indiv);
            REDD = REDD.Subtract(RECDadult_avg);
            return REDD;
        }

        /// <summary>
        /// The default date stays in place unless AgeInMonths is positive. In that case the date
        /// that many months before the current date is formatted as an eight-digit year-month-day
        /// string and parsed with the invariant culture. For example, 24 months gives the date two
        /// years before today.
        /// </summary>
        private void SetupClientsDateofBirth()
        {
            _NL2wrapper.DateOfBirth = _DefaultDateOfBirth;
            if (AgeInMonths > 0)
            {
                var dt = DateTime.Now.AddMonths(-AgeInMonths);
                string dob = dt.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(dob))
                {
                    _NL2wrapper.DateOfBirth = int.Parse(dob,CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// The offsets start at 0 on every gain frequency. They are filled only for a 2cc coupler,
        /// as the NAL_SecondMPO curve rounded to integers minus the MPO from ProcessMPO, so this
        /// must run after ProcessMPO. For other coupler types, or when the wrapper returns no
        /// curve, the offsets stay at zero.
        /// </summary>
        private void Process2ccCouplerMPO()
        {
            _CouplerMPOOffsets = null;
            _CouplerMPOOffsets = new DomainCurve(CurveType.MPO, GainFrequencies, InputLevel.MPO, 0);
            var MPO = _NL2wrapper.GenerateMPO(MPO_Type.NAL_SecondMPO);
            if (MPO != null && MPO.AssignedFrequencies.Count > 0)
            {
                MPO.ConvertToIntegers();
                if (_CouplerType == CouplerTypes._2CC)
                {
                    _CouplerMPOOffsets.Add(MPO);
                    _CouplerMPOOffsets.Subtract(this.MPO);
                }
            }
        }

        /// <summary>
        /// The wrapper is configured before the audiograms are sent, and the audiograms are sent
        /// before any gains are read. PostProcess comes last because it uses the filled target
        /// collections and publishes them.
        /// </summary>
        public override void Process()
        {
            InitializeCommonParams();
            SetupClientsDateofBirth();
            ApplySettings();
            InititalizeAudiograms();
            ProcessRealEarInsertion();
            ProcessTwoCCCouplerTargets();
            ProcessOESCouplerTargets();
            ProcessRealEarInsertionGainForSpeechTargets();
            ProcessMPO();
            Process2ccCouplerMPO();
            PostProcess();
        }

        /// <summary>
        /// The MPO offsets and REAR offsets are always recomputed from the wrapper's current state.
        /// The display event fires only when the coupler type actually changed or a refresh is
        /// forced.
        /// </summary>
        public override void SetCouplerType(CouplerTypes couplerType, bool forceRefresh = false)
        {
            var isChanged = couplerType != _CouplerType;
            _CouplerType = couplerType;

            Process2ccCouplerMPO();
            InitializeRearTargetsOffsets(_CouplerType);
            if (isChanged || forceRefresh)
            {
                OnDisplayTargetUpdated();
            }
        }

        /// <summary>
        /// Reads ear-simulator gains with the experience-change selection. For each target input
        /// level, InputLevel is set first and GainAt then returns the gain for the current
        /// configuration.
        /// </summary>
        private void ProcessOESCouplerTargets()
        {
            _NL2wrapper.BandWidth = 1;
            _NL2wrapper.TargetType = (int)FittingRuleEarSide.Ear_Simulator;
            _NL2wrapper.Selection = (int)Gains.ES_Gain_after_Experience_Change;
            ApplySettingstoWrapper();


            for (int i = 0; i < _EarSimulatorTargets.Count; i++)
            {
                var inputLevel = _EarSimulatorTargets[i].SoundInputLevel;
                _NL2wrapper.InputLevel = this.GetInputLevelDecibels(inputLevel);
                // A null result, or one that is not a DomainCurve, leaves that input level's
                // target curve as it was.
                var curveNalNl2 = _NL2wrapper.GainAt() as DomainCurve;
                if (curveNalNl2 != null)
                {
                    var targetCurve = _EarSimulatorTargets.GetCurveByInputLevel(inputLevel) as DomainCurve;
                    CopyTargetCurveValuesFromNALGeneratedTargets(curveNalNl2, ref targetCurve);
                }
            }
        }

        /// <summary>
        /// Copies the standard MPO onto TargetFrequencies into a NaN-filled curve and stores a
        /// clone. When the wrapper returns null, the previous _MPO is kept.
        /// </summary>
        private void ProcessMPO()
        {
            var MPO = _NL2wrapper.GenerateMPO(MPO_Type.Standard);
            if (MPO != null)
            {
                var mpo = new DomainCurve(CurveType.MPO, TargetFrequencies, InputLevel.MPO, double.NaN);
                foreach (var frequency in TargetFrequencies)
                {
                    mpo[frequency] = MPO[frequency];
                }
                _MPO = mpo.Clone() as DomainCurve;
            }
        }

        /// <summary>
        /// Uses the same loop as the ear-simulator step, but with the coupler target type,
        /// pure-tone selection and BandWidth 1, filling the 2cc pure-tone targets.
        /// </summary>
        private void ProcessTwoCCCouplerTargets()
        {
            _NL2wrapper.TargetType = (int)FittingRuleEarSide.Coupler;
            _NL2wrapper.Selection = (int)Gains.PureTone_Target;
            _NL2wrapper.BandWidth = 1;
            ApplySettingstoWrapper();
            for (int i = 0; i < _Coupler2ccPureToneTargets.Count; i++)
            {
                var inputLevel = _Coupler2ccPureToneTargets[i].SoundInputLevel;
                _NL2wrapper.InputLevel = this.GetInputLevelDecibels(inputLevel);
                var curveNalNl2 = _NL2wrapper.GainAt() as DomainCurve;
                if (curveNalNl2 != null)
                {
                    var targetCurve = _Coupler2ccPureToneTargets.GetCurveByInputLevel(inputLevel) as DomainCurve;
                    CopyTargetCurveValuesFromNALGeneratedTargets(curveNalNl2, ref targetCurve);
                }
            }
        }

        /// <summary>
        /// Matches the 2cc pure-tone step except that BandWidth is 0 and the results go into the
        /// 2cc speech targets.
        /// </summary>
        private void ProcessTwoCCCouplerSpeechTargets()
        {
            _NL2wrapper.TargetType = (int)FittingRuleEarSide.Coupler;
            _NL2wrapper.Selection = (int)Gains.PureTone_Target;
            _NL2wrapper.BandWidth = 0;
            ApplySettingstoWrapper();
            for (int i = 0; i < _Coupler2ccSpeechTargets.Count; i++)
            {
                var inputLevel = _Coupler2ccSpeechTargets[i].SoundInputLevel;
                _NL2wrapper.InputLevel = this.GetInputLevelDecibels(inputLevel);
                var curveNalNl2 = _NL2wrapper.GainAt() as DomainCurve;
                if (curveNalNl2 != null)
                {
                    var targetCurve = _Coupler2ccSpeechTargets.GetCurveByInputLevel(inputLevel) as DomainCurve;
                    CopyTargetCurveValuesFromNALGeneratedTargets(curveNalNl2, ref targetCurve);
                }
            }
        }

        /// <summary>
        /// Reads real-ear insertion gains with BandWidth 0 into the speech targets. Target is not
        /// set here, so it keeps the InputMeasurement value set by ProcessRealEarInsertion earlier
        /// in Process.
        /// </summary>
        private void ProcessRealEarInsertionGainForSpeechTargets()
        {
            _NL2wrapper.TargetType = (int)FittingRuleEarSide.Real_Ear;
            _NL2wrapper.Selection = (int)Gains.RIG_Insertion;
            _NL2wrapper.BandWidth = 0;
            ApplySettingstoWrapper();
            for (int i = 0; i < _SpeechTargets.Count; i++)
            {
                var inputLevel = _SpeechTargets[i].SoundInputLevel;
                _NL2wrapper.InputLevel = GetInputLevelDecibels(inputLevel);
                var curveNalNl2 = _NL2wrapper.GainAt() as DomainCurve;
                if (curveNalNl2 != null)
                {
                    var targetCurve = _SpeechTargets.GetCurveByInputLevel(inputLevel) as DomainCurve;
                    CopyTargetCurveValuesFromNALGeneratedTargets(curveNalNl2, ref targetCurve);
                }
            }
        }

        /// <summary>
        /// Builds a NaN-filled curve on TargetFrequencies using the same clamp-and-fill rule as
        /// GetAudiogramCurve, then calls Prepare. If no frequency ends up assigned, it falls back
        /// to a curve filled with NALDefaultIntensity. Any data type other than RECD is sent as
        /// measured REUG.
        /// </summary>
        private void SetMeasuredCurveValues(DomainCurve curveMeasured, RemDataType dataType)
        {
            if (curveMeasured == null) return;
            var curveMeasuredClone = curveMeasured.Clone() as DomainCurve;
            var curveNew = new DomainCurve(CurveType.ExpansionThresholds, TargetFrequencies, InputLevel.MPO, double.NaN);
            if (curveMeasuredClone != null && curveMeasuredClone.AssignedFrequencies.Count() > 0)
            {
                foreach (var frequency in TargetFrequencies)
                {
                    if (curveMeasuredClone.AssignedFrequencies.Contains(frequency))
                    {
                        curveNew[frequency] = Math.Min(Math.Max(curveMeasuredClone[frequency], FittingRuleNALConstants.NALRelMinImpl), FittingRuleNALConstants.NALRelMaxImpl);
                    }
                    else
                    {
                        if (frequency <= 500 || frequency == 2000)
                        {
                            curveNew[frequency] = curveMeasuredClone[frequency];
                        }
                    }
                }
                curveNew.Prepare();
            }

            if (curveNew.AssignedFrequencies.Count == 0) curveNew = new DomainCurve(CurveType.ExpansionThresholds, TargetFrequencies, InputLevel.MPO, FittingRuleNALConstants.NALDefaultIntensity);

            if (dataType == RemDataType.RECD)
            {
                _NL2wrapper.MeasuredRECD = new List<double>(curveNew.GetIntensities());
            }
            else
            {
                _NL2wrapper.MeasuredREUG = new List<double>(curveNew.GetIntensities());
            }
        }

        /// <summary>
        /// An argument of -1 means the experience level is derived from ExperienceLevel. Levels not
        /// listed in the switch leave the wrapper's previous Experience value. The crossover, BWC,
        /// REDD and individual-value calls then run in a fixed order, ending with
        /// CompressionThreshold.
        /// </summary>
        private void ApplySettingstoWrapper(int nOverideExperience = -1)
        {
            _NL2wrapper.AdultChild = (int)ClientType;
            if (nOverideExperience == -1)
            {
                switch (ExperienceLevel)
                {
                    case ExperienceLevels.None:
                    case ExperienceLevels.FirstTimeUser:
                        _NL2wrapper.Experience = (int)Experience.Inexperienced;
                        break;
                    case ExperienceLevels.ComfortUser:
                    case ExperienceLevels.ExperienceLinear:
                        _NL2wrapper.Experience = (int)Experience.Experienced;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                _NL2wrapper.Experience = nOverideExperience;
            }
            _NL2wrapper.CompSpeed = (int)CompressionSpeed;
            _NL2wrapper.Gender = (int)Gender;
            _NL2wrapper.CrossOverFrequencies();
            _NL2wrapper.SetBWC();

            _NL2wrapper.GetREDDindiv9();
            _NL2wrapper.SetREDDindiv9();
            // When a type flag is 1, the matching Get call is skipped. The measured values from
            // SetMeasuredCurveValues are then not replaced before the Set call.
            if (_NL2wrapper.RECDtType != 1) _NL2wrapper.GetRECDtindiv9();
            _NL2wrapper.SetRECDtindiv9();
            if (_NL2wrapper.RECDhType != 1) _NL2wrapper.GetRECDhindiv9();
            _NL2wrapper.SetRECDhindiv9();
            if (_NL2wrapper.REUGType != 1) _NL2wrapper.GetREURindiv9();
            _NL2wrapper.SetREURindiv9();
            _NL2wrapper.CompressionThreshold();
        }

        /// <summary>
        /// Clears the target's points and rebuilds one point for each TargetFrequencies entry from
        /// the NAL curve's indexer. Nothing happens if either curve is null.
        /// </summary>
        private void CopyTargetCurveValuesFromNALGeneratedTargets(DomainCurve curveNalNl2, ref DomainCurve targetCurve)
        {
            if (targetCurve != null && curveNalNl2 != null)
            {
                targetCurve.CurvePoints.Clear();
                foreach (var frequency in TargetFrequencies)
                {
                    var curveValue = curveNalNl2[frequency];
                    targetCurve.CurvePoints.Add(new DomainPoint(frequency, curveValue));
                }
            }
        }

        /// <summary>
        /// Reads real-ear insertion gains for the pure-tone targets with BandWidth 1. The
        /// InputMeasurement target it sets also stays in force for the speech-target step that
        /// follows in Process.
        /// </summary>
        private void ProcessRealEarInsertion()
        {
            _NL2wrapper.TargetType = (int)FittingRuleEarSide.Real_Ear;
            _NL2wrapper.Target = (int)RealEarTargets.InputMeasurement;
            _NL2wrapper.Selection = (int)Gains.RIG_Insertion;
            _NL2wrapper.BandWidth = 1;
            ApplySettingstoWrapper();
            for (int i = 0; i < _PureToneTargets.Count; i++)
            {
                var inputLevel = _PureToneTargets[i].SoundInputLevel;
                _NL2wrapper.InputLevel = GetInputLevelDecibels(inputLevel);
                var curveNalNl2 = _NL2wrapper.GainAt() as DomainCurve;
                if (curveNalNl2 != null)
                {
                    var targetCurve = _PureToneTargets.GetCurveByInputLevel(inputLevel) as DomainCurve;
                    CopyTargetCurveValuesFromNALGeneratedTargets(curveNalNl2, ref targetCurve);
                }
            }
        }

        /// <summary>
        /// Unlike the other steps, this reads gains through GetRealAidedGain with the current input
        /// level. The collection is published to AidedGainCurves even when no curve was updated.
        /// </summary>
        private void GenerateAidedGainCurves()
        {
            _NL2wrapper.TargetType = (int)FittingRuleEarSide.Real_Ear_Aided;
            _NL2wrapper.Target = (int)RealEarTargets.AidedGain;
            _NL2wrapper.Selection = (int)Gains.REAG_Aided;
            _NL2wrapper.BandWidth = 1;
            ApplySettingstoWrapper();
            // When _AidedGainCurves is null, the lifted comparison is false and the loop is
            // skipped.
            for (int i = 0; i < _AidedGainCurves?.Count; i++)
            {
                var inputLevel = _AidedGainCurves[i].SoundInputLevel;
                _NL2wrapper.InputLevel = this.GetInputLevelDecibels(inputLevel);
                var curveNalNl2 = _NL2wrapper.GetRealAidedGain(_NL2wrapper.InputLevel) as DomainCurve;
                if (curveNalNl2 != null)
                {
                    var targetCurve = _AidedGainCurves.GetCurveByInputLevel(inputLevel) as DomainCurve;
                    CopyTargetCurveValuesFromNALGeneratedTargets(curveNalNl2, ref targetCurve);
                }
            }
            AidedGainCurves = _AidedGainCurves;
        }

        /// <summary>
        /// Custom offsets are applied to the 2cc pure-tone targets before the other derived offsets
        /// and linear targets are built. Aided gain curves are generated last, reconfiguring the
        /// wrapper. The private collections are then published to the public properties.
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
            SpeechTargets = _SpeechTargets;
            Coupler2ccPureToneTargets = _Coupler2ccPureToneTargets;
            PureToneTargets = _PureToneTargets;
        }

        /// <summary>
        /// Only joins the directory and the fixed file name. The path is first used by GetVersion
        /// in ApplySettings.
        /// </summary>
        public void SetDllPath(string path)
        {
            DllPath = Path.Combine(path, "NAL-NL2.dll");
        }

        /// <summary>
        /// Speech targets are reported as supported only for adult clients, even though the speech
        /// gains themselves are computed in Process regardless of client type.
        /// </summary>
        public override bool CanFittingRuleSupportSpeechTargets => ClientType == AdultChild.Adult && _CanGenerateSpeechTargets;

        public override bool ShouldApply3rdPartyCORFIGOffset()
        {
            return CanGenerateCoupler2ccPureToneTargets;
        }
    }
}
