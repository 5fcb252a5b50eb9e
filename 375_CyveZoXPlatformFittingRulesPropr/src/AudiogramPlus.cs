/*
 * Computes hearing-aid gain targets for soft, medium and loud input from an audiogram, then hands
 * them to base-class post-processing that applies offsets and builds the derived curves. Process
 * prepares a working copy of the audiogram and computes a per-frequency air-bone gap and a
 * smoothed threshold curvature, both stored in instance fields. It then fills three target curves
 * on the eleven input frequencies and passes them through binaural, experience and normalisation
 * steps. CreateTarget moves soft and loud onto the ten output frequencies and derives medium as
 * their midpoint. MPO comes from a separate helper, and PostProcess publishes PureToneTargets
 * last.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.XPlatform.FittingRules.Proprietary
{
    /// <summary>
    /// Fitting rule whose state (LocalSource, localTargets, Smoothing, AirBoneGapData) is rebuilt
    /// by each Process call, so its private steps must run in the order Process(bool) gives them.
    /// </summary>
    public class AudiogramPlus : FittingRule
    {
        /// <summary>
        /// Shared by every instance and reversed in place by ComputeAirBoneGapData; any code that
        /// reads it between the two Reverse calls sees the frequencies from high to low.
        /// </summary>
        private static readonly List<short> InputFrequencies = new List<short>(AudiogramPlusConstants.AudiogramPlusInputFrequencies);

        /// <summary>
        /// Output grid used by CreateTarget; it has the same frequencies as the input grid except
        /// 125 Hz.
        /// </summary>
        private static readonly List<short> OutputFrequencies = new List<short>(AudiogramPlusConstants.AudiogramPlusFrequencies);

        /// <summary>
        /// Fixed at 11, taken from the input frequency table when the class loads.
        /// </summary>
        private static readonly int InFrequencyCount = InputFrequencies.Count;

        /// <summary>
        /// Working audiogram on the input frequencies, rebuilt by PrepareSource;
        /// ComputeSmoothingData may lower its air-conduction values, and every step after that
        /// reads the changed values.
        /// </summary>
        private Audiogram LocalSource;

        /// <summary>
        /// Soft, medium and loud targets on the input frequencies; CreateTarget later keeps only
        /// soft and loud.
        /// </summary>
        private CurveCollection localTargets;

        /// <summary>
        /// True only when UCL data exists and UseUCL is set; it turns on the UCL term in
        /// ExperienceAdjustment and forces the air-bone gap to 0.
        /// </summary>
        private bool isUCLFactor;

        /// <summary>
        /// Coupler the caller asked for, kept apart from _CouplerType, which SetCouplerType always
        /// sets to 2CC.
        /// </summary>
        private CouplerTypes? requestedCouplerType;

        /// <summary>
        /// 4000 Hz is the highest frequency whose bone-conduction value is used directly; gaps
        /// above it are taken against bone conduction at 4000 Hz.
        /// </summary>
        private readonly short UpperFrequencyLimit = 4000;

        /// <summary>
        /// Per-frequency scale factor made by ComputeSmoothingData; it multiplies the level term of
        /// every target.
        /// </summary>
        private readonly DoubleValues Smoothing = AudiogramPlusConstants.Creator.Create();

        /// <summary>
        /// Per-frequency air-bone gap in dB, rounded and never negative once filled in.
        /// </summary>
        private readonly DoubleValues AirBoneGapData = AudiogramPlusConstants.Creator.Create();

        public AudiogramPlus()
            : base()
        {
        }

        /// <summary>
        /// Only this constructor turns on first-fit offsets; the parameterless one leaves
        /// UseFirstFitOffsets at its base value.
        /// </summary>
        public AudiogramPlus(Audiogram audiogram, FrequencySet frequencySet = FrequencySet.Basic)
            : base(audiogram, frequencySet)
        {
            this.UseFirstFitOffsets = true;
        }

        #region Public methods
        /// <summary>
        /// The order matters: Process(false) fills localTargets and LocalSource, CreateTarget reads
        /// localTargets, ProcessMPO reads LocalSource, and PostProcess works on _PureToneTargets
        /// before publishing them.
        /// </summary>
        public override void Process()
        {
            this.InitializeCommonParams();
            this.Process(false);
            // The medium curve built by Process(false) is dropped here, because CreateTarget
            // recomputes medium from soft and loud.
            this.CreateTarget(out CurveCollection pureToneTargets);
            this._PureToneTargets = pureToneTargets;

            // Process MPO
            this.ProcessMPO();

            this.PostProcess();
        }


        public override void SetCouplerType(CouplerTypes couplerType, bool forceRefresh = false)
        {
            // Because _CouplerType is set to 2CC just below, after the first call any requested
            // coupler other than 2CC counts as a change.
            var hasChanged = couplerType != this._CouplerType;

            // 2cc powerlink curve is never used as MPO
            _CouplerType = CouplerTypes._2CC;
            // MPO offsets are always built for 2CC, whatever coupler was requested.
            this.InitializeCouplerMPOOffsets();

            this.requestedCouplerType = couplerType;
            // Rear-target offsets use the requested coupler, unlike the MPO offsets.
            InitializeRearTargetsOffsets(couplerType);

            if (hasChanged || forceRefresh)
            { this.OnDisplayTargetUpdated(); }
        }
        #endregion

        protected override void PostProcess()
        {
            this.ProcessExperienceCorrections();
            // Falls back to _CouplerType when SetCouplerType has never stored a request.
            this.InitializeRearTargetsOffsets(this.requestedCouplerType ?? this._CouplerType);
            this.InitializeOSPLTargetsOffsets();
            // Works on the pure-tone targets built by CreateTarget, so it overwrites 8000 Hz
            // before any custom offsets are added.
            this.ApplyExtendedBandWidthCorrection();

            this.ApplyCustomOffsets(this._PureToneTargets);

            this.GenerateLinearsTargets();

            this.GenerateAidedGainCurves();

            // Assigning the property last publishes the curves only after every correction has
            // been applied.
            this.PureToneTargets = this._PureToneTargets;
        }

        /// <summary>
        /// When generateSatisfy is true, ExperienceAdjustment uses the non-linear tables and skips
        /// the first-time-user reduction.
        /// </summary>
        protected void Process(bool generateSatisfy)
        {
            this.PrepareSource();
            // The air-bone gap must be computed before smoothing, because ComputeSmoothingData may
            // lower air-conduction values and the gap has to use the thresholds as measured.
            this.ComputeAirBoneGapData();
            this.ComputeSmoothingData();

            this.localTargets = new CurveCollection();
            this.localTargets.Add(new DomainCurve(CurveType.Target, InputFrequencies.ToArray(), InputLevel.Soft, Double.NaN));
            this.localTargets.Add(new DomainCurve(CurveType.Target, InputFrequencies.ToArray(), InputLevel.Medium, Double.NaN));
            this.localTargets.Add(new DomainCurve(CurveType.Target, InputFrequencies.ToArray(), InputLevel.Loud, Double.NaN));

            foreach (DomainCurve target in this.localTargets)
            {
                double lDb = this.GetInputLevelDecibels(target.SoundInputLevel);
                // The air-bone gap is divided by 5 for soft input and by 3 otherwise: a 15 dB gap
                // adds 3 dB to soft and 5 dB to medium and loud.
                int lfIntercept = target.SoundInputLevel == InputLevel.Soft ? 5 : 3;

                foreach (var inFrequency in target.AllFrequencies)
                {
                    double delta = 60;
                    double ac = this.LocalSource.AirConduction[inFrequency];
                    // Thresholds above 90 dB are capped, so ac/90 stays at or below 1 in the
                    // severe-loss terms.
                    ac = Math.Min(90, ac);

                    // The exact comparisons with 50 and 80 pick which severe-loss table applies;
                    // at other levels delta stays 60.
                    if (lDb == 50 && AudiogramPlusConstants.SevereLossFactorLow[inFrequency] != 0)
                    {
                        // For example, at 1000 Hz with ac 90 the low factor is 7, so delta = 60 +
                        // 7·1 = 67.
                        delta = 60 + AudiogramPlusConstants.SevereLossFactorLow[inFrequency] * Math.Pow(ac / 90, 1.6);
                    }

                    if (lDb == 80 && AudiogramPlusConstants.SevereLossFactorHigh[inFrequency] != 0)
                    {
                        delta = 60 - AudiogramPlusConstants.SevereLossFactorHigh[inFrequency] * Math.Pow(ac / 90, 1.6);
                    }

                    // The target is the distance from U down to the input level, divided by delta
                    // and scaled by Smoothing, plus part of the air-bone gap. For example, with
                    // lDb 65, delta 60, Smoothing 15.2 and a gap of 0: (120 − 65)/60·15.2 ≈ 13.9.
                    target[inFrequency] = ((AudiogramPlusConstants.U[inFrequency] - lDb) / delta) * Smoothing[inFrequency] + AirBoneGapData[inFrequency] / lfIntercept;
                }
            }

            this.ApplyCorrections();
            this.ExperienceAdjustment(generateSatisfy);
            this.Normalize();
            // This acts on _PureToneTargets and not on localTargets; PostProcess calls it again
            // once CreateTarget has set those curves.
            this.ApplyExtendedBandWidthCorrection();
        }

        private void PrepareSource()
        {
            LocalSource = null;
            // A new audiogram is made on the input frequencies each run, because later steps write
            // to LocalSource.AirConduction.
            LocalSource = new Audiogram(this.Source.Side, AudiogramPlusConstants.AudiogramPlusInputFrequencies);
            LocalSource.CopyAudiogramValues(this.Source);
            // Negative air thresholds are raised to 0 before they are used.
            LocalSource.AirConduction.ApplyMinLimit(0);
            LocalSource.AirConduction.Prepare();
            LocalSource.BoneConduction = this.GetBoneConductionCurve(this.Source);

            List<short> bcFreqList = new List<short>(LocalSource.BoneConduction.AssignedFrequencies);
            foreach (short frequency in bcFreqList)
            {
                if (LocalSource != null && LocalSource.BoneConduction != null)
                {
                    if (!LocalSource.BoneConduction.AssignedFrequencies.Contains(frequency))
                    { LocalSource.BoneConduction[frequency] = double.NaN; }
                }
            }

            isUCLFactor = LocalSource.UnComfortableLevel.HasData();
            // Both conditions must hold; UCL data is ignored when UseUCL is off.
            this.isUCLFactor = this.UseUCL && isUCLFactor;
        }

        private void ProcessMPO()
        {
            // MPO is replaced only when the helper returns a curve; otherwise the earlier MPO
            // stays.
            var curve = SafeFitMPO.GetSafeMPOCurve(LocalSource, this.FrequencySet);
            if (curve != null)
            {
                this.MPO = curve;
            }
        }

        /// <summary>
        /// Visits frequencies from high to low, so a frequency with no bone value can borrow the
        /// gap of the next higher frequency. Below 4000 Hz it borrows that gap only when bone
        /// conduction exists there, otherwise it uses 0. Above 4000 Hz it measures air against bone
        /// conduction at 4000 Hz. With no air curve at all, -1 marks every frequency except 500 and
        /// 1000 Hz, and the second pass fills those marks.
        /// </summary>
        private void ComputeAirBoneGapData()
        {
            double mean = 0;
            short LastExtendedFrequency = 0;
            bool hasAirCurve = LocalSource.AirConduction.AssignedFrequencies.Count > 0;
            bool hasBoneCurve = this.UseBoneConduction && LocalSource.BoneConduction.AssignedFrequencies.Count > 0;

            InputFrequencies.Reverse();
            List<short> tempFreqList = new List<short>(InputFrequencies); // 8000 to 125Hz
            foreach (short freq in tempFreqList)
            {
                if (hasAirCurve)
                {
                    double airInfrequency = LocalSource.AirConduction[freq];
                    double boneInfrequency = 0.0;
                    if (hasBoneCurve)
                    {
                        if (!LocalSource.BoneConduction.AssignedFrequencies.Contains(freq))
                        {
                            if (freq <= UpperFrequencyLimit)
                            {
                                // LastExtendedFrequency starts at 0, so it holds the previous,
                                // higher frequency visited.
                                mean = AirBoneGapData.HasFrequency(LastExtendedFrequency) && LocalSource.BoneConduction.AssignedFrequencies.Contains(LastExtendedFrequency) ? AirBoneGapData[LastExtendedFrequency] : 0;
                            }
                            else
                            {
                                mean = LocalSource.BoneConduction.AssignedFrequencies.Contains(UpperFrequencyLimit) ? LocalSource.AirConduction[freq] - LocalSource.BoneConduction[UpperFrequencyLimit] : 0;
                            }
                        }
                        else
                        {
                            boneInfrequency = LocalSource.BoneConduction[freq];
                            mean = airInfrequency - boneInfrequency;
                        }
                    }
                    // Gaps are floored at 0 and rounded. They become 0 when bone conduction is off
                    // or when the UCL factor is active.
                    mean = hasBoneCurve && !isUCLFactor ? Math.Round(Math.Max(mean, 0), 0) : 0.0;
                }
                else
                {
                    mean = freq != 500 && freq != 1000 ? -1 : 0;
                }

                AirBoneGapData[freq] = mean;
                LastExtendedFrequency = freq;
            }

            // 125 to 8000Hz
            InputFrequencies.Reverse();
            List<short> bcFreqList = new List<short>(InputFrequencies);
            foreach (short frequency in bcFreqList)
            {
                // Only the no-air-curve branch writes -1, because every other value was floored at
                // 0.
                if (AirBoneGapData[frequency] == -1)
                {
                    int index = AirBoneGapData.IndexOfFrequency(frequency);
                    // Below 4000 Hz the value comes from the next higher entry as it stands now,
                    // otherwise from the 4000 Hz entry.
                    short leftFreq = index < AirBoneGapData.Count - 1 && frequency < UpperFrequencyLimit ? AirBoneGapData.FrequencyAt(index + 1) : UpperFrequencyLimit;
                    AirBoneGapData[frequency] = AirBoneGapData[leftFreq];
                }
            }
        }
        /// <summary>
        /// Finds the steepest octave-to-octave rise in the air thresholds and compares it with the
        /// mean rise above it. When the rise is over 10 dB steeper than that mean, starts at 1000
        /// Hz or above, and the mean threshold at or below 1000 Hz is under 70, thresholds above it
        /// that all reach 80 are set to 80. The scale factor is then (AC²·P + AC·Q)/100 per
        /// frequency, smoothed across neighbouring frequencies.
        /// </summary>
        private void ComputeSmoothingData()
        {
            DoubleValues spectrum = AudiogramPlusConstants.FullOctaveCreator.Create();

            for (int i = 0; i < AudiogramPlusConstants.FullOctaveFrequencies.Length - 1; i++)
            {
                short fi = AudiogramPlusConstants.FullOctaveFrequencies[i];
                short fj = AudiogramPlusConstants.FullOctaveFrequencies[i + 1];
                double ai = this.LocalSource.AirConduction[fi];
                double aj = this.LocalSource.AirConduction[fj];
                spectrum[i] = aj - ai;
            }

            // The last entry is never written by the loop, so it is removed, leaving six rises
            // indexed by the lower frequency of each pair.
            spectrum.RemoveAt(spectrum.Count - 1);

            double maxIncrement = spectrum.Max();
            // On ties the last, highest-frequency rise is chosen.
            int indLastmaxIncrement = spectrum.FindLastIndex(inc => inc == maxIncrement);
            double maxSlopeFrequency = spectrum.FrequencyAt(indLastmaxIncrement);
            List<double> flatFreqList = new List<double>();
            double avgIncrement = 0;

            for (int i = indLastmaxIncrement + 1; i < spectrum.Count; i++)
            {
                avgIncrement += spectrum[i];
                flatFreqList.Add(AudiogramPlusConstants.FullOctaveFrequencies[i]);
            }
            // Adding the top octave frequency makes the list one longer than the number of rises
            // summed, which is why the divisor below is Count − 1. Example: thresholds
            // 20,20,20,30,70,75,80 give rises 0,0,10,40,5,5; the maximum 40 is at 1000 Hz and the
            // mean of 5 and 5 is 5.
            flatFreqList.Add(AudiogramPlusConstants.FullOctaveFrequencies[spectrum.Count]);
            if (maxSlopeFrequency >= 6000 || flatFreqList.Count < 2)
            {
                avgIncrement = maxIncrement;
            }
            else
            { avgIncrement /= (flatFreqList.Count - 1); }

            double sumAC = 0;
            int countAC = 0;
            foreach (short f in this.LocalSource.AirConduction.AssignedFrequencies)
            {
                if (f <= 1000)
                {
                    sumAC += this.LocalSource.AirConduction[f];
                    countAC++;
                }
            }
            // If no assigned frequency is at or below 1000 Hz this is 0/0, which is NaN, and
            // isAt50 is then false.
            sumAC /= countAC;
            bool isAt50 = sumAC < AudiogramPlusConstants.MinIntensity;

            if (maxIncrement > avgIncrement + 10 && maxSlopeFrequency >= 1000 && isAt50)
            {
                indLastmaxIncrement = InputFrequencies.FindIndex(f => f == maxSlopeFrequency);
                flatFreqList.Clear();
                foreach (short frequency in InputFrequencies)
                {
                    if (frequency > maxSlopeFrequency)
                    {
                        flatFreqList.Add(frequency);
                    }
                }

                bool needsChange = true;
                for (int i = indLastmaxIncrement + 1; i < InFrequencyCount; i++)
                {
                    // Every input frequency above the steepest rise must be at least 80 for the
                    // change to apply.
                    needsChange &= this.LocalSource.AirConduction[InputFrequencies.ElementAt(i)] >= AudiogramPlusConstants.MaxIntensity;
                }

                if (needsChange)
                {
                    foreach (double freq in flatFreqList)
                    {
                        short ifrq = (short)freq;
                        this.LocalSource.AirConduction[ifrq] = AudiogramPlusConstants.MaxIntensity;
                    }
                }
            }

            DoubleValues smData = AudiogramPlusConstants.Creator.Create();

            List<short> tempFreqList = new List<short>(InputFrequencies);
            foreach (short frequency in tempFreqList)
            {
                // Example at 1000 Hz with AC 40: (1600·0.2 + 40·30)/100 = 15.2.
                smData[frequency] = (Math.Pow(LocalSource.AirConduction[frequency], 2) * AudiogramPlusConstants.P[frequency] + LocalSource.AirConduction[frequency] * AudiogramPlusConstants.Q[frequency]) / 100.0;
            }

            // Smoothing curvature resulting by the convolution of current smooth curvature with [1 2 1]
            this.Smoothing[0] = smData[0];
            // Edge entries use only the neighbours they have, and divide by the sum of the weights
            // used. Index 8 is 4000 Hz; 6000 and 8000 Hz are plain averages over 4000 Hz and up.
            this.Smoothing[1] = (smData[1] + 0.5 * smData[2]) / 1.5;
            this.Smoothing[2] = (0.5 * smData[1] + smData[2] + 0.5 * smData[3]) / 2;
            this.Smoothing[3] = (0.5 * smData[2] + smData[3] + 0.5 * smData[4]) / 2;
            this.Smoothing[4] = (0.5 * smData[3] + smData[4] + 0.5 * smData[5]) / 2;
            this.Smoothing[5] = (0.5 * smData[4] + smData[5] + 0.5 * smData[6]) / 2;
            this.Smoothing[6] = (0.5 * smData[5] + smData[6] + 0.5 * smData[7]) / 2;
            this.Smoothing[7] = (0.5 * smData[6] + smData[7] + 0.5 * smData[8]) / 2;
            this.Smoothing[8] = (0.5 * smData[7] + smData[8]) / 1.5;
            this.Smoothing[9] = (smData[8] + smData[9]) / 2;
            this.Smoothing[10] = (smData[8] + smData[9] + smData[10]) / 3;
        }

        /// <summary>
        /// Only bilateral fittings change here. An index from -2 up to 8, one step per input
        /// frequency, is passed to BinauralCorrection; the result is floored, added to all three
        /// curves, and each curve is floored at 0.
        /// </summary>
        private void ApplyCorrections()
        {
            if (this.AidQuantity == AidQuantities.Bilateral)
            {
                List<short> temFreqList = new List<short>(InputFrequencies);
                double binoCorrection;
                int index = -2;

                foreach (short freq in temFreqList)
                {
                    binoCorrection = Math.Floor(BinauralCorrection(this.AidQuantity, index));

                    this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[freq] += binoCorrection;
                    this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[freq] = Math.Max(this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[freq], 0);

                    this.localTargets.GetCurveByInputLevel(InputLevel.Medium)[freq] += binoCorrection;
                    this.localTargets.GetCurveByInputLevel(InputLevel.Medium)[freq] = Math.Max(this.localTargets.GetCurveByInputLevel(InputLevel.Medium)[freq], 0);

                    this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[freq] += binoCorrection;
                    this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[freq] = Math.Max(this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[freq], 0);

                    index++;
                }
            }
        }

        /// <summary>
        /// The per-frequency compression slope (soft − loud)/30 is computed before the loop, so
        /// every curve gets the slope as it was before this step. Soft uses the low tables and both
        /// medium and loud use the high ones. Note the swap: B holds the A tables (slopes) and A
        /// holds the B tables (intercepts).
        /// </summary>
        private void ExperienceAdjustment(bool generateSatisfy)
        {
            DoubleValues kCurve = AudiogramPlusConstants.Creator.Create();
            List<short> temFreqList = new List<short>(InputFrequencies);

            DomainCurve lowSoftCurve = this.localTargets.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;
            DomainCurve loudCurve = this.localTargets.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve;

            foreach (short freq in temFreqList)
            {
                double kF = (lowSoftCurve[freq] - loudCurve[freq]) / 30;
                kCurve[freq] = kF;
            }

            DoubleValues _A;
            DoubleValues _B;

            DoubleValues _C;
            DoubleValues _F;

            // Linear tables are used only for linear-experience users, and never while generating
            // the satisfy curves.
            if (this.ExperienceLevel == ExperienceLevels.ExperienceLinear && !generateSatisfy)
            {
                _A = AudiogramPlusConstants.ALowLinear;
                _B = AudiogramPlusConstants.BLowLinear;

                _C = AudiogramPlusConstants.AHighLinear;
                _F = AudiogramPlusConstants.BHighLinear;
            }
            else
            {
                _A = AudiogramPlusConstants.ALowNonLinear;
                _B = AudiogramPlusConstants.BLowNonLinear;
                _C = AudiogramPlusConstants.AHighNonLinear;
                _F = AudiogramPlusConstants.BHighNonLinear;
            }

            foreach (DomainCurve t in this.localTargets)
            {
                InputLevel lLevel = t.SoundInputLevel;
                double uncScale = 0.33;

                // linearity parameters definition

                DoubleValues B = lLevel == InputLevel.Soft ? _A : _C;
                DoubleValues A = lLevel == InputLevel.Soft ? _B : _F;

                DoubleValues fC = lLevel == InputLevel.Soft ? AudiogramPlusConstants.CLowAlpha : AudiogramPlusConstants.CHighAlpha;
                DoubleValues fo = lLevel == InputLevel.Soft ? AudiogramPlusConstants.FirstLow : AudiogramPlusConstants.FirstHigh;

                foreach (short inFrequency in t.AllFrequencies)
                {
                    double L = 0;
                    double T = 0;
                    double C = 0;
                    double U_TIN = 100;

                    double ac = this.LocalSource.AirConduction[inFrequency];
                    // Child term for ages from 1 to 59 months. Example at 4000 Hz, 12 months:
                    // −2.11·ln 12 + 9.9 ≈ 4.66 dB, which is then subtracted.
                    if (AgeInMonths > 0 && AgeInMonths < 60)
                    {
                        T = AudiogramPlusConstants.ChldA[inFrequency] * Math.Log(AgeInMonths) + AudiogramPlusConstants.ChldB[inFrequency];
                    }

                    // Example: soft at 1000 Hz, non-linear, ac 60: 0.07·60 + 0 = 4.2.
                    L = Math.Max(((B[inFrequency] * ac) + A[inFrequency]), 0);

                    if (isUCLFactor)
                    {
                        double uncData = LocalSource.UnComfortableLevel[inFrequency];
                        // Example: ac 60 and UCL 100 give U_TIN 110, so C = 0.33·(100 − 110) =
                        // −3.3.
                        U_TIN = U_TIN + 0.5 * Math.Max(ac - 40, 0);
                        C = uncScale * (uncData - U_TIN);
                    }

                    t[inFrequency] = t[inFrequency] + AudiogramPlusConstants.D[inFrequency] * kCurve[(inFrequency)] + L + C - T + fC[inFrequency];

                    if (!generateSatisfy)
                    {
                        switch (ExperienceLevel)
                        {
                            case ExperienceLevels.Unaided:
                            case ExperienceLevels.FirstTimeUser:
                                // New users lose a share of their threshold. Example: soft at 4000
                                // Hz, AC 60, factor 0.04 gives 2.4 dB less.
                                t[inFrequency] -= LocalSource.AirConduction[inFrequency] * fo[inFrequency];
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only soft and loud are limited; medium is rebuilt from them later. High-frequency limits
        /// come first, so the per-frequency limits see the capped values. Example: soft 30 and loud
        /// 5 leave loud at 5 and cap soft at 25.
        /// </summary>
        private void Normalize()
        {
            DomainCurve lowSoftCurve = this.localTargets.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;
            DomainCurve loudCurve = this.localTargets.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve;

            lowSoftCurve[(short)4000] = Math.Min(lowSoftCurve[(short)4000], lowSoftCurve[(short)3000] + 6);
            loudCurve[(short)4000] = Math.Min(loudCurve[(short)4000], loudCurve[(short)3000] + 6);

            lowSoftCurve[(short)6000] = Math.Min(lowSoftCurve[(short)6000], lowSoftCurve[(short)4000]);
            loudCurve[(short)6000] = Math.Min(loudCurve[(short)6000], loudCurve[(short)4000]);

            lowSoftCurve[(short)8000] = Math.Min(lowSoftCurve[(short)8000], lowSoftCurve[(short)6000]);
            loudCurve[(short)8000] = Math.Min(loudCurve[(short)8000], loudCurve[(short)6000]);

            List<short> temFreqList = new List<short>(InputFrequencies);

            foreach (short freq in temFreqList)
            {
                loudCurve[freq] = Math.Min(loudCurve[freq], lowSoftCurve[freq]);
                this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[freq] = Math.Max(this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[freq], 0);
                this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[freq] = Math.Max(this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[freq], 0);
                this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[freq] = Math.Min(this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[freq], this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[freq] + 20);
            }
        }

        private void ApplyExtendedBandWidthCorrection()
        {
            if (this.FrequencySet != FrequencySet.Extended)
            { return; }

            // The drop from 6000 to 8000 Hz is 4 dB, or 6 dB when both thresholds are present and
            // above 65. Example: a 6000 Hz target of 20 gives 14 or 16 at 8000 Hz.
            int i = 4;
            if (this.LocalSource.AirConduction.AssignedFrequencies.Exists(x => x == 6000))
            {
                if (this.LocalSource.AirConduction.AssignedFrequencies.Exists(x => x == 8000))
                {
                    if (this.LocalSource.AirConduction[(short)6000] > 65 && this.LocalSource.AirConduction[(short)8000] > 65)
                    { i = 6; }
                }
            }

            foreach (DomainCurve t in this._PureToneTargets)
            {
                t[(short)8000] = t[(short)6000] - i;

                if (t[(short)8000] < 0)
                { t[(short)8000] = 0; }
            }

            this.PureToneTargets = this._PureToneTargets;
        }

        /// <summary>
        /// Medium is soft + 15·(loud − soft)/30, the midpoint of soft and loud, floored at 0.
        /// Example: soft 30 and loud 10 give 20. The curves are added in the order soft, medium,
        /// loud.
        /// </summary>
        private void CreateTarget(out CurveCollection newTargets)
        {
            newTargets = new CurveCollection();

            DomainCurve lowSoftCurve = new DomainCurve(CurveType.Target, OutputFrequencies.ToArray(), InputLevel.Soft, double.NaN);
            lowSoftCurve.CopyValues(this.localTargets.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve);

            DomainCurve loudCurve = new DomainCurve(CurveType.Target, OutputFrequencies.ToArray(), InputLevel.Loud, double.NaN);
            loudCurve.CopyValues(this.localTargets.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve);

            DomainCurve averageCurve = new DomainCurve(CurveType.Target, OutputFrequencies.ToArray(), InputLevel.Medium, double.NaN);

            List<short> tempFreqList = new List<short>(OutputFrequencies);

            foreach (short freq in tempFreqList)
            {
                double kFrequency = (this.localTargets.GetCurveByInputLevel(InputLevel.Loud)[freq] - this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[freq]) / 30;
                averageCurve[freq] = Math.Max((kFrequency * 15) + this.localTargets.GetCurveByInputLevel(InputLevel.Soft)[freq], 0);
            }

            newTargets.Add(lowSoftCurve);
            newTargets.Add(averageCurve);
            newTargets.Add(loudCurve);
        }
    }

    /// <summary>
    /// Every table made by Creator has eleven values, in the order of the input frequencies from
    /// 125 to 8000 Hz.
    /// </summary>
    internal static class AudiogramPlusConstants
    {
        public const int FREQ_1k = 1000;

        #region Constants

        internal static readonly short[] AudiogramPlusInputFrequencies = new short[] { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

        internal static readonly short[] AudiogramPlusFrequencies = new short[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

        public static DoubleValues Creator = DoubleValues.Factory(AudiogramPlusInputFrequencies);

        internal static readonly short[] FullOctaveFrequencies = new short[] { 125, 250, 500, 1000, 2000, 4000, 8000 };
        public static DoubleValues FullOctaveCreator = DoubleValues.Factory(FullOctaveFrequencies);

        #region IntensityPlus data
        /// <summary>
        /// MCL
        /// </summary>
        public static DoubleValues U = Creator.Create(new double[] { 110.0, 110, 115, 120, 120, 120, 120, 120, 115, 110.0, 110 });

        /// <summary>
        /// P and Q are the quadratic and linear weights of the smoothing scale factor.
        /// </summary>
        public static DoubleValues P = Creator.Create(new double[] { 0.25, 0.25, 0.2, 0.2, 0.2, 0.2, 0.2, 0.2, 0.2, 0.2, 0.2 });

        public static DoubleValues Q = Creator.Create(new double[] { 21.0, 21, 21, 30, 30, 30, 30, 30, 30, 30.0, 30 });

        /// <summary>
        /// Multiplies the soft-minus-loud slope in ExperienceAdjustment.
        /// </summary>
        public static DoubleValues D = Creator.Create(new double[] { -5.0, -4, -2, -3, -3, -4, -4, -5, -6, -11.0, -11 });

        #endregion IntensityPlus data

        #region PrefferedCurvePlus data

        /// <summary>
        /// Added as fC in ExperienceAdjustment, CHighAlpha for medium and loud and CLowAlpha for
        /// soft.
        /// </summary>
        public static DoubleValues CHighAlpha = Creator.Create(new double[] { -6.0, -6, -6, -6, -6, -6, -6, -7, -8, -2.0, -2 });

        public static DoubleValues CLowAlpha = Creator.Create(new double[] { -6.0, -6, -6, -5, -4, -4, -4, -5, -6, -3.0, -3 });

        #endregion PrefferedCurvePlus data

        #region LinearityPlus data

        /// <summary>
        /// Tables named A are slopes applied to the threshold, and tables named B are intercepts.
        /// </summary>
        public static DoubleValues AHighNonLinear = Creator.Create(new double[] { 0.11, 0.11, 0.09, 0.09, 0.09, 0.08, 0.07, 0.09, 0.11, 0.06, 0.06 });

        public static DoubleValues BHighNonLinear = Creator.Create(new double[] { -2.0, -2, -1, -2, -2, -3, -3, -4, -5, -3.0, -3 });

        public static DoubleValues ALowNonLinear = Creator.Create(new double[] { 0.07, 0.07, 0.07, 0.07, 0.07, 0.05, 0.02, 0.04, 0.05, 0.05, 0.05 });

        public static DoubleValues BLowNonLinear = Creator.Create(new double[] { 0.0, 0, 0, 0, 0, 0, 0, -1, -1, -2.0, -2 });

        public static DoubleValues AHighLinear = Creator.Create(new double[] { 0.32, 0.32, 0.29, 0.26, 0.23, 0.23, 0.23, 0.2, 0.17, 0.18, 0.18 });

        public static DoubleValues BHighLinear = Creator.Create(new double[] { -6.0, -6, -8, -8, -8, -9, -10, -9, -7, -9.0, -9 });

        public static DoubleValues ALowLinear = Creator.Create(new double[] { 0.23, 0.23, 0.20, 0.16, 0.12, 0.12, 0.11, 0.08, 0.04, 0.07, 0.07 });

        public static DoubleValues BLowLinear = Creator.Create(new double[] { -4.0, -4, -4, -3, -2, -3, -3, -2, 0, -2.0, -2 });

        #endregion LinearityPlus data

        #region Age factor data
        /// <summary>
        /// Log-age slope and intercept for the child term, used only between 1 and 59 months.
        /// </summary>
        public static DoubleValues ChldA = Creator.Create(new double[] { -0.47, -0.47, -0.47, -0.47, -0.73, -0.73, -0.73, -2.11, -2.11, -2.11, -2.11 });

        public static DoubleValues ChldB = Creator.Create(new double[] { 2.2, 2.2, 2.2, 2.2, 3.4, 3.4, 3.4, 9.9, 9.9, 9.9, 9.9 });
        #endregion Age factor data

        #region UnexperiencedCorrection+ data
        /// <summary>
        /// Fractions of the threshold subtracted for unaided and first-time users, FirstHigh for
        /// medium and loud and FirstLow for soft.
        /// </summary>
        public static DoubleValues FirstHigh = Creator.Create(new double[] { 0, 0, 0, 0.07, 0.07, 0.07, 0.07, 0.07, 0.07, 0.07, 0.07 });

        public static DoubleValues FirstLow = Creator.Create(new double[] { 0, 0, 0, 0, 0, 0, 0, 0.04, 0.04, 0.04, 0.04 });
        #endregion UnexperiencedCorrection+ data

        #region Profound data

        /// <summary>
        /// Correct for severe loss
        /// </summary>
        public static DoubleValues SevereLossFactorLow = Creator.Create(new double[] { -5, -7, -7, 0, 7, 10, 10, 12, 15, 15, 15 });

        /// <summary>
        /// Correct for severe loss
        /// </summary>
        public static DoubleValues SevereLossFactorHigh = Creator.Create(new double[] { 10, 18, 18, 11, 6, 7, 7, 3, 4, 2, 0 });

        #endregion Profound data

        /// <summary>
        /// 70 AC threshold (dB HL)
        /// </summary>
        public static double MinIntensity = 70;

        /// <summary>
        /// 80 AC threshold (dB HL)
        /// </summary>
        public static double MaxIntensity = 80;

        #endregion Constants
    }
}
