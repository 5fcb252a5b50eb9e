/*
 * Derives soft, medium and loud pure-tone target curves, speech targets and an MPO curve from an
 * audiogram, as a FittingRule subclass driven by Process. Process runs fixed stages that hand data
 * to each other through private fields: PrepareSource builds LocalCopy with adjusted thresholds,
 * the air-bone gap and LDL stages fill AirBoneGapData, GenLDLData, ImpLDL, ImpLLC and ImpULC, and
 * CreateInitialTargets turns these into localTargets and THR2KFac. ApplyCorrections and
 * ApplyOffsets reshape localTargets, InstallTargets copies them into _PureToneTargets,
 * MakeTargetsWithinCR limits the gap between levels, and InstallSpeechTargets and ProcessMPO
 * derive further curves. PostProcess then adds experience and bandwidth corrections and hands the
 * targets to the base class, so each stage relies on fields set by the stages before it.
 */
namespace CyveZo.XPlatform.FittingRules.Proprietary
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Curves;
    using CyveZo.XPlatform.FittingRules.Interfaces;

    public class BAFA : FittingRule
    {
        #region Private Constants

        /// <summary>
        /// Used in two roles: in CreateInitialTargets as the floor and divisor of the threshold
        /// weight difSpeechArea, and in MakeTargetsWithinCR as the largest gap allowed between
        /// adjacent input levels.
        /// </summary>
        private const double POWERBAND_507080_INPUTLEVELS_GAIN_DIFF = 15.0;

        #endregion

        #region Static Data

        /// <summary>
        /// Selects the level blending in InstallTargets; with its value Occluded the soft, medium
        /// and loud targets are copied from localTargets as they are.
        /// </summary>
        private readonly Vents Vent = Vents.Occluded;

        #endregion Static Data

        #region Private Fields

        /// <summary>
        /// Working audiogram rebuilt by PrepareSource on each Process; later stages read thresholds
        /// from it, and ComputeImpairedData may lower some of its thresholds.
        /// </summary>
        private Audiogram LocalCopy;

        /// <summary>
        /// Per-frequency air-bone gap, clamped to 0..40 where it is written; ComputeAirBoneGapData
        /// replaces it with a freshly created table on each run.
        /// </summary>
        private DoubleValues AirBoneGapData = BAFAFittingRuleConstants.Creator.Create();

        /// <summary>
        /// Soft, medium and loud working targets made by CreateInitialTargets and reshaped by
        /// ApplyCorrections and ApplyOffsets before InstallTargets copies them out.
        /// </summary>
        private CurveCollection localTargets;

        /// <summary>
        /// LDL estimated from the thresholds alone by ComputeGenLDLData; it is created only in the
        /// parameterized constructor.
        /// </summary>
        private readonly DomainCurve GenLDLData;

        /// <summary>
        /// Impaired LDL per frequency: the adjusted measured UCL, or a copy of GenLDLData when the
        /// UCL cannot be used; ProcessMPOUsingOldWay also reads it.
        /// </summary>
        private DoubleValues ImpLDL = BAFAFittingRuleConstants.Creator.Create();

        /// <summary>
        /// Lower comfort level per frequency, scaled from the threshold by ComputeImpairedData; it
        /// drives the soft target.
        /// </summary>
        private readonly DoubleValues ImpLLC = BAFAFittingRuleConstants.Creator.Create();

        /// <summary>
        /// Upper comfort level per frequency, scaled like ImpLLC; it drives the loud target.
        /// </summary>
        private readonly DoubleValues ImpULC = BAFAFittingRuleConstants.Creator.Create();

        /// <summary>
        /// Product factor set by CreateInitialTargets and read by ApplyCorrections to scale the
        /// CorNal correction, so those two must run in that order.
        /// </summary>
        private double THR2KFac;

        /// <summary>
        /// Coupler last requested through SetCouplerType; the rear-target offsets follow it.
        /// </summary>
        private CouplerTypes? requestedCouplerType;

        #endregion Private Fields

        /// <summary>
        /// Default constructor
        /// </summary>
        public BAFA()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BAFA"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="frequencySet">FrequencySet to operate on, Standard by default.</param>
        public BAFA(Audiogram source, FrequencySet frequencySet = FrequencySet.Basic)
            : base(source, frequencySet)
        {
            // Sized to BAFAFrequencies, which depends on the FrequencySet given to the base
            // constructor, so this must follow the base call.
            this.GenLDLData = new DomainCurve(CurveType.LDL, this.BAFAFrequencies, InputLevel.None, double.NaN);
            base.UseFirstFitOffsets = true;
        }

        #region Private Properties

        /// <summary>
        /// Frequency list every stage iterates; a FrequencySet other than Basic or Extended throws
        /// here, which already happens during construction because GenLDLData uses this list.
        /// </summary>
        private short[] BAFAFrequencies
        {
            get
            {
                if (this.FrequencySet == FrequencySet.Basic)
                {
                    return BAFAFittingRuleConstants.BAFAFrequenciesNormal;
                }

                if (this.FrequencySet == FrequencySet.Extended)
                {
                    return BAFAFittingRuleConstants.BAFAFrequencies;
                }

                throw new NotSupportedException($"Fitting Rule does not support Frequency Set: {this.FrequencySet}");
            }
        }

        #endregion Private Properties

        #region Public Methods

        /// <summary>
        /// Keeps two coupler values apart: the base field _CouplerType is set to EarSimulator
        /// before the MPO offsets are rebuilt, while the requested type is kept in
        /// requestedCouplerType for the rear-target offsets, here and again in PostProcess. A
        /// display update is raised when the request differs from the stored field or forceRefresh
        /// is set.
        /// </summary>
        public override void SetCouplerType(CouplerTypes couplerType, bool forceRefresh = false)
        {
            // Compared before the overwrite below; as long as nothing else changes the field, a
            // later request for any type other than EarSimulator counts as a change each time.
            var diffmpo = couplerType != this._CouplerType;
            this._CouplerType = CouplerTypes.EarSimulator;
            this.InitializeCouplerMPOOffsets();

            // Stored so PostProcess can rebuild the rear-target offsets for the requested coupler
            // after _CouplerType was replaced.
            this.requestedCouplerType = couplerType;
            this.InitializeRearTargetsOffsets(couplerType);

            if (diffmpo || forceRefresh)
            {
                base.OnDisplayTargetUpdated();
            }
        }

        #endregion Public Methods

        /// <summary>
        /// Fallback MPO: copies ImpLDL at a fixed list of frequencies, with 8000 Hz added for the
        /// Extended set, into a new MPO curve that is cloned into _MPO. Needs ComputeImpairedData
        /// to have filled ImpLDL at each listed frequency.
        /// </summary>
        private void ProcessMPOUsingOldWay()
        {
            List<short> frequencies = new List<short>(new short[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 });

            if (this.FrequencySet == FrequencySet.Extended)
            {
                frequencies.Add(8000);
            }

            DomainCurve mpo = new DomainCurve(CurveType.MPO, frequencies.ToArray(), InputLevel.None, double.NaN);

            foreach (short iFreq in frequencies)
            {
                mpo[iFreq] = this.ImpLDL[iFreq];
            }

            this._MPO = Utils.Clone(mpo) as DomainCurve;
        }

        private void ProcessMPO()
        {
            // A non-null curve from SafeFitMPO replaces _MPO directly; only a null result sends
            // control to the ImpLDL-based fallback.
            var safeMPO = SafeFitMPO.GetSafeMPOCurve(base.Source, base.FrequencySet);

            if (safeMPO != null)
            {
                this._MPO = safeMPO;
            }
            else
            {
                this.ProcessMPOUsingOldWay();
            }
        }

        /// <summary>
        /// Adds per-frequency experience corrections to each pure-tone target according to its
        /// input level. It runs from PostProcess, so it acts after MakeTargetsWithinCR and
        /// InstallSpeechTargets; its additions are not in the speech targets and are not limited by
        /// the level-gap rule.
        /// </summary>
        protected override void ProcessExperienceCorrections()
        {
            // Experience levels not named in the switch keep DefaultValues for all three input
            // levels.
            DoubleValues exp50 = BAFAFittingRuleConstants.DefaultValues;
            DoubleValues exp70 = BAFAFittingRuleConstants.DefaultValues;
            DoubleValues exp90 = BAFAFittingRuleConstants.DefaultValues;

            switch (this.ExperienceLevel)
            {
                // FirstTimeUser and Standard share the same tables.
                case ExperienceLevels.FirstTimeUser:
                case ExperienceLevels.Standard:
                    {
                        exp50 = BAFAFittingRuleConstants.FirstTimeUser50;
                        exp70 = BAFAFittingRuleConstants.FirstTimeUser70;
                        exp90 = BAFAFittingRuleConstants.FirstTimeUser90;
                        break;
                    }

                case ExperienceLevels.ExperienceLinear:
                    {
                        exp50 = BAFAFittingRuleConstants.PrevLin50;
                        exp70 = BAFAFittingRuleConstants.PrevLin70;
                        exp90 = BAFAFittingRuleConstants.PrevLin90;
                        break;
                    }
            }

            DoubleValues expCorrection = BAFAFittingRuleConstants.DefaultValues;

            foreach (DomainCurve curve in this._PureToneTargets)
            {
                switch (curve.SoundInputLevel)
                {
                    case InputLevel.Soft:
                        expCorrection = exp50;
                        break;
                    case InputLevel.Medium:
                        expCorrection = exp70;
                        break;

                    case InputLevel.Loud:
                        expCorrection = exp90;
                        break;
                }

                // A curve whose selected table is null is left unchanged.
                if (expCorrection != null)
                {
                    foreach (short f in this.BAFAFrequencies)
                    {
                        curve[f] += expCorrection[f];
                    }
                }
            }
        }

        /// <summary>
        /// Stage order carries the data: for example CreateInitialTargets needs AirBoneGapData,
        /// ImpLLC and ImpULC, ProcessMPO may fall back to ImpLDL, and PostProcess must come last
        /// because it corrects and publishes the installed targets.
        /// </summary>
        public override void Process()
        {
            this.InitializeCommonParams();
            this.PrepareSource();
            this.ComputeAirBoneGapData();
            this.ComputeGenLDLData();
            this.ComputeImpairedData();
            this.CreateInitialTargets();
            this.ApplyCorrections();
            this.ApplyOffsets();
            this.InstallTargets();
            this.MakeTargetsWithinCR();
            this.InstallSpeechTargets();
            this.ProcessMPO();
            this.PostProcess();
        }

        /// <summary>
        /// Experience corrections come first, then rear and OSPL offsets, then the 8000 Hz rebuild,
        /// which recomputes 8000 Hz from the already corrected 6000 Hz value; only after that do
        /// the base class custom offsets, linear targets and aided gain curves run.
        /// </summary>
        protected override void PostProcess()
        {
            this.ProcessExperienceCorrections();
            // Uses the coupler last requested through SetCouplerType; before any such call it
            // falls back to _CouplerType.
            this.InitializeRearTargetsOffsets(this.requestedCouplerType ?? this._CouplerType);

            this.InitializeOSPLTargetsOffsets();

            // Apply the 6-8kHz correction for the extended frequency set.
            this.ApplyExtendedBandWidthCorrection();

            base.ApplyCustomOffsets(this._PureToneTargets);
            base.GenerateLinearsTargets();
            base.GenerateAidedGainCurves();
            base.PureToneTargets = this._PureToneTargets;
        }

        /// <summary>
        /// Later stages read thresholds from LocalCopy, but ComputeGenLDLData, ApplyCorrections and
        /// ApplyExtendedBandWidthCorrection read Source.AirConduction, so they see thresholds
        /// without the 250 Hz cap or the transducer offsets added here.
        /// </summary>
        private void PrepareSource()
        {
            this.LocalCopy = null;
            this.LocalCopy = new Audiogram(Source.Side, this.BAFAFrequencies);

            this.LocalCopy.CopyAudiogramValues(Source);
            this.LocalCopy.AirConduction.ApplyMinLimit(0.0);
            this.LocalCopy.AirConduction.Prepare();

            this.LocalCopy.UnComfortableLevel = Utils.Clone(this.Source.UnComfortableLevel) as AudiogramCurve;
            this.LocalCopy.UnComfortableLevel.Prepare();

            this.LocalCopy.BoneConduction = this.GetBoneConductionCurve(this.Source);

            // Caps 250 Hz at 5 dB above 500 Hz, before the transducer offsets are added; e.g. 60
            // at 250 Hz with 40 at 500 Hz becomes 45.
            LocalCopy.AirConduction[250] = Math.Min(LocalCopy.AirConduction[250], LocalCopy.AirConduction[500] + 5);
            
            foreach (short f in this.BAFAFrequencies)
            {
                // Unknown phone types get the HL6cc2cc table and inserts get InsPhThr, both looked
                // up by frequency; any other phone type leaves the threshold as it is.
                switch (this.Source.MeasuredPhoneType)
                {
                    case CyveZo.XPlatform.Curves.AudiometerPhoneType.Unknown:
                        this.LocalCopy.AirConduction[f] = this.LocalCopy.AirConduction[f] + BAFAFittingRuleConstants.HL6cc2cc[f];
                        break;
                    case AudiometerPhoneType.Insert:
                        this.LocalCopy.AirConduction[f] = this.LocalCopy.AirConduction[f] + BAFAFittingRuleConstants.InsPhThr[f];
                        break;
                }
            }
        }

        /// <summary>
        /// Needs LocalCopy from PrepareSource. Each frequency from the second on takes its own
        /// measured gap or, when that is zero or unmeasured, half of a positive gap at the next or
        /// else the previous frequency. Example: unmeasured at 1000 Hz with air 60 and bone 30 at
        /// the next frequency gives 15.
        /// </summary>
        private void ComputeAirBoneGapData()
        {
            this.AirBoneGapData = BAFAFittingRuleConstants.Creator.Create();

            // Without any bone data, or with UseBoneConduction off, the freshly created table is
            // kept as it is.
            bool boneConductionIsAvailable = this.UseBoneConduction && this.LocalCopy.BoneConduction.AssignedFrequencies.Count > 0;

            if (boneConductionIsAvailable)
            {
                for (int n = 1; n < this.BAFAFrequencies.Length; n++)
                {
                    short f = this.BAFAFrequencies[n];
                    short fSixHz = this.BAFAFrequencies[n - 1];
                    // At the last frequency this is -1, never an assigned frequency, so no
                    // next-frequency fallback applies there.
                    short fEightHz = n + 1 >= this.BAFAFrequencies.Length ? (short)-1 : this.BAFAFrequencies[n + 1];

                    double abg = 0;
                    double abgEightHz = 0;
                    double abgNatural = 0;

                    if (this.LocalCopy.BoneConduction.AssignedFrequencies.Contains(f))
                    {
                        abg = this.LocalCopy.AirConduction[f] - this.LocalCopy.BoneConduction[f];
                    }

                    if (this.LocalCopy.BoneConduction.AssignedFrequencies.Contains(fEightHz))
                    {
                        abgEightHz = this.LocalCopy.AirConduction[fEightHz] - this.LocalCopy.BoneConduction[fEightHz];
                    }

                    if (this.LocalCopy.BoneConduction.AssignedFrequencies.Contains(fSixHz))
                    {
                        abgNatural = this.LocalCopy.AirConduction[fSixHz] - this.LocalCopy.BoneConduction[fSixHz];
                    }

                    // A measured gap of exactly 0 is treated like a missing one. Neighbour gaps
                    // come from measured values, not from AirBoneGapData, so halving never chains
                    // across several frequencies.
                    abg = abg == 0 && abgEightHz > 0 ? abgEightHz / 2.0 : abg == 0 && abgNatural > 0 ? abgNatural / 2.0 : abg;
                    abg = Math.Max(0.0, Math.Min(40.0, abg));
                    this.AirBoneGapData[f] = abg;

                    // The loop starts at index 1, so the first frequency is set only here, to the
                    // second frequency's gap.
                    if (n == 1)
                    {
                        this.AirBoneGapData[fSixHz] = abg;
                    }
                }
            }
        }

        /// <summary>
        /// LDL = NormLdl + RangeLdl * (threshold / Factor85)^2 with the threshold capped at 90; a
        /// threshold of 0 gives NormLdl and one equal to Factor85 gives NormLdl + RangeLdl. Reads
        /// Source, so the LocalCopy adjustments do not enter.
        /// </summary>
        private void ComputeGenLDLData()
        {
            foreach (short f in this.BAFAFrequencies)
            {
                double audiometricThreshold = this.Source.AirConduction[f];
                audiometricThreshold = Math.Min(audiometricThreshold, 90.0); // Standard LDL calcs cap at 90dB audiometric threshold
                this.GenLDLData[f] = BAFAFittingRuleConstants.NormLdl[f] + BAFAFittingRuleConstants.RangeLdl[f] * Math.Pow(audiometricThreshold / BAFAFittingRuleConstants.Factor85[f], 2);
            }
        }

        /// <summary>
        /// Sets ImpLDL from the UCL when usable, otherwise from GenLDLData, then derives ImpLLC and
        /// ImpULC. When the UCL is not an AudiogramCurve it returns at once and all three keep
        /// their earlier values.
        /// </summary>
        private void ComputeImpairedData()
        {
            var uclCurve = this.LocalCopy.UnComfortableLevel as AudiogramCurve;
            if (uclCurve == null)
            {
                return;
            }

            // The UCL counts as usable when 500, 2000 and 4000 Hz are measured, or when only 4000
            // Hz is missing but 500, 1000 and 2000 Hz are present, in which case 4000 Hz takes the
            // 2000 Hz value.
            bool fsixHzAssumed = false;
            bool missingUclFreqs = uclCurve.AssignedFrequencies.Count == 0;
            if (!missingUclFreqs)
            {
                // 500Hz, 2kHz or 4kHz wasn't measured
                missingUclFreqs = !uclCurve.AssignedFrequencies.Contains(500) || !uclCurve.AssignedFrequencies.Contains(2000) || !uclCurve.AssignedFrequencies.Contains(4000);

                // Try and determine if 500Hz, 1k and 2kHz sufficient to derive 4kHz
                if (missingUclFreqs && uclCurve.AssignedFrequencies.Contains(500) && uclCurve.AssignedFrequencies.Contains(1000) && uclCurve.AssignedFrequencies.Contains(2000))
                {
                    uclCurve[4000] = uclCurve[2000];
                    fsixHzAssumed = true;
                }
            }

            // With UseUCL off this fallback is taken whatever UCL frequencies exist.
            if (missingUclFreqs && !fsixHzAssumed || !base.UseUCL)
            {
                // Fall back to the old (missing UCL values at compliant frequence points)
                this.ImpLDL = BAFAFittingRuleConstants.Creator.Create(this.GenLDLData.GetIntensities());
            }
            else
            {
                // Build a copy of the Frequencies list as we want to manipulate the original list 
                List<short> frequency = new List<short>(uclCurve.AssignedFrequencies);

                // Each measured UCL gets the transducer table value plus 8, is clamped between
                // NormLdl - 12 and GenLDL + 20, and is kept clear of the threshold. Here the int
                // fidix indexes the tables by position where other stages pass the short
                // frequency; a frequency not in BAFAFrequencies uses the last position.
                foreach (short f in frequency)
                {
                    bool supported = this.BAFAFrequencies.Contains(f);

                    // Last item is used where the measured freq is not supported
                    int fidix = this.BAFAFrequencies.Length - 1;
                    if (supported)
                    {
                        fidix = BAFAFittingRuleConstants.Factor85.IndexOfFrequency(f);
                    }

                    switch (this.Source.MeasuredPhoneType)
                    {
                        case CyveZo.XPlatform.Curves.AudiometerPhoneType.Unknown:
                            uclCurve[f] += BAFAFittingRuleConstants.HL6cc2cc[fidix] + 8.0;
                            break;
                        case AudiometerPhoneType.Insert:
                            uclCurve[f] += BAFAFittingRuleConstants.InsPhThr[fidix] + 8.0;
                            break;
                    }

                    uclCurve[f] = Math.Max(uclCurve[f], BAFAFittingRuleConstants.NormLdl[fidix] - 12.0);
                    uclCurve[f] = Math.Min(uclCurve[f], this.GenLDLData[f] + 20.0);

                    // Example: UCL 70 with threshold 68 is below 73, so the UCL becomes (70 + 68)
                    // / 2 + 5 = 74 and a measured threshold drops to 64, leaving a 10 dB range.
                    if (uclCurve[f] < (this.LocalCopy.AirConduction[f] + 5))
                    {
                        uclCurve[f] = (uclCurve[f] + this.LocalCopy.AirConduction[f]) / 2.0 + 5;

                        if (this.LocalCopy.AirConduction.AssignedFrequencies.Contains(f))
                        {
                            this.LocalCopy.AirConduction[f] = uclCurve[f] - 10;
                        }
                    }
                }

                // ImpLDL takes the UCL curve value at every BAFAFrequencies point, measured there
                // or not.
                foreach (short f in this.BAFAFrequencies)
                {
                    ImpLDL[f] = uclCurve[f];
                }
            }

            // impLc is the averaged LDL's distance above threshold divided by the normal
            // LDL-to-threshold range, and it scales the normal LLC and ULC offsets onto this ear.
            // Example: averaged LDL 100, threshold 50 and a normal range of 100 give 0.5, so a
            // normal LLC 40 above normal threshold puts ImpLLC at 70.
            foreach (short f in this.BAFAFrequencies)
            {
                double impLc = ((this.ImpLDL[f] + this.GenLDLData[f]) / 2.0 - this.LocalCopy.AirConduction[f]) / (BAFAFittingRuleConstants.NormLdl[f] - BAFAFittingRuleConstants.NormThr[f]);
                this.ImpLLC[f] = this.LocalCopy.AirConduction[f] + impLc * (BAFAFittingRuleConstants.NormLlc[f] - BAFAFittingRuleConstants.NormThr[f]);
                this.ImpULC[f] = this.LocalCopy.AirConduction[f] + impLc * (BAFAFittingRuleConstants.NormUlc[f] - BAFAFittingRuleConstants.NormThr[f]);
            }
        }

        /// <summary>
        /// Loud starts from ImpULC and soft from a blend of ImpLLC and the threshold, each plus a
        /// weighted air-bone gap; both are then pulled toward their five-frequency means, loud is
        /// limited by soft, and moderate is placed between them. THR2KFac is also set here for
        /// ApplyCorrections.
        /// </summary>
        private void CreateInitialTargets()
        {
            this.localTargets = new CurveCollection();

            DomainCurve softCurve = new DomainCurve(CurveType.Target, this.BAFAFrequencies, InputLevel.Soft, double.NaN);
            DomainCurve loudCurve = new DomainCurve(CurveType.Target, this.BAFAFrequencies, InputLevel.Loud, double.NaN);
            DomainCurve moderateCurve = new DomainCurve(CurveType.Target, this.BAFAFrequencies, InputLevel.Medium, double.NaN);

            this.localTargets.Add(softCurve);
            this.localTargets.Add(moderateCurve);
            this.localTargets.Add(loudCurve);

            double averageInsertionLoud = 0;
            double averageInsertionSoft = 0;

            foreach (short f in this.BAFAFrequencies)
            {
                loudCurve[f] = this.ImpULC[f] - BAFAFittingRuleConstants.NormUlc[f] + BAFAFittingRuleConstants.LoudABGW[f] * this.AirBoneGapData[f];
                // difSpeechArea is never below 1: thresholds up to 15 above NormThr give 1 and 30
                // above give 2; it weights ImpLLC against the threshold in the soft formula.
                double difSpeechArea = this.LocalCopy.AirConduction[f] - BAFAFittingRuleConstants.NormThr[f];
                difSpeechArea = Math.Max(POWERBAND_507080_INPUTLEVELS_GAIN_DIFF, difSpeechArea) / POWERBAND_507080_INPUTLEVELS_GAIN_DIFF;
                // Above 2000 Hz a threshold over 65 counts only half its excess; e.g. 85 becomes
                // 75.
                double altLoudThreshold = f > 2000 && this.LocalCopy.AirConduction[f] > 65 ? 65 + (this.LocalCopy.AirConduction[f] - 65) / 2.0 : this.LocalCopy.AirConduction[f];
                // The weighted mean of ImpLLC and the adjusted threshold minus the equally
                // weighted mean of NormLlc and NormThr is rounded to whole dB; the air-bone gap
                // term is added after rounding.
                softCurve[f] = Math.Round((difSpeechArea * this.ImpLLC[f] + (altLoudThreshold)) / (difSpeechArea + 1.0) -
                          (difSpeechArea * BAFAFittingRuleConstants.NormLlc[f] + BAFAFittingRuleConstants.NormThr[f]) / (difSpeechArea + 1.0), 0) + BAFAFittingRuleConstants.SoftABGW[f] * this.AirBoneGapData[f];

                // Only these five frequencies feed the means, which are divided by 5 below.
                switch (f)
                {
                    case 250:
                    case 500:
                    case 1000:
                    case 2000:
                    case 4000:
                        {
                            averageInsertionSoft += softCurve[f];
                            averageInsertionLoud += loudCurve[f];
                            break;
                        }
                }
            }

            averageInsertionSoft /= 5.0;
            averageInsertionLoud /= 5.0;

            this.THR2KFac = 1;

            foreach (short f in this.BAFAFrequencies)
            {
                // Each frequency with a threshold above 80 multiplies the factor by a term from
                // the 2000 Hz threshold, not its own; e.g. 95 at 2000 Hz with two such frequencies
                // gives 0.75 * 0.75 = 0.5625, while a 2000 Hz threshold below 80 makes the term
                // above 1.
                if (this.LocalCopy.AirConduction[f] > 80.0)
                {
                    this.THR2KFac *= 1.0 - (this.LocalCopy.AirConduction[2000] - 80.0) / 60.0;
                }

                // Values above the mean move a quarter of the way toward it; e.g. soft 30 with
                // mean 20 becomes 27.5. Values at or below the mean stay.
                if (softCurve[f] > averageInsertionSoft)
                {
                    softCurve[f] = 0.75 * softCurve[f] + 0.25 * averageInsertionSoft;
                }

                if (loudCurve[f] > averageInsertionLoud)
                {
                    loudCurve[f] = 0.75 * loudCurve[f] + 0.25 * averageInsertionLoud;
                }
            }

            // The soft curve is the limit passed for loud, and moderate is formed from both
            // afterwards.
            loudCurve.ApplyMaxLimit(softCurve);

            foreach (short f in this.BAFAFrequencies)
            {
                // Moderate weights soft 3:2 against loud; soft 30 and loud 20 give 26.
                moderateCurve[f] = (3.0 * softCurve[f] + 2.0 * loudCurve[f]) / 5.0;
            }
        }

        /// <summary>
        /// Two passes over the working targets: the first narrows gaps between levels using Source
        /// thresholds, the second adds CorNal scaled by THR2KFac plus a binaural term, split 0.3,
        /// 0.4 and 0.6 over soft, moderate and loud. Every changed value is floored at 0.
        /// </summary>
        private void ApplyCorrections()
        {
            foreach (short f in this.BAFAFrequencies)
            {
                // average correction
                var softToModerateCorrection = (base.Source.AirConduction[f] - 60.0) / 60.0 *
                                            (this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f] -
                                             this.localTargets.GetCurveByInputLevel(InputLevel.Medium)[f]);
                // Positive only for thresholds above 60 with soft above moderate; e.g. threshold
                // 90, soft 30 and moderate 24 give 0.5 * 6 = 3, so soft becomes 27.
                if (softToModerateCorrection < 0)
                {
                    softToModerateCorrection = 0;
                }

                // correction curve for Soft level
                if (this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f] > 0.0)
                {
                    this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f] -= softToModerateCorrection;
                    this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f] =
                        Math.Max(
                            this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f],
                            0.0);
                }

                // Positive only for thresholds below 40 with moderate above loud, and computed
                // before moderate is lowered; e.g. threshold 25, moderate 20 and loud 11 give
                // 15/45 * 9 = 3, so moderate becomes 17 and loud 9.5.
                var moderateToLoudCorrection = (40.0 - base.Source.AirConduction[f]) / 45.0 *
                                            (this.localTargets.GetCurveByInputLevel(InputLevel.Medium)[f] -
                                             this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[f]);
                if (moderateToLoudCorrection < 0)
                {
                    moderateToLoudCorrection = 0;
                }

                // correction curve for Moderate level
                if (this.localTargets.GetCurveByInputLevel(InputLevel.Medium)[f] > 0.0)
                {
                    this.localTargets.GetCurveByInputLevel(InputLevel.Medium)[f] -= moderateToLoudCorrection;
                    this.localTargets.GetCurveByInputLevel(InputLevel.Medium)[f] =
                        Math.Max(
                            this.localTargets.GetCurveByInputLevel(InputLevel.Medium)[f],
                            0.0);
                }

                // correction curve for Loud level
                if (this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[f] > 0.0)
                {
                    this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[f] -=
                        moderateToLoudCorrection / 2.0;
                    this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[f] =
                        Math.Max(
                            this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[f],
                            0.0);
                }
            }

            // Fixed at 1, so the output-limiting term is CorNal times THR2KFac.
            double localFittingQuantity = 1.0;

            foreach (short f in this.BAFAFrequencies)
            {
                double outputLimitingCorrection = localFittingQuantity * BAFAFittingRuleConstants.CorNal[f] * this.THR2KFac;
                // The base BinauralCorrection receives AidQuantity and the frequency's position in
                // CorNal minus one; the result is floored to whole dB and loud later gets half of
                // it.
                double binauralCorrection = Math.Floor(BinauralCorrection(this.AidQuantity, BAFAFittingRuleConstants.CorNal.IndexOfFrequency(f) - 1));

                // correction for Soft level
                this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f] += 0.3 * outputLimitingCorrection + binauralCorrection;
                this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f] = Math.Max(
                    this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f],
                    0.0);

                // correction for Moderate level
                this.localTargets.GetCurveByInputLevel(InputLevel.Medium)[f] += 0.4 * outputLimitingCorrection + binauralCorrection;
                this.localTargets.GetCurveByInputLevel(InputLevel.Medium)[f] = Math.Max(
                    this.localTargets.GetCurveByInputLevel(InputLevel.Medium)[f],
                    0.0);

                // correction for Loud level
                this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[f] += 0.6 * outputLimitingCorrection + binauralCorrection / 2.0;
                this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[f] = Math.Max(
                    this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[f],
                    0.0);
            }
        }

        /// <summary>
        /// Lowers soft targets at 1500, 2000, 4000 and 6000 Hz by offsets that ramp with the soft
        /// value, then optionally shifts all levels with speech-weighted offsets. Each ramp is 0
        /// below its start, rises by half the excess and reaches its cap at 20; e.g. soft 16 at
        /// 4000 Hz gives (16 - 12) / 2 = 2.
        /// </summary>
        private void ApplyOffsets()
        {
            DomainCurve offset = new DomainCurve(CurveType.Offset, this.BAFAFrequencies, InputLevel.None, double.NaN);

            foreach (short f in this.BAFAFrequencies)
            {
                switch (f)
                {
                    case 1500:
                        offset[f] =
                            this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f] < 16.0
                                ? 0.0
                                : this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f] >= 20.0
                                    ? 2.0
                                    : (this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f] - 16.0) / 2.0;
                        break;

                    case 2000:
                        offset[f] =
                            this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f] < 14.0
                                ? 0.0
                                : this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f] >= 20.0
                                    ? 3.0
                                    : (this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f] - 14.0) / 2.0;

                        break;

                    case 4000:
                        offset[f] =
                            this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f] < 12.0
                                ? 0.0
                                : this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f] >= 20.0
                                    ? 4.0
                                    : (this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f] - 12.0) / 2.0;
                        break;

                    case 6000:
                        offset[f] =
                            this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f] < 10.0
                                ? 0.0
                                : this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f] >= 20.0
                                    ? 5.0
                                    : (this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f] - 10.0) / 2.0;
                        break;

                    default:
                        offset[f] = 0;
                        break;
                }
            }

            // Set 3kHz to mean of 2k and 4k
            offset[3000] = (offset[2000] + offset[4000]) / 2.0;

            this.localTargets.GetCurveByInputLevel(InputLevel.Soft).Subtract(offset);

            // Each weight w moves a level by w/20 of a gap, using values read before any update at
            // that frequency: moderate toward soft, loud toward moderate, soft away from moderate.
            // E.g. soft 20, moderate 15 and w 4 raise moderate to 16.
            if (this.SpeechWeightedOffsets != null && this.SpeechWeightedOffsets.Count > 0)
            {
                DomainCurve weightedOffsetsSoft = this.SpeechWeightedOffsets.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;
                DomainCurve weightedOffsetsMod = this.SpeechWeightedOffsets.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;
                DomainCurve weightedOffsetsLoud = this.SpeechWeightedOffsets.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve;

                // Missing any of the three weight curves, or a localTargets count other than 3,
                // leaves the weighting out.
                if (weightedOffsetsSoft == null || weightedOffsetsMod == null || weightedOffsetsLoud == null || this.localTargets.Count != 3)
                {
                    return;
                }

                // Normalize to softTargets
                foreach (short f in this.BAFAFrequencies)
                {
                    double softPTTarget = 0;
                    double modPTTarget = 0;
                    double loudPTTarget = 0;

                    softPTTarget = this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f];
                    modPTTarget = this.localTargets.GetCurveByInputLevel(InputLevel.Medium)[f];
                    loudPTTarget = this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[f];

                    this.localTargets.GetCurveByInputLevel(InputLevel.Medium)[f] = modPTTarget + (softPTTarget - modPTTarget) * weightedOffsetsMod[f] / 20;
                    this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[f] = loudPTTarget + (modPTTarget - loudPTTarget) * weightedOffsetsLoud[f] / 20;
                    this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f] = softPTTarget + (softPTTarget - modPTTarget) * weightedOffsetsSoft[f] / 20;
                }
            }
        }

        /// <summary>
        /// Extended set only. Rebuilds 8000 Hz in each pure-tone target as 6000 Hz minus 4, or
        /// minus 6 when Source has 6000 and 8000 Hz both measured above 65, then clips every point
        /// of those curves below 0 to 0. E.g. 6000 Hz at 20 gives 16 or 14.
        /// </summary>
        private void ApplyExtendedBandWidthCorrection()
        {
            if (this.FrequencySet != FrequencySet.Extended)
            {
                return;
            }

            int shift = 4;

            if (this.Source.AirConduction.AssignedFrequencies.Exists(x => x == 6000))
            {
                if (this.Source.AirConduction.AssignedFrequencies.Exists(x => x == 8000))
                {
                    // Check if measured 6k and 8k levels are > 65 dB to correspond
                    // with threshold. 
                    if (this.Source.AirConduction[6000] > 65 && this.Source.AirConduction[8000] > 65)
                    {
                        shift = 6;
                    }
                }
            }

            foreach (DomainCurve curve in this._PureToneTargets)
            {
                curve[8000] = curve[6000] - shift;
                foreach (DomainPoint pt in curve.CurvePoints)
                {
                    // clip value if below 0 dB
                    if (pt.Intensity < 0)
                    {
                        pt.Intensity = 0;
                    }
                }
            }

            // PostProcess assigns the property again after the remaining base steps.
            PureToneTargets = this._PureToneTargets;
        }

        /// <summary>
        /// Builds _SpeechTargets from _PureToneTargets, which InstallTargets and
        /// MakeTargetsWithinCR must already have set. The weights shift levels in the direction
        /// opposite to ApplyOffsets. Without speech-weighted offsets the three curves stay as
        /// constructed.
        /// </summary>
        private void InstallSpeechTargets()
        {
            if (this._SpeechTargets == null)
            {
                this._SpeechTargets = new CurveCollection();
            }
            else
            {
                this._SpeechTargets.Clear();
            }

            // InputLevel values 1, 2 and 3 map to Soft, Medium and Loud; the lookup below keeps a
            // level's curve from being added twice.
            Array levels = Enum.GetValues(typeof(InputLevel));

            InputLevel key = InputLevel.None;

            foreach (int x in levels)
            {
                if (x > 0)
                {
                    switch (x)
                    {
                        case 1:
                            key = InputLevel.Soft;
                            break;

                        case 2:
                            key = InputLevel.Medium;
                            break;

                        case 3:
                            key = InputLevel.Loud;
                            break;
                    }

                    // make sure it is not already in the dictionary
                    if (this._SpeechTargets.GetCurveByInputLevel(key) == null)
                    {
                        this._SpeechTargets.Add(
                            new DomainCurve(CurveType.Target, this.BAFAFrequencies, key, double.NaN));
                    }
                }
            }

            if (this.SpeechWeightedOffsets != null && this.SpeechWeightedOffsets.Count > 0)
            {
                DomainCurve weightedOffsetsSoft = this.SpeechWeightedOffsets.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;
                DomainCurve weightedOffsetsMod = this.SpeechWeightedOffsets.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;
                DomainCurve weightedOffsetsLoud = this.SpeechWeightedOffsets.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve;

                // Same guard as in ApplyOffsets; any failing part skips the weighting.
                if (weightedOffsetsSoft == null || weightedOffsetsMod == null || weightedOffsetsLoud == null || this.localTargets.Count != 3)
                {
                    return;
                }

                // Normalize to softTargets
                foreach (short f in this.BAFAFrequencies)
                {
                    double softPTTarget = 0;
                    double modPTTarget = 0;
                    double loudPTTarget = 0;

                    softPTTarget = this._PureToneTargets.GetCurveByInputLevel(InputLevel.Soft)[f];
                    modPTTarget = this._PureToneTargets.GetCurveByInputLevel(InputLevel.Medium)[f];
                    loudPTTarget = this._PureToneTargets.GetCurveByInputLevel(InputLevel.Loud)[f];

                    // E.g. soft 20, moderate 15 and w 4 give a moderate speech target of 15 - 1 =
                    // 14.
                    this._SpeechTargets.GetCurveByInputLevel(InputLevel.Medium)[f] = modPTTarget - (softPTTarget - modPTTarget) * weightedOffsetsMod[f] / 20;
                    this._SpeechTargets.GetCurveByInputLevel(InputLevel.Loud)[f] = loudPTTarget - (modPTTarget - loudPTTarget) * weightedOffsetsLoud[f] / 20;
                    this._SpeechTargets.GetCurveByInputLevel(InputLevel.Soft)[f] = softPTTarget - (softPTTarget - modPTTarget) * weightedOffsetsSoft[f] / 20;
                }
            }
        }

        /// <summary>
        /// Copies localTargets into _PureToneTargets frequency by frequency, reusing an existing
        /// collection after clearing it. For an Open vent soft blends with a 3:1 moderate-loud mix,
        /// and above 1000 Hz moderate and loud are mixed 3:1 too; moderate is copied for any vent
        /// other than Open and loud only for Occluded.
        /// </summary>
        private void InstallTargets()
        {
            if (this._PureToneTargets == null)
            {
                this._PureToneTargets = new CurveCollection();
            }
            else
            {
                this._PureToneTargets.Clear();
            }

            foreach (short f in this.BAFAFrequencies)
            {
                Array levels = Enum.GetValues(typeof(InputLevel));

                InputLevel key = InputLevel.None;

                foreach (int x in levels)
                {
                    if (x > 0)
                    {
                        switch (x)
                        {
                            case 1:
                                key = InputLevel.Soft;
                                break;

                            case 2:
                                key = InputLevel.Medium;
                                break;

                            case 3:
                                key = InputLevel.Loud;
                                break;
                        }

                        // The curves are created on the first frequency and reused for the rest.
                        if (this._PureToneTargets.GetCurveByInputLevel(key) == null)
                        {
                            this._PureToneTargets.Add(
                                new DomainCurve(CurveType.Target, this.BAFAFrequencies, key, double.NaN));
                        }

                        switch (key)
                        {
                            case InputLevel.Soft:
                                {
                                    this._PureToneTargets.GetCurveByInputLevel(key)[f] = this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f];
                                    if (this.Vent == Vents.Open)
                                    {
                                        double inVentSoftCorrection = 1.0;
                                        double outVentSoftCorrection = 1.0;

                                        // In every band the two weights add up to 3, so the
                                        // division by 3 below gives a weighted average; low bands
                                        // lean on soft, high bands on the moderate-loud mix.
                                        // Frequencies outside these bands throw.
                                        if (f >= 250 && f <= 1000)
                                        {
                                            inVentSoftCorrection = 1.50;
                                            outVentSoftCorrection = 1.50;
                                        }
                                        else if (f >= 1500 && f <= 2000)
                                        {
                                            inVentSoftCorrection = 1.00;
                                            outVentSoftCorrection = 2.00;
                                        }
                                        else if (f >= 3000 && f <= 4000)
                                        {
                                            inVentSoftCorrection = 0.50;
                                            outVentSoftCorrection = 2.50;
                                        }
                                        else if (f >= 6000 && f <= 8000)
                                        {
                                            inVentSoftCorrection = 0.25;
                                            outVentSoftCorrection = 2.75;
                                        }
                                        else
                                        {
                                            throw new ArgumentOutOfRangeException(string.Format(CultureInfo.InvariantCulture, "Selected frequency [{0}] is out of range.", f));
                                        }

                                        this._PureToneTargets.GetCurveByInputLevel(key)[f] = (inVentSoftCorrection * this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[f]
                                                                                              + outVentSoftCorrection * ((3.0 * this.localTargets.GetCurveByInputLevel(InputLevel.Medium)[f] + this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[f]) / 4)) / 3;
                                    }

                                    break;
                                }

                            case InputLevel.Medium:
                                {
                                    this._PureToneTargets.GetCurveByInputLevel(key)[f] = this.Vent != Vents.Open || f <= 1000 ? this.localTargets.GetCurveByInputLevel(InputLevel.Medium)[f] :
                                     (3.0 * this.localTargets.GetCurveByInputLevel(InputLevel.Medium)[f] + this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[f]) / 4.0;

                                    break;
                                }

                            case InputLevel.Loud:
                                this._PureToneTargets.GetCurveByInputLevel(key)[f] = this.Vent == Vents.Occluded || f <= 1000 ? this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[f] :
                                  (this.localTargets.GetCurveByInputLevel(InputLevel.Medium)[f] + 3.0 * this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[f]) / 4.0;

                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Limits the gap between adjacent levels to POWERBAND_507080_INPUTLEVELS_GAIN_DIFF by
        /// raising the lower target. Here modTarget holds the soft value and softTarget the
        /// moderate one. E.g. soft 40, moderate 20 and loud 0: moderate rises to 25, then loud to
        /// 10. Without a moderate curve only soft minus loud is limited.
        /// </summary>
        private void MakeTargetsWithinCR()
        {
            if (this._PureToneTargets != null && this._PureToneTargets.Any())
            {
                DomainCurve soft = this._PureToneTargets.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;
                DomainCurve moderate = this._PureToneTargets.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;
                DomainCurve loud = this._PureToneTargets.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve;

                var maxRange = POWERBAND_507080_INPUTLEVELS_GAIN_DIFF;
                // maxRange is the constant 15, so the test comes down to having soft and loud
                // curves.
                if (soft != null && loud != null && maxRange != 0)
                {
                    double loudTarget = 0;
                    double modTarget = 0;
                    double softTarget = 0;
                    double difference = 0;

                    // Only frequencies assigned in the loud curve are checked.
                    foreach (short f in loud.AssignedFrequencies)
                    {
                        loudTarget = loud[f];
                        modTarget = soft[f];

                        if (moderate != null)
                        {
                            softTarget = moderate[f];

                            difference = modTarget - softTarget;
                            if (difference > maxRange)
                            {
                                softTarget = moderate[f] + (difference - maxRange);
                                moderate[f] = softTarget;
                            }

                            // Uses the moderate value after any raise above, so the two limits act
                            // in sequence.
                            difference = softTarget - loudTarget;
                            if (difference > maxRange)
                            {
                                loud[f] += difference - maxRange;
                            }
                        }
                        else
                        {
                            difference = modTarget - loudTarget;
                            if (difference > maxRange)
                            {
                                loud[f] += difference - maxRange;
                            }
                        }
                    }
                }
            }
        }
    }
}
