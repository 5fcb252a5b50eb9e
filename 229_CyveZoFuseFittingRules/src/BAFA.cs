/*
 * Computes gain targets per frequency and input level, plus an MPO curve, from one ear's
 * audiogram. Process runs a fixed chain of steps. It copies and corrects the source audiogram,
 * derives air-bone gaps and predicted and impaired loudness levels, and builds soft, normal and
 * loud gain curves in localTargets. It then corrects and offsets those curves and maps them onto
 * the selected input levels in _Targets. After that, targets are limited so neighbouring levels
 * differ by at most 15 dB, copied into the satisfy targets, turned into speech targets, and the
 * MPO is set. Private fields carry intermediate results from step to step, so the steps must run
 * in this order. ProcessExperienceCorrections adds experience-level tables to the installed
 * targets.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Support;
using System.Diagnostics;
#endregion

namespace CyveZo.Fuse.FittingRules
{
    #region Class BAFA

    /// <summary>
    /// Signal Processing’s Fitting Properties Responsible
    /// </summary>
    public class BAFA : FittingRule
    {
        #region Fields

        /// <summary>
        /// Largest gain difference, in dB, allowed between targets of neighbouring input levels in
        /// MakeTargetsWithinCR. CreateInitialTargets also uses it as the floor and divisor of the
        /// soft-target weight, so any loss less than 15 dB above the normal threshold gets weight
        /// 1.
        /// </summary>
        private const double POWERBAND_507080_INPUTLEVELS_GAIN_DIFF = 15d;
        /// <summary>
        /// Working audiogram rebuilt by PrepareSource on each Process call. Later steps read its
        /// air, bone and discomfort curves, and ComputeImpairedData rewrites some of its values,
        /// while Source is only read.
        /// </summary>
        private CyveZo.Fuse.DomainSupport.Audiogram LocalCopy;
        /// <summary>
        /// Scale for the CorNal correction in ApplyCorrections, set by CreateInitialTargets. It
        /// starts at 1 and is multiplied by 1 - (threshold at 2000 Hz - 80) / 60 once for every
        /// frequency whose threshold exceeds 80 dB. The 2000 Hz threshold is used whichever
        /// frequency exceeds 80; for example, 95 dB at 2000 Hz with two such frequencies gives 0.75
        /// * 0.75 = 0.5625.
        /// </summary>
        private double THR2KFac;
        /// <summary>
        /// Intermediate soft, normal and loud gain curves tagged with the Soft, Normal and Loud
        /// input levels. CreateInitialTargets builds them, ApplyCorrections and ApplyOffsets change
        /// them, and InstallTargets reads them.
        /// </summary>
        private CurveCollection localTargets;
        /// <summary>
        /// Vent type that selects the blending branches in InstallTargets. It starts as Occluded,
        /// so none of the FiftyFiftyOpen mixes apply and the 80 dB target keeps the loud gain at
        /// every frequency.
        /// </summary>
        private Vents Vent = Vents.Occluded;
        /// <summary>
        /// Discomfort levels predicted from the source thresholds by ComputeGenLDLData. They
        /// replace measured levels when those are unusable, cap the measured ones, and are averaged
        /// with the impaired levels for the comfort range.
        /// </summary>
        private SysCurve GenLDLData = new SysCurve(FittingRuleConstants.BAFAFrequencies);

        /// <summary>
        /// Input levels that tag the three internal gain curves: soft is 50 dB, normal 65 dB and
        /// loud 80 dB. These match the DB50, DB65 and DB80 lookups used directly in ApplyOffsets
        /// and InstallTargets.
        /// </summary>
        private InputLevels Soft = InputLevels.DB50;
        private InputLevels Normal = InputLevels.DB65;
        private InputLevels Loud = InputLevels.DB80;

        #region BAFA Aided Parameters

        /// <summary>
        /// Per-frequency air-bone gap, clamped to 0..40 dB and recreated on each run. It is filled
        /// only when bone data exists and UseBoneConduction is on, and is weighted into the soft
        /// and loud gains.
        /// </summary>
        private DoubleValues AirBoneGapData = BAFAParams.Creator.Create();
        /// <summary>
        /// Impaired discomfort level, either the measured and corrected one or the predicted one,
        /// together with the lower and upper comfort levels derived from it in ComputeImpairedData;
        /// ImpLDL also feeds the fallback MPO.
        /// </summary>
        private DoubleValues ImpLDL = BAFAParams.Creator.Create();
        private DoubleValues ImpLLC = BAFAParams.Creator.Create();
        private DoubleValues ImpULC = BAFAParams.Creator.Create();

        #endregion Fields

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the BAFA class.
        /// </summary>
        public BAFA()
        {
        }

        /// <summary>
        /// Initializes a new instance of the BAFA class.
        /// </summary>
        /// <param name="source">The source.</param>
        public BAFA(Audiogram source)
            : base(source)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Computes the MPO from the impaired loudness discomfort levels.
        /// </summary>
        private void ProcessMPOUsingOldWay()
        {
            // Fallback MPO: the curve takes the impaired discomfort level at each of these nine
            // fixed frequencies.
            double[] assignedFreqs = new double[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 };
            SysCurve mpoCurve = new SysCurve(assignedFreqs, CurveTypes.MPO);

            foreach (double freq in assignedFreqs)
            {
                mpoCurve[freq] = ImpLDL[freq];
            }

            this._MPO = mpoCurve.Clone() as SysCurve;
        }

        /// <summary>
        /// Processes the MPO.
        /// </summary>
        private void ProcessMPO()
        {
            // A safe MPO is used only when it is requested, a source audiogram exists and the
            // calculator returns a curve; each other case falls back to the discomfort-level MPO.
            if (this.PrescribeSafeMPO && this.Source != null)
            {
                SysCurve safeMPO = SafeMPOCalculator.GetSafeMPOCurve(this.Source);
                if (safeMPO != null)
                {
                    this._MPO = safeMPO;
                }
                else
                {
                    ProcessMPOUsingOldWay();
                }
            }
            else
            {
                ProcessMPOUsingOldWay();
            }
        }

        /// <summary>
        /// Performs the actual rule specific corrections based on the users experience level.
        /// </summary>
        protected override void ProcessExperienceCorrections()
        {
            // The three tables stay null for any experience level other than the three handled
            // below, and then no correction is added.
            DoubleValues experinceValues50 = null;
            DoubleValues experinceValues70 = null;
            DoubleValues experinceValues90 = null;

            ExperienceLevels userExLevel = this.ExperienceLevel;

            switch (userExLevel)
            {
                case ExperienceLevels.NewUser:
                    experinceValues50 = BAFAParams.NewUser50;
                    experinceValues70 = BAFAParams.NewUser70;
                    experinceValues90 = BAFAParams.NewUser90;
                    break;

                case ExperienceLevels.PreviousLinear:
                    experinceValues50 = BAFAParams.PrevLin50;
                    experinceValues70 = BAFAParams.PrevLin70;
                    experinceValues90 = BAFAParams.PrevLin90;
                    break;

                case ExperienceLevels.PreviousComfort:
                    experinceValues50 = BAFAParams.PrevComfort50;
                    experinceValues70 = BAFAParams.PrevComfort70;
                    experinceValues90 = BAFAParams.PrevComfort90;
                    break;
            }

            DoubleValues experinceValues = null;
            // Tables are matched to selected input levels: 50 dB uses the 50 table, 65 dB the 70
            // table and 80 dB the 90 table. Any other level, such as FHL or DB70, gets no table
            // and is skipped.
            foreach (InputLevels selectedInputLevel in this.InputLevel)
            {
                // Reset for each level so that a table chosen for an earlier level is not reused.
                experinceValues = null;
                switch (selectedInputLevel)
                {
                    case InputLevels.DB50:
                        experinceValues = experinceValues50;
                        break;

                    case InputLevels.DB65:
                        experinceValues = experinceValues70;
                        break;

                    case InputLevels.DB80:
                        experinceValues = experinceValues90;
                        break;
                }

                if (selectedInputLevel != InputLevels.Undefined && experinceValues != null)
                {
                    foreach (double freq in FittingRuleConstants.BAFAFrequencies)
                    {
                        // The value is added to the installed _Targets curve for that level, so
                        // this relies on InstallTargets having created that curve.
                        this._Targets.GetCurveByInputLevel(selectedInputLevel)[freq] += experinceValues[freq];
                    }
                }
            }
        }

        /// <summary>
        /// Processes this instance.
        /// </summary>
        public override void Process()
        {
            // Each step reads fields written by earlier ones, so the order matters:
            // ComputeImpairedData needs LocalCopy and GenLDLData, and InstallTargets needs the
            // corrected localTargets.
            this.InitializeCommonParams();
            this.PrepareSource();
            this.ComputeAirBoneGapData();
            this.ComputeGenLDLData();
            this.ComputeImpairedData();
            this.CreateInitialTargets();
            this.ApplyCorrections();
            this.ApplyOffsets();
            this.InstallTargets();

            // Limiting runs on the installed targets before they are copied into the satisfy
            // targets and used for the speech targets, so both of those see the limited values.
            this.MakeTargetsWithinCR();
            this.InstallSatisfyTargets();

            this.InstallSpeechTargets();
            this.ProcessMPO();
            this.PostProcess();
        }

        /// <summary>
        /// Prepares the source.
        /// </summary>
        private void PrepareSource()
        {
            // A fresh working copy on the AudiogramFrequencies grid is built each run, so
            // corrections from an earlier Process call do not pile up.
            this.LocalCopy = null;
            this.LocalCopy = new Audiogram(this.Source.EarSide,
                                 FittingRuleConstants.AudiogramFrequencies);
            this.LocalCopy.CopyAudiogramAssignedValues(this.Source);
            // Negative air-conduction thresholds are raised to 0 before the curve is prepared.
            this.LocalCopy.AirConduction.ApplyMinLimit(0);
            this.LocalCopy.AirConduction.Prepare();

            // The discomfort curve is taken from a clone of the source curve, so the headphone and
            // range edits in ComputeImpairedData are made on the working copy.
            this.LocalCopy.LoudnessDiscomfort = this.Source.LoudnessDiscomfort.Clone() as SysCurve;
            this.LocalCopy.LoudnessDiscomfort.Prepare();
            LocalCopy.BoneConduction = GetBoneConductionCurve(Source);

            // The 250 Hz threshold may be at most 5 dB above the 500 Hz one: 60 dB at 250 Hz and
            // 40 dB at 500 Hz give 45.
            this.LocalCopy.AirConduction[250] = Math.Min(this.LocalCopy.AirConduction[250], this.LocalCopy.AirConduction[500] + 5);

            foreach (double assignedFreq in FittingRuleConstants.BAFAFrequencies)
            {
                // Headphone-specific table values are added to the thresholds at each BAFA
                // frequency; other headphone types leave them as measured. ComputeImpairedData
                // adds the same tables, plus 8, to the discomfort levels.
                switch (this.Source.HeadPhone)
                {
                    case AudiometerHeadPhones.TDH4950:
                        LocalCopy.AirConduction[assignedFreq] += BAFAParams.HL6cc2cc[assignedFreq];
                        break;
                    case AudiometerHeadPhones.InsertPhones:
                        LocalCopy.AirConduction[assignedFreq] += BAFAParams.InsPhThr[assignedFreq];
                        break;
                }
            }
        }

        /// <summary>
        /// Computes the air bone gap data.
        /// </summary>
        private void ComputeAirBoneGapData()
        {
            // Reset each run so that gaps from an earlier call do not survive when bone data is
            // now missing.
            AirBoneGapData = BAFAParams.Creator.Create();

            // This check only logs; the next condition skips the gap computation when bone data
            // is missing.
            if (this.LocalCopy == null || this.LocalCopy.BoneConduction == null ||
                this.LocalCopy.BoneConduction.AssignedFrequencies == null)
            {
                Logger.LogData("Bafa doesn't find any bone conduction data to computer Airbonegap data. Info only.", false);
            }

            // Gaps are computed only when bone conduction is enabled and at least one bone
            // frequency is assigned. This reads LocalCopy, which PrepareSource has set.
            if (UseBoneConduction && this.LocalCopy.BoneConduction != null &&
                this.LocalCopy.BoneConduction.AssignedFrequencies != null &&
                this.LocalCopy.BoneConduction.AssignedFrequencies.Count > 0)
            {
                // The loop starts at the second frequency so a previous neighbour exists; the
                // first frequency is filled when i is 1.
                for (int i = 1; i < FittingRuleConstants.BAFAFrequencies.Length; i++)
                {
                    double currFreq = FittingRuleConstants.BAFAFrequencies[i];

                    double prevFreq = FittingRuleConstants.BAFAFrequencies[i - 1];

                    // At the last index -1 is used as the next frequency, and the Contains check
                    // below then decides whether a next gap is read.
                    double nextFreq = i + 1 < FittingRuleConstants.BAFAFrequencies.Length
                                       ? FittingRuleConstants.BAFAFrequencies[i + 1]
                                       : -1;

                    double currentABDiff = 0;
                    double nextABDiff = 0;
                    double prevABDiff = 0;

                    // A gap is read only where bone conduction is assigned; elsewhere it stays 0.
                    if (this.LocalCopy.BoneConduction.AssignedFrequencies.Contains(currFreq))
                    {
                        currentABDiff = this.LocalCopy.AirConduction[currFreq] - this.LocalCopy.BoneConduction[currFreq];
                    }
                    if (this.LocalCopy.BoneConduction.AssignedFrequencies.Contains(nextFreq))
                    {
                        nextABDiff = this.LocalCopy.AirConduction[nextFreq] - this.LocalCopy.BoneConduction[nextFreq];
                    }
                    if (this.LocalCopy.BoneConduction.AssignedFrequencies.Contains(prevFreq))
                    {
                        prevABDiff = this.LocalCopy.AirConduction[prevFreq] - this.LocalCopy.BoneConduction[prevFreq];
                    }

                    // A zero gap, from a missing bone value or from air equal to bone, borrows
                    // half of a positive neighbour gap, checking the next neighbour first: a 20 dB
                    // gap at the next frequency gives 10.
                    currentABDiff = (currentABDiff == 0) && nextABDiff > 0
                        ? nextABDiff / 2
                        : (currentABDiff == 0) && prevABDiff > 0
                            ? prevABDiff / 2
                            : currentABDiff;

                    // Clamped to 0..40 dB, so a bone threshold above the air threshold yields 0
                    // rather than a negative gap.
                    currentABDiff = Math.Max(0, Math.Min(40, currentABDiff));

                    this.AirBoneGapData[currFreq] = currentABDiff;

                    // The first frequency gets no computation of its own and copies the second
                    // frequency's gap.
                    if (i == 1)
                    {
                        this.AirBoneGapData[prevFreq] = currentABDiff;
                    }
                }
            }
        }

        /// <summary>
        /// Computes the gen LDL data.
        /// </summary>
        private void ComputeGenLDLData()
        {
            // Uses the source thresholds, not the headphone-corrected LocalCopy ones, each capped
            // at 90 dB.
            foreach (double assignedFreq in FittingRuleConstants.BAFAFrequencies)
            {
                double thr_dB = this.Source.AirConduction[assignedFreq];
                thr_dB = Math.Min(thr_dB, 90);

                // Predicted level = NormLdl + RangeLdl * (thr / Factor85)^2. A threshold equal to
                // Factor85 adds the full RangeLdl, half of it adds a quarter, and 0 dB gives
                // NormLdl.
                this.GenLDLData[assignedFreq] = BAFAParams.NormLdl[assignedFreq] + BAFAParams.RangeLdl[assignedFreq] *
                                         Math.Pow(thr_dB / BAFAParams.Factor85[assignedFreq], 2);
            }
        }

        /// <summary>
        /// Computes the impaired data.
        /// </summary>
        private void ComputeImpairedData()
        {
            // Set when a missing 4 kHz value is filled from 2 kHz, which keeps the measured curve
            // usable below.
            bool add4KLdl = false;

            // Measured discomfort levels count as unavailable when none are assigned, or, below,
            // when 500, 2000 or 4000 Hz is missing.
            bool UCLNotAvailable = this.LocalCopy.LoudnessDiscomfort.AssignedFrequencies.Count == 0;

            if (!UCLNotAvailable)
            {
                UCLNotAvailable = !this.LocalCopy.LoudnessDiscomfort.AssignedFrequencies.Contains(500) ||
                                  !this.LocalCopy.LoudnessDiscomfort.AssignedFrequencies.Contains(2000) ||
                                  !this.LocalCopy.LoudnessDiscomfort.AssignedFrequencies.Contains(4000);

                // The only rescue: with 500 and 2000 present, only 4000 can be missing, and if
                // 1000 is also present the 2000 Hz value is copied to 4000.
                if (UCLNotAvailable &&
                    this.LocalCopy.LoudnessDiscomfort.AssignedFrequencies.Contains(500) &&
                    this.LocalCopy.LoudnessDiscomfort.AssignedFrequencies.Contains(1000) &&
                    this.LocalCopy.LoudnessDiscomfort.AssignedFrequencies.Contains(2000))
                {
                    this.LocalCopy.LoudnessDiscomfort[4000] = this.LocalCopy.LoudnessDiscomfort[2000];
                    add4KLdl = true;
                }
            }

            // Predicted levels are used when the measured curve is unusable or UseUCL is off.
            if ((UCLNotAvailable && !add4KLdl) || !this.UseUCL)
            {
                this.ImpLDL = BAFAParams.Creator.Create(this.GenLDLData.GetIntensities());
            }
            else
            {
                // Keys are copied into a list first because the loop body writes back into the
                // same curve.
                foreach (double key in new List<double>(this.LocalCopy.LoudnessDiscomfort.Pairs.Keys))
                {
                    // Table index for the key; a frequency outside the BAFA list uses the last
                    // index of the tables.
                    bool freqInTable = FittingRuleConstants.BAFAFrequencies.Contains(key);
                    int i = FittingRuleConstants.BAFAFrequencies.Length - 1;
                    if (freqInTable)
                    {
                        i = BAFAParams.Factor85.IndexOfFrequency(key);
                    }

                    // Measured levels get the headphone table value plus 8 dB; other headphone
                    // types get no shift here.
                    switch (this.Source.HeadPhone)
                    {
                        case AudiometerHeadPhones.TDH4950:
                            this.LocalCopy.LoudnessDiscomfort[key] += BAFAParams.HL6cc2cc[i] + 8;
                            break;
                        case AudiometerHeadPhones.InsertPhones:
                            this.LocalCopy.LoudnessDiscomfort[key] += BAFAParams.InsPhThr[i] + 8;
                            break;
                    }
                    // Floor: no lower than 12 dB below the normal discomfort level at that index.
                    this.LocalCopy.LoudnessDiscomfort[key] =
                    Math.Max(this.LocalCopy.LoudnessDiscomfort[key], BAFAParams.NormLdl[i] - 12);
                   
                   // Ceiling: no more than 20 dB above the predicted level at the same frequency.
                   this.LocalCopy.LoudnessDiscomfort[key] = Math.Min(this.LocalCopy.LoudnessDiscomfort[key], this.GenLDLData[key] + 20);

                   // Keeps some range above threshold: a level of 80 with a threshold of 78
                   // becomes (80 + 78) / 2 + 5 = 84. An assigned threshold is then lowered to 84 -
                   // 10 = 74, leaving a 10 dB range.
                   if (this.LocalCopy.LoudnessDiscomfort[key] < this.LocalCopy.AirConduction[key] + 5)
                    {
                        this.LocalCopy.LoudnessDiscomfort[key] =
                            (this.LocalCopy.LoudnessDiscomfort[key] + this.LocalCopy.AirConduction[key]) / 2 + 5;

                        if (this.LocalCopy.AirConduction.Pairs.Keys.Contains(key))
                        {
                            this.LocalCopy.AirConduction[key] = this.LocalCopy.LoudnessDiscomfort[key] - 10;
                        }
                    }
                }

                // Only the BAFA frequencies of the corrected curve reach ImpLDL.
                foreach (double frequency in FittingRuleConstants.BAFAFrequencies)
                {
                    this.ImpLDL[frequency] = this.LocalCopy.LoudnessDiscomfort[frequency];
                }
            }

            foreach (double frequency in FittingRuleConstants.BAFAFrequencies)
            {
                // Ratio of the impaired range to the normal range. The impaired range is the mean
                // of impaired and predicted discomfort levels minus the threshold, and the normal
                // range is NormLdl - NormThr. A threshold of 50, mean level 110 and normal range
                // 100 give 0.6.
                double tempCalc = (((this.ImpLDL[frequency] + this.GenLDLData[frequency]) / 2.0d) -
                                   this.LocalCopy.AirConduction[frequency]) /
                                  (BAFAParams.NormLdl[frequency] - BAFAParams.NormThr[frequency]);

                // Comfort levels sit at the same fraction of the range as in normal hearing: with
                // ratio 0.6 and NormLlc - NormThr = 50, ImpLLC = 50 + 30 = 80. ImpULC is computed
                // the same way with NormUlc.
                this.ImpLLC[frequency] =
                    this.LocalCopy.AirConduction[frequency] +
                    (tempCalc * (BAFAParams.NormLlc[frequency] - BAFAParams.NormThr[frequency]));

                this.ImpULC[frequency] = this.LocalCopy.AirConduction[frequency] +
                                         (tempCalc * (BAFAParams.NormUlc[frequency] - BAFAParams.NormThr[frequency]));
            }
        }

        /// <summary>
        /// Creates the initial targets.
        /// </summary>
        private void CreateInitialTargets()
        {
            // Soft and loud curves are built first; the normal curve is added only after loud has
            // been limited against soft.
            this.localTargets = new CurveCollection();

            this.localTargets.Add(new SysCurve(FittingRuleConstants.BAFAFrequencies,
                                             CurveTypes.Target, this.Soft));
            this.localTargets.Add(new SysCurve(FittingRuleConstants.BAFAFrequencies,
                                               CurveTypes.Target, this.Loud));

            double t_loud = 0;
            double t_soft = 0;

            foreach (double frequency in FittingRuleConstants.BAFAFrequencies)
            {
                // Loud gain is the rise of the upper comfort level over its normal value plus a
                // LoudABGW share of the air-bone gap.
                this.localTargets.GetCurveByInputLevel(Loud)[frequency] =
                       (this.ImpULC[frequency] - BAFAParams.NormUlc[frequency]) +
                                (BAFAParams.LoudABGW[frequency] *
                                 this.AirBoneGapData[frequency]);

                // Weight for the impaired lower comfort level: the loss over the normal threshold,
                // floored at 15 and divided by 15, so it is at least 1; a 45 dB loss gives 3.
                double temp = this.LocalCopy.AirConduction[frequency] - BAFAParams.NormThr[frequency];
                temp = Math.Max(POWERBAND_507080_INPUTLEVELS_GAIN_DIFF, temp) / POWERBAND_507080_INPUTLEVELS_GAIN_DIFF;

                // Above 2 kHz a threshold over 65 dB counts only half of its excess: a threshold
                // of 85 counts as 75.
                double Thr = (frequency > 2000) && (this.LocalCopy.AirConduction[frequency] > 65)
                              ? 65 + ((this.LocalCopy.AirConduction[frequency] - 65) / 2)
                              : this.LocalCopy.AirConduction[frequency];

                // Soft gain is the difference of two weighted means, (temp * LLC + Thr) / (temp +
                // 1) for the impaired ear minus the same with normal values. It is rounded to
                // whole dB before the SoftABGW share of the air-bone gap is added.
                this.localTargets.GetCurveByInputLevel(Soft)[frequency] =
                        Math.Round((temp * this.ImpLLC[frequency] + Thr) / (temp + 1) -
                         (temp * BAFAParams.NormLlc[frequency] + BAFAParams.NormThr[frequency]) / (temp + 1), 0) +
                        BAFAParams.SoftABGW[frequency] * this.AirBoneGapData[frequency];

                // Sums at these five frequencies are divided by 5 below, giving the averages used
                // to pull down peaks.
                if (frequency == 250 || frequency == 500 || frequency == 1000 || frequency == 2000 || frequency == 4000)
                {
                    t_soft += this.localTargets.GetCurveByInputLevel(Soft)[frequency];
                    t_loud += this.localTargets.GetCurveByInputLevel(Loud)[frequency];
                }
            }

            t_soft /= 5;
            t_loud /= 5;

            this.THR2KFac = 1;

            // Second pass: values above their five-frequency average move a quarter of the way
            // toward it, so soft 30 with average 20 becomes 27.5. THR2KFac is built in the same
            // loop.
            foreach (double frequency in FittingRuleConstants.BAFAFrequencies)
            {
                if (this.LocalCopy.AirConduction[frequency] > 80)
                {
                    this.THR2KFac *= 1 - ((this.LocalCopy.AirConduction[2000] - 80) / 60);
                }

                if (this.localTargets.GetCurveByInputLevel(Soft)[frequency] > t_soft)
                {
                    this.localTargets.GetCurveByInputLevel(Soft)[frequency] =
                    0.75 * this.localTargets.GetCurveByInputLevel(Soft)[frequency] + 0.25 * t_soft;
                }
                if (this.localTargets.GetCurveByInputLevel(Loud)[frequency] > t_loud)
                {
                    this.localTargets.GetCurveByInputLevel(Loud)[frequency] =
                    0.75 * this.localTargets.GetCurveByInputLevel(Loud)[frequency] + 0.25 * t_loud;
                }
            }

            //Setting AXIS Desired targets based on Linear case
            this.localTargets.GetCurveByInputLevel(Loud).ApplyMaxLimit(this.localTargets.GetCurveByInputLevel(Soft));

            // Normal is added last, after loud was limited against soft, so it is blended from the
            // limited values.
            this.localTargets.Add(new SysCurve(FittingRuleConstants.BAFAFrequencies,
                                                         CurveTypes.Target, this.Normal));

            foreach (double frequency in FittingRuleConstants.BAFAFrequencies)
            {
                // Normal is the 3:2 mix of soft and loud: soft 30 and loud 20 give 26.
                this.localTargets.GetCurveByInputLevel(Normal)[frequency] =
                    (3 * this.localTargets.GetCurveByInputLevel(Soft)[frequency] +
                     2 * this.localTargets.GetCurveByInputLevel(Loud)[frequency]) / 5;
            }
        }

        /// <summary>
        /// Applies the corrections.
        /// </summary>
        private void ApplyCorrections()
        {
            double corr_db, temp_db, adapt_bin;

            //
            //  Manage Soft sounds
            //
            foreach (double frequency in FittingRuleConstants.BAFAFrequencies)
            {
                // auto-mfc ; Correction for soft and very high thresholds; auto-mfc
                corr_db = (this.Source.AirConduction[frequency] - 60) / 60 * (
                    this.localTargets.GetCurveByInputLevel(Soft)[frequency] -
                    this.localTargets.GetCurveByInputLevel(Normal)[frequency]);

                // Soft gain is cut only for thresholds above 60 dB with soft above normal: a
                // threshold of 90 with soft 30 and normal 24 gives 0.5 * 6 = 3, leaving soft at
                // 27. The source threshold is used, not the headphone-corrected one.
                corr_db = Math.Max(0, corr_db);

                // Only positive soft gains are reduced, and not below 0.
                if (this.localTargets.GetCurveByInputLevel(Soft)[frequency] > 0)
                {
                    this.localTargets.GetCurveByInputLevel(Soft)[frequency] -= corr_db;
                    this.localTargets.GetCurveByInputLevel(Soft)[frequency] =
                        Math.Max(this.localTargets.GetCurveByInputLevel(Soft)[frequency], 0);
                }
                //
                //  Manage Normal sounds
                //
                corr_db = (40 - this.Source.AirConduction[frequency]) / 45 * (
                    this.localTargets.GetCurveByInputLevel(Normal)[frequency] -
                    this.localTargets.GetCurveByInputLevel(Loud)[frequency]);

                // The normal correction applies to thresholds below 40 dB with normal above loud:
                // a threshold of 13 with normal 20 and loud 11 gives 27 / 45 * 9 = 5.4, leaving
                // normal at 14.6.
                corr_db = Math.Max(0, corr_db);

                if (this.localTargets.GetCurveByInputLevel(Normal)[frequency] > 0)
                {
                    this.localTargets.GetCurveByInputLevel(Normal)[frequency] -= corr_db;
                    this.localTargets.GetCurveByInputLevel(Normal)[frequency] =
                        Math.Max(this.localTargets.GetCurveByInputLevel(Normal)[frequency], 0);
                }

                // Loud is reduced by half the normal correction, 2.7 in that example, again only
                // from positive values and not below 0.
                if (this.localTargets.GetCurveByInputLevel(Loud)[frequency] > 0)
                {
                    this.localTargets.GetCurveByInputLevel(Loud)[frequency] -= (corr_db / 2);
                    this.localTargets.GetCurveByInputLevel(Loud)[frequency] =
                        Math.Max(this.localTargets.GetCurveByInputLevel(Loud)[frequency], 0);
                }
            }

            // auto-mfc ; 2.1
            // Manage soft sounds to provide audibility and Comfort in normal and Loud Sounds.; auto-mfc
            double adp_fac = 1;

            // CorNal, scaled by THR2KFac, is shared 30, 40 and 60 percent to soft, normal and
            // loud. The floored binaural term is added in full to soft and normal and halved for
            // loud, using an index one below the frequency's position in CorNal; each result is
            // clamped at 0.
            foreach (double frequency in FittingRuleConstants.BAFAFrequencies)
            {
                temp_db = adp_fac * BAFAParams.CorNal[frequency] * this.THR2KFac;

                // auto-mfc ; making input level and binaural considerations; auto-mfc
                adapt_bin = Math.Floor(BinauralCorrection(this.AidQuantity, BAFAParams.CorNal.IndexOfFrequency(frequency) - 1));

                this.localTargets.GetCurveByInputLevel(Soft)[frequency] += ((0.3 * temp_db) + adapt_bin);
                this.localTargets.GetCurveByInputLevel(Soft)[frequency] =
                    Math.Max(this.localTargets.GetCurveByInputLevel(Soft)[frequency], 0);

                this.localTargets.GetCurveByInputLevel(Normal)[frequency] += ((0.4 * temp_db) + adapt_bin);
                this.localTargets.GetCurveByInputLevel(Normal)[frequency] =
                Math.Max(this.localTargets.GetCurveByInputLevel(Normal)[frequency], 0);

                this.localTargets.GetCurveByInputLevel(Loud)[frequency] += ((0.6 * temp_db) + (adapt_bin / 2));
                this.localTargets.GetCurveByInputLevel(Loud)[frequency] =
                    Math.Max(this.localTargets.GetCurveByInputLevel(Loud)[frequency], 0);
            }
        }

        /// <summary>
        /// Applies the offsets.
        /// </summary>
        private void ApplyOffsets()
        {
            // Offsets start at 0 for every frequency; only 1500, 2000, 4000 and 6000 Hz get a
            // value from the soft gain, and 3000 Hz is derived after the loop.
            SysCurve DesiredTableOffsets = new SysCurve(FittingRuleConstants.BAFAFrequencies);

            foreach (double frequency in FittingRuleConstants.BAFAFrequencies)
            {
                // The frequency is cast to int for the switch, so only whole-number frequencies
                // can match a case.
                switch ((int) frequency)
                {
                    // Each case ramps at half a dB per dB from 0 to its cap as soft gain rises
                    // from its start value to 20. At 1500 Hz, soft 18 gives (18 - 16) / 2 = 1, and
                    // soft 20 or more gives the cap of 2.
                    case 1500:
                        DesiredTableOffsets[frequency] =
                            this.localTargets.GetCurveByInputLevel(Soft)[frequency] < 16
                                ? 0
                                : this.localTargets.GetCurveByInputLevel(Soft)[frequency] >= 20
                                      ? 2
                                      : (this.localTargets.GetCurveByInputLevel(Soft)[frequency] - 16) / 2;
                        break;

                    // At 2000 Hz the ramp starts at 14 and reaches its cap of 3 at 20.
                    case 2000:
                        DesiredTableOffsets[frequency] =
                            this.localTargets.GetCurveByInputLevel(Soft)[frequency] < 14
                                ? 0
                                : this.localTargets.GetCurveByInputLevel(Soft)[frequency] >= 20
                                      ? 3
                                      : (this.localTargets.GetCurveByInputLevel(Soft)[frequency] - 14) / 2;
                        break;

                    // At 4000 Hz the ramp starts at 12 and reaches its cap of 4 at 20.
                    case 4000:
                        DesiredTableOffsets[frequency] =
                            this.localTargets.GetCurveByInputLevel(Soft)[frequency] < 12
                                ? 0
                                : this.localTargets.GetCurveByInputLevel(Soft)[frequency] >= 20
                                      ? 4
                                      : (this.localTargets.GetCurveByInputLevel(Soft)[frequency] - 12) / 2;
                        break;

                    // At 6000 Hz the ramp starts at 10 and reaches its cap of 5 at 20.
                    case 6000:
                        DesiredTableOffsets[frequency] =
                            this.localTargets.GetCurveByInputLevel(Soft)[frequency] < 10
                                ? 0
                                : this.localTargets.GetCurveByInputLevel(Soft)[frequency] >= 20
                                      ? 5
                                      : (this.localTargets.GetCurveByInputLevel(Soft)[frequency] - 10) / 2;
                        break;

                    default:
                        DesiredTableOffsets[frequency] = 0;
                        break;
                }
            }
            // 3000 Hz takes the mean of its neighbours' offsets, overwriting the default 0:
            // offsets of 2 and 4 give 3.
            DesiredTableOffsets[3000] = (DesiredTableOffsets[2000] + DesiredTableOffsets[4000]) / 2;
            // Only the soft curve is lowered by these offsets.
            this.localTargets.GetCurveByInputLevel(Soft).Subtract(DesiredTableOffsets);

            //Calculation for speechweighted noise
            if (this._StimulsType == StimulusTypes.Speech && this.SpeechWeightedOffsets != null && this.SpeechWeightedOffsets.SpeechWeightedNoise != null)
            {
                SysCurve speechWeightedOffset50 =
                    this.SpeechWeightedOffsets.SpeechWeightedNoise.Offsets.GetCurveByInputLevel(InputLevels.DB50);

                SysCurve speechWeightedOffset70 =
                    this.SpeechWeightedOffsets.SpeechWeightedNoise.Offsets.GetCurveByInputLevel(InputLevels.DB65);

                SysCurve speechWeightedOffset90 =
                    this.SpeechWeightedOffsets.SpeechWeightedNoise.Offsets.GetCurveByInputLevel(InputLevels.DB80);

                // A missing offset curve, or a target set not holding exactly three curves, ends
                // the method here, after the soft offsets above have already been applied.
                if (speechWeightedOffset50 == null || speechWeightedOffset70 == null || speechWeightedOffset90 == null || this.localTargets.Count != 3)
                {
                    return;
                }

                foreach (double frequency in FittingRuleConstants.BAFAFrequencies)
                {
                    // These locals hide the Soft, Normal and Loud fields inside the loop; here
                    // they hold gains, not input levels.
                    double Soft = 0;
                    double Normal = 0;
                    double Loud = 0;

                    // All three gains are read before any is written, so each new value uses
                    // pre-update values: soft 30, normal 20 and a 65 dB offset of 4 give normal 20
                    // + 10 * 4 / 20 = 22.
                    Soft = this.localTargets.GetCurveByInputLevel(InputLevels.DB50)[frequency];
                    Normal = this.localTargets.GetCurveByInputLevel(InputLevels.DB65)[frequency];
                    Loud = this.localTargets.GetCurveByInputLevel(InputLevels.DB80)[frequency];

                    this.localTargets.GetCurveByInputLevel(InputLevels.DB65)[frequency] = Normal +
                    ((Soft - Normal) *
                                                              speechWeightedOffset70[frequency] / 20);

                    // Loud shifts by offset/20 of the normal-loud difference, and soft below
                    // shifts by its own offset share of the soft-normal difference.
                    this.localTargets.GetCurveByInputLevel(InputLevels.DB80)[frequency] = Loud +
                    ((Normal - Loud) *
                                                              speechWeightedOffset90[frequency] / 20);

                    this.localTargets.GetCurveByInputLevel(InputLevels.DB50)[frequency] = Soft +
                    ((Soft - Normal) *
                                                              speechWeightedOffset50[frequency] / 20);
                }
            }
        }

        /// <summary>
        /// Installs the speech targets.
        /// </summary>
        private void InstallSpeechTargets()
        {
            // The collection is created once and cleared on later runs before curves are added.
            if (this._SpeechTargets == null)
            {
                this._SpeechTargets = new CurveCollection(); 
            }
            else
            {
                this._SpeechTargets.Clear();
            }
            // Without speech-weighted noise offsets the collection stays empty.
            if (this.SpeechWeightedOffsets != null && this.SpeechWeightedOffsets.SpeechWeightedNoise != null)
            {
                //Apply Input levels
                foreach (InputLevels selectedInputLevel in this.InputLevel)
                {
                    // Adds one curve per selected input level, skipping Undefined, DB70 and levels
                    // already present.
                    if (selectedInputLevel != InputLevels.Undefined && this._SpeechTargets.GetCurveByInputLevel(selectedInputLevel) == null && selectedInputLevel != InputLevels.DB70)
                    {
                        this._SpeechTargets.Add(new SysCurve(FittingRuleConstants.BAFAFrequencies, CurveTypes.Target, selectedInputLevel));
                    }
                }
                     //Calculation for speechweighted noise
                    SysCurve speechWeightedOffset50 =
                        this.SpeechWeightedOffsets.SpeechWeightedNoise.Offsets.GetCurveByInputLevel(InputLevels.DB50);

                    SysCurve speechWeightedOffset70 =
                        this.SpeechWeightedOffsets.SpeechWeightedNoise.Offsets.GetCurveByInputLevel(InputLevels.DB65);

                    SysCurve speechWeightedOffset90 =
                        this.SpeechWeightedOffsets.SpeechWeightedNoise.Offsets.GetCurveByInputLevel(InputLevels.DB80);

                    // Speech targets are derived from the installed, limited _Targets rather than
                    // from localTargets, although the check below still requires localTargets to
                    // hold three curves.
                    SysCurve soft = this._Targets.GetCurveByInputLevel(InputLevels.DB50);
                    SysCurve normal = this._Targets.GetCurveByInputLevel(InputLevels.DB65);
                    SysCurve loud = this._Targets.GetCurveByInputLevel(InputLevels.DB80);

                    // Returns with the speech collection left holding empty curves when an offset
                    // curve or a soft, normal or loud target curve is missing.
                    if (speechWeightedOffset50 == null || speechWeightedOffset70 == null || speechWeightedOffset90 == null || this.localTargets.Count != 3 ||
                        soft == null ||
                        normal == null ||
                        loud == null)
                    {
                        return;
                    }

                    foreach (double frequency in FittingRuleConstants.BAFAFrequencies)
                    {
                        double Soft = 0;
                        double Normal = 0;
                        double Loud = 0;

                        Soft = soft[frequency];
                        Normal = normal[frequency];
                        Loud = loud[frequency];

                        // The shift has the opposite sign to ApplyOffsets: soft 30, normal 20 and
                        // a 65 dB offset of 4 give 20 - 2 = 18.
                        this._SpeechTargets.GetCurveByInputLevel(InputLevels.DB65)[frequency] = Normal - ((Soft - Normal) *
                                                                      speechWeightedOffset70[frequency] / 20);

                        this._SpeechTargets.GetCurveByInputLevel(InputLevels.DB80)[frequency] = Loud - ((Normal - Loud) *
                                                                  speechWeightedOffset90[frequency] / 20);

                        // Soft is lowered by its offset share of the soft-normal difference; the
                        // installed targets themselves are left unchanged.
                        this._SpeechTargets.GetCurveByInputLevel(InputLevels.DB50)[frequency] = Soft - ((Soft - Normal) *
                                                                  speechWeightedOffset50[frequency] / 20);

                    }               
            }
        }

        /// <summary>
        /// Fits the targets.
        /// </summary>
        private void InstallTargets()
        {
            // Created once and cleared on later runs; curves are then added lazily per selected
            // input level.
            if(this._Targets == null)
            {
                this._Targets = new CurveCollection(); 
            }
            else
            {
                this._Targets.Clear();
            }

            //Apply Input levels
            foreach (double frequency in FittingRuleConstants.BAFAFrequencies)
            {
                // Per-frequency slope, as gain per dB of input, between a soft-weighted and a
                // loud-weighted mix 30 dB apart: soft 30, normal 24 and loud 18 give (28 - 20) /
                // 30 ≈ 0.27.
                double slope = (((2 * this.localTargets.GetCurveByInputLevel(InputLevels.DB50)[frequency]) + this.localTargets.GetCurveByInputLevel(InputLevels.DB65)[frequency]) / 3 - (this.localTargets.GetCurveByInputLevel(InputLevels.DB65)[frequency] + 2 * this.localTargets.GetCurveByInputLevel(InputLevels.DB80)[frequency]) / 3) / 30;

                foreach (InputLevels selectedInputLevel in this.InputLevel)
                {
                    if (selectedInputLevel != InputLevels.Undefined)
                    {
                        // A level's curve is added at the first frequency; DB70 gets none and has
                        // no case below, so nothing is written for it.
                        if (this._Targets.GetCurveByInputLevel(selectedInputLevel) == null && selectedInputLevel != InputLevels.DB70)
                        {
                            this._Targets.Add(new SysCurve(FittingRuleConstants.BAFAFrequencies, CurveTypes.Target, selectedInputLevel));
                        }
                        switch (selectedInputLevel)
                        {
                            //Linear 50dB
                            case InputLevels.DB50:
                                // The 50 dB target starts as the soft gain.
                                this._Targets.GetCurveByInputLevel(selectedInputLevel)[frequency] = this.localTargets.GetCurveByInputLevel(InputLevels.DB50)[frequency];
                                // With a FiftyFiftyOpen vent, soft gain is mixed with (3 * normal
                                // + loud) / 4. The two weights in each band add to 3, so dividing
                                // by 3 gives a weighted mean, and lower bands keep more of the
                                // soft gain.
                                if (this.Vent == Vents.FiftyFiftyOpen)
                                {
                                    double w1, w2;
                                    if (frequency >= 250 && frequency <= 1000)
                                    {
                                        w1 = w2 = 1.5;
                                    }
                                    else if (frequency >= 1500 && frequency <= 2000)
                                    {
                                        w1 = 1; w2 = 2;
                                    }
                                    else if (frequency >= 3000 && frequency <= 4000)
                                    {
                                        w1 = 0.5; w2 = 2.5;
                                    }
                                    else if (frequency >= 6000 && frequency <= 8000)
                                    {
                                        w1 = 0.25; w2 = 2.75;
                                    }
                                    else
                                    {
                                        // Frequencies between or beyond the listed bands stop
                                        // processing with an exception.
                                        throw new ArgumentOutOfRangeException(String.Format(CultureInfo.InvariantCulture, "Selected frequency [{0}] is out of range.", frequency));

                                    }
                                    this._Targets.GetCurveByInputLevel(selectedInputLevel)[frequency] = (w1 * this.localTargets.GetCurveByInputLevel(InputLevels.DB50)[frequency] + w2 * ((3 * this.localTargets.GetCurveByInputLevel(InputLevels.DB65)[frequency] + this.localTargets.GetCurveByInputLevel(InputLevels.DB80)[frequency]) / 4)) / 3;
                                }
                                // The rest of this case runs only when exactly two input levels
                                // are selected; otherwise continue moves to the next level and the
                                // value above stays.
                                if (InputLevel.Count != 2)
                                {
                                    continue;
                                }
                                // Level for the slope term: the larger of Dsp and Cth - 50 at this
                                // frequency.
                                double OneAHrLevelTemp = Math.Max(BAFAParams.Dsp[frequency],
                                                                    BAFAParams.Cth[frequency] - 50);

                                // With two levels the value above is replaced: by the open-vent
                                // mix with weights 0.5 and 2.5, or else by (2 * soft + normal) /
                                // 3.
                                this._Targets.GetCurveByInputLevel(selectedInputLevel)[frequency] =
                                    this.Vent == Vents.FiftyFiftyOpen
                                        ? (0.5 * this.localTargets.GetCurveByInputLevel(InputLevels.DB50)[frequency] + 2.5 * ((3 * this.localTargets.GetCurveByInputLevel(InputLevels.DB65)[frequency] + this.localTargets.GetCurveByInputLevel(InputLevels.DB80)[frequency]) / 4)) / 3
                                        : (2 * this.localTargets.GetCurveByInputLevel(InputLevels.DB50)[frequency] +
                                           this.localTargets.GetCurveByInputLevel(InputLevels.DB65)[frequency]) / 3;

                                // Raised by the slope times that level: a slope of 0.27 and a
                                // level of 15 add about 4 dB.
                                this._Targets.GetCurveByInputLevel(selectedInputLevel)[frequency] +=
                                    OneAHrLevelTemp * slope;

                                break;

                            //Linear 70dB
                            case InputLevels.DB65:

                                // The 65 dB target is the normal gain, blended a quarter toward
                                // loud above 1 kHz for a FiftyFiftyOpen vent.
                                this._Targets.GetCurveByInputLevel(selectedInputLevel)[frequency] = (this.Vent == Vents.FiftyFiftyOpen && frequency > 1000)
                                    ? (3 * this.localTargets.GetCurveByInputLevel(InputLevels.DB65)[frequency] + this.localTargets.GetCurveByInputLevel(InputLevels.DB80)[frequency]) / 4
                                    : this.localTargets.GetCurveByInputLevel(InputLevels.DB65)[frequency];

                                break;

                            //Linear 80dB
                            case InputLevels.FHL:

                                // FHL mixes normal and loud: (normal + 2 * loud) / 3 up to 1 kHz
                                // without a FiftyFiftyOpen vent, and (1.25 * normal + 1.75 * loud)
                                // / 3 otherwise. Dsp times the slope is then added.
                                this._Targets.GetCurveByInputLevel(selectedInputLevel)[frequency] = (this.Vent != Vents.FiftyFiftyOpen && frequency <= 1000)
                                    ? (this.localTargets.GetCurveByInputLevel(InputLevels.DB65)[frequency] + 2 * this.localTargets.GetCurveByInputLevel(InputLevels.DB80)[frequency]) / 3
                                    : (1.25 * this.localTargets.GetCurveByInputLevel(InputLevels.DB65)[frequency] + 1.75 * this.localTargets.GetCurveByInputLevel(InputLevels.DB80)[frequency]) / 3;

                                this._Targets.GetCurveByInputLevel(selectedInputLevel)[frequency] +=
                                    BAFAParams.Dsp[frequency] * slope;

                                break;

                            //Desired
                            case InputLevels.DB80:

                                // The 80 dB target is the loud gain, except above 1 kHz with any
                                // vent other than Occluded, where a quarter of normal is mixed in.
                                this._Targets.GetCurveByInputLevel(selectedInputLevel)[frequency] = (this.Vent != Vents.Occluded && frequency > 1000)
                                    ? (this.localTargets.GetCurveByInputLevel(InputLevels.DB65)[frequency] + 3 * this.localTargets.GetCurveByInputLevel(InputLevels.DB80)[frequency]) / 4
                                    : this.localTargets.GetCurveByInputLevel(InputLevels.DB80)[frequency];
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Installs the satisfy targets.
        /// </summary>
        private void InstallSatisfyTargets()
        {
            // The satisfy targets end up as a clone of the installed targets, or as an empty
            // collection if there are none. Because this runs after MakeTargetsWithinCR, they
            // carry the limited values.
            if (this._SatisfyTargets == null)
            {
                this._SatisfyTargets = new CurveCollection();
            }
            else
            {
                this._SatisfyTargets.Clear();
            }

            if (this._Targets != null)
            {
                this._SatisfyTargets = this._Targets.Clone() as CurveCollection;
            }
        }

        #region MakeTargetsWithinCR
        /// <summary>
        /// Limits the drop in gain between neighbouring input levels: where a lower level's gain
        /// exceeds the next higher level's by more than 15 dB, the higher level is raised by the
        /// excess. Soft 40, normal 20 and loud 0 become normal 25, then loud 10.
        /// </summary>
        private void MakeTargetsWithinCR()
        {
            if (this._Targets != null && this._Targets.Any() == true)
            {
                // Curves are looked up by level and may be null; nothing changes unless both soft
                // and loud curves exist.
                SysCurve soft_gains = this._Targets.GetCurveByInputLevel(InputLevels.DB50);
                SysCurve normal_gains = this._Targets.GetCurveByInputLevel(InputLevels.DB65);
                SysCurve loud_gains = this._Targets.GetCurveByInputLevel(InputLevels.DB80);

                double thr_plus_cr_gain_db = POWERBAND_507080_INPUTLEVELS_GAIN_DIFF;
                if (soft_gains != null && loud_gains != null && thr_plus_cr_gain_db != 0 )
                {
                    double loud_tgt = 0;
                    double soft_tgt = 0;
                    double normal_tgt = 0;
                    double difList = 0;

                    // Frequencies come from the loud curve; soft and normal are read at the same
                    // keys.
                    foreach (double freq in loud_gains.Pairs.Keys)
                    {
                        loud_tgt = loud_gains[freq];
                        soft_tgt = soft_gains[freq];

                        if (normal_gains != null)
                        {
                            normal_tgt = normal_gains[freq];
                            difList = soft_tgt - normal_tgt;
                            if (difList > thr_plus_cr_gain_db)
                            {
                                // Writes go straight into the pairs of the _Targets curves.
                                normal_tgt = normal_gains.Pairs[freq].Intensity + (difList - thr_plus_cr_gain_db);
                                normal_gains.Pairs[freq].Intensity = normal_tgt;
                            }

                            // The normal gain, possibly raised above, is compared with loud, so
                            // the first adjustment carries into the second.
                            difList = (normal_tgt) - loud_tgt;

                            if (difList > thr_plus_cr_gain_db)
                            {
                                loud_gains.Pairs[freq].Intensity = loud_gains.Pairs[freq].Intensity + (difList - thr_plus_cr_gain_db);
                            }
                        }
                        else
                        {
                            // Without a 65 dB curve, soft and loud are compared directly with the
                            // same 15 dB limit.
                            difList = soft_tgt - loud_tgt;
                            if (difList > thr_plus_cr_gain_db)
                            {
                                loud_gains.Pairs[freq].Intensity = loud_gains.Pairs[freq].Intensity + (difList - thr_plus_cr_gain_db);
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #endregion
    }

    #endregion
}
