/*
 * DSL turns an audiogram into hearing aid gain targets and maximum output limits. Process runs the
 * steps in a fixed order, and each step reads fields written by the ones before it. PrepareSource
 * builds a corrected working audiogram on the DSL frequencies. ComputeGenLDLData and
 * ComputeImpairedData settle the discomfort levels, either measured or predicted.
 * CreateInitialTargets packs these values in tenths of a dB into DataRecord buffers and runs the
 * native helpers, filling localTargets and CoupOMax. InstallTargets adds per-level offsets to
 * produce _PureToneTargets, and ProcessMPO turns CoupOMax into the MPO curve.
 */
namespace CyveZo.XPlatform.FittingRules.ThirdParty
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Curves;
    using CyveZo.XPlatform.FittingRules.ThirdParty.Native;
    using CyveZo.XPlatform.FittingRules.ThirdParty.Native.Models;


    using InputLevel = global::CyveZo.XPlatform.Common.InputLevel;
    using CyveZo.XPlatform.FittingRules.ThirdParty.Interfaces;


    /// <summary>
    /// The fields hold intermediate results between the Process steps, so the private steps only
    /// give correct results when run in the order Process calls them.
    /// </summary>
    public class DSL : ThirdPartyFittingRule
    {
        /// <summary>
        /// Upper output limit per frequency in dB, indexed by frequency value. CreateInitialTargets
        /// fills it and ProcessMPO reads it; the reference is readonly but its contents are
        /// rewritten on each run.
        /// </summary>
        private readonly DoubleValues CoupOMax = FittingRuleDSLConstants.Creator.Create();
        /// <summary>
        /// Discomfort level per DSL frequency that feeds the second native threshold pass. It is
        /// replaced wholesale by predicted levels when measured levels are missing, and filled in
        /// place otherwise.
        /// </summary>
        private DoubleValues ImpLDL = FittingRuleDSLConstants.Creator.Create();
        /// <summary>
        /// Working audiogram on the DSL frequencies; all corrections are written here rather than
        /// to Source.
        /// </summary>
        private Audiogram LocalCopy;
        private CurveCollection localTargets;
        /// <summary>
        /// Predicted discomfort levels, assigned only by the public constructor.
        /// </summary>
        private readonly DomainCurve GenLDLData;
        /// <summary>
        /// DataRecord sizes: 41 Conversion characters and 10 values, enough for the extended set.
        /// The 10 is also reused as the age multiplier and as the sound field fill value.
        /// </summary>
        private const int ConversionCount = 41;
        private const int FrequencyCountExtended = 10;
        /// <summary>
        /// Overwritten by the public constructor with the length of the active DSL frequency array.
        /// </summary>
        private readonly int FrequencyCount = 9;
        /// <summary>
        /// Set by ComputeImpairedData and read in CreateInitialTargets to choose between limits
        /// derived from measured levels and the native defaults.
        /// </summary>
        private bool LDLMissing = false;
        private bool LDLReduced = false;

        /// <summary>
        /// Empty Constructor required for object factory creation
        /// </summary>
        internal DSL()
        {
        }

        /// <summary>
        /// Constructor for DSL fitting rule workflow
        /// </summary>
        /// <param name="source">Audiogram object input (pre-populated with attributes)</param>
        public DSL(Audiogram source, FrequencySet frequencySet = FrequencySet.Basic)
            : base(source, frequencySet)
        {
            // DSLFrequencies reads FrequencySet, which the base constructor has already stored, so
            // an unsupported set throws NotSupportedException here, at construction time.
            FrequencyCount = DSLFrequencies.Length;
            // Starts as NaN at every DSL frequency until ComputeGenLDLData fills it.
            GenLDLData = new DomainCurve(CurveType.AirConduction, DSLFrequencies, default(InputLevel), double.NaN);
        }


        /// <summary>
        /// Must run after CreateInitialTargets, because it only copies values that step stored in
        /// CoupOMax.
        /// </summary>
        private void ProcessMPO()
        {
            // The index lists are literal, so the active DSL frequency array must have at least 10
            // or 9 entries; otherwise the lookup throws IndexOutOfRangeException.
            int[] frequencyIndicesToProcess = FrequencySet == FrequencySet.Extended
                ? [0, 1, 2, 3, 4, 5, 6, 7, 8, 9]
                : [0, 1, 2, 3, 4, 5, 6, 7, 8];

            DomainCurve newMpoCurve = new(CurveType.MPO);
            foreach (int frequencyIndex in frequencyIndicesToProcess)
            {
                short dslFrquency = DSLFrequencies[frequencyIndex];
                // The index picks a frequency, and that frequency value, not the index, is the key
                // into CoupOMax.
                double higherLevelRecieverCHL = CoupOMax[dslFrquency]; // use higher Gain curves dat to get higher MPO limits
                newMpoCurve.CurvePoints.Add(new DomainPoint(dslFrquency, higherLevelRecieverCHL));
            }

            // Replaces any MPO curve from an earlier run rather than merging with it.
            _MPO = newMpoCurve;
        }

        /// <summary>
        /// Used to create a freq set that points to the real DSLFreqyency Array.
        /// So DSL Uses it's special Frequecies arrays rather the Fittingrule.FrequencySet
        /// </summary>
        internal short[] DSLFrequencies
        {
            // Returns the shared constant array for the active set; the code here only reads it.
            get
            {
                if (this.FrequencySet == FrequencySet.Basic)
                {
                    return FittingRuleDSLConstants.DSLFrequencies;
                }
                else if (this.FrequencySet == FrequencySet.Extended)
                {
                    return FittingRuleDSLConstants.DSLFrequenciesExtendedBandwidth;

                }
                else
                {
                    // Any set other than Basic or Extended ends every step that uses
                    // DSLFrequencies.
                    throw new NotSupportedException($"Fitting Rule does not support Frequency Set: {FrequencySet}");
                }

            }
        }
        /// <summary>
        /// The main processing method
        /// </summary>
        public override void Process()
        {
            // Base setup runs first. CreateInitialTargets needs LocalCopy, GenLDLData and ImpLDL
            // from the three steps before it; InstallTargets needs localTargets; ProcessMPO needs
            // CoupOMax.
            this.InitializeCommonParams();
            this.PrepareSource();
            this.ComputeGenLDLData();
            this.ComputeImpairedData();
            this.CreateInitialTargets();
            this.InstallTargets();
            this.ProcessMPO();
            // Base post-processing runs once all targets and the MPO curve are in place.
            PostProcess();
        }

        /// <summary>
        /// Create an Audiogram suitable for working on LocalCopy
        /// </summary>
        private void PrepareSource()
        {
            // The copy is restricted to the DSL frequencies before Source values are copied in.
            LocalCopy = new Audiogram(Source.Side, DSLFrequencies);
            LocalCopy.CopyAudiogramValues(Source);

            // bone conduction
            LocalCopy.BoneConduction = GetBoneConductionCurve(Source);

            // remove other frequencies but keep half octave frequencies if present
            foreach (short dslFrequency in DSLFrequencies)
            {
                // A discomfort level that was not measured at a DSL frequency is set to NaN, so
                // the NaN checks in ComputeImpairedData treat it as absent.
                if (!Source.UnComfortableLevel.AssignedFrequencies.Contains(dslFrequency))
                {
                    LocalCopy.UnComfortableLevel[dslFrequency] = double.NaN;
                }
            }

            // dual frequency masking
            LocalCopy.AirConduction[250] = Math.Min(LocalCopy.AirConduction[250], LocalCopy.AirConduction[500] + 5);

            // Adds a per-frequency transducer correction to the thresholds, looked up by frequency
            // value. Phone types other than the two below are left uncorrected here, although
            // CreateInitialTargets later rejects them.
            foreach (short frequency in DSLFrequencies)
            {
                switch (Source.MeasuredPhoneType)
                {
                    case AudiometerPhoneType.SupraAuralHeadPhone:
                        LocalCopy.AirConduction[frequency] += FittingRuleDSLConstants.HL6cc2cc[frequency];
                        break;
                    case AudiometerPhoneType.InsertEarPhone:
                        LocalCopy.AirConduction[frequency] += FittingRuleDSLConstants.InsPhThr[frequency];
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Compute all the comfort level data
        /// </summary>
        private void ComputeGenLDLData()
        {
            // Runs over each DSL frequency and reads Source, not LocalCopy, so the corrections
            // made in PrepareSource do not enter the prediction.
            foreach (short frequency in DSLFrequencies)
            {
                // Predicted level = NormLDL + RangeLDL·(threshold/85)². Example: a threshold of 0
                // gives NormLDL, 42.5 adds a quarter of RangeLDL, and 85 adds all of it. A NaN
                // threshold gives NaN.
                GenLDLData[frequency] = FittingRuleDSLConstants.NormLDL[frequency] + FittingRuleDSLConstants.RangeLDL[frequency] * Math.Pow(Source.AirConduction[frequency] / 85, 2);
            }
        }

        /// <summary>
        /// Compute the hearing loss data
        /// </summary>
        private void ComputeImpairedData()
        {
            // check for missing or reduced LDL
            this.LDLMissing = this.LocalCopy.UnComfortableLevel.AssignedFrequencies.Count == 0;
            // Reset on every call so that a flag from an earlier run cannot carry over.
            this.LDLReduced = false;

            // Even with some levels assigned, the data counts as missing when 500, 2000 or 4000 Hz
            // is NaN.
            if (!this.LDLMissing)
            {
                this.LDLMissing = double.IsNaN(this.LocalCopy.UnComfortableLevel[500])
                                  || double.IsNaN(this.LocalCopy.UnComfortableLevel[2000])
                                  || double.IsNaN(this.LocalCopy.UnComfortableLevel[4000]);

                // if 4k is missing and present value is equal to 2k, then assume 2k value for 4k
                if (this.LDLMissing
                    && !double.IsNaN(this.LocalCopy.UnComfortableLevel[500])
                    && !double.IsNaN(this.LocalCopy.UnComfortableLevel[1000])
                    && !double.IsNaN(this.LocalCopy.UnComfortableLevel[2000]))
                {
                    // Reached only when 500 and 2000 Hz are present, so 4000 Hz is the missing
                    // one. It takes the 2000 Hz value, and the reduced flag then keeps the
                    // measured-data path below.
                    this.LocalCopy.UnComfortableLevel[4000] = this.LocalCopy.UnComfortableLevel[2000];
                    this.LDLReduced = true;
                }
            }

            // if still missing or no input data, create defaults.
            if (this.LDLMissing && !this.LDLReduced)
            {
                // we need to copy this.GenLDLData to the real frequecies
                this.ImpLDL = FittingRuleDSLConstants.Creator.Create(this.GenLDLData.GetIntensities());
            }
            else
            {
                // compute any missing ldl levels
                var assignedFrequencies = new List<short>(this.LocalCopy.UnComfortableLevel.AssignedFrequencies);
                // Iterates over a snapshot of the assigned frequencies, because the loop body
                // writes to the same curve.
                foreach (short frequency in assignedFrequencies)
                {
                    // A frequency outside the DSL set falls back to the last DSL index for every
                    // correction and limit lookup.
                    bool freqFoundInDsl = DSLFrequencies.Contains(frequency);
                    int frequencyarrayIndex = DSLFrequencies.Length - 1;
                    if (freqFoundInDsl)
                    {
                        // Looks up the position in NormLDL; the corrections below are then indexed
                        // by that position, whereas PrepareSource indexes them by frequency.
                        frequencyarrayIndex = FittingRuleDSLConstants.NormLDL.IndexOfFrequency(frequency);
                    }
                    // apply correction factor
                    switch (this.Source.MeasuredPhoneType)
                    {
                        case AudiometerPhoneType.SupraAuralHeadPhone:
                            // Applies the same phone-type corrections as the thresholds received,
                            // so both stay on one scale.
                            this.LocalCopy.UnComfortableLevel[frequency] += FittingRuleDSLConstants.HL6cc2cc[frequencyarrayIndex];
                            break;
                        case AudiometerPhoneType.InsertEarPhone:
                            this.LocalCopy.UnComfortableLevel[frequency] += FittingRuleDSLConstants.InsPhThr[frequencyarrayIndex];
                            break;
                        default:
                            break;
                    }

                    // check for limits
                    this.LocalCopy.UnComfortableLevel[frequency] = Math.Max(this.LocalCopy.UnComfortableLevel[frequency], FittingRuleDSLConstants.NormLDL[frequencyarrayIndex] - 12);
                    // Together with the line above, this clamps the level to the range NormLDL−12
                    // up to GenLDL+20. Example: NormLDL 100 and GenLDL 105 give a range from 88 to
                    // 125.
                    this.LocalCopy.UnComfortableLevel[frequency] = Math.Min(this.LocalCopy.UnComfortableLevel[frequency], this.GenLDLData[frequency] + 20);

                    // Keeps the discomfort level at least 5 dB above the threshold. Example: level
                    // 90 and threshold 88 give 90 < 93, so the level becomes (90+88)/2+5 = 94. A
                    // measured threshold is then lowered to 84, leaving a 10 dB gap.
                    if (this.LocalCopy.UnComfortableLevel[frequency] <
                        this.LocalCopy.AirConduction[frequency] + 5)
                    {
                        this.LocalCopy.UnComfortableLevel[frequency] =
                            (this.LocalCopy.UnComfortableLevel[frequency] + this.LocalCopy.AirConduction[frequency]) / 2 + 5;
                        if (this.LocalCopy.AirConduction.AssignedFrequencies.Contains(frequency))
                        {
                            this.LocalCopy.AirConduction[frequency] = this.LocalCopy.UnComfortableLevel[frequency] - 10;
                        }
                    }
                }

                // clonelevels
                foreach (short frequency in DSLFrequencies)
                {
                    // Copies the corrected levels into ImpLDL at each DSL frequency.
                    this.ImpLDL[frequency] = this.LocalCopy.UnComfortableLevel[frequency];
                }
            }
        }

        /// <summary>
        /// Create initial Target curves
        /// </summary>
        private void CreateInitialTargets()
        {

            // Each buffer holds 41 Conversion characters and 10 values in tenths of a dB. The
            // buffers are passed by ref to the native helpers, which read and write them; t2,
            // HLodB and HTodB carry results from one call to the next.
            var dataRecordIn = new DataRecord(ConversionCount, FrequencyCountExtended);
            var dataRecordInLDL = new DataRecord(ConversionCount, FrequencyCountExtended);
            var FhttdRel = new DataRecord(ConversionCount, FrequencyCountExtended);
            var t2 = new DataRecord(ConversionCount, FrequencyCountExtended);
            var dataRecordOutRel = new DataRecord(ConversionCount, FrequencyCountExtended);
            var dataRecordOutRelLDL = new DataRecord(ConversionCount, FrequencyCountExtended);
            var Fhsmp = new DataRecord(ConversionCount, FrequencyCountExtended);
            var smpLDL = new DataRecord(ConversionCount, FrequencyCountExtended);
            var HLodB = new DataRecord(ConversionCount, FrequencyCountExtended);
            var HTodB = new DataRecord(ConversionCount, FrequencyCountExtended);
            var PTmod = new DataRecord(ConversionCount, FrequencyCountExtended);
            var LevelIn = new DataRecord(ConversionCount, FrequencyCountExtended);
            var lEQWeighted = new DataRecord(ConversionCount, FrequencyCountExtended);
            var SpeechSpectrum = new DataRecord(ConversionCount, FrequencyCountExtended);
            var soundField = new DataRecord(ConversionCount, FrequencyCountExtended);
            // Fixed flags passed unchanged to the native helpers.
            var ApplicationVersion = (short)1;
            var Limiter = (short)0;
            var Padding = (short)0;
            var Central = (short)0;
            var Increment = (short)2;


            // Clears the Conversion text of six of the buffers to null characters; the others keep
            // their constructed content.
            for (int i = 0; i < ConversionCount; i++)
            {
                dataRecordIn.Conversion[i] = '\0';
                dataRecordInLDL.Conversion[i] = '\0';
                FhttdRel.Conversion[i] = '\0';
                dataRecordOutRel.Conversion[i] = '\0';
                dataRecordOutRelLDL.Conversion[i] = '\0';
                SpeechSpectrum.Conversion[i] = '\0';
            }

            /* INITIAL TARGET CALCULATION */

            int aux = (DSLFrequencies.Length) - 1;

            // Packs each threshold as round((threshold − correction)·10). Example: 40 dB with a
            // correction of 5 gives 350. Math.Round rounds halves to even here, so 122.5 becomes
            // 122, while the second pass rounds it away from zero to 123.
            foreach (short frequency in DSLFrequencies)
            {
                var frequencyIdx = FittingRuleDSLConstants.NormLDL.IndexOfFrequency(frequency);
                dataRecordIn.Values[frequencyIdx] = (short)Math.Round(((LocalCopy.AirConduction[frequency] - FittingRuleDSLConstants.HL6cc2cc[frequency]) * 10), 0);
                dataRecordIn.Values[frequencyIdx] = Math.Max((short)0, dataRecordIn.Values[frequencyIdx]);

                // Clamps to at least 0; the last DSL position is capped at 900 and every other at
                // 1140.
                dataRecordIn.Values[frequencyIdx] = frequencyIdx == aux ? Math.Min((short)900, dataRecordIn.Values[frequencyIdx]) : Math.Min((short)1140, dataRecordIn.Values[frequencyIdx]);

                // These buffers are set to -999 at each DSL position before the first native call.
                FhttdRel.Values[frequencyIdx] = -999;
                Fhsmp.Values[frequencyIdx] = -999;
                dataRecordInLDL.Values[frequencyIdx] = -999;
                dataRecordOutRel.Values[frequencyIdx] = -999;
                dataRecordOutRelLDL.Values[frequencyIdx] = -999;
                SpeechSpectrum.Values[frequencyIdx] = -999;
            }

            // BTE and OpenFit map to 0, CIC to 1, ITC to 2 and ITE to 3; any other aid type keeps
            // 0.
            short aidTypeValue = 0;
            switch (this.AidType)
            {
                case AidTypes.BTE:
                    aidTypeValue = 0;
                    break;
                case AidTypes.OpenFit:
                    aidTypeValue = 0;
                    break;
                case AidTypes.CIC:
                    aidTypeValue = 1;
                    break;
                case AidTypes.ITC:
                    aidTypeValue = 2;
                    break;
                case AidTypes.ITE:
                    aidTypeValue = 3;
                    break;
            }

            // Supra-aural maps to 1 and insert phones to 0; any other phone type throws here.
            var TE_STD = (short)(this.Source.MeasuredPhoneType == AudiometerPhoneType.SupraAuralHeadPhone  ? 1 : (this.Source.MeasuredPhoneType == AudiometerPhoneType.InsertEarPhone ? 0 : -1));
            if (TE_STD == -1)
            {
                throw new Exception("Invalid Audiometer Headphones type");
            }
            // Age in months times 10, cast to short. Example: 24 months gives 240. Above 3276
            // months the value no longer fits and wraps under the default unchecked conversion.
            short Age_in = (short)(this.AgeInMonths * FrequencyCountExtended);

            // The first pass works from the thresholds and fills t2, which the upper-limit and
            // output helpers read afterwards.
            DslWrapperNative.CalcThresholdHelper(Age_in, TE_STD, Central, aidTypeValue, Padding, ref dataRecordIn, ref dataRecordInLDL, ref FhttdRel,
                ref t2, ref dataRecordOutRelLDL);

            /*** output limiting (upper limits) ***/

            DslWrapperNative.CalcUpperLimitHelper(Age_in, TE_STD, aidTypeValue, Padding, ref t2, ref FhttdRel, ref HLodB, ref HTodB);

            /* applying LDL to original values  */

            foreach (short frequency in DSLFrequencies)
            {
                // The second pass packs ImpLDL instead of the thresholds, with the same
                // correction, scale and clamps.
                var frequencyIdx = FittingRuleDSLConstants.NormLDL.IndexOfFrequency(frequency);
                dataRecordIn.Values[frequencyIdx] = (short)Math.Round((ImpLDL[frequency] - FittingRuleDSLConstants.HL6cc2cc[frequency]) * 10, 0, MidpointRounding.AwayFromZero);
                dataRecordIn.Values[frequencyIdx] = Math.Max((short)0, dataRecordIn.Values[frequencyIdx]);
                dataRecordIn.Values[frequencyIdx] = frequencyIdx == aux ? Math.Min((short)900, dataRecordIn.Values[frequencyIdx]) : Math.Min((short)1140, dataRecordIn.Values[frequencyIdx]);
            }

            /* OUTPUT FITTING */

            DslWrapperNative.CalcThresholdHelper(Age_in, TE_STD, Central, aidTypeValue, Padding, ref dataRecordIn, ref dataRecordInLDL, ref FhttdRel,
                ref dataRecordOutRel, ref dataRecordOutRelLDL);

            // Measured or reduced discomfort data take the outputs of the second pass; otherwise
            // the default limits from CalcUpperLimitHelper are used. The /10.0 converts tenths to
            // dB, so 1105 becomes 110.5.
            foreach (short frequency in DSLFrequencies)
            {
                var frequencyIdx = FittingRuleDSLConstants.NormLDL.IndexOfFrequency(frequency);
                if (!LDLMissing || LDLReduced)
                {
                    smpLDL.Values[frequencyIdx] = dataRecordOutRel.Values[frequencyIdx];
                    CoupOMax[frequency] = dataRecordOutRelLDL.Values[frequencyIdx] / 10.0;
                }
                else
                {
                    smpLDL.Values[frequencyIdx] = HLodB.Values[frequencyIdx];
                    CoupOMax[frequency] = HTodB.Values[frequencyIdx] / 10.0;
                }
            }

            DslWrapperNative.GetSpeechSpectrumHelper(ApplicationVersion, ref SpeechSpectrum);

            // Starts each DSL position at an input level of 500 (50 dB in tenths) and sets the
            // sound field value to 10.
            for (int i = 0; i < DSLFrequencies.Length; i++)
            {
                lEQWeighted.Values[i] = 500;
                soundField.Values[i] = FrequencyCountExtended;
            }

            // A fresh collection on each run, so curves from earlier calls do not remain.
            this.localTargets = [];

            // The step between input levels is 15 or 20 dB in tenths. Example with 200: soft 500,
            // medium 700, loud 900.
            var loudnessCorrection = CurveConfig == PowerBands.BCenter11 ? (short)150 : (short)200;
            double bcorr = 0d;
            var inputs = new[] { InputLevel.Soft, InputLevel.Medium, InputLevel.Loud };
            InputLevel inputLevels = 0;

            // Soft, Normal and Loud once each, in ascending order, because lEQWeighted keeps
            // growing across passes.
            foreach (int input in inputs)
            {
                // Each enum value is converted to int and mapped back by cases 1 to 3. Values of 0
                // or below are skipped, and any other value keeps the previous inputLevels.
                if (input > 0)
                {
                    switch (input)
                    {
                        case 1:
                            inputLevels = InputLevel.Soft;
                            break;
                        case 2:
                            inputLevels = InputLevel.Medium;
                            break;
                        case 3:
                            inputLevels = InputLevel.Loud;
                            break;
                    }

                    // Adds the curve before it is filled, because the loop below looks it up by
                    // input level.
                    this.localTargets.Add(new DomainCurve(CurveType.AirConduction, this.DSLFrequencies, inputLevels, double.NaN));

                    /*** output calc ***/
                    DslWrapperNative.CalcOutputHelper(Age_in, aidTypeValue, Padding, ApplicationVersion, Limiter, Central, Increment, ref lEQWeighted, ref soundField, ref Fhsmp, ref t2, ref smpLDL, ref HLodB, ref PTmod, ref LevelIn);

                    // Target = round((PTmod − input level)/10) − SFtoEarCanal + binaural
                    // correction. Example: PTmod 850 at input 500 gives 35 dB before the two
                    // corrections are applied.
                    foreach (var frequency in this.DSLFrequencies)
                    {
                        var frequencyIdx = FittingRuleDSLConstants.NormLDL.IndexOfFrequency(frequency);
                        bcorr = FittingRule.BinauralCorrection(this.AidQuantity, frequencyIdx);
                        this.localTargets.GetCurveByInputLevel(inputLevels)[frequency] = Math.Round((PTmod.Values[frequencyIdx] - lEQWeighted.Values[frequencyIdx]) / 10.0, 0, MidpointRounding.AwayFromZero) - FittingRuleDSLConstants.SFtoEarCanal[frequency] + bcorr;

                        // Raised after use, so the next, louder pass reads the higher input level.
                        lEQWeighted.Values[frequencyIdx] += loudnessCorrection; // # power curve input levels
                    }
                }
            }
        }

        /// <summary>
        /// Install the initial targets onto the interface
        /// </summary>
        private void InstallTargets()
        {
            // Reuses the existing list, cleared, or creates one, so only the three new curves
            // remain.
            if (this._PureToneTargets == null)
            {
                this._PureToneTargets = [];
            }
            else
            {
                this._PureToneTargets.Clear();
            }

            // Uses the same level mapping as CreateInitialTargets, so localTargets must already
            // hold a curve for each level.
            var inputs = new[] { InputLevel.Soft, InputLevel.Medium, InputLevel.Loud };
            InputLevel inputLevels = 0;

            foreach (int input in inputs)
            {
                if (input > 0)
                {
                    switch (input)
                    {
                        case 1:
                            inputLevels = InputLevel.Soft;
                            break;
                        case 2:
                            inputLevels = InputLevel.Medium;
                            break;
                        case 3:
                            inputLevels = InputLevel.Loud;
                            break;
                    }

                    this._PureToneTargets.Add(new DomainCurve(CurveType.AirConduction, this.DSLFrequencies, inputLevels, double.NaN));

                    /*** target output level for Soft, Normal, and Loud input levels at full gain ***/
                    foreach (var frequency in this.DSLFrequencies)
                    {
                        // Each level adds its own offset table, indexed by frequency, to the curve
                        // computed for it.
                        switch (inputLevels)
                        {
                            case InputLevel.Soft:
                                this._PureToneTargets.GetCurveByInputLevel(inputLevels)[frequency] = this.localTargets.GetCurveByInputLevel(inputLevels)[frequency] + FittingRuleDSLConstants.DSLmodOffsetsSoft[frequency];
                                break;
                            case InputLevel.Medium:
                                this._PureToneTargets.GetCurveByInputLevel(inputLevels)[frequency] = this.localTargets.GetCurveByInputLevel(inputLevels)[frequency] + FittingRuleDSLConstants.DSLmodOffsetsNorm[frequency];
                                break;
                            case InputLevel.Loud:
                                this._PureToneTargets.GetCurveByInputLevel(inputLevels)[frequency] = this.localTargets.GetCurveByInputLevel(inputLevels)[frequency] + FittingRuleDSLConstants.DSLmodOffsetsLoud[frequency];
                                break;
                        }
                    }
                }
            }
        }
    }
}
