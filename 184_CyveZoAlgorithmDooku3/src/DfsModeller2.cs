/*
 * Fits a fixed IIR model of a measured feedback path (numerator, denominator and a bulk delay) and
 * turns it into a quantized FixedFeedbackCorrectionFilter. fit_afx_2chff and fit_afx_2chff_mie
 * first run ImpulseResponseSanityCheck on each response. They then build an optional frequency
 * weighting from a shaping filter and interpolated open-ear gain, and hand everything to FastFit.
 * FastFit boosts and windows the response, searches the delays proposed by GetBulkDelaySearchRange
 * with least-squares fits scored by EvaluateCoefficients, and can refine the winner with further
 * Invfreqz passes. The two-channel path also fits a correction filter C from the quantized front
 * model to the rear response. All methods read the public properties, whose defaults the
 * constructor sets, and report through one shared log writer.
 */
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using CyveZo.Algorithm.Core.Filter;
using static MathNet.Numerics.LinearAlgebra.Matlab;
using static CyveZo.Algorithm.Dooku3.ExtendedPrecisionConverters;
using matlabslice = MathNet.Numerics.LinearAlgebra.slice;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Holds the modeller configuration as mutable properties, so one instance's settings apply to
    /// every fit it runs; the fitting methods keep no per-call state in fields.
    /// </summary>
    public class DfsModeller2
    {
        #region --Variables--
        /// <summary>
        /// Shared writer from GetInstance; each warning, and each error before its exception is
        /// thrown, is logged here.
        /// </summary>
        private readonly DfsModellerScriptWriter _log = DfsModellerScriptWriter.GetInstance;

        /// <summary>
        /// Index 0 is used for the IWLSQP refinement passes and index 1 for the IGN passes; the
        /// property setters guarantee exactly two entries.
        /// </summary>
        private int[] _maxIterToFinalize;
        private int[] _maxFailToFinalize;
        /// <summary>
        /// output_error scores the mean squared weighted deviation; stable_gain scores the largest
        /// weighted deviation. FastFit only ever asks for output_error.
        /// </summary>
        public enum Opticrit { output_error, stable_gain }

        /// <summary>
        /// When true, FastFit multiplies the response by the first-order filter b=[1,-1],
        /// a=[1,-0.99], a zero at z=1 and a pole at 0.99, which drives the DC bin to zero before
        /// fitting.
        /// </summary>
        public bool DcZeroExcludedInResponse;
        #endregion --Variables--

        #region --Properties--
        /// <summary>
        /// Only read by ImpulseResponseSanityCheck, where BdAndFdModel selects the second pair of
        /// head-to-tail thresholds for non-Mie microphones.
        /// </summary>
        public DfsType DFSType { get; set; }
        /// <summary>
        /// Size of the default grid: Nbins points k*pi/Nbins, so 128 bins give a spacing of about
        /// 0.0245 rad and a top bin of 127*pi/128, just below pi.
        /// </summary>
        public int Nbins { get; set; }
        /// <summary>
        /// Largest number of consecutive delays GetBulkDelaySearchRange may return; wider candidate
        /// spreads are trimmed to this width.
        /// </summary>
        public int BulkDelayMaxSearchRange { get; set; }
        /// <summary>
        /// Smallest width of the delay range; narrower spreads are widened to this many delays.
        /// </summary>
        public int BulkDelayMinSearchRange { get; set; }
        /// <summary>
        /// Applied to Invfreqz only for the IGN passes and restored to the previous tolerance right
        /// after each one.
        /// </summary>
        public double TolToFinalize { get; set; }
        public bool UseResponseMagnitudeWeighting { get; set; }
        /// <summary>
        /// FinalizeSolution gates every refinement after the delay search; GnFinalizeSolution adds
        /// an IGN pass after each IWLSQP pass; RetryBestUnstable lets the best unstable candidate
        /// be refined and compete.
        /// </summary>
        public bool FinalizeSolution { get; set; }
        public bool GnFinalizeSolution { get; set; }
        public bool RetryBestUnstable { get; set; }
        /// <summary>
        /// Half-width of the delay neighbourhood retried after finalizing; 1 around delay 7 tries 6
        /// and 8. Zero or less disables the retry.
        /// </summary>
        public int RetryAdjacentBulkdelays { get; set; }
        /// <summary>
        /// "None" skips windowing; "Normal" and "ExtentedSequenceLength" pick how many taps the
        /// smoothed response keeps; any other string still windows the response but keeps raw_resp
        /// as the smoothed copy.
        /// </summary>
        public string ApplyCosineWindows { get; set; }
        public int WindowRespReduction { get; set; }
        /// <summary>
        /// Limit on the largest root magnitude of the floating-point denominator; candidates above
        /// it count as unstable during the search.
        /// </summary>
        public double MaxAbsPole { get; set; }
        /// <summary>
        /// Limit checked on the denominator rebuilt from quantized coefficients.
        /// </summary>
        public double MaxAbsFxpPole { get; set; }
        /// <summary>
        /// Thresholds in dB: the head half of a response must exceed the tail half by this much in
        /// mean power (the mean ratios) or in peak amplitude (the peak ratios).
        /// </summary>
        public double MeanHeadToTailRatio { get; set; }
        public double PeakHeadToTailRatio { get; set; }
        /// <summary>
        /// Looser thresholds (9 and 15 dB by default) used for non-Mie microphones when DFSType is
        /// BdAndFdModel.
        /// </summary>
        public double MeanHeadToTailRatioForBteMicsInMieSetup { get; set; }
        public double PeakHeadToTailRatioForBteMicsInMieSetup { get; set; }
        /// <summary>
        /// Sample rate in Hz; every Hz setting is mapped to radians as 2*pi*Hz/SampleRate.
        /// </summary>
        public double SampleRate { get; set; }
        /// <summary>
        /// Setter rejects null and any length other than two.
        /// </summary>
        public int[] MaxIterToFinalize
        {
            get { return _maxIterToFinalize; }
            set
            {
                if (value == null) { throw new ArgumentNullException(MethodInfo.GetCurrentMethod().Name, "MaxFailToFinalize must have to elements"); }
                if (value.Length != 2) { throw new ArgumentException("The length must be 2"); }
                _maxIterToFinalize = value;
            }
        }
        public int[] MaxFailToFinalize
        {
            get { return _maxFailToFinalize; }
            set
            {
                if (value == null) { throw new ArgumentNullException(MethodInfo.GetCurrentMethod().Name, "MaxFailToFinalize must have to elements"); }
                if (value.Length != 2) { throw new ArgumentException("The length must be 2"); }
                _maxFailToFinalize = value;
            }
        }
        /// <summary>
        /// Edges in Hz of the cosine tapers: the window rises from 0 to 1 between the LF pair and
        /// falls from 1 to 0 between the HF pair. LFCosineWindowFMax and HFCosineWindowFMin also
        /// bound the boost zone in FastFit.
        /// </summary>
        public double LFCosineWindowFMin { get; set; }
        public double LFCosineWindowFMax { get; set; }
        public double HFCosineWindowFMin { get; set; }
        public double HFCosineWindowFMax { get; set; }
        public bool ApplyShapingFilter { get; set; }
        /// <summary>
        /// Must be set before a fit when ApplyShapingFilter is true, because its B and A
        /// coefficients are read unconditionally then.
        /// </summary>
        public ShapingCoefficients ShapingFilterCoefficients { get; set; }
        /// <summary>
        /// When true, OpenEarGain must be non-null: its keys are Hz and its values are dB gains
        /// that are multiplied by OpenEarGainCompensation (0.5 halves them) before conversion to
        /// linear.
        /// </summary>
        public bool ApplyInsertionGain { get; set; }
        public double OpenEarGainCompensation { get; set; }
        public SortedList<double, double> OpenEarGain { get; set; }
        public bool ApplyBoostGain { get; set; }
        /// <summary>
        /// BoostLevel is in dB below the in-zone peak, BoostMax caps the boost in dB (100 dB allows
        /// a factor of 1e5), and BoostNorm is the exponent of the soft-max blend.
        /// </summary>
        public double BoostLevel { get; set; }
        public double BoostMax { get; set; }
        public double BoostNorm { get; set; }
        #endregion --Properties--

        #region --Constructors--

        /// <summary>
        /// HFCosineWindowFMax is computed from SampleRate once, here (20833/2 = 10416.5 Hz);
        /// changing SampleRate later does not move it.
        /// </summary>
        public DfsModeller2()
        {
            this.MaxAbsFxpPole = 0.98;
            this.MeanHeadToTailRatio = 12;
            this.PeakHeadToTailRatio = 18;
            this.MeanHeadToTailRatioForBteMicsInMieSetup = 9;
            this.PeakHeadToTailRatioForBteMicsInMieSetup = 15;
            this.SampleRate = 20833;
            this.MaxIterToFinalize = new int[2] { 10, 25 };
            this.MaxFailToFinalize = new int[] { 3, 5 };
            this.MaxAbsPole = 0.97;
            this.BulkDelayMaxSearchRange = 13;
            this.BulkDelayMinSearchRange = 3;
            this.TolToFinalize = 0.0005;
            this.UseResponseMagnitudeWeighting = true;
            this.FinalizeSolution = true;
            this.GnFinalizeSolution = true;
            this.RetryBestUnstable = true;
            this.RetryAdjacentBulkdelays = 1;
            this.ApplyCosineWindows = "Normal";
            this.WindowRespReduction = 8;
            this.LFCosineWindowFMin = 64;
            this.LFCosineWindowFMax = 400;
            this.HFCosineWindowFMin = 9800;
            this.HFCosineWindowFMax = this.SampleRate / 2;
            this.ApplyShapingFilter = false;
            this.ApplyInsertionGain = false;
            this.OpenEarGain = null;
            this.OpenEarGainCompensation = 0.5;
            this.Nbins = 128;
            this.ApplyBoostGain = true;
            this.BoostLevel = -30;
            this.BoostMax = 100;
            this.BoostNorm = 0.75;
            this.DFSType = DfsType.OneStaticBeam;
        }
        #endregion --Constructors--

        #region --Methods--
        /// <summary>
        /// Fits an IIR model (numerator b, denominator a and a bulk delay) to a raw
        /// response in the frequency domain. A range of bulk delays is searched with
        /// a least squares fit, and the best stable solution is optionally refined
        /// by iterative minimization.
        /// </summary>
        /// <param name="raw_resp">raw_resp:	raw response vector</param>
        /// <param name="Nab">Nab = [Nb Na] Nb:	order of numerator</param>
        /// <param name="G">	G[f_index]:	component weighting vector (in frequency domain)</param>
        /// <param name="f">	f[f_index]:	frequency vector (in radians. [0,2*pi]) (only this inside [0,pi] makes sense)</param>
        public void FastFit(Vector raw_resp, int[] Nab, Vector G, Vector f, double max_absval_a, out Vector b, out Vector a, out int bulkDelay)
        {
            // Set to true when the caller passed no G, and then the magnitude weighting uses
            // abs(wresp) alone; false means the caller's G is multiplied in.
            bool gain_vector_is_supplied_by_user;

            b = null;
            a = null;
            bulkDelay = 0;

            // Check and adjust input

            int Nbins;
            // With no grid given, the default grid of Nbins points k*pi/Nbins is built; otherwise
            // the grid length defines Nbins for this call.
            if (isempty(f))
            {
                Nbins = this.Nbins;
                f = linspace(0, Nbins - 1, Nbins);
                f *= Math.PI / Nbins;
            }
            else
            {
                Nbins = f.Length;
            }

            if (isempty(G))
            {
                G = new Vector(Nbins, (double)1);
                gain_vector_is_supplied_by_user = true;
            }
            else
            {
                // A one-element G is spread to a constant weight on every bin.
                if (length(G) == 1)
                {
                    G = new Vector(Nbins, G[0]);
                }
                gain_vector_is_supplied_by_user = false;
            }

            // Nb is passed to Invfreqz as Nb-1, so Nb counts numerator taps after the bulk delay.
            int Nb = Nab[0];
            int Na = Nab[1];

            int raw_length = (int)length(raw_resp);

            // Apply error correction

            ComplexVector wresp = freqz(raw_resp, (double)1, f);
            Vector wresp_m;

            // Each bin is scaled by ((1+(m/|w|)^p)^(1/p)) divided by (1+10^(p*L/20))^(1/p), where
            // m is the in-zone peak lowered by BoostLevel L and p is BoostNorm. A bin equal to the
            // in-zone peak gets exactly 1; much weaker bins are lifted roughly to m, and the
            // factor is capped at 10^(BoostMax/20).
            if (this.ApplyBoostGain)
            {
                Vector wresp_abs = abs(wresp);
                // Boost zone in radians; with the defaults, 400 Hz and 9800 Hz at 20833 Hz map to
                // about 0.121 and 2.956 rad.
                BoolVector boost_zone = (f >= this.LFCosineWindowFMax * 2 * Math.PI / this.SampleRate) & (f <= this.HFCosineWindowFMin * 2 * Math.PI / this.SampleRate);
                
                // Bins outside the zone are set to -infinity so the max only sees the zone.
                Vector max_wresp = wresp_abs.Clone(); max_wresp[!boost_zone] = Double.NegativeInfinity;
                double max_value = max(max_wresp) * Math.Pow(10,0.05*this.BoostLevel);

                Vector boost = realpow((1 + realpow(wresp_abs, -this.BoostNorm) * Math.Pow(max_value,this.BoostNorm)), 1 / this.BoostNorm)
                    / Math.Pow((1 + Math.Pow(10, 0.05 * this.BoostNorm * this.BoostLevel)), 1 / this.BoostNorm);
                boost = min(boost, Math.Pow(10, 0.05 * this.BoostMax));
                wresp *= boost;
            }
            // Check wresp dc term and SNR
            if (find((f < (Math.PI * 50 / this.SampleRate))).Length == 0)
            {
                _log.Write(ScriptMessageLevelEnum.Warning, CyveZo.Algorithm.Dooku3.Properties.Resources.DcTermNotAvailableInModeller);
            }
            if (this.DcZeroExcludedInResponse)
            {
                ComplexVector f0_component = freqz(linspace(1, -1, 2), linspace(1, -0.99, 2), f);
                wresp *= f0_component;
            }

            // The window is applied to wresp in place, so every later fit and the stable-gain
            // figure see the tapered response, not only the smoothed copy.
            if (this.ApplyCosineWindows != "None")
            {
                Vector heuristic_w = this.GetCosineTaperedWindow(f);
                wresp *= heuristic_w;

                switch (this.ApplyCosineWindows)
                {
                    // Tap count is the raw length capped at twice the bins, minus bins at or below
                    // 0.001 rad or at or above 3.14 rad, minus WindowRespReduction. For 64 taps on
                    // the default 128-bin grid only bin 0 qualifies, giving 64-1-8 = 55 taps.
                    case "ExtentedSequenceLength":
                        int num_taps = raw_resp.Length;
                        num_taps = Math.Min(num_taps, 2 * f.Length);
                        num_taps -= (f <= 0.001 | f >= 3.14).CountTrue;
                        num_taps -= this.WindowRespReduction;
                        wresp_m = invfreqz(wresp, f, num_taps - 1, 1);
                        break;

                    // The length drops by two per bin where the windowed response is exactly zero;
                    // with default edges only bin 0 lies below 64 Hz, so a 64-tap response gives
                    // order 62.
                    case "Normal":
                        {
                            int heuristic_w_zeros = (abs(wresp) == 0).CountTrue;
                            wresp_m = invfreqz(wresp, f, (int)length(raw_resp) - 2 * (int)heuristic_w_zeros, 1);
                            break;
                        }
                    default:
                        wresp_m = raw_resp;
                        break;
                }

                // The smoothed copy is brought back to raw_resp's length, with double.Epsilon as
                // fill, so the tail slicing below matches the raw length.
                wresp_m.resize(((int)length(raw_resp)), double.Epsilon);
            }
            else
            {
                wresp_m = raw_resp;
            }

            // Maximum stable gain without cancellation is minus the peak response in dB; a peak of
            // 0.1 logs 20 dB.
            double maximum_stable_gain = (-20) * Math.Log10(max(abs(wresp)));
            _log.Write(ScriptMessageLevelEnum.MaximumStableGainWithoutFeedbackCancellation, maximum_stable_gain);
            // Tail start index for the peak-to-tail test, e.g. floor(0.8*64)-1 = 50 for 64 taps.
            int ibulk = (int)Math.Floor((double)0.8 * raw_length) - 1;  // steady state level for weighting

            double max_wresp_res = max(abs(wresp_m));
            // Ratio, at most 1, of the largest tail sample (from ibulk to the end) to the largest
            // sample overall.
            double max_resp_ratio = max(abs(wresp_m[matlabslice.init(ibulk, wresp_m.Length - ibulk, 1)])) / max_wresp_res;

            // Fails unless the tail is at least 20 dB below the peak, i.e. the ratio must not
            // exceed 0.1; a ratio of 0.05 (about 26 dB) passes.
            if (-20 * Math.Log10(max_resp_ratio) < 20)  // peak detection is not "significant"
            {
                _log.Write(ScriptMessageLevelEnum.Error, CyveZo.Algorithm.Dooku3.Properties.Resources.SignificantPeakTail);
                throw new DfsModellerException(DfsInitErrorCode.DFSInitNoisyF, CyveZo.Algorithm.Dooku3.Properties.Resources.SignificantPeakTail);
            }

            Vector G_weighted;
            // Weights follow the response magnitude, floored at max_resp_ratio times their own
            // peak; with ratio 0.05 and a peak weight of 2, no bin weighs less than 0.1.
            if (this.UseResponseMagnitudeWeighting)
            {
                if (gain_vector_is_supplied_by_user)
                {
                    G_weighted = abs(wresp);
                    G_weighted = max(G_weighted, max_resp_ratio * max(G_weighted));
                }
                else
                {
                    G_weighted = (G * abs(wresp));
                    G_weighted = max(G_weighted, max_resp_ratio * max(G_weighted));
                }
            }
            else
            {
                G_weighted = G;
            }

            //Normalice gain, to weight criteria indepenent of Nbins
            G_weighted /= Math.Sqrt(sum(pow(G_weighted, 2)));

            int min_range, max_range;
            // The combined order Nb+Na sizes the energy windows used to propose delays.
            GetBulkDelaySearchRange(wresp_m, Nab[0] + Nab[1], this.BulkDelayMaxSearchRange, this.BulkDelayMinSearchRange, out min_range, out max_range);

            double best_crit_value = Double.MaxValue;

            // The best unstable candidate is kept apart, so it can seed a fallback when no stable
            // fit exists or be retried in finalization.
            Vector b_unstable = null;
            Vector a_unstable = null;
            int bulkDelay_unstable = 0;
            double best_crit_value_unstable = double.MaxValue;

            int cbulk = min_range;
            // Int32.MaxValue keeps the lower-edge test from matching until a stable fit has set a
            // real delay.
            bulkDelay = Int32.MaxValue;
            Invfreqz invFreqz = new Invfreqz();
            invFreqz.max_absval_a = max_absval_a;
            invFreqz.shutup = true;

            // Each pass fits with delay cbulk+1 using the least-squares style and the normalized
            // weights. It drops the leading cbulk+1 numerator coefficients (the delay) and scores
            // the rest against the unweighted G; a stable, better candidate replaces the best.
            while (cbulk <= max_range)
            {
                invFreqz.my_invfreqz(wresp, f, Nb - 1, Na, cbulk + 1, G_weighted, FreqStyle.LSQP);

                Vector b_cur = new Vector((double[])invFreqz.bCoeff[matlabslice.init(cbulk + 1, invFreqz.bCoeff.Length - cbulk - 1, 1)]);
                double crit_cur = EvaluateCoefficients(b_cur, invFreqz.aCoeff, cbulk + 1, wresp, G, f, Opticrit.output_error);
                // Stability is judged by the largest root magnitude of the fitted denominator.
                double max_pole = max(abs(roots(invFreqz.aCoeff)));
                if (max_pole > this.MaxAbsPole)
                {
                    // An unstable fit is kept only if it beats both the best stable score and the
                    // best unstable score so far.
                    if ((crit_cur < best_crit_value) && (crit_cur < best_crit_value_unstable))
                    {
                        b_unstable = b_cur;
                        a_unstable = invFreqz.aCoeff;
                        bulkDelay_unstable = cbulk + 1;
                        best_crit_value_unstable = crit_cur;
                        // The candidate is still stored when retry is off; only the warning marks
                        // that it will not be retried.
                        if (!this.RetryBestUnstable)
                        {
                            _log.Write(ScriptMessageLevelEnum.Warning,
                               String.Format(CultureInfo.InvariantCulture, CyveZo.Algorithm.Dooku3.Properties.Resources.IinterestingSolutionWasSkipped, max_pole.ToString(CultureInfo.InvariantCulture))
                               );
                        }
                    }
                }
                else if (crit_cur < best_crit_value)
                {
                    b = b_cur;
                    a = invFreqz.aCoeff;
                    bulkDelay = cbulk + 1;
                    best_crit_value = crit_cur;
                    if (cbulk == max_range)
                    {
                        // A new best at the top edge extends the range by one, so the loop keeps
                        // climbing while improvements sit on the edge.
                        max_range = max_range + 1;
                    }
                }


                // When the search ends with the best on the bottom edge and delays remain below,
                // the range is moved down by one and the loop restarts; this repeats while the
                // best keeps landing on the new bottom.
                if (bulkDelay - 1 == min_range && cbulk == max_range && min_range > 0)
                { // If we hit the edge of the delays, and try further down as well
                    max_range = min_range; // Only try delay = min_range - 1, and
                    min_range = min_range - 1; // not the previous ones again
                    cbulk = min_range;
                    continue;
                }

                cbulk++;
            }

            // From here fits may log again and are held to MaxAbsPole.
            invFreqz.shutup = false;
            invFreqz.max_abs_pole = this.MaxAbsPole;

            // If no stable solution was found, try crossing our fingers with unstable polynomial
            if (isempty(a))
            {
                _log.Write(ScriptMessageLevelEnum.Warning, CyveZo.Algorithm.Dooku3.Properties.Resources.NoInitiallyStableSolutionFound);
                invFreqz.init_vector = valcat(a_unstable[matlabslice.init(1, a_unstable.Length - 1, 1)], b_unstable);
                invFreqz.max_iter = 2;
                invFreqz.max_fail = 1;
                invFreqz.my_invfreqz(wresp, f, Nb - 1, Na, bulkDelay_unstable, G, FreqStyle.IWLSQP);
                double max_invFreqz_aCoeff = max(abs(roots(invFreqz.aCoeff)));
                
                // If the refined denominator still has a root outside MaxAbsPole, the fit fails
                // with DFSInitFailed.
                if (max_invFreqz_aCoeff > this.MaxAbsPole)
                {
                    _log.Write(ScriptMessageLevelEnum.Error,
                        String.Format(CultureInfo.InvariantCulture, CyveZo.Algorithm.Dooku3.Properties.Resources.NoSolutionWasFound, max_invFreqz_aCoeff.ToString(CultureInfo.InvariantCulture))
                        );
                    throw new DfsModellerException(DfsInitErrorCode.DFSInitFailed, String.Format(CultureInfo.InvariantCulture, CyveZo.Algorithm.Dooku3.Properties.Resources.NoSolutionWasFound, max_invFreqz_aCoeff.ToString(CultureInfo.InvariantCulture)));
                }

                // bulkDelay_unstable already holds cbulk+1, so it is both the slice offset and the
                // returned delay.
                b = invFreqz.bCoeff[matlabslice.init(bulkDelay_unstable, invFreqz.bCoeff.Length - bulkDelay_unstable, 1)];
                bulkDelay = bulkDelay_unstable;
                a = invFreqz.aCoeff;
            }

            // Refinement runs IWLSQP from the current best and optionally IGN from that result,
            // then adopts the outcome only if its output error beats the best score; the same
            // pattern is reused for the unstable retry and the delay retries.
            if (this.FinalizeSolution)
            {
                double best_crit_value_before_finalize = best_crit_value;
                // The shared Invfreqz tolerance is saved so each IGN pass can tighten it and
                // restore it afterwards.
                double tol_before_finalize = invFreqz.tol;
                invFreqz.init_vector = valcat(a[matlabslice.init(1, a.Length - 1, 1)], b);
                invFreqz.max_iter = MaxIterToFinalize[0];
                invFreqz.max_fail = MaxFailToFinalize[0];
                invFreqz.my_invfreqz(wresp, f, Nb - 1, Na, bulkDelay, G, FreqStyle.IWLSQP);

                if (this.GnFinalizeSolution)
                {
                    invFreqz.init_vector = valcat(invFreqz.aCoeff[matlabslice.init(1, invFreqz.aCoeff.Length - 1, 1)], invFreqz.bCoeff[matlabslice.init(bulkDelay, invFreqz.bCoeff.Length - bulkDelay, 1)]);
                    invFreqz.max_iter = MaxIterToFinalize[1];
                    invFreqz.max_fail = MaxFailToFinalize[1];
                    invFreqz.tol = this.TolToFinalize;
                    invFreqz.my_invfreqz(wresp, f, Nb - 1, Na, bulkDelay, G, FreqStyle.IGN);
                    invFreqz.tol = tol_before_finalize;
                }

                Vector b_cur = invFreqz.bCoeff[matlabslice.init(bulkDelay, invFreqz.bCoeff.Length - bulkDelay, 1)];
                double crit_cur = EvaluateCoefficients(b_cur, invFreqz.aCoeff, bulkDelay, wresp, G, f, Opticrit.output_error);
                if (crit_cur < best_crit_value)
                {
                    best_crit_value = crit_cur;
                    b = b_cur;
                    a = invFreqz.aCoeff;
                }

                // The retry runs only when an unstable candidate was recorded (its score moved off
                // MaxValue) and that score beat the stable best before finalization.
                if (this.RetryBestUnstable && Math.Abs(best_crit_value_unstable - Double.MaxValue) > Double.Epsilon && best_crit_value_unstable < best_crit_value_before_finalize)
                {
                    invFreqz.init_vector = valcat(a_unstable[matlabslice.init(1, a_unstable.Length - 1, 1)], b_unstable);
                    invFreqz.max_iter = MaxIterToFinalize[0];
                    invFreqz.max_fail = MaxFailToFinalize[0];
                    invFreqz.my_invfreqz(wresp, f, Nb - 1, Na, bulkDelay_unstable, G, FreqStyle.IWLSQP);

                    if (this.GnFinalizeSolution)
                    {
                        invFreqz.init_vector = valcat(invFreqz.aCoeff[matlabslice.init(1, invFreqz.aCoeff.Length - 1, 1)], invFreqz.bCoeff[matlabslice.init(bulkDelay_unstable, invFreqz.bCoeff.Length - bulkDelay_unstable, 1)]);
                        invFreqz.max_iter = MaxIterToFinalize[1];
                        invFreqz.max_fail = MaxFailToFinalize[1];
                        invFreqz.tol = this.TolToFinalize;
                        invFreqz.my_invfreqz(wresp, f, Nb - 1, Na, bulkDelay_unstable, G, FreqStyle.IGN);
                        invFreqz.tol = tol_before_finalize;
                    }

                    b_cur = invFreqz.bCoeff[matlabslice.init(bulkDelay_unstable, invFreqz.bCoeff.Length - bulkDelay_unstable, 1)];
                    crit_cur = EvaluateCoefficients(b_cur, invFreqz.aCoeff, bulkDelay_unstable, wresp, G, f, Opticrit.output_error);
                    if (crit_cur < best_crit_value)
                    {
                        best_crit_value = crit_cur;
                        b = b_cur;
                        a = invFreqz.aCoeff;
                        bulkDelay = bulkDelay_unstable;
                        _log.Write(ScriptMessageLevelEnum.Warning, 
                            CyveZo.Algorithm.Dooku3.Properties.Resources.AnInitiallyUnstableSolution.ToString(CultureInfo.InvariantCulture));
                    }
                }


                // Neighbouring delays are fitted from scratch (init_vector null) and kept only on
                // improvement; delays of zero or less are skipped.
                if (this.RetryAdjacentBulkdelays > 0)
                {// it's an experimental functionality, so we test mathematical bug circumvented
                    bool sol_improvement = false;
                    int initial_bulkDelay = bulkDelay;
                    for (cbulk = initial_bulkDelay - RetryAdjacentBulkdelays; cbulk <= initial_bulkDelay + RetryAdjacentBulkdelays; cbulk++)
                    {
                        if(cbulk > 0 && cbulk != bulkDelay)
                        {
                            invFreqz.max_iter = MaxIterToFinalize[0];
                            invFreqz.max_fail = MaxFailToFinalize[0];
                            invFreqz.init_vector = null;
                            invFreqz.my_invfreqz(wresp, f, Nb - 1, Na, cbulk, G, FreqStyle.IWLSQP);

                            if (this.GnFinalizeSolution)
                            {
                                invFreqz.init_vector = valcat(invFreqz.aCoeff[matlabslice.init(1, invFreqz.aCoeff.Length - 1, 1)], invFreqz.bCoeff[matlabslice.init(cbulk, invFreqz.bCoeff.Length - cbulk, 1)]);
                                invFreqz.max_iter = MaxIterToFinalize[1];
                                invFreqz.max_fail = MaxFailToFinalize[1];
                                invFreqz.tol = this.TolToFinalize;
                                invFreqz.my_invfreqz(wresp, f, Nb - 1, Na, cbulk, G, FreqStyle.IGN);
                                invFreqz.tol = tol_before_finalize;
                            }

                            b_cur = invFreqz.bCoeff[matlabslice.init(cbulk, invFreqz.bCoeff.Length - cbulk, 1)];
                            crit_cur = EvaluateCoefficients(b_cur, invFreqz.aCoeff, cbulk, wresp, G, f, Opticrit.output_error);
                            if (crit_cur < best_crit_value)
                            {
                                best_crit_value = crit_cur;
                                b = b_cur;
                                a = invFreqz.aCoeff;
                                bulkDelay = cbulk;
                                sol_improvement = true;
                            }
                        }
                        
                    }
                    // If a neighbour won, the search keeps stepping one delay at a time in that
                    // direction until a step fails to improve; e.g. 7 moving to 8 goes on to 9, 10
                    // and so on.
                    if(sol_improvement == true && initial_bulkDelay != bulkDelay){
                        int increment;
                        if (bulkDelay > initial_bulkDelay)
                        {
                            increment = 1;
                        }
                        else if (bulkDelay < initial_bulkDelay)
                        {
                            increment = -1;
                        }
                        else
                        {
                            throw new DfsModellerException(DfsInitErrorCode.DFSInitMathError, CyveZo.Algorithm.Dooku3.Properties.Resources.MathError);
                        }
                        cbulk = bulkDelay;
                        while (sol_improvement == true)
                        {
                            sol_improvement = false;
                            cbulk += increment;
                            // Stepping down to zero or below leaves sol_improvement false, which
                            // ends the loop.
                            if (cbulk > 0 && cbulk != bulkDelay)
                            {
                                invFreqz.init_vector = null;
                                invFreqz.max_iter = MaxIterToFinalize[0];
                                invFreqz.max_fail = MaxFailToFinalize[0];
                                invFreqz.my_invfreqz(wresp, f, Nb - 1, Na, cbulk, G, FreqStyle.IWLSQP);

                                if (this.GnFinalizeSolution)
                                {
                                    invFreqz.init_vector = valcat(invFreqz.aCoeff[matlabslice.init(1, invFreqz.aCoeff.Length - 1, 1)], invFreqz.bCoeff[matlabslice.init(cbulk, invFreqz.bCoeff.Length - cbulk, 1)]);
                                    invFreqz.max_iter = MaxIterToFinalize[1];
                                    invFreqz.max_fail = MaxFailToFinalize[1];
                                    invFreqz.tol = this.TolToFinalize;
                                    invFreqz.my_invfreqz(wresp, f, Nb - 1, Na, cbulk, G, FreqStyle.IGN);
                                    invFreqz.tol = tol_before_finalize;
                                }

                                b_cur = invFreqz.bCoeff[matlabslice.init(cbulk, invFreqz.bCoeff.Length - cbulk, 1)];
                                crit_cur = EvaluateCoefficients(b_cur, invFreqz.aCoeff, cbulk, wresp, G, f, Opticrit.output_error);
                                if (crit_cur < best_crit_value)
                                {
                                    best_crit_value = crit_cur;
                                    b = b_cur;
                                    a = invFreqz.aCoeff;
                                    bulkDelay = cbulk;
                                    sol_improvement = true;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Constructs the cosine tapered window
        /// </summary>
        public Vector GetCosineTaperedWindow(Vector f)
        {
            // Starts at 1 everywhere: 0 below the LF low edge, raised-cosine rise over the LF
            // band, raised-cosine fall over the HF band, 0 at and above the HF high edge.
            Vector heuristic_w = new Vector(f.Length, 1.0);

            // Edges in radians; with defaults the LF band is about 0.0193 to 0.121 rad.
            double LFwLow = this.LFCosineWindowFMin / this.SampleRate * 2 * Math.PI;
            double LFwHigh = this.LFCosineWindowFMax / this.SampleRate * 2 * Math.PI;
            double HFwLow = this.HFCosineWindowFMin / this.SampleRate * 2 * Math.PI;
            double HFwHigh = this.HFCosineWindowFMax / this.SampleRate * 2 * Math.PI;

            heuristic_w[f < LFwLow] = 0;
            int[] Index = find((f >= LFwLow) & (f < LFwHigh));
            // Scaling f by SampleRate/2 gives pi times the frequency in Hz, so the cosine argument
            // runs from 0 at FMin to pi at FMax. At the LF midpoint, 232 Hz with defaults, the
            // argument is pi/2 and the weight is 0.5.
            Vector fTemp = f[Index] * (SampleRate / 2);
            heuristic_w[Index] = 0.5 - .5 * cos((fTemp - Math.PI * LFCosineWindowFMin) / (LFCosineWindowFMax - LFCosineWindowFMin));
            Index = find((f >= HFwLow) & (f < HFwHigh));
            fTemp = f[Index] * (SampleRate / 2);
            heuristic_w[Index] = 0.5 + .5 * cos((fTemp - Math.PI * HFCosineWindowFMin) / (HFCosineWindowFMax - HFCosineWindowFMin));
            // With HFCosineWindowFMax at Nyquist the high edge is pi, which the default grid never
            // reaches.
            heuristic_w[f >= HFwHigh] = 0;

            return heuristic_w;
        }
        /// <summary>
        /// Builds the delayed model z^-bd*b/a and compares it with the target on grid f, each bin
        /// scaled by wf. output_error returns the sum of squared weighted errors divided by the
        /// number of weights; stable_gain returns the largest weighted error. Any other mode
        /// returns 0.
        /// </summary>
        public static double EvaluateCoefficients(Vector b, Vector a, int bd, ComplexVector H_f0, Vector wf, Vector f, Opticrit opticrit)
        {
            double crit = 0;
            // b is placed after bd leading entries, which act as the bulk delay in the numerator.
            Vector b_ext = new Vector(bd + b.Length);
            b_ext[matlabslice.init(bd, b.Length, 1)] = b;

            if (opticrit == Opticrit.output_error)
            {

                ComplexVector outerr = H_f0;
                outerr -= freqz(b_ext, a, f);
                crit = sum(pow(abs(wf * outerr), 2)) / wf.Length; // mean squared output error
            }
            else if (opticrit == Opticrit.stable_gain)
            {
                ComplexVector guardroom = H_f0;
                guardroom -= freqz(b_ext, a, f);
                crit = max(abs(wf * guardroom));
            }

            return crit;
        }
        /// <summary>
        /// Choose number of Bulk delay taps for search
        /// depending on the width of the raw_resp
        /// </summary>
        public static void GetBulkDelaySearchRange(Vector wresp, int Nab, int bulk_delay_max_search_range, int bulk_delay_min_search_range, out int bd_min, out int bd_max)
        {
            //Compensate for the delay caused by conv
            Vector weights = pow(wresp, 2);

            int max_idx = maxi(conv(weights, Vector.Ones(Nab)));
            int candidate_1 = Math.Max(0, max_idx - Nab - 0);

            // Nab must lie between 0 and 32; this check runs after the first convolution has
            // already used it.
            if ((Nab < 0) || (Nab > 32)) { throw new DfsModellerException(DfsInitErrorCode.DFSInitFailed, "Nab is out of range"); }

            max_idx = maxi(conv(weights, Vector.Ones(4 * Nab)));
            int candidate_2 = Math.Max(0, max_idx - 4 * Nab - 0);

            max_idx = maxi(weights);
            int candidate_3 = Math.Max(0, max_idx - 4);

            bd_min = Math.Min(candidate_1, Math.Min(candidate_2, candidate_3));
            bd_max = Math.Max(candidate_1, Math.Max(candidate_2, candidate_3));

            // If the spread is too wide it shrinks from both ends, then shifts to include
            // candidate_1 and finally candidate_3. Candidates 5, 8, 30 with width 13 give 11..23,
            // then 5..17, then 18..30.
            int n_delays = 1 + bd_max - bd_min;
            int delta = n_delays - bulk_delay_max_search_range;

            //Adjust range if nessesary
            if (delta > 0)
            {
                bd_min = bd_min + (int)Math.Floor(delta / 2.0);
                bd_max = bd_max + (int)Math.Floor(-delta / 2.0);

                if (bd_max < candidate_1) { bd_max = candidate_1; bd_min = bd_max + 1 - bulk_delay_max_search_range; }
                else if (bd_min > candidate_1) { bd_min = candidate_1; bd_max = bd_min - 1 + bulk_delay_max_search_range; }

                if (bd_min > candidate_3) { bd_min = candidate_3; bd_max = bd_min - 1 + bulk_delay_max_search_range; }
                else if (bd_max < candidate_3) { bd_max = candidate_3; bd_min = bd_max + 1 - bulk_delay_max_search_range; }

                return;
            }
            else
            {
                // If too narrow it widens to the minimum width, clamped at 0; candidates 10, 10,
                // 11 with minimum 3 become 9..11.
                delta = bulk_delay_min_search_range - n_delays;
                if (delta > 0)
                {
                    bd_min = Math.Max(0, (int)Math.Floor(bd_min - delta / 2.0));
                    bd_max = bd_min + bulk_delay_min_search_range - 1;
                }

                return;

            }
        }
        /// <summary>
        /// Fits the front response with FastFit and quantizes the result into A, B and their
        /// scales. When a rear response is supplied, it also fits Nc taps of C that map the
        /// quantized front model onto the rear response, over delay offsets -6 to 2.
        /// </summary>
        public void fit_afx_2chff(Vector init_resp_front, Vector init_resp_rear,
            int Nc, int Nb, int Na,
            int a_scale, int out_scale,
            double c_scale, out FixedFeedbackCorrectionFilter fixed_fbc_filter, out int[] bulkDelays)
        {
            //configure the number of positive front frequencies that will be used to compute the DFs
            //The number of DF bins = Nbins - 1
            //Some DSPs  (e.g.: Ethan =7490) can only support sequences of 2^k length.
            //We may need to discard the last frequency bin
            int Nbins = this.Nbins;


            // prepare the output structure
            fixed_fbc_filter = new FixedFeedbackCorrectionFilter();

            // AScale starts as the caller's a_scale, and FastFit is limited to denominator
            // coefficients just under it; afterwards it is replaced by a power of two.
            fixed_fbc_filter.AScale = a_scale;
            fixed_fbc_filter.OutScale = out_scale;

            // prepare for FastFit
            ImpulseResponseSanityCheck(init_resp_front, HiMicrophone.Front);
            // The rear response is checked only when present; an absent or empty rear skips the C
            // fit entirely.
            if (!(init_resp_rear == null ||  init_resp_rear.Length == 0))
            {
                ImpulseResponseSanityCheck(init_resp_rear, HiMicrophone.Rear);
            }

            int bulkDelay;
            Vector a;
            Vector b;
            int[] Nab = new int[2] { Nb, Na };
            Vector f;

            Vector gainvec = null;
            f = linspace(0, (double)Nbins - 1, Nbins) * (Math.PI / Nbins);

            if (this.ApplyShapingFilter)
            {
                // Weight from the shaping filter's magnitude response on the fitting grid.
                gainvec = abs(freqz(this.ShapingFilterCoefficients.B.Coefficients, this.ShapingFilterCoefficients.A.Coefficients, f));
            }

            if (this.ApplyInsertionGain)
            {
                // The open-ear dB curve is scaled, mapped from Hz to radians, interpolated onto
                // the grid and converted to linear gain, then multiplied into any shaping weight.
                Vector tmp = new Vector(this.OpenEarGain.Values.ToArray());
                tmp *= this.OpenEarGainCompensation;
                Vector tvec = new Vector(this.OpenEarGain.Keys.ToArray()) * 2 * Math.PI / this.SampleRate;
                Vector filter_gainvec = pow(10, interp1(tvec, tmp, f, Interp1Type.nearest_linear) / 20);
                gainvec = isempty(gainvec) ? abs(filter_gainvec) : gainvec * abs(filter_gainvec);
            }
            
            // The weight is normalized to a peak of 1 and floored at 0.01 (-40 dB). Since it is
            // not empty, FastFit multiplies it with the response magnitude.
            if (!isempty(gainvec))
            {
                gainvec *= 1 / max(gainvec);
                gainvec = max(gainvec, 0.01);
            }

            this.FastFit(init_resp_front, Nab, gainvec, f, fixed_fbc_filter.AScale - 0.001, out b, out a, out bulkDelay);

            // Fails when any denominator coefficient reaches a_scale in magnitude, even though
            // FastFit was limited to a_scale-0.001.
            if (max(a) >= fixed_fbc_filter.AScale || Math.Abs(min(a)) >= fixed_fbc_filter.AScale)
            {
                _log.Write(ScriptMessageLevelEnum.Error, CyveZo.Algorithm.Dooku3.Properties.Resources.PoleCoefficientOutOfRange.ToString(CultureInfo.InvariantCulture));
                throw new DfsModellerException(DfsInitErrorCode.DFSInitFailed, CyveZo.Algorithm.Dooku3.Properties.Resources.PoleCoefficientOutOfRange);
            }

            // AScale becomes the smallest power of two not below max|a|; max|a| = 1.7 gives 2 and
            // halves a.
            fixed_fbc_filter.AScale = Math.Pow(2, Math.Ceiling(log2(max(abs(a)))));
            a /= fixed_fbc_filter.AScale;

            //Estimate stability on a finer grid
            ComplexVector Ha = freqz(b, a, Nbins);
            ComplexVector Hb = freqz(b, 1, Nbins);
            double mag = max(abs(Ha)); 
            double magb = max(abs(Hb));
            double bscale = 1 / max(abs(b));

            if (mag > 1)
            {
                _log.Write(ScriptMessageLevelEnum.Warning, CyveZo.Algorithm.Dooku3.Properties.Resources.FeedbackPathSufferDistortion.ToString(CultureInfo.InvariantCulture));
            }

            // Numerator scale is half the inverse peak FIR gain, capped at 1/max|b|, then rounded
            // down to a power of two: peak 3 gives 1/6, i.e. 0.125. BScale = 1/(ffscale*out_scale)
            // undoes this at output.
            double ffscale = 1 / (magb * 2);

            if (ffscale > bscale)
            {
                ffscale = bscale;
            }

            ffscale = Math.Pow(2, Math.Floor(log2(ffscale)));
            double bscaler = 1 / (ffscale * out_scale);
            b = b * ffscale;
            // The denominator without its leading coefficient is clamped to [-1, 1] and
            // round-tripped through Double2SFix24 and SFix242Double on the negated value.
            fixed_fbc_filter.A = min(1, max(-1, a[matlabslice.init(1, a.Length - 1, 1)]));
            fixed_fbc_filter.A = new Vector(fixed_fbc_filter.A.Select(t => SFix242Double(Double2SFix24(-t)) * -1).ToArray());
            Vector v = fixed_fbc_filter.AScale * fixed_fbc_filter.A;
            // Stability is re-checked on the quantized denominator [1, AScale*A], and the fit
            // fails if its largest root exceeds MaxAbsFxpPole.
            _log.Write("mapv", max(abs(roots(valcat(1.0, v)))));

            if (max(abs(roots(valcat(1.0, v)))) > this.MaxAbsFxpPole)
            {
                _log.Write(ScriptMessageLevelEnum.Error, String.Format(CultureInfo.InvariantCulture, "The scaled poles is greater than {0}", this.MaxAbsFxpPole.ToString(CultureInfo.InvariantCulture)));
                throw new DfsModellerException(DfsInitErrorCode.DFSInitFailed);
            }

            fixed_fbc_filter.B = min(1, max(-1, b));
            fixed_fbc_filter.B = new Vector(fixed_fbc_filter.B.Select(t => SFix242Double(Double2SFix24(-t)) * -1).ToArray());
            fixed_fbc_filter.BScale = bscaler;

            if (init_resp_rear == null || init_resp_rear.Length == 0)
            {
                bulkDelays = new int[] { bulkDelay };
                return;
            }

            // Find the fbc filter
            a[matlabslice.init(1, a.Length - 1, 1)] = fixed_fbc_filter.AScale * fixed_fbc_filter.A;
            a[0] = 1;

            b = fixed_fbc_filter.OutScale * fixed_fbc_filter.BScale * fixed_fbc_filter.B;
            // Filtering an impulse at bulkDelay through the quantized model gives its delayed
            // impulse response; c0Temp drops the delay.
            Vector w = new Vector(init_resp_front.Length);
            w[bulkDelay] = 1;

            Vector ww = filter(b, a, w);
            Vector heuristic_w = GetCosineTaperedWindow(f);

            Vector c0Temp = ww[matlabslice.init(bulkDelay, ww.Length - bulkDelay, 1)];
            ComplexVector cwTemp = freqz(c0Temp, (double)1, f);

            
            Vector ct = null;
            int corrdelay = 0;
            double crit = double.MaxValue;

            // Tries rear offsets from -6 to 2 samples around the front delay, skipping those
            // before index 0. For positive offsets both the rear and model slices are shortened by
            // the offset so their lengths match.
            for (int cbulk = -6; cbulk <= 2; cbulk++)
            {
                if (bulkDelay + cbulk >= 0)
                {
                    Vector wresp;
                    if (cbulk <= 0)
                    {
                        wresp = init_resp_rear[matlabslice.init(bulkDelay + cbulk, init_resp_rear.Length - bulkDelay, 1)];
                    }
                    else
                    {
                        wresp = init_resp_rear[matlabslice.init(bulkDelay + cbulk, init_resp_rear.Length - (bulkDelay + cbulk), 1)];
                        c0Temp = ww[matlabslice.init(bulkDelay, ww.Length - cbulk - bulkDelay, 1)];
                        cwTemp = freqz(c0Temp, (double)1, f);
                    }

                    ComplexVector cumresp = freqz(wresp, 1, f);
                    Vector cw = abs(cwTemp);
                    // The target C is the rear spectrum divided by the model spectrum, windowed,
                    // and fitted as an FIR with |model| as weight, so bins where the model is weak
                    // matter less.
                    ComplexVector des_compensation = (cumresp / cwTemp) * heuristic_w;
                    
                    Invfreqz invfreqz = new Invfreqz();
                    invfreqz.max_absval_b = c_scale;
                    invfreqz.shutup = true;
                    if (Nc < 0) { throw new DfsModellerException(DfsInitErrorCode.DFSInitFailed, "Nc is below null"); }
                    invfreqz.my_invfreqz(des_compensation, f, Nc - 1, 0, 0, cw, FreqStyle.LSQP);
                    
                    // The score is the windowed energy left in the rear response after subtracting
                    // C applied to the model output; ties go to the later offset because of <=.
                    wresp = wresp - filter(invfreqz.bCoeff, (double)1, c0Temp);
                    Vector guardRoom = abs(freqz(wresp, 1, f)) * heuristic_w;
                    double cCrit = sum(guardRoom * guardRoom);

                    if (cCrit <= crit)
                    {
                        crit = cCrit;
                        ct = invfreqz.bCoeff;
                        corrdelay = cbulk;
                    }
                }
            }

            // Fails with DFSInitMathError if any C coefficient exceeds c_scale in magnitude.
            if (any((abs(ct) > c_scale)))
            {
                _log.Write(ScriptMessageLevelEnum.Error, CyveZo.Algorithm.Dooku3.Properties.Resources.CoefficientOutOfRange.ToString(CultureInfo.InvariantCulture));
                throw new DfsModellerException(DfsInitErrorCode.DFSInitMathError, CyveZo.Algorithm.Dooku3.Properties.Resources.CoefficientOutOfRange);
            }

            // CScale becomes the smallest power of two not below max|C|, but at least 1; max|C| =
            // 2.3 gives 4.
            c_scale = Math.Pow(2, Math.Ceiling(log2(max(abs(ct)))));
            c_scale = Math.Max(1, c_scale);
            fixed_fbc_filter.C = min(1, max(-1, ct / c_scale));
            fixed_fbc_filter.C = new Vector(fixed_fbc_filter.C.Select(t => SFix242Double(Double2SFix24(-t)) * -1).ToArray());
            fixed_fbc_filter.CScale = c_scale;
            // Returns the front delay and the rear delay, the front delay shifted by the chosen
            // offset.
            bulkDelays = new int[] { bulkDelay, bulkDelay + corrdelay };
        }

        /// <summary>
        /// Mie counterpart of the front path: the same sanity check, weighting, FastFit and
        /// quantization of A and B, with no C filter; both returned delays are the fitted delay.
        /// </summary>
        public void fit_afx_2chff_mie(Vector init_resp_mie, int Nb, int Na,
            int a_scale, int out_scale,
            out FixedFeedbackCorrectionFilter fixed_fbc_filter, out int[] bulkDelays)
        {
            //configure the number of positive front frequencies that will be used to compute the DFs
            //The number of DF bins = Nbins - 1
            //Some DSPs  (e.g.: Ethan =7490) can only support sequences of 2^k length.
            //We may need to discard the last frequency bin
            int Nbins = this.Nbins;


            // prepare the output structure
            fixed_fbc_filter = new FixedFeedbackCorrectionFilter();

            fixed_fbc_filter.AScale = a_scale;
            fixed_fbc_filter.OutScale = out_scale;

            // prepare for FastFit
            ImpulseResponseSanityCheck(init_resp_mie, HiMicrophone.Mie);

            int bulkDelay;
            Vector a;
            Vector b;
            int[] Nab = new int[2] { Nb, Na };
            Vector f;

            Vector gainvec = null;
            f = linspace(0, (double)Nbins - 1, Nbins) * (Math.PI / Nbins);

            if (this.ApplyShapingFilter)
            {
                gainvec = abs(freqz(this.ShapingFilterCoefficients.B.Coefficients, this.ShapingFilterCoefficients.A.Coefficients, f));
            }

            if (this.ApplyInsertionGain)
            {
                Vector tmp = new Vector(this.OpenEarGain.Values.ToArray());
                tmp *= this.OpenEarGainCompensation;
                Vector tvec = new Vector(this.OpenEarGain.Keys.ToArray()) * 2 * Math.PI / this.SampleRate;
                Vector filter_gainvec = pow(10, interp1(tvec, tmp, f, Interp1Type.nearest_linear) / 20);
                gainvec = isempty(gainvec) ? abs(filter_gainvec) : gainvec * abs(filter_gainvec);
            }

            if (!isempty(gainvec))
            {
                gainvec *= 1 / max(gainvec);
                gainvec = max(gainvec, 0.01);
            }

            this.FastFit(init_resp_mie, Nab, gainvec, f, fixed_fbc_filter.AScale - 0.001, out b, out a, out bulkDelay);

            if (max(a) >= fixed_fbc_filter.AScale || Math.Abs(min(a)) >= fixed_fbc_filter.AScale)
            {
                _log.Write(ScriptMessageLevelEnum.Error, CyveZo.Algorithm.Dooku3.Properties.Resources.PoleCoefficientOutOfRange.ToString(CultureInfo.InvariantCulture));
                throw new DfsModellerException(DfsInitErrorCode.DFSInitFailed, CyveZo.Algorithm.Dooku3.Properties.Resources.PoleCoefficientOutOfRange);
            }

            fixed_fbc_filter.AScale = Math.Pow(2, Math.Ceiling(log2(max(abs(a)))));
            a /= fixed_fbc_filter.AScale;

            //Estimate stability on a finer grid
            ComplexVector Ha = freqz(b, a, Nbins);
            ComplexVector Hb = freqz(b, 1, Nbins);
            double mag = max(abs(Ha)); 
            double magb = max(abs(Hb));
            double bscale = 1 / max(abs(b));

            if (mag > 1)
            {
                _log.Write(ScriptMessageLevelEnum.Warning, CyveZo.Algorithm.Dooku3.Properties.Resources.FeedbackPathSufferDistortion.ToString(CultureInfo.InvariantCulture));
            }

            double ffscale = 1 / (magb * 2);

            if (ffscale > bscale)
            {
                ffscale = bscale;
            }

            ffscale = Math.Pow(2, Math.Floor(log2(ffscale)));
            double bscaler = 1 / (ffscale * out_scale);
            b = b * ffscale;
            fixed_fbc_filter.A = min(1, max(-1, a[matlabslice.init(1, a.Length - 1, 1)]));
            fixed_fbc_filter.A = new Vector(fixed_fbc_filter.A.Select(t => SFix242Double(Double2SFix24(-t)) * -1).ToArray());
            Vector v = fixed_fbc_filter.AScale * fixed_fbc_filter.A;
            _log.Write("mapv", max(abs(roots(valcat(1.0, v)))));

            if (max(abs(roots(valcat(1.0, v)))) > this.MaxAbsFxpPole)
            {
                _log.Write(ScriptMessageLevelEnum.Error, String.Format(CultureInfo.InvariantCulture, "The scaled poles is greater than {0}", this.MaxAbsFxpPole.ToString(CultureInfo.InvariantCulture)));
                throw new DfsModellerException(DfsInitErrorCode.DFSInitFailed);
            }

            fixed_fbc_filter.B = min(1, max(-1, b));
            fixed_fbc_filter.B = new Vector(fixed_fbc_filter.B.Select(t => SFix242Double(Double2SFix24(-t)) * -1).ToArray());
            fixed_fbc_filter.BScale = bscaler;
            bulkDelays = new int[] { bulkDelay, bulkDelay };
        }
        /// <summary>
        /// Splits the response near its middle: the head is the first halfContent-1 samples and the
        /// tail runs from index halfContent-1 to the end; 64 taps give 31 and 33 samples. A
        /// zero-power half fails at once, and Mie uses the front message.
        /// </summary>
        public void ImpulseResponseSanityCheck(Vector init_resp, HiMicrophone mic)
        {
            int halfContent = (int)Math.Floor(0.5 * init_resp.Length);
            Vector init_respPow = pow(init_resp, 2);
            double headPower = mean(init_respPow[matlabslice.init(0, halfContent - 1, 1)]);
            double tailPower = mean(init_respPow[matlabslice.init(halfContent - 1, init_respPow.Length - (halfContent - 1), 1)]);

            if (Math.Abs(headPower) <= double.Epsilon || Math.Abs(tailPower) <= double.Epsilon)
            {
                if (mic.Equals(HiMicrophone.Mie))
                {
                    _log.Write(ScriptMessageLevelEnum.Error, CyveZo.Algorithm.Dooku3.Properties.Resources.NoisyFrontMeasurement.ToString(CultureInfo.InvariantCulture));
                    throw new DfsModellerException(DfsInitErrorCode.DFSInitUnstableDevice, CyveZo.Algorithm.Dooku3.Properties.Resources.NoisyFrontMeasurement);
                }
                else if (mic.Equals(HiMicrophone.Front))
                {
                    _log.Write(ScriptMessageLevelEnum.Error, CyveZo.Algorithm.Dooku3.Properties.Resources.NoisyFrontMeasurement.ToString(CultureInfo.InvariantCulture));
                    throw new DfsModellerException(DfsInitErrorCode.DFSInitUnstableDevice, CyveZo.Algorithm.Dooku3.Properties.Resources.NoisyFrontMeasurement);
                }
                else
                {
                    _log.Write(ScriptMessageLevelEnum.Error, CyveZo.Algorithm.Dooku3.Properties.Resources.NoisyRearMeasurement.ToString(CultureInfo.InvariantCulture));
                    throw new DfsModellerException(DfsInitErrorCode.DFSInitUnstableDevice, CyveZo.Algorithm.Dooku3.Properties.Resources.NoisyRearMeasurement);
                }
            }

            // Mean powers in dB; with a 12 dB threshold, a head of -20 dB and a tail of -35 dB
            // pass because -20 is not below -23.
            double headEnergy = 10 * Math.Log10(headPower);
            double tailEnergy = 10 * Math.Log10(tailPower);

            double headToTailRatioTh, peakHeadToTailRatioTh;
            // Selects the looser thresholds only for BdAndFdModel with a non-Mie microphone; every
            // other case uses the default pair.
            if (this.DFSType.Equals(DfsType.BdAndFdModel) && !mic.Equals(HiMicrophone.Mie))
            {
                headToTailRatioTh = this.MeanHeadToTailRatioForBteMicsInMieSetup;
                peakHeadToTailRatioTh = this.PeakHeadToTailRatioForBteMicsInMieSetup;
            }
            else
            {
                headToTailRatioTh = this.MeanHeadToTailRatio;
                peakHeadToTailRatioTh = this.PeakHeadToTailRatio;
            }
            if (headEnergy < tailEnergy + headToTailRatioTh)
            {
                DfsInitErrorCode ec;
                string msg;

                if (mic.Equals(HiMicrophone.Mie))
                {
                    ec = DfsInitErrorCode.DFSInitNoisyMie;
                    msg = CyveZo.Algorithm.Dooku3.Properties.Resources.NoisyFrontMeasurement1.ToString(CultureInfo.InvariantCulture);
                }
                else if (mic.Equals(HiMicrophone.Front))
                {
                    ec = DfsInitErrorCode.DFSInitNoisyF;
                    msg = CyveZo.Algorithm.Dooku3.Properties.Resources.NoisyFrontMeasurement1.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    ec = DfsInitErrorCode.DFSInitNoisyR;
                    msg = CyveZo.Algorithm.Dooku3.Properties.Resources.NoisyRearMeasurement1.ToString(CultureInfo.InvariantCulture);
                }
                // The message is filled with the mean head and tail energies and
                // MeanHeadToTailRatio.
                msg = String.Format(CultureInfo.InvariantCulture, msg, headEnergy.ToString(CultureInfo.InvariantCulture), tailEnergy.ToString(CultureInfo.InvariantCulture), this.MeanHeadToTailRatio.ToString(CultureInfo.InvariantCulture));
                _log.Write(ScriptMessageLevelEnum.Error, msg);
                throw new DfsModellerException(ec, msg);
            }

            // The second test compares peak magnitudes in dB, 20*log10 of the largest absolute
            // sample in each half, against the peak threshold.
            init_resp = abs(init_resp);
            double headPeak = 20 * Math.Log10(max(init_resp[matlabslice.init(0, halfContent - 1, 1)]));
            double tailPeak = 20 * Math.Log10(max(init_resp[matlabslice.init(halfContent - 1, init_resp.Length - (halfContent - 1), 1)]));
            if (headPeak < tailPeak + peakHeadToTailRatioTh)
            {
                DfsInitErrorCode ec;
                string msg;

                if (mic.Equals(HiMicrophone.Mie))
                {
                    ec = DfsInitErrorCode.DFSInitNoisyMie;
                    msg = CyveZo.Algorithm.Dooku3.Properties.Resources.NoisyFrontMeasurement2.ToString(CultureInfo.InvariantCulture);
                }
                else if (mic.Equals(HiMicrophone.Front))
                {
                    ec = DfsInitErrorCode.DFSInitNoisyF;
                    msg = CyveZo.Algorithm.Dooku3.Properties.Resources.NoisyFrontMeasurement2.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    ec = DfsInitErrorCode.DFSInitNoisyR;
                    msg = CyveZo.Algorithm.Dooku3.Properties.Resources.NoisyRearMeasurement2.ToString(CultureInfo.InvariantCulture);
                }
                msg = String.Format(CultureInfo.InvariantCulture, msg, headEnergy.ToString(CultureInfo.InvariantCulture), tailEnergy.ToString(CultureInfo.InvariantCulture), this.MeanHeadToTailRatio.ToString(CultureInfo.InvariantCulture));
                _log.Write(ScriptMessageLevelEnum.Error, msg);
                throw new DfsModellerException(ec, msg);
            }
        }
        /// <summary>
        /// Compares a measured and a modeled response on one grid, by default the Nbins grid with
        /// unit weights. The ref parameters are only read; defaults go into locals, so the caller's
        /// vectors stay as passed.
        /// </summary>
        public ChannelEvaluation EvaluateImpulseResponses(Vector initialization_impulse_response, Vector modeled_impulse_response, ref Vector f, ref Vector wf)
        {
            int Nbins;
            Vector fout = f;
            Vector wfout = wf;
            if (isempty(f))
            {
                Nbins = this.Nbins;
                fout = linspace(0, (double)Nbins - 1, Nbins) * (Math.PI / Nbins);
            }
            else
            {
                Nbins = (int)length(f);
            }

            if (isempty(wf))
            {
                wfout = new Vector((int)length(fout), 1.0);
            }

            ComplexVector G = freqz(initialization_impulse_response, (double)1, fout);
            ComplexVector H = freqz(modeled_impulse_response, (double)1, fout);

            Vector Ga = abs(G);
            Vector Gw = wfout * Ga;

            Vector Ea = abs(G - H);
            Vector Ew = wfout * Ea;

            ChannelEvaluation eval = new ChannelEvaluation();
            // Errors are mean squared weighted magnitudes in dB. The baseline treats the bare
            // measured response as the error, so a baseline of -10 dB and a model error of -30 dB
            // give 20 dB of reduction.
            eval.OutputError = 10 * Math.Log10(sum(pow(Ew, 2)) / Nbins);
            double baselineError = 10 * Math.Log10(sum(pow(Gw, 2)) / Nbins);
            eval.ReducedOutputError = baselineError - eval.OutputError;
            // Stable gain is minus the largest weighted error in dB; AddedStableGain is its gain
            // over the same figure for the unmodeled response.
            eval.MaximumStableGain = (-20) * Math.Log10(max(Ew));
            double maximumStableGainForBaseline = (-20) * Math.Log10(max(Gw));
            eval.AddedStableGain = eval.MaximumStableGain - maximumStableGainForBaseline;
            // Per-bin vectors are unweighted and stored as -20*log10 of the magnitudes, the same
            // sign used for ModeledResponseInDb.
            eval.MaximumStableGainVector = log10(Ea);
            eval.MaximumStableGainVector *= -20;
            eval.BaselineMaximumStableGainVector = log10(Ga);
            eval.BaselineMaximumStableGainVector *= -20;
            eval.AddedStableGainVector = eval.MaximumStableGainVector - eval.BaselineMaximumStableGainVector;
            eval.ModeledResponseInDb = log10(abs(H));
            eval.ModeledResponseInDb *= -20;

            return eval;
        }
        #endregion --Methods--
    }
}
