/*
 * Computes DSL v5 hearing-aid prescription targets. It pushes audiogram thresholds and fitting
 * settings into a FuseDsl5Wrapper, then copies the wrapper's results into the base rule's target
 * curves. Process builds a fresh wrapper and sends it the audiograms (SetAudiograms) and settings
 * (ApplySettings). It then generates pure-tone, speech, 2cc coupler, ear-simulator and aided-gain
 * curves, then MPO, coupler MPO offsets and rear target offsets, retrying once if the pure-tone
 * step flags a problem. SetCouplerType and SetStimulusType reuse the current wrapper and refresh
 * only the offsets. All of this, and the two static helper queries, run under one static lock
 * shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty
{
    public class DSLv5 : ThirdPartyFittingRule
    {
        /// <summary>
        /// Input level in dB sent to the wrapper for loud speech when CurveConfig is
        /// ExtendedBandwidth; used by GetInputLevelDecibelForSpeech and
        /// AdjustForLimitingSpeechInput.
        /// </summary>
        private const int DB84 = 84;

        /// <summary>
        /// Retry counter for Process, where 0 means no retry is running. It lets one failed
        /// GenerateTargets trigger a single nested Process call, and every path that reads it puts
        /// it back to 0.
        /// </summary>
        int _iReProcess = 0;

        /// <summary>
        /// Static, so every DSLv5 instance and both static helpers serialize on the same monitor.
        /// C# lock is re-entrant on the same thread, which is what lets ReProcess call Process
        /// while the lock is already held.
        /// </summary>
        private static readonly object _Lock = new object();

        /// <summary>
        /// Per-frequency offsets added to each 2cc pure-tone target to form the ear-simulator
        /// targets; filled in SetDSLv5Params.
        /// </summary>
        private DomainCurve EarSimulatorTargetOffsets;

        /// <summary>
        /// Replaced by a new instance on every SetDSLv5Params call, so each Process starts from a
        /// wrapper holding only what that run pushes into it.
        /// </summary>
        private FuseDsl5Wrapper _DSL5Wrapper;

        /// <summary>
        /// The constructors only build the wrapper and offsets; no target curves are generated
        /// until Process is called.
        /// </summary>
        public DSLv5()
        {
            SetDSLv5Params();
        }

        public DSLv5(Audiogram audiogram, FrequencySet frequencySet = FrequencySet.Extended)
            : base(audiogram, frequencySet)
        {
            SetDSLv5Params();
        }

        /// <summary>
        /// ClientType and CurvenHLToeHL are assigned before SetDSLv5Params runs, so the nHL-to-eHL
        /// correction reaches the new wrapper.
        /// </summary>
        public DSLv5(Audiogram audiogram, AdultChild clientType, FrequencySet frequencySet = FrequencySet.Extended, DomainCurve curvenHLToeHL = null)
            : base(audiogram, frequencySet)
        {
            ClientType = clientType;
            CurvenHLToeHL = curvenHLToeHL;
            SetDSLv5Params();
        }

        /// <summary>
        /// Re-sends audiograms and settings to the current wrapper and rebuilds only the coupler
        /// MPO offsets and rear target offsets; the stored targets are not regenerated. The display
        /// event fires when the type changed or forceRefresh is true.
        /// </summary>
        public override void SetCouplerType(CouplerTypes couplerType, bool forceRefresh = false)
        {
            lock (_Lock)
            {
                // Compared before the assignment so the event decision reflects the incoming
                // value; the recalculation below runs even when nothing changed.
                bool settingChanged = couplerType != _CouplerType;
                _CouplerType = couplerType;

                SetAudiograms();
                ApplySettings();
                ProcessCouplerMPOAndOutputTargetOffsets();

                if (settingChanged || forceRefresh)
                {
                    OnDisplayTargetUpdated();
                }
            }
        }

        /// <summary>
        /// Same sequence as SetCouplerType. The stimulus type picks the verification signal and the
        /// flat-offset case in GenerateOutputTargetOffsets. There is no force flag, so the event
        /// fires only on a real change.
        /// </summary>
        public override void SetStimulusType(StimulusTypes type)
        {
            lock (_Lock)
            {
                bool settingChanged = type != _StimulsType;
                _StimulsType = type;

                SetAudiograms();
                ApplySettings();
                ProcessCouplerMPOAndOutputTargetOffsets();

                if (settingChanged)
                {
                    OnDisplayTargetUpdated();
                }
            }
        }

        /// <summary>
        /// Shifts the soft, medium and loud curves in place, so the caller's collection changes
        /// through the ref parameter. For each input level it returns the copy taken before the
        /// shift minus the shifted curve. Null input is returned as null.
        /// </summary>
        public override CurveCollection ConvertSpeechAndPureTone(ref CurveCollection curveToConvert, PowerBands powerBands, int sign)
        {
            if (curveToConvert == null)
                return curveToConvert;

            // Snapshot of the values before adjustment; the same object is later turned into the
            // returned differences.
            CurveCollection newCurveToConvert = curveToConvert.Clone() as CurveCollection;
            if (this.SpeechWeightedOffsets != null)
            {
                // Convert based on differences between inputs
                const InputLevel soft = InputLevel.Soft;
                const InputLevel avg = InputLevel.Medium;
                const InputLevel loud = InputLevel.Loud;
                // Divisor for the soft-to-loud spread: 30 normally, 40 for ExtendedBandwidth.
                int denominator = 30;
                if (powerBands == PowerBands.ExtendedBandwidth)
                {
                    denominator = 40;
                }

                DomainCurve domainCurveSofowWeightedOffsets = this.SpeechWeightedOffsets.GetCurveByInputLevel(soft) as DomainCurve;
                DomainCurve domainCurveAvfowWeightedOffsets = this.SpeechWeightedOffsets.GetCurveByInputLevel(avg) as DomainCurve;
                DomainCurve domainCurveLofowWeightedOffsets = this.SpeechWeightedOffsets.GetCurveByInputLevel(loud) as DomainCurve;
                // All three offset levels must exist and the input must hold exactly three curves.
                // Otherwise the unadjusted copy is returned and curveToConvert is left as it was.
                if (domainCurveSofowWeightedOffsets == null || domainCurveAvfowWeightedOffsets == null || domainCurveLofowWeightedOffsets == null || curveToConvert.Count != 3)
                {
                    return newCurveToConvert;
                }

                DomainCurve domainCurveSoft = curveToConvert.GetCurveByInputLevel(soft) as DomainCurve;
                DomainCurve domainCurveAverage = curveToConvert.GetCurveByInputLevel(avg) as DomainCurve;
                DomainCurve domainCurveLoud = curveToConvert.GetCurveByInputLevel(loud) as DomainCurve;
                if (domainCurveSoft != null && domainCurveAverage != null && domainCurveLoud != null)
                {
                    // Example with sign 1 and denominator 30: soft 60, loud 40, soft offset 1.5
                    // and loud offset 0.6 give a soft shift of 20*1.5/30 = 1.0 and a loud shift of
                    // 20*0.6/30 = 0.4. The medium shift is then 0.7, so soft becomes 61 and loud
                    // 40.4.
                    foreach (short stFreq in FittingRuleDSLConstants.DSLFrequenciesExtendedBandwidth)
                    {
                        // Presence of the frequency is checked on the soft curve for all three
                        // levels; when it is absent, all three values are taken as 0.
                        double valueSoft = domainCurveSoft.AssignedFrequencies.Contains(stFreq) ? domainCurveSoft[stFreq] : 0;
                        double valueAverage = domainCurveSoft.AssignedFrequencies.Contains(stFreq) ? domainCurveAverage[stFreq] : 0;
                        double valueLoud = domainCurveSoft.AssignedFrequencies.Contains(stFreq) ? domainCurveLoud[stFreq] : 0;

                        double convertedSoftValue = sign * ((valueSoft - valueLoud) * domainCurveSofowWeightedOffsets[stFreq]) / denominator;
                        double convertedLoudValue = sign * ((valueSoft - valueLoud) * domainCurveLofowWeightedOffsets[stFreq]) / denominator;
                        // Medium moves by the midpoint of the soft and loud shifts.
                        double convertedAverageValue = this.CalculateMedianValue(convertedSoftValue, convertedLoudValue);

                        valueSoft += convertedSoftValue;
                        valueAverage += convertedAverageValue;
                        valueLoud += convertedLoudValue;

                        // Written back into curveToConvert rather than the copy, so the caller
                        // sees the shifted values.
                        curveToConvert.GetCurveByInputLevel(soft)[stFreq] = valueSoft;
                        curveToConvert.GetCurveByInputLevel(avg)[stFreq] = valueAverage;
                        curveToConvert.GetCurveByInputLevel(loud)[stFreq] = valueLoud;
                    }
                }
            }

            // Each copied curve has the shifted original at the same input level subtracted from
            // it. A level absent from the original keeps its copied values unchanged.
            foreach (DomainCurve convertedCurve in newCurveToConvert)
            {
                DomainCurve originalCurve = curveToConvert.GetCurveByInputLevel(convertedCurve.SoundInputLevel) as DomainCurve;
                if (originalCurve != null)
                {
                    convertedCurve.Subtract(originalCurve);
                }
            }

            return newCurveToConvert;
        }

        /// <summary>
        /// Takes the shared lock so this helper call cannot overlap Process on any instance.
        /// </summary>
        public static AudiogramCurve GetAdultEquivalentHearingLoss(Audiogram audiogram, AudiogramCurveType curveType, Transducer transducer, AidTypes hiStyle, short ageInMonths, AudiometricMeasurement measuredIn)
        {
            lock (_Lock)
            {
                return FuseDSLv5WrapperHelper.GetAdultEquivalentHearingLoss(audiogram, curveType, transducer, hiStyle, ageInMonths, measuredIn);
            }
        }

        /// <summary>
        /// Also under the shared lock; the helper receives the transducer before the age, and AAP
        /// is used when no procedure is given.
        /// </summary>
        public static DomainCurve GetEstimatedRealEarMeasurementCurve(RemDataType remDataType, short ageInMonths, Acoustic_Transform_Procedures transducer = Acoustic_Transform_Procedures.AAP)
        {
            lock (_Lock)
            {
                return FuseDSLv5WrapperHelper.GetEstimatedValues(remDataType, transducer, ageInMonths);
            }
        }

        /// <summary>
        /// CORFIG offsets apply exactly when 2cc pure-tone targets can be generated.
        /// </summary>
        public override bool ShouldApply3rdPartyCORFIGOffset()
        {
            return this.CanGenerateCoupler2ccPureToneTargets;
        }

        /// <summary>
        /// Equals (value1 + value2) / 2 rounded to two decimals with Math.Round's default to-even
        /// rounding; 1.0 and 0.4 give 0.7.
        /// </summary>
        private double CalculateMedianValue(double value1, double value2)
        {
            return Math.Round((((value1 - value2) / 2) + value2), 2);
        }

        private void ProcessMPO()
        {
            // A null or empty result leaves the previous _MPO in place; otherwise the
            // integer-rounded curve is stored as a copy.
            DomainCurve domainCurveMPO = _DSL5Wrapper.GenerateMPO();
            if (domainCurveMPO != null && domainCurveMPO.AssignedFrequencies.Count > 0)
            {
                domainCurveMPO.ConvertToIntegers();
                _MPO = Utils.Clone(domainCurveMPO) as DomainCurve;
            }
        }

        /// <summary>
        /// Produces coupler MPO minus MPO per frequency, or an all-zero curve when the wrapper
        /// returns no 2cc MPO. It reads this.MPO, so ProcessMPO must run first in Process; when
        /// reached from SetCouplerType or SetStimulusType, the last stored MPO is used.
        /// </summary>
        private void Process2ccCouplerMPO()
        {
            _CouplerMPOOffsets = null;
            // create curve with average 0 offset
            _CouplerMPOOffsets = new DomainCurve(CurveType.CouplerMPOOffsets, _DSL5Wrapper.DSLFrequencies, InputLevel.None, 0);

            DomainCurve domainCurveCoupler2ccMPO = _DSL5Wrapper.Generate2ccCouplerMPO();
            if (domainCurveCoupler2ccMPO != null && domainCurveCoupler2ccMPO.AssignedFrequencies.Count > 0)
            {
                domainCurveCoupler2ccMPO.ConvertToIntegers();
                // Example: a 2cc MPO of 110 and an MPO of 115 give an offset of -5 at that
                // frequency.
                _CouplerMPOOffsets.Add(domainCurveCoupler2ccMPO);
                _CouplerMPOOffsets.Subtract(this.MPO);
            }

            this.CouplerMPOOffsets = _CouplerMPOOffsets;
        }

        /// <summary>
        /// Rebuilds the ear-simulator targets from the 2cc pure-tone targets, so
        /// GenerateCouplerTargets must have filled those first. Each target is cloned before the
        /// offsets are added, which leaves the coupler targets unchanged.
        /// </summary>
        private void ProcessOESCouplerTargets()
        {
            _EarSimulatorTargets.Clear();
            foreach (DomainCurve originalCoupler2ccPureToneTarget in _Coupler2ccPureToneTargets)
            {
                InputLevel stInputLevel = originalCoupler2ccPureToneTarget.SoundInputLevel;
                DomainCurve simulatorCoupler2ccPureToneTarget = Utils.Clone(originalCoupler2ccPureToneTarget) as DomainCurve;
                simulatorCoupler2ccPureToneTarget.SoundInputLevel = originalCoupler2ccPureToneTarget.SoundInputLevel;

                simulatorCoupler2ccPureToneTarget.Add(EarSimulatorTargetOffsets);
                _EarSimulatorTargets.Add(simulatorCoupler2ccPureToneTarget);
            }

            this.EarSimulatorTargets = _EarSimulatorTargets;
        }

        /// <summary>
        /// Copies fitting settings into the wrapper. Every property must be set before the final
        /// _DSL5Wrapper.ApplySettings call, which takes them in.
        /// </summary>
        private void ApplySettings()
        {
            // An age of -1 is replaced by 192 months.
            _DSL5Wrapper.AgeinMonths = AgeInMonths == -1 ? (short)192 : AgeInMonths;
            _DSL5Wrapper.AidType = AidType;
            _DSL5Wrapper.TubeType = TubeType;

            // The wrapper takes client type as a short: 1 for Adult, 0 for any other value.
            _DSL5Wrapper.ClientType = ClientType == AdultChild.Adult ? (short)1 : (short)0;
            // Reset first so a previous bilateral setting does not carry over; only a non-child
            // with bilateral aids gets binaural correction.
            _DSL5Wrapper.BinauralCorrection = false;
            if (ClientType != AdultChild.Child && AidQuantity == AidQuantities.Bilateral)
            {
                _DSL5Wrapper.BinauralCorrection = true;
            }

            // Measured RECD is sent only when it exists and is selected. Otherwise a curve holding
            // -999.9 at every frequency is sent, replacing any earlier measured values.
            if (RECD != null)
            {
                _DSL5Wrapper.RecdTransducer = RECD.Transducer;
                if (RECD.UsingMeasured && RECD.Measured != null)
                {
                    SetMeasuredCurveValues(Utils.Clone(RECD.Measured) as DomainCurve, RemDataType.RECD);
                }
                else
                {
                    SetMeasuredCurveValues(null, RemDataType.RECD);
                }
            }
            else
            {
                SetMeasuredCurveValues(null, RemDataType.RECD);
            }

            // REUG follows the same rule as RECD.
            if (REUG != null)
            {
                _DSL5Wrapper.ReugTransducer = REUG.Transducer;
                if (REUG.UsingMeasured && REUG.Measured != null)
                {
                    SetMeasuredCurveValues(Utils.Clone(REUG.Measured) as DomainCurve, RemDataType.REUG);
                }
                else
                {
                    SetMeasuredCurveValues(null, RemDataType.REUG);
                }
            }
            else
            {
                SetMeasuredCurveValues(null, RemDataType.REUG);
            }

            _DSL5Wrapper.ApplySettings();
        }

        /// <summary>
        /// Sends the nHL-to-eHL correction as one value per wrapper frequency. Assigned values are
        /// clamped to -10..130, so 140 becomes 130; all other frequencies stay at -999.9, the fill
        /// value this code skips as missing.
        /// </summary>
        private void SethnHLToeHLCorrections(DomainCurve curveCorrection)
        {
            DomainCurve curve = new DomainCurve(CurveType.TubeCorrection, _DSL5Wrapper.DSLFrequencies, InputLevel.None, -999.9);

            if (curveCorrection != null && curveCorrection.AssignedFrequencies.Count > 0)
            {
                // Check values are valid - 2Khz (if exists) is used as a maximum value but not used in calculations
                foreach (short stFreq in _DSL5Wrapper.DSLFrequencies)
                {
                    if ((curveCorrection[stFreq] != -999.9) && curveCorrection.AssignedFrequencies.Contains(stFreq))
                    {
                        curve[stFreq] = Math.Min(Math.Max(curveCorrection[stFreq], -10), 130);
                    }
                }
            }
            _DSL5Wrapper.CorrectionnHLtoeHL = new List<double>(curve.GetIntensities());
        }

        /// <summary>
        /// Builds the per-frequency list for measured RECD or REUG. Assigned values are clamped to
        /// -40..60, so 75 becomes 60, and unassigned frequencies at or below 500 take the curve's
        /// indexer value unclamped. Everything else, including any value equal to -999.9, stays at
        /// -999.9. RECD goes to MeasuredRECD and every other type to MeasuredREUG.
        /// </summary>
        private void SetMeasuredCurveValues(DomainCurve curveMeasured, RemDataType dataType)
        {
            DomainCurve curve = new DomainCurve(CurveType.TubeCorrection, _DSL5Wrapper.DSLFrequencies, InputLevel.None, -999.9);

            if (curveMeasured != null && curveMeasured.AssignedFrequencies.Count > 0)
            {
                // Check values are valid - 2Khz (if exists) is used as a maximum value but not used in calculations
                foreach (short stFreq in _DSL5Wrapper.DSLFrequencies)
                {
                    if (curveMeasured[stFreq] != -999.9)
                    {
                        if (curveMeasured.AssignedFrequencies.Contains(stFreq))
                        {
                            curve[stFreq] = Math.Min(Math.Max(curveMeasured[stFreq], -40), 60);
                        }
                        else if (stFreq <= 500)
                        {
                            curve[stFreq] = curveMeasured[stFreq];
                        }
                    }
                }
            }

            if (dataType == RemDataType.RECD)
            {
                _DSL5Wrapper.MeasuredRECD = new List<double>(curve.GetIntensities());
            }
            else
            {
                _DSL5Wrapper.MeasuredREUG = new List<double>(curve.GetIntensities());
            }
        }

        /// <summary>
        /// Runs from every constructor and at the start of each Process. It discards the previous
        /// wrapper, resets the three capability flags and rebuilds the ear-simulator offsets.
        /// </summary>
        private void SetDSLv5Params()
        {
            _DSL5Wrapper = new FuseDsl5Wrapper(this.FrequencySet);
            _CanGenerateSpeechTargets = true;
            _CanGenerateCouplerTargets = true;
            _CanGenerateEarSimulatorTargets = true;

            // moved here from ApplySettings() because it should be set once
            if (CurvenHLToeHL != null && CurvenHLToeHL.AssignedFrequencies.Count > 0)
            {
                SethnHLToeHLCorrections(Utils.Clone(CurvenHLToeHL) as DomainCurve);
            }

            this.EarSimulatorTargetOffsets = new DomainCurve(CurveType.EarSimulatorOffsets);
            // Walks the DSL frequencies and the offset table together; with more frequencies than
            // offsets the last offset repeats. For example, 3 offsets and 5 frequencies use
            // indices 0, 1, 2, 2, 2.
            int domainPointCnt = 0;
            int lastIndex = FittingRuleDSLConstants.DSL2ccToOSPLOffsets.Length;
            foreach (short freq in _DSL5Wrapper.DSLFrequencies)
            {
                if (domainPointCnt >= lastIndex)
                    domainPointCnt = lastIndex - 1;

                DomainPoint point = new DomainPoint(freq, FittingRuleDSLConstants.DSL2ccToOSPLOffsets[domainPointCnt++]);
                this.EarSimulatorTargetOffsets.CurvePoints.Add(point);
            }
        }

        /// <summary>
        /// Snapshots the audiogram into wrapper lists over DSLFrequencies. Each curve starts at
        /// -999.9, so readings that are absent stay marked missing, and a null Source leaves all
        /// three lists entirely -999.9.
        /// </summary>
        private void SetAudiograms()
        {
            AudiogramCurve curveAirConduction = new AudiogramCurve(AudiogramCurveType.AirConduction, _DSL5Wrapper.DSLFrequencies, -999.9);
            AudiogramCurve curveBoneConduction = new AudiogramCurve(AudiogramCurveType.BoneConduction, _DSL5Wrapper.DSLFrequencies, -999.9);
            AudiogramCurve curveUCL = new AudiogramCurve(AudiogramCurveType.UCL, _DSL5Wrapper.DSLFrequencies, -999.9);

            if (Source != null)
            {
                // Assigned air-conduction thresholds are clamped to -10..110, so 120 becomes 110.
                // Frequencies without a reading take the indexer value unclamped, but only at 500
                // Hz or below or at exactly 2000 Hz.
                if (Source.AirConduction.AssignedFrequencies.Count > 0)
                {
                    foreach (short stFreq in _DSL5Wrapper.DSLFrequencies)
                    {
                        if (Source.AirConduction.AssignedFrequencies.Contains(stFreq))
                        {
                            curveAirConduction[stFreq] = Math.Min(Math.Max(Source.AirConduction[stFreq], -10), 110);
                        }
                        else if (stFreq <= 500 || stFreq == 2000)
                        {
                            curveAirConduction[stFreq] = Source.AirConduction[stFreq];
                        }
                    }
                }

                // Bone conduction comes from GetBoneConductionCurve and is used only when
                // UseBoneConduction is set; it follows the same clamp and gap rule as air
                // conduction.
                IAudiogramCurve curveBoneConductionAB;
                curveBoneConductionAB = GetBoneConductionCurve(Source);

                if (curveBoneConductionAB != null && curveBoneConductionAB.AssignedFrequencies != null && curveBoneConductionAB.AssignedFrequencies.Count > 0 && UseBoneConduction)   // PM 5990: Don't snapshot BC when not needed
                {
                    foreach (short stFreq in _DSL5Wrapper.DSLFrequencies)
                    {
                        if (curveBoneConductionAB.AssignedFrequencies.Contains(stFreq))
                        {
                            curveBoneConduction[stFreq] = Math.Min(Math.Max(curveBoneConductionAB[stFreq], -10), 110);
                        }
                        else if (stFreq <= 500 || stFreq == 2000)
                        {
                            curveBoneConduction[stFreq] = curveBoneConductionAB[stFreq];
                        }
                    }
                }

                // UCL uses the wider -10..130 clamp and is filled only when UseUCL is set.
                if (Source.UnComfortableLevel.AssignedFrequencies.Count > 0 && UseUCL)       // PM 5990: Don't snapshot UCL when not needed
                {
                    foreach (short stFreq in _DSL5Wrapper.DSLFrequencies)
                    {
                        if (Source.UnComfortableLevel.AssignedFrequencies.Contains(stFreq))
                        {
                            curveUCL[stFreq] = Math.Min(Math.Max(Source.UnComfortableLevel[stFreq], -10), 130);
                        }
                        else if (stFreq <= 500 || stFreq == 2000)
                        {
                            curveUCL[stFreq] = Source.UnComfortableLevel[stFreq];
                        }
                    }
                }
            }
            _DSL5Wrapper.AirConduction = new List<double>(curveAirConduction.GetIntensities());
            _DSL5Wrapper.BoneConduction = new List<double>(curveBoneConduction.GetIntensities());
            _DSL5Wrapper.LoudnessDiscomfort = new List<double>(curveUCL.GetIntensities());
            _DSL5Wrapper.AudiometricTransducer = this.AudiogramTransducer;
            _DSL5Wrapper.MeasuredIn = this.MeasuredIn;
        }

        /// <summary>
        /// Both steps read curves produced earlier in Process (MPO, pure-tone and 2cc targets).
        /// When called from SetCouplerType or SetStimulusType, they work from the last Process
        /// results.
        /// </summary>
        private void ProcessCouplerMPOAndOutputTargetOffsets()
        {
            this.Process2ccCouplerMPO();

            this.GenerateOutputTargetOffsets();
        }

        /// <summary>
        /// Rebuilds _RearTargetsOffsets with one curve per pure-tone target level. A level is
        /// dropped when the wrapper returns null, or for 2CC when no stored 2cc target exists at
        /// that level.
        /// </summary>
        private void GenerateOutputTargetOffsets()
        {
            _RearTargetsOffsets.Clear();

            foreach (DomainCurve pureTargetOffset in _PureToneTargets)
            {
                InputLevel level = pureTargetOffset.SoundInputLevel;
                int dbValue = GetInputLevelDecibels(level);
                // For the 2CC coupler, the offset is the wrapper's 2cc output target minus the
                // stored 2cc pure-tone target at the same level.
                if (_CouplerType == CouplerTypes._2CC)
                {
                    // Flat case: every frequency gets the input level's dB value instead of a
                    // difference.
                    if (UseFlatRearTargetOffsetCurve(pureTargetOffset))
                    {
                        int iOutput = GetInputLevelDecibels(pureTargetOffset.SoundInputLevel);
                        DomainCurve targetOffset = new DomainCurve(CurveType.RearTargetOffsets, this.TargetFrequencies, pureTargetOffset.SoundInputLevel, iOutput);
                        _RearTargetsOffsets.Add(targetOffset);
                    }
                    else
                    {
                        DomainCurve originalCoupler2cc = _Coupler2ccPureToneTargets.GetCurveByInputLevel(level) as DomainCurve;
                        // Requested at the pure-tone level's dB with the verification signal for
                        // the current stimulus type, then rounded to integers before the
                        // subtraction.
                        DomainCurve convertedCoupler2cc = _DSL5Wrapper.Generate2ccOutputTargetsinDBSPL((short)(int)dbValue, StimulusTypeToVerificationSignal(_StimulsType));
                        if (convertedCoupler2cc != null && originalCoupler2cc != null)
                        {
                            convertedCoupler2cc.ConvertToIntegers();
                            convertedCoupler2cc.Subtract(originalCoupler2cc);
                            // Tagged with the pure-tone target's level and curve type, replacing
                            // what the wrapper returned.
                            convertedCoupler2cc.SoundInputLevel = pureTargetOffset.SoundInputLevel;
                            convertedCoupler2cc.CurveType = pureTargetOffset.CurveType;
                            _RearTargetsOffsets.Add(convertedCoupler2cc);
                        }
                    }
                }
                else if (_CouplerType == CouplerTypes._2CC)
                {
                    int iOutput = GetInputLevelDecibels(pureTargetOffset.SoundInputLevel);
                    DomainCurve targetOffset = new DomainCurve(CurveType.RearTargetOffsets, this.TargetFrequencies, pureTargetOffset.SoundInputLevel, iOutput);
                    _RearTargetsOffsets.Add(targetOffset);
                }
                else
                {
                    // Outside 2CC, the flat case can only arise for a NotSpecified coupler.
                    if (UseFlatRearTargetOffsetCurve(pureTargetOffset))
                    {
                        int iOutput = GetInputLevelDecibels(pureTargetOffset.SoundInputLevel);
                        DomainCurve targetOffset = new DomainCurve(CurveType.RearTargetOffsets, this.TargetFrequencies, pureTargetOffset.SoundInputLevel, iOutput);
                        _RearTargetsOffsets.Add(targetOffset);
                    }
                    else
                    {
                        // For couplers other than 2CC, the offset is the wrapper's output target
                        // minus the pure-tone target itself.
                        DomainCurve convertedCoupler2cc = _DSL5Wrapper.GenerateOutputTargetsinDBSPL((short)(int)dbValue, StimulusTypeToVerificationSignal(_StimulsType));
                        if (convertedCoupler2cc != null)
                        {
                            convertedCoupler2cc.ConvertToIntegers();
                            convertedCoupler2cc.Subtract(pureTargetOffset);
                            convertedCoupler2cc.SoundInputLevel = pureTargetOffset.SoundInputLevel;
                            convertedCoupler2cc.CurveType = pureTargetOffset.CurveType;
                            _RearTargetsOffsets.Add(convertedCoupler2cc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only for a speech stimulus with a 2CC or NotSpecified coupler, the loud curve and
        /// ExtendedBandwidth.
        /// </summary>
        private bool UseFlatRearTargetOffsetCurve(DomainCurve curve)
        {
            bool flatRearTargetOffset = false;
            if (_StimulsType == StimulusTypes.Speech)
            {
                if (_CouplerType == CouplerTypes._2CC || _CouplerType == CouplerTypes.NotSpecified)
                {
                    if (curve.SoundInputLevel == InputLevel.Loud && this.CurveConfig == PowerBands.ExtendedBandwidth)
                    {
                        flatRearTargetOffset = true;
                    }
                }
            }
            return flatRearTargetOffset;
        }

        /// <summary>
        /// Speech maps to SPEECH_NOISE; PureTone and every other stimulus map to PURETONE.
        /// </summary>
        private FuseDsl5Wrapper.VerificationSignal StimulusTypeToVerificationSignal(StimulusTypes stimulusType)
        {
            FuseDsl5Wrapper.VerificationSignal signal = FuseDsl5Wrapper.VerificationSignal.PURETONE;
            switch (stimulusType)
            {
                case StimulusTypes.Speech:
                    signal = FuseDsl5Wrapper.VerificationSignal.SPEECH_NOISE;
                    break;
                case StimulusTypes.PureTone:
                    signal = FuseDsl5Wrapper.VerificationSignal.PURETONE;
                    break;
                default:
                    signal = FuseDsl5Wrapper.VerificationSignal.PURETONE;
                    break;
            }

            return signal;
        }

        /// <summary>
        /// Fills each stored 2cc pure-tone target from the wrapper at that level's dB with a
        /// pure-tone signal; a null result keeps the curve's previous points. Unlike
        /// GenerateTargets, values are not rounded to integers. Custom offsets are applied once all
        /// levels are filled.
        /// </summary>
        private void GenerateCouplerTargets()
        {
            for (int i = 0; i < _Coupler2ccPureToneTargets.Count; ++i)
            {
                InputLevel level = _Coupler2ccPureToneTargets[i].SoundInputLevel;
                int dbValue = GetInputLevelDecibels(level);
                DomainCurve targetCurve = _DSL5Wrapper.GenerateCouplerTargetCurves((short)dbValue, FuseDsl5Wrapper.VerificationSignal.PURETONE);
                if (targetCurve != null)
                {
                    DomainCurve originalCurve = _Coupler2ccPureToneTargets.GetCurveByInputLevel(level) as DomainCurve;
                    // Cleared and refilled so the curve object already held in the collection is
                    // kept.
                    originalCurve.CurvePoints.Clear();
                    foreach (short freq in targetCurve.AssignedFrequencies)
                    {
                        originalCurve.CurvePoints.Add(new DomainPoint(freq, targetCurve[freq]));
                    }
                }
            }

            this.ApplyCustomOffsets(this._Coupler2ccPureToneTargets);
            this.Coupler2ccPureToneTargets = _Coupler2ccPureToneTargets;
        }

        /// <summary>
        /// Speech targets use GetInputLevelDecibelForSpeech and the speech-noise signal. Each
        /// filled curve goes through AdjustForLimitingSpeechInput before custom offsets are applied
        /// to the whole collection.
        /// </summary>
        private void GenerateSpeechTargets()
        {
            for (int i = 0; i < _SpeechTargets.Count; ++i)
            {
                InputLevel level = _SpeechTargets[i].SoundInputLevel;
                int dbValue = GetInputLevelDecibelForSpeech(level);
                DomainCurve targetCurve = _DSL5Wrapper.GenerateTargetCurves((short)dbValue, FuseDsl5Wrapper.VerificationSignal.SPEECH_NOISE);
                if (targetCurve != null)
                {
                    DomainCurve originalCurve = _SpeechTargets.GetCurveByInputLevel(level) as DomainCurve;
                    originalCurve.CurvePoints.Clear();
                    foreach (short freq in targetCurve.AssignedFrequencies)
                    {
                        originalCurve.CurvePoints.Add(new DomainPoint(freq, targetCurve[freq]));
                    }

                    AdjustForLimitingSpeechInput(originalCurve);
                }
            }

            this.ApplyCustomOffsets(this._SpeechTargets);
            this.SpeechTargets = _SpeechTargets;
        }

        /// <summary>
        /// Real-ear aided gain per speech level. A level is overwritten only when the wrapper
        /// returns a curve within gain limits; otherwise it keeps the points it already had.
        /// </summary>
        private void GenerateAidedGainCurves()
        {
            for (int i = 0; i < _AidedGainCurves.Count; ++i)
            {
                InputLevel level = _AidedGainCurves[i].SoundInputLevel;
                int dbValue = GetInputLevelDecibelForSpeech(level);
                bool outsideGainLimits;

                // Can be null if clinical overide is applied and they are not clinically configurable
                DomainCurve targetCurve = _DSL5Wrapper.GenerateREAGCurves((short)dbValue, FuseDsl5Wrapper.VerificationSignal.SPEECH_NOISE, out outsideGainLimits);
                if (targetCurve != null && !outsideGainLimits)
                {
                    DomainCurve originalCurve = _AidedGainCurves.GetCurveByInputLevel(level) as DomainCurve;
                    originalCurve.CurvePoints.Clear();
                    foreach (short freq in targetCurve.AssignedFrequencies)
                    {
                        originalCurve.CurvePoints.Add(new DomainPoint(freq, targetCurve[freq]));
                    }
                }
            }

            ApplyCustomOffsets(_AidedGainCurves);
            AidedGainCurves = _AidedGainCurves;
        }

        /// <summary>
        /// Fills the pure-tone targets rounded to integers and ORs every level's
        /// isSetToZeroDueToException flag. It returns false if any level was flagged, although
        /// flagged curves are still filled. The public PureToneTargets property is set later, in
        /// PostProcess.
        /// </summary>
        private bool GenerateTargets()
        {
            bool returnErrorStatus = false;

            for (int i = 0; i < _PureToneTargets.Count; ++i)
            {
                InputLevel level = _PureToneTargets[i].SoundInputLevel;
                int dbValue = GetInputLevelDecibels(level);
                bool isSetToZeroDueToException = false; // PM 5174
                DomainCurve targetCurve = _DSL5Wrapper.GenerateTargetCurves((short)dbValue, FuseDsl5Wrapper.VerificationSignal.PURETONE, out isSetToZeroDueToException);
                returnErrorStatus |= isSetToZeroDueToException; // PM 5174
                if (targetCurve != null)
                {
                    targetCurve.ConvertToIntegers();
                    DomainCurve originalCurve = _PureToneTargets.GetCurveByInputLevel(level) as DomainCurve;
                    originalCurve.CurvePoints.Clear();
                    foreach (short freq in targetCurve.AssignedFrequencies)
                    {
                        originalCurve.CurvePoints.Add(new DomainPoint(freq, targetCurve[freq]));
                    }
                }
            }

            this.ApplyCustomOffsets(this._PureToneTargets);
            return !returnErrorStatus; // the AlwaysApplyCouplerOffset query is based on this returned value
        }

        /// <summary>
        /// Full recalculation under the shared lock. Wrapper inputs must be pushed before
        /// InitializeCurves and any generation. Ear-simulator targets follow the coupler targets
        /// because they clone them, and ProcessMPO precedes the coupler MPO offsets because those
        /// subtract the MPO.
        /// </summary>
        public override void Process()
        {
            lock (_Lock)
            {
                // Process can be called anytime without having created a new DSLv5rule
                SetDSLv5Params();

                this.InitializeCommonParams();

                SetAudiograms();
                ApplySettings();
                this.InitializeCurves();

                // On the first failure _iReProcess goes from 0 to 1 and Process runs again, nested
                // inside this lock. After it returns, the counter is reset and this call returns,
                // so the nested run's results stand. If the nested run also fails, it sees 1,
                // resets to 0 and continues with its targets, so there is at most one retry.
                if (GenerateTargets() == false)      // PM 5174
                {
                    Trace.WriteLine("GenerateTargets failed !!! _iReProcess = " + _iReProcess, " ** ** DSLv5::Process");

                    if (_iReProcess++ == 0)
                    {
                        Trace.WriteLine("ReProcessing !!!", " ** ** DSLv5::Process");
                        ReProcess();

                        _iReProcess = 0;
                        return;
                    }
                    else
                        _iReProcess = 0;
                }
                GenerateSpeechTargets();
                GenerateCouplerTargets();
                ProcessOESCouplerTargets();
                this.PostProcess();

                ProcessMPO();

                ProcessCouplerMPOAndOutputTargetOffsets();
            }
        }

        /// <summary>
        /// Nested call back into Process; taking _Lock again succeeds because the current thread
        /// already holds it.
        /// </summary>
        private void ReProcess()
        {
            Process();
        }

        /// <summary>
        /// Only the loud level in ExtendedBandwidth differs from GetInputLevelDecibels.
        /// </summary>
        protected int GetInputLevelDecibelForSpeech(InputLevel level)
        {
            // 80dB Input is 84dB in DSLv5
            int dbValue;
            if (this.CurveConfig == PowerBands.ExtendedBandwidth && level == InputLevel.Loud)
            {
                dbValue = DB84;
            }
            else
            {
                dbValue = GetInputLevelDecibels(level);
            }

            return dbValue;
        }

        /// <summary>
        /// For loud speech in ExtendedBandwidth, extends the 84 dB target by its own step from 78
        /// dB. With T78 as the target at 78 dB, the curve becomes T84 - (T78 - T84) = 2*T84 - T78,
        /// so T84 = 90 and T78 = 86 give an offset of -4 and a result of 94. Other levels and
        /// bandwidths are unchanged.
        /// </summary>
        private void AdjustForLimitingSpeechInput(DomainCurve targetCurve84)
        {
            InputLevel level = targetCurve84.SoundInputLevel;

            if (this.CurveConfig == PowerBands.ExtendedBandwidth && level == InputLevel.Loud)
            {
                int speechHeadroom = 6;
                int dbValue = DB84 - speechHeadroom;
                DomainCurve targetCurveInputOffset = _DSL5Wrapper.GenerateTargetCurves((short)dbValue, FuseDsl5Wrapper.VerificationSignal.SPEECH_NOISE);

                targetCurveInputOffset.Subtract(targetCurve84);

                targetCurve84.Subtract(targetCurveInputOffset);
            }
        }

        /// <summary>
        /// Runs the base linear-target, OSPL-offset and target-to-2cc steps, then reassigns the
        /// speech and 2cc target properties. It computes aided gain last, before publishing the
        /// pure-tone targets.
        /// </summary>
        protected override void PostProcess()
        {
            base.GenerateLinearsTargets();
            base.InitializeOSPLTargetsOffsets();
            base.InitializeTargetTo2CCCouplerDifferences();
            this.SpeechTargets = _SpeechTargets;
            this.Coupler2ccPureToneTargets = _Coupler2ccPureToneTargets;

            GenerateAidedGainCurves();

            this.PureToneTargets = _PureToneTargets;
        }
    }
}
