/*
 * Computes DSL v5 hearing-aid fitting targets by loading audiogram thresholds, client settings and
 * measured RECD/REUG values into a FuseDsl5Wrapper, then copying the curves it returns into the
 * base FittingRule's collections. Process runs the whole pipeline: it loads thresholds and
 * settings, rebuilds one empty curve per input level, fills ear, speech and coupler targets,
 * post-processes them, and then derives the MPO, the 2cc coupler MPO offsets and the output-target
 * offsets. SetCouplerType and SetStimulusType rerun only the wrapper inputs and the offset stages,
 * reusing the targets and MPO from the last Process. Every path sets the wrapper's inputs and
 * calls its ApplySettings before asking it for curves.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Support;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse.FittingRules
{
    /// <summary>
    /// Fitting rule whose target curves all come from a single FuseDsl5Wrapper instance.
    /// </summary>
    public class DSLv5 : FittingRule
    {
        /// <summary>
        /// Stays Adult unless the audiogram-plus-AdultChild constructor changes it; it sets the
        /// integer client type sent to the wrapper and decides whether binaural correction is
        /// enabled.
        /// </summary>
        DSLv5ClientType _ClientType = DSLv5ClientType.Adult;
        #region Constructor
        public DSLv5()
        {
            SetDSLv5Params();
        }

        public DSLv5(Audiogram audiogram)
            : base(audiogram)
        {
            SetDSLv5Params();

        }
        public DSLv5(Audiogram audiogram, AdultChild clientType)
            : base(audiogram)
        {
            // Any AdultChild value other than Adult maps to Pediatric.
            _ClientType = clientType == AdultChild.Adult ? DSLv5ClientType.Adult : DSLv5ClientType.Pediatric;
            SetDSLv5Params();
        }

        /// <summary>
        /// Field initializers run before any constructor body, so the wrapper exists before
        /// SetDSLv5Params runs; the same instance keeps its inputs between Process, SetCouplerType
        /// and SetStimulusType calls.
        /// </summary>
        FuseDsl5Wrapper _DSL5Wrapper = new FuseDsl5Wrapper();

        #endregion

        /// <summary>
        /// ApplySettings casts this enum to int, so the declared order gives Pediatric 0 and Adult
        /// 1; reordering the members changes the value the wrapper receives.
        /// </summary>
        public enum DSLv5ClientType
        {
            Pediatric,
            Adult
        }
        #region Private Methods
        /// <summary>
        /// Replaces _MPO only when the wrapper returns a curve with at least one frequency, rounded
        /// to integers; otherwise the MPO from an earlier run is kept.
        /// </summary>
        private void ProcessMPO()
        {
            SysCurve mpo = _DSL5Wrapper.GenerateMPO();
            if (mpo != null && mpo.AssignedFrequencies.Count > 0)
            {
                mpo.ConvertToIntegers();
                _MPO = mpo.Clone();
            }
        }

        /// <summary>
        /// Needs MPO to be current, which is why Process calls ProcessMPO first; SetCouplerType and
        /// SetStimulusType reuse the MPO from the last Process.
        /// </summary>
        private void Process2ccCouplerMPO()
        {
            _CouplerMPOOffsets = null;
            // Starts from a zero curve on the DSL frequencies, so the offsets stay zero unless the
            // coupler type is TwoCCGain and the wrapper returns a non-empty curve.
            _CouplerMPOOffsets = new SysCurve(FittingRuleConstants.DSLFrequencies, CurveTypes.MPO, InputLevels.Undefined, 0);
            SysCurve couplerMPO = _DSL5Wrapper.Generate2ccCouplerMPO();

            if (couplerMPO != null && couplerMPO.AssignedFrequencies.Count > 0)
            {
                couplerMPO.ConvertToIntegers();
                if (_CouplerType == CouplerTypes.TwoCCGain)
                {
                    _CouplerMPOOffsets.Add(couplerMPO);
                    // Leaves the coupler MPO minus the ear MPO; for example, 115 at a frequency
                    // with an MPO of 110 gives an offset of 5.
                    _CouplerMPOOffsets.Subtract(MPO);
                }
            }
        }

        /// <summary>
        /// Rebuilds the five target collections from scratch, so results from a previous Process
        /// never carry over.
        /// </summary>
        private void InitializeCurves()
        {
            // Drops Undefined and sorts the levels, so every later loop sees real input levels in
            // ascending order.
            InputLevel.Remove(InputLevels.Undefined);
            InputLevel.Sort();

            _Targets.Clear();
            _SpeechTargets.Clear();
            _CouplerTargets.Clear();
            _CorfigCorrection.Clear();
            _SatisfyTargets.Clear();
            foreach (InputLevels inputLevel in InputLevel)
            {
                // These lookups stop a level listed twice in InputLevel from getting two curves in
                // the same collection.
                if (_Targets.GetCurveByInputLevel(inputLevel) == null)
                {
                    _Targets.Add(new SysCurve(CurveTypes.Gain, inputLevel));
                }

                if (_SpeechTargets.GetCurveByInputLevel(inputLevel) == null)
                {
                    _SpeechTargets.Add(new SysCurve(CurveTypes.Gain, inputLevel));
                }

                if (_CouplerTargets.GetCurveByInputLevel(inputLevel) == null)
                {
                    _CouplerTargets.Add(new SysCurve(CurveTypes.Gain, inputLevel));
                }

                if (_CorfigCorrection.GetCurveByInputLevel(inputLevel) == null)
                {
                    _CorfigCorrection.Add(new SysCurve(CurveTypes.Gain, inputLevel));
                }

                if (_SatisfyTargets.GetCurveByInputLevel(inputLevel) == null)
                {
                    _SatisfyTargets.Add(new SysCurve(CurveTypes.Gain, inputLevel));
                }
            }

        }
        /// <summary>
        /// Copies the rule's settings and measured ear data into the wrapper, then calls the
        /// wrapper's ApplySettings last so it sees every value set above.
        /// </summary>
        private void ApplySettings()
        {
            // An age of -1 is sent as 192 months; any other value is passed through unchanged.
            _DSL5Wrapper.AgeinMonths = AgeInMonths == -1 ? 192 : AgeInMonths;
            _DSL5Wrapper.AidType = AidType;
            _DSL5Wrapper.ClientType = (int)_ClientType;
            _DSL5Wrapper.BinauralCorrection = false;
            // Binaural correction is reset to false on each call and turned on only for adult
            // clients fitted bilaterally.
            if (_ClientType == DSLv5ClientType.Adult && AidQuantity == AidQuantities.Bilateral)
            {
                _DSL5Wrapper.BinauralCorrection = true;
            }
            // When RECD is null, neither the transducer nor the measured RECD is sent, so the
            // wrapper keeps the values from any earlier call; the REUG block below behaves the
            // same way.
            if (RECD != null)
            {
                _DSL5Wrapper.RecdTransducer = RECD.Transducer;
                if (RECD.UsingMeasured && RECD.Measured != null)
                {
                    SetMeasuredCurveValues(RECD.Measured.Clone(), RemDataType.RECD);
                }
                else
                {
                    // Sending null fills the measured RECD with -999.9 at every DSL frequency,
                    // replacing any earlier measured values.
                    SetMeasuredCurveValues(null, RemDataType.RECD);
                }
            }
            if (REUG != null)
            {
                _DSL5Wrapper.ReugTransducer = REUG.Transducer;
                if (REUG.UsingMeasured && REUG.Measured != null)
                {
                    SetMeasuredCurveValues(REUG.Measured.Clone(), RemDataType.REUG);
                }
                else
                {
                    SetMeasuredCurveValues(null, RemDataType.REUG);
                }
            }
            _DSL5Wrapper.ApplySettings();
        }

        /// <summary>
        /// Converts the three pure-tone curves in place through the ref argument and returns a
        /// clone of the original curves minus the converted ones. For example, with sign 1, quiet
        /// 30, loud 20, a quiet offset of 3 and divideBy 30, the quiet value becomes 30 + (10 × 3)
        /// / 30 = 31 and the returned difference is 30 − 31 = −1. When no speech-weighted offsets
        /// are set, the curves are left as they are and the returned differences are zero.
        /// </summary>
        public override CurveCollection ConvertSpeechAndPureTone(ref CurveCollection curves, PowerBands powerBands, int sign)
        {
            if (curves == null)
            {
                return curves;
            }
            // The clone is taken before any change, so it holds the original values that the final
            // loop subtracts from.
            CurveCollection clonedCurved = curves.Clone() as CurveCollection;
            if (SpeechWeightedOffsets != null && SpeechWeightedOffsets.SpeechWeightedNoise != null && SpeechWeightedOffsets.SpeechWeightedNoise.Offsets != null)
            {
                InputLevels quiet = InputLevels.DB50;
                InputLevels moderate = InputLevels.DB65;
                InputLevels loud = InputLevels.DB80;
                // The default levels are 50, 65 and 80 dB with divisor 30; one power band at 65
                // uses 50, 70 and 90 dB with divisor 40.
                int divideBy = 30;
                if (powerBands== PowerBands.OnePowerBand_65)
                {
                    moderate = InputLevels.DB70;
                    loud = InputLevels.DB90;
                    divideBy = 40;
                }
                SysCurve quietCurve = SpeechWeightedOffsets.SpeechWeightedNoise.Offsets.GetCurveByInputLevel(quiet);
                SysCurve moderateCurve = SpeechWeightedOffsets.SpeechWeightedNoise.Offsets.GetCurveByInputLevel(moderate);
                SysCurve loudCurve = SpeechWeightedOffsets.SpeechWeightedNoise.Offsets.GetCurveByInputLevel(loud);
                // If any offset curve is missing or the collection does not hold exactly three
                // curves, the unchanged clone is returned as is, not a difference.
                if (quietCurve == null || moderateCurve == null || loudCurve == null || curves == null || curves.Count != 3)
                {
                    return clonedCurved;
                }
                else
                {
                    SysCurve sysQuiet = curves.GetCurveByInputLevel(quiet);
                    SysCurve sysMod = curves.GetCurveByInputLevel(moderate);
                    SysCurve sysloud = curves.GetCurveByInputLevel(loud);
                    if (sysQuiet != null && sysMod != null && sysloud != null)
                    {
                        foreach (double frequency in FittingRuleConstants.DSLFrequencies)
                        {
                            double pureToneForQuiet = sysQuiet.AssignedFrequencies.Contains(frequency) ? sysQuiet[frequency] : 0;
                            double pureToneForModerate = sysQuiet.AssignedFrequencies.Contains(frequency) ? sysMod[frequency] : 0;
                            double pureToneForLoud = sysQuiet.AssignedFrequencies.Contains(frequency) ? sysloud[frequency] : 0;
                            // Each level moves by the quiet-minus-loud spread, scaled by that
                            // level's offset and divided by divideBy; the sign argument sets the
                            // direction.
                            curves.GetCurveByInputLevel(quiet)[frequency] = pureToneForQuiet + sign * ((pureToneForQuiet - pureToneForLoud) * quietCurve[frequency]) / divideBy;
                            curves.GetCurveByInputLevel(moderate)[frequency] = pureToneForModerate + sign * ((pureToneForQuiet - pureToneForLoud) * moderateCurve[frequency]) / divideBy;
                            curves.GetCurveByInputLevel(loud)[frequency] = pureToneForLoud + sign * ((pureToneForQuiet - pureToneForLoud) * loudCurve[frequency]) / divideBy;
                        }
                    }

                }
            }
            // Runs over the rule's InputLevel list and needs the clone to hold a curve for every
            // level in it.
            foreach (InputLevels inputLevel in InputLevel)
            {
                clonedCurved.GetCurveByInputLevel(inputLevel).Subtract(curves.GetCurveByInputLevel(inputLevel));
            }
            return clonedCurved;
        }
        /// <summary>
        /// Clamps each available correction value to the range −10 to 130 on the extended target
        /// frequencies and sends the curve to the wrapper; frequencies the correction lacks stay at
        /// −999.9.
        /// </summary>
        private void SethnHLToeHLCorrections(SysCurve curveCorrection)
        {
            SysCurve measuredCurve = new SysCurve(FittingRuleConstants.ExtendedTargetFrequencies, CurveTypes.Undefined, InputLevels.Undefined, -999.9);
            if (curveCorrection != null && curveCorrection.AssignedFrequencies.Count() > 0)
            {
                foreach (double frequency in FittingRuleConstants.ExtendedTargetFrequencies)
                {
                    if (curveCorrection.AssignedFrequencies.Contains(frequency))
                    {
                        measuredCurve[frequency] = Math.Min(Math.Max(curveCorrection[frequency], -10), 130);
                    }
                }
            }
            _DSL5Wrapper.CorrectionnHLtoeHL = new List<double>(measuredCurve.GetIntensities());
        }

        /// <summary>
        /// Builds a curve on the DSL frequencies that starts at −999.9, clamps each measured value
        /// to the range −40 to 60 (for example, 72 becomes 60), and sends it to the wrapper as
        /// either RECD or REUG.
        /// </summary>
        private void SetMeasuredCurveValues(SysCurve curveMeasured, RemDataType dataType)
        {
            SysCurve measuredCurve = new SysCurve(FittingRuleConstants.DSLFrequencies, CurveTypes.Undefined, InputLevels.Undefined, -999.9);
            if (curveMeasured != null && curveMeasured.AssignedFrequencies.Count() > 0)
            {
                foreach (double frequency in FittingRuleConstants.DSLFrequencies)
                {
                    if (curveMeasured.AssignedFrequencies.Contains(frequency))
                    {
                        measuredCurve[frequency] = Math.Min(Math.Max(curveMeasured[frequency], -40), 60);
                    }
                    else if (frequency <= 500)
                    {
                        // A frequency at or below 500 that the measured curve lacks takes whatever
                        // that curve's indexer returns, without clamping.
                        measuredCurve[frequency] = curveMeasured[frequency];
                    }
                }
            }
            // Every data type other than RECD is stored as REUG.
            if (dataType == RemDataType.RECD)
            {
                _DSL5Wrapper.MeasuredRECD = new List<double>(measuredCurve.GetIntensities());
            }
            else
            {
                _DSL5Wrapper.MeasuredREUG = new List<double>(measuredCurve.GetIntensities());
            }
        }
        /// <summary>
        /// Called only from the constructors, so CurveConfig is read once, at construction time.
        /// </summary>
        private void SetDSLv5Params()
        {
            // Speech targets are turned off only for the one-power-band-at-65 configuration;
            // ear-simulator targets are always off.
            CanGenerateSpeechTargets = !(CurveConfig == PowerBands.OnePowerBand_65);
            CanGenerateCouplerTargets = true;
            CanGenerateEarSimulatorTargets = false;
        }

        /// <summary>
        /// Sends air-conduction, bone-conduction and discomfort thresholds to the wrapper on the
        /// DSL frequencies. Each curve starts at −999.9 and keeps that value where the source has
        /// no data, or, for bone and discomfort, where UseBoneConduction or UseUCL is off.
        /// </summary>
        private void SetAudiograms()
        {
            SysCurve airConductionCurve = new SysCurve(FittingRuleConstants.DSLFrequencies, CurveTypes.Offset, InputLevels.Undefined, -999.9);
            SysCurve boneConductionCurve = new SysCurve(FittingRuleConstants.DSLFrequencies, CurveTypes.Offset, InputLevels.Undefined, -999.9);
            SysCurve loudnessDiscomfortCurve = new SysCurve(FittingRuleConstants.DSLFrequencies, CurveTypes.Offset, InputLevels.Undefined, -999.9);
            if (Source != null)
            {
                if (Source.AirConduction.AssignedFrequencies.Count() > 0)
                {
                    foreach (double frequency in FittingRuleConstants.DSLFrequencies)
                    {
                        if (Source.AirConduction.AssignedFrequencies.Contains(frequency))
                        {
                            // Air and bone thresholds are clamped to −10..110; discomfort levels
                            // below use −10..130.
                            airConductionCurve[frequency] = Math.Min(Math.Max(Source.AirConduction[frequency], -10), 110);
                        }
                        else if(frequency <= 500 || frequency == 2000)
                        {
                            // Missing values at or below 500 Hz or at exactly 2000 Hz take the
                            // source indexer's value without clamping; other missing frequencies
                            // keep −999.9.
                            airConductionCurve[frequency] = Source.AirConduction[frequency];
                        }
                    }
                }
                SysCurve boneConductionCurveFromSource = GetBoneConductionCurve(Source);
                if (boneConductionCurveFromSource != null && boneConductionCurveFromSource.AssignedFrequencies != null && boneConductionCurveFromSource.AssignedFrequencies.Count() > 0 && UseBoneConduction)
                {
                    foreach (double frequency in FittingRuleConstants.DSLFrequencies)
                    {
                        if (boneConductionCurveFromSource.AssignedFrequencies.Contains(frequency))
                        {
                            boneConductionCurve[frequency] = Math.Min(Math.Max(boneConductionCurveFromSource[frequency], -10), 110);
                        }
                        else if (frequency <= 500 || frequency == 2000)
                        {
                            boneConductionCurve[frequency] = boneConductionCurveFromSource[frequency];
                        }
                    }
                }

                if (Source.LoudnessDiscomfort.AssignedFrequencies.Count() > 0 && UseUCL)
                {
                    foreach (double frequency in FittingRuleConstants.DSLFrequencies)
                    {
                        if (Source.LoudnessDiscomfort.AssignedFrequencies.Contains(frequency))
                        {
                            loudnessDiscomfortCurve[frequency] = Math.Min(Math.Max(Source.LoudnessDiscomfort[frequency], -10), 130);
                        }
                        else if (frequency <= 500 || frequency == 2000)
                        {
                            loudnessDiscomfortCurve[frequency] = Source.LoudnessDiscomfort[frequency];
                        }
                    }
                }
            }
            // The lists are sent even when Source is null, in which case every value is −999.9.
            _DSL5Wrapper.AirConduction = new List<double>(airConductionCurve.GetIntensities());
            _DSL5Wrapper.BoneConduction = new List<double>(boneConductionCurve.GetIntensities());
            _DSL5Wrapper.LoudnessDiscomfort = new List<double>(loudnessDiscomfortCurve.GetIntensities());
            _DSL5Wrapper.AudiometricTransducer = AudiogramTransducer;
            _DSL5Wrapper.MeasuredIn = MeasuredIn;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Refreshes the wrapper inputs and recomputes only the coupler MPO offsets and
        /// output-target offsets; the targets themselves are not regenerated.
        /// </summary>
        public override void SetCouplerType(CouplerTypes couplerType, bool forceRefresh = false)
        {
            // The change is recorded before the field is overwritten; the update event fires when
            // the type changed or forceRefresh is set, even though the offsets are recomputed in
            // every case.
            bool isChanged = couplerType != _CouplerType;
            _CouplerType = couplerType;
            SetAudiograms();
            ApplySettings();
            Process2ccCouplerMPO();
            GenerateOutputTargetOffsets();
            if (isChanged || forceRefresh)
            {
                OnDisplayTargetUpdated();
            }
        }
        /// <summary>
        /// Follows the same steps as SetCouplerType, but raises the update event only when the
        /// stimulus type actually changed.
        /// </summary>
        public override void SetStimulusType(StimulusTypes type)
        {

            bool isChanged = type != _StimulsType;
            _StimulsType = type;
            SetAudiograms();
            ApplySettings();
            Process2ccCouplerMPO();
            GenerateOutputTargetOffsets();
            if (isChanged)
            {
                OnDisplayTargetUpdated();
            }
        }
        /// <summary>
        /// Builds one offset curve per ear target level, in _Targets order. A level is left out
        /// when the wrapper returns null, or, for TwoCCGain, when no coupler target exists at that
        /// level, so the result can hold fewer curves than _Targets.
        /// </summary>
        private void GenerateOutputTargetOffsets()
        {
            _RearOrOSPLTargetsOffsets.Clear();
            foreach (SysCurve curve in _Targets)
            {
                short inputLevel = curve.GetInputLevel();
                // With a 2cc gain coupler the offset is measured against the coupler target;
                // otherwise it is measured against the ear target curve.
                if (_CouplerType == CouplerTypes.TwoCCGain)
                {
                    SysCurve couplerCurve = _CouplerTargets.GetCurveByInputLevel(curve.SoundInputLevel);
                    SysCurve rearCurve = _DSL5Wrapper.Generate2ccOutputTargetsinDBSPL(inputLevel, StimulusTypeToVerificationSignal(_StimulsType));
                    if (rearCurve != null && couplerCurve != null)
                    {
                        rearCurve.ConvertToIntegers();
                        rearCurve.SoundInputLevel = curve.SoundInputLevel;
                        // Rounded 2cc output in dB SPL minus the coupler target at the same level;
                        // for example, an output of 95 against a coupler target of 30 gives 65.
                        rearCurve.Subtract(couplerCurve);
                        rearCurve.Type = curve.Type;
                        _RearOrOSPLTargetsOffsets.Add(rearCurve);
                    }
                }
                else
                {
                    // The verification signal follows the current stimulus type, unlike the target
                    // generators, which use fixed signals.
                    SysCurve outputCurve = _DSL5Wrapper.GenerateOutputTargetsinDBSPL(inputLevel, StimulusTypeToVerificationSignal(_StimulsType));
                    if (outputCurve != null)
                    {
                        outputCurve.ConvertToIntegers();
                        outputCurve.Subtract(curve);
                        outputCurve.SoundInputLevel = curve.SoundInputLevel;
                        outputCurve.Type = curve.Type;
                        _RearOrOSPLTargetsOffsets.Add(outputCurve);
                    }

                }
            }

        }

        /// <summary>
        /// Any stimulus type other than PureTone or Speech falls back to PURETONE.
        /// </summary>
        private FuseDsl5Wrapper.VerificationSignal StimulusTypeToVerificationSignal(StimulusTypes stimulusType)
        {
            FuseDsl5Wrapper.VerificationSignal verificationSignal = FuseDsl5Wrapper.VerificationSignal.PURETONE;
            if (stimulusType == StimulusTypes.PureTone)
            {
                verificationSignal = FuseDsl5Wrapper.VerificationSignal.PURETONE;
            }
            else if (stimulusType == StimulusTypes.Speech)
            {
                verificationSignal = FuseDsl5Wrapper.VerificationSignal.SPEECH_NOISE;
            }
            return verificationSignal;
        }
        /// <summary>
        /// Fills each coupler target level with the wrapper's pure-tone coupler curve. Unlike
        /// GenerateTargets, the values are copied without rounding to integers, and a level for
        /// which the wrapper returns null keeps the empty curve from InitializeCurves.
        /// </summary>
        private void GenerateCouplerTargets()
        {
            for (int index = 0; index < _CouplerTargets.Count; index++)
            {
                InputLevels inputLevel = _CouplerTargets[index].SoundInputLevel;
                SysCurve curve = _DSL5Wrapper.GenerateCouplerTargetCurves((short)inputLevel, FuseDsl5Wrapper.VerificationSignal.PURETONE);
                if (curve != null)
                {
                    SysCurve couplertargetCurve = _CouplerTargets.GetCurveByInputLevel(inputLevel);
                    // Clearing the points before copying means the curve holds exactly the
                    // wrapper's frequencies, with nothing left from earlier runs.
                    couplertargetCurve.Pairs.Clear();
                    foreach (double frequency in curve.Pairs.Keys)
                    {
                        couplertargetCurve.Pairs.Add(frequency, new SysCurvePoint(frequency, curve[frequency]));
                    }
                }
            }
            // Custom offsets are applied before the collection is published to the CouplerTargets
            // property.
            ApplyCustomOffsets(_CouplerTargets);
            CouplerTargets = _CouplerTargets;
        }
        /// <summary>
        /// Builds the speech targets with the speech-noise signal, without rounding; this runs
        /// whether or not CanGenerateSpeechTargets is set.
        /// </summary>
        private void GenerateSpeechTargets()
        {
            for (int index = 0; index < _SpeechTargets.Count; index++)
            {
                InputLevels inputLevel = _SpeechTargets[index].SoundInputLevel;

                SysCurve curve = _DSL5Wrapper.GenerateTargetCurves((short)inputLevel, FuseDsl5Wrapper.VerificationSignal.SPEECH_NOISE);
                if (curve != null)
                {
                    SysCurve targetCurve = _SpeechTargets.GetCurveByInputLevel(inputLevel);
                    targetCurve.Pairs.Clear();
                    foreach (double frequency in curve.Pairs.Keys)
                    {
                        targetCurve.Pairs.Add(frequency, new SysCurvePoint(frequency, curve[frequency]));
                    }
                }
            }
            ApplyCustomOffsets(_SpeechTargets);
            SpeechTargets = _SpeechTargets;
        }
        /// <summary>
        /// Builds the ear targets with the pure-tone signal, rounded to integers before copying;
        /// they are not published here, because PostProcess assigns Targets after its adjustments.
        /// </summary>
        private void GenerateTargets()
        {
            for (int index = 0; index < _Targets.Count; index++)
            {
                InputLevels inputLevel = _Targets[index].SoundInputLevel;
                SysCurve curve = _DSL5Wrapper.GenerateTargetCurves((short)inputLevel, FuseDsl5Wrapper.VerificationSignal.PURETONE);
                if (curve != null)
                {
                    curve.ConvertToIntegers();
                    SysCurve targetCurve = _Targets.GetCurveByInputLevel(inputLevel);
                    targetCurve.Pairs.Clear();
                    foreach (double frequency in curve.Pairs.Keys)
                    {
                        targetCurve.Pairs.Add(frequency, new SysCurvePoint(frequency, curve[frequency]));
                    }
                }
            }
            ApplyCustomOffsets(_Targets);
        }

        /// <summary>
        /// The order matters: thresholds and settings must reach the wrapper before any curve is
        /// generated, the collections must exist before they are filled, and MPO must come before
        /// the 2cc MPO offsets, which subtract it.
        /// </summary>
        public override void Process()
        {
            InitializeCommonParams();
            SetAudiograms();
            ApplySettings();
            InitializeCurves();
            GenerateTargets();
            GenerateSpeechTargets();
            GenerateCouplerTargets();
            PostProcess();
            ProcessMPO();
            Process2ccCouplerMPO();
            GenerateOutputTargetOffsets();
        }
        /// <summary>
        /// Publishes the target collections after deriving SatisfyTargets and running the base
        /// adjustments on them.
        /// </summary>
        protected override void PostProcess()
        {
            InputLevel.Sort();
            // SatisfyTargets is cloned before ApplyTargetPercentage and the steps after it, so it
            // holds the target values as they stood before those adjustments.
            _SatisfyTargets = _Targets.Clone() as CurveCollection;
            SatisfyTargets = _SatisfyTargets;
            foreach (SysCurve targetCurve in _Targets)
            {
                Logger.LogDebugData("FittingRule PostProcess(" + GetType().Name + ") :" + targetCurve, false);
            }
            // Speech and coupler targets are reassigned after these steps, so their properties
            // reflect any changes these methods make.
            ApplyTargetPercentage();
            InitializeTargetTo2CCCouplerDifferences();
            GenerateLinearsTargets();
            SpeechTargets = _SpeechTargets;
            CouplerTargets = _CouplerTargets;
            Targets = _Targets;
        }



        #endregion
    }
}
