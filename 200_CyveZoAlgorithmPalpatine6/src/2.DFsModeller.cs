/*
 * Fits a pole-zero model (numerator b, denominator a and an integer bulk delay) to a measured
 * impulse response by fitting its frequency response. FastFit samples the response on a radian
 * grid and can zero its DC term and taper both band edges. It rejects responses without a clear
 * peak, builds fit weights and gets a delay range from GetBulkDelaySearchRange. It then sweeps
 * that range with one shared invfreqz instance, scoring each candidate with EvaluateCoefficients,
 * and refines the winner with IWLSQP and IGN passes and neighbouring delays. That instance keeps
 * init_vector, max_iter, max_fail and tol between calls, so every call sets them first; failures
 * are logged through the shared writer and then thrown as DfsModellerException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using CyveZo.Algorithm.Palpatine6.Properties;
using CyveZo.Ratatosk.Numeric;

using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// Initial Dfs system identifier method implementated in Matlab
    /// (see syseval.m), and later integrated
    /// into Genie. The optimization functions dln device is
    /// independant but the higher level identification routine
    /// is very much bound to the specific implementations.
    /// </summary>
    public class DfsModeller2
    {
        #region static variables models.m
        /// <summary>
        /// The writer comes from GetInstance, so every DfsModeller2 writes to the same log, and
        /// each error is written there before its exception is thrown.
        /// </summary>
        private MatlabScriptWriter log = MatlabScriptWriter.GetInstance;
        /// <summary>
        /// When true, FastFit multiplies the measured response by a first-order filter that is
        /// exactly zero at f = 0, so the fit never tries to match a DC term.
        /// </summary>
        public bool DcZeroExcludedInResponse;

        /// <summary>
        /// Both backing arrays always hold two entries once the setters have run: index 0 limits
        /// the IWLSQP refinement pass and index 1 limits the IGN pass that follows it.
        /// </summary>
        private int[] _MaxIterToFinalize;
        private int[] _MaxFailToFinalize;

        #endregion static variables models.m

        /// <summary>
        /// With SampleRate 15625 the default HFCosineWindowFMax of 7812.5 Hz is exactly half the
        /// sample rate, so the high-frequency taper ends at pi radians.
        /// </summary>
        public DfsModeller2()
        {
            //Important to set the variables
            MaxAbsFxpPole = 0.98;
            MeanHeadToTailRatio = 20;
            PeakHeadToTailRatio = 25;
            SampleRate = 15625;

            // Assigned through the properties, so the length-2 check also covers the defaults.
            MaxIterToFinalize = new[] {10, 25};
            MaxFailToFinalize = new[] { 3, 5 };
            MaxAbsPole = 0.97;
            BulkDelayMaxSearchRange = 10;
            BulkDelayMinSearchRange = 3;
            TolToFinalize = 5e-4;

            UseResponseMagnitudeWeighting = true;
            FinalizeSolution = true;
            GnFinalizeSolution = true;
            RetryBestUnstable = true;
            RetryAdjacentBulkdelays = 1;

            ApplyCosineWindows = true;
            ApplyCallanoCosineWindows = false;
            WindowRespReduction = 8;
            LFCosineWindowFMin = 64.0;
            LFCosineWindowFMax = 400.0;
            HFCosineWindowFMin = 7300.0;
            HFCosineWindowFMax = 7812.5;
            ApplyAntiAliasing = false;
            ApplyInsertionGain = false;

            OpenEarGain = null;
            OpenEarGainCompensation = 0.5;


            // Nbins is only read when the caller passes an empty frequency vector; 128 gives the
            // grid k*pi/128 for k = 0..127, ending just below pi.
            Nbins = 128;

        }



        public int Nbins
        {
            get;
            set;
        }

        /// <summary>
        /// Upper limit on how many delays the initial sweep covers; GetBulkDelaySearchRange shrinks
        /// a wider estimated range to this width around its estimates.
        /// </summary>
        public int BulkDelayMaxSearchRange //= 10
        {
            get; set;
        }

        /// <summary>
        /// Lower limit on the sweep width; an estimated range narrower than this is widened around
        /// its start.
        /// </summary>
        public int BulkDelayMinSearchRange // = 3;
        {
            get; set;
        }

        /// <summary>
        /// Applied to the fitter only during IGN passes and restored to the fitter's own tolerance
        /// straight afterwards.
        /// </summary>
        public double TolToFinalize // = 5e-4;
        {
            get; set;
        }

        public bool UseResponseMagnitudeWeighting //=true;
        {
            get; set;
        }
        public bool FinalizeSolution //=true;
        {
            get; set;
        }

        public bool GnFinalizeSolution //=true;
        {
            get; set;
        }

        /// <summary>
        /// When true, the best unstable sweep candidate is refined as well if its sweep residual
        /// beat the best stable one; when false, such a candidate only produces a warning.
        /// </summary>
        public bool RetryBestUnstable //true 
        {
            get; set;
        }

        /// <summary>
        /// Half-width of the delay neighbourhood tried around the chosen delay after refinement; 0
        /// turns that search off.
        /// </summary>
        public int RetryAdjacentBulkdelays //= 1;
        {
            get; set;
        }

        public bool ApplyCosineWindows //true
        {
            get; set;
        }

        public bool ApplyCallanoCosineWindows //=false;
        {
            get; set;
        } // Apply Callano Filter frequency window 

        /// <summary>
        /// Subtracted from the order used to rebuild wresp when the Callano window is on, on top of
        /// the bins dropped at the band edges.
        /// </summary>
        public int WindowRespReduction // = 8;
        {
            get; set;
        }

        /// <summary>
        /// A sweep candidate counts as unstable when its largest denominator root magnitude exceeds
        /// this; after the sweep it is also handed to the fitter as max_abs_pole.
        /// </summary>
        public double MaxAbsPole// =0.97;
        {
            get; set;
        }
        public double MaxAbsFxpPole //=0.98;
        {
            get; set;
        }

        // Manually set according to MATLAB. Do not change without reviewing 
        // the effect of the change.
        public double MeanHeadToTailRatio //=20;
        {
            get; set;
        }
        /// <summary>
        /// Along with MeanHeadToTailRatio, this is a dB margin in ImpulseResponseSanityCheck: the
        /// head peak must exceed the tail peak by at least this much, as the mean head energy must
        /// exceed the tail's by MeanHeadToTailRatio.
        /// </summary>
        public double PeakHeadToTailRatio //= 25;
        {
            get; set;
        }

        /// <summary>
        /// Converts the window edges in Hz and the 50 Hz DC check into the radian grid FastFit
        /// works on.
        /// </summary>
        public double SampleRate //=15625;
        {
            get; set;
        }

        /// <summary>
        /// Both setters reject null and any length other than 2, because FastFit indexes elements 0
        /// and 1 without further checks.
        /// </summary>
        public int[] MaxIterToFinalize
        {
            get
            {
                return _MaxIterToFinalize;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(MethodBase.GetCurrentMethod().Name, "MaxFailToFinalize must have to elements");
                }

                if (value.Length != 2)
                {
                    throw new ArgumentException("The length must be 2");
                }

                _MaxIterToFinalize = value;
            }
        }
        public int[] MaxFailToFinalize
        {
            get
            {
                return _MaxFailToFinalize;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(MethodBase.GetCurrentMethod().Name, "MaxFailToFinalize must have to elements");
                }

                if (value.Length != 2)
                {
                    throw new ArgumentException("The length must be 2");
                }

                _MaxFailToFinalize = value;
            }
        }

        /// <summary>
        /// The low-frequency taper has weight 0 below LFCosineWindowFMin and rises to 1 at
        /// LFCosineWindowFMax.
        /// </summary>
        public double LFCosineWindowFMin
        {
            get; set;
        }

        public double LFCosineWindowFMax
        {
            get; set;
        }

        /// <summary>
        /// The high-frequency taper falls from 1 at HFCosineWindowFMin to 0 at HFCosineWindowFMax
        /// and stays 0 above it.
        /// </summary>
        public double HFCosineWindowFMin
        {
            get; set;
        }

        public double HFCosineWindowFMax
        {
            get; set;
        }

        public bool ApplyAntiAliasing
        {
            get; set;
        }

        public BandwidthCoefficients BandwidthCoefficient { get; set; }

        public bool ApplyInsertionGain { get; set; }

        public double OpenEarGainCompensation { get; set; }

        public SortedList<double, double> OpenEarGain { get; set; }

        /// <summary>
        /// Nab holds [Nb, Na]; G is used as per-bin weights (empty means all ones, one element is
        /// repeated on every bin); b is returned without its leading delay zeros and bulkDelay
        /// gives their count. Throws DfsModellerException when the response has no dominant peak or
        /// no stable model is found.
        /// </summary>
        public void FastFit(Vector raw_resp, int[] Nab, Vector G,
                Vector f, double max_absval_a,
            out Vector b, out Vector a, out int bulkDelay)
        {
            var boolGains = false;
            a = null;
            b = null;
            bulkDelay = 0;
            int numberOfBins;
            // Default grid: with Nbins 128, f = k*pi/128, so f[0] = 0 and the last point is about
            // 3.117 rad.
            if (Matlab.isempty(f))
            {
                numberOfBins = Nbins;
                f = Matlab.linspace(0, numberOfBins - 1, numberOfBins);
                f *= Math.PI / numberOfBins;

            }
            else
            {
                numberOfBins = f.Length;
            }

            // boolGains records that G was defaulted, so the magnitude weighting then uses |H_f0|
            // alone.
            if (Matlab.isempty(G))
            {
                G = new Vector(numberOfBins, 1.0);
                boolGains = true;
            }
            else if (Matlab.length(G) == 1)
            {
                G = new Vector(numberOfBins, G[0]);
            }

            int Nb = Nab[0];
            int Na = Nab[1];

            int N = Matlab.length(raw_resp);

            var H_f0 = Matlab.freqz(raw_resp, 1, f);

            // 50*pi/SampleRate is about 0.01 rad at the default rate; the default grid always
            // passes because f[0] = 0, so only a caller-supplied grid can trigger this warning.
            if (Matlab.find(f < 50 * Math.PI / SampleRate).Length == 0)
            {
                log.Write("Warning", Resources.DcTermNotAvailableInModeller);
            }

            // 29/11-2013: Implemented 'raw' configuration with DC term manipulation
            if (DcZeroExcludedInResponse)
            {
                // Ht is the response of numerator [1, -1] over denominator [1, -0.99]; at f = 0
                // the numerator sums to 0, so H_f0 becomes zero at DC and stays close to its old
                // value where f is well above 0.
                var Ht = Matlab.freqz(Matlab.linspace(1, -1, 2),
                            Matlab.linspace(1, -0.99, 2), f);
                H_f0 = H_f0 * Ht;
            }

            // Window Initial variables
            Vector wresp;
            // The sweep fits the windowed H_f0, while wresp, a time response rebuilt from it, only
            // drives the peak-to-tail check and the delay range estimate.
            if (ApplyCosineWindows || ApplyCallanoCosineWindows)
            {
                // Determines bandwidth window
                var wf = this.GetCosineTaperedWindow(f);
                H_f0 *= wf;
                if (ApplyCallanoCosineWindows)
                {
                    //Apply a window on the wresp signal derived from the 
                    // maximum numer values of a and b. This to account for
                    // the Wresp singularity, the windowing achieved with 
                    // the window defined by WF

                    var NInit = raw_resp.Length;
                    // Example with a 200-sample response on the default grid: min(200, 256) = 200;
                    // only f[0] <= 0.001 and no bin reaches 3.14, giving 199; minus 8 gives 191,
                    // so the rebuilt response has order 190.
                    NInit = Math.Min(NInit, 2 * f.Length);
                    NInit = NInit -
                                    (((f <= 0.001) | (f >= 3.14))).CountTrue;
                            //Excludes two freqs due to window

                    NInit = NInit - WindowRespReduction;
                    wresp = Matlab.invfreqz(H_f0, f, NInit - 1, 1);
                }
                else
                {

                    // The second column of H_f0 might be zero in some of the cases.
                    // The numerator can not be computed in the same manner as for the 'all' measurements
                    // as the DC part of the response is unknown.

                    int count_of_H_f0_eq_zero = (Matlab.abs(H_f0) == 0).CountTrue;

                            // Each bin zeroed by the window lowers the rebuilt order by two. With
                            // the defaults, f = 0 and f = pi/128 (about 0.0245) both lie below the
                            // 64 Hz edge (about 0.0257 rad), so a 200-sample response is rebuilt
                            // with order 196.
                            wresp = Matlab.invfreqz(H_f0, f, (Matlab.length(raw_resp) - 2*count_of_H_f0_eq_zero), 1);
                }

                // Brings wresp to the length of raw_resp, so the tail index derived from N below
                // also fits wresp.
                wresp.resize(Matlab.length(raw_resp), double.Epsilon);


            }
            else // No windowing
            {
                wresp = raw_resp;
            }


            // A peak |H_f0| of 0.1 logs 20 dB; this value is only logged.
            var maxMaxIndB = -20*Math.Log10(Matlab.max(Matlab.abs(H_f0)));
            log.Write("MaximumStableGainWithoutFeedbackCancellation", maxMaxIndB);

            // Check for one significant peak and enough 
            // signal energy in the tail
            var iOfindingFirstHead = (int)(Math.Floor(0.8*N)) - 1;
            var headMax = Matlab.max(Matlab.abs(wresp));
            var headToTailRatio = Matlab.max(Matlab.abs(wresp[slice.init(iOfindingFirstHead, wresp.Length - iOfindingFirstHead, 1)])) / headMax;

            if (-20 * Math.Log10(headToTailRatio) < 20)
            {
                log.Write("Error", Resources.SignificantPeakTail);
                throw new DfsModellerException(DfsInitErrorCode.DFSInitNoisyF, Resources.SignificantPeakTail);
            }

            Vector weight;

            // The magnitude weight is floored at headToTailRatio times its own maximum, so weak
            // bins are still fitted: with a ratio of 0.05 and a maximum of 2, no bin weighs less
            // than 0.1.
            if (UseResponseMagnitudeWeighting)
            {
                if (boolGains)
                {
                    weight = Matlab.abs(H_f0);
                    weight = Matlab.max(weight, headToTailRatio * Matlab.max(weight));
                }
                else
                {
                    weight = G * Matlab.abs(H_f0);
                    weight = Matlab.max(weight, headToTailRatio * Matlab.max(weight));
                }

            }
            else
            {
                weight = G;
            }

            // Scaling to unit Euclidean norm makes the fit's weighting independent of the response
            // level.
            weight /= Math.Sqrt(Matlab.sum(Matlab.pow(weight, 2)));

            // Estimate search range
            int bd_min, bd_max;
            // The delay range is estimated from the energy of wresp, with the total coefficient
            // count Nb + Na setting the window lengths.
            GetBulkDelaySearchRange(wresp, Nab[0] + Nab[1],
                    BulkDelayMaxSearchRange, BulkDelayMinSearchRange,
                        out bd_min, out bd_max);

            // min_fit and b, a, bulkDelay track the best stable candidate, and min_Gntest, b_bar,
            // a_bar, a_bar_bd the best unstable one; bulkDelay stays int.MaxValue until a stable
            // candidate appears.
            double min_fit = double.MaxValue;
            Vector b_bar = null; //init
            Vector a_bar = null; //init
            var a_bar_bd = 0;
            var min_Gntest = double.MaxValue;
            var bd_cur = bd_min;
            bulkDelay = int.MaxValue;

            // Complete the search

            var invF = new invfreqz();

            invF.max_absval_a = max_absval_a;
            invF.shutup = true;
            // bd_max and bd_min can move while the loop runs, so the sweep covers a range that can
            // grow past the initial estimate in either direction.
            while (bd_cur <= bd_max)
            {

                // The fitter is asked for delay bd_cur + 1, so every stored delay is one more than
                // the loop index, and the first bd_cur + 1 entries of bCoeff are dropped to get
                // the numerator.
                invF.my_invfreqz(H_f0, f, Nb - 1, Na, bd_cur + 1, weight, FreqStyle.LSQP);
                // Collect the numerator in a Vector
                Vector bc1 =
                    new Vector((double[])invF.bCoeff[slice.init(bd_cur + 1,
                        invF.bCoeff.Length - bd_cur - 1, 1)]);

                double resid_bd = EvaluateCoefficients(bc1,
                    invF.aCoeff, bd_cur + 1, H_f0, G, f, Opticrit.output_error);
                var est_a_max =
                    Matlab.max(Matlab.abs(Matlab.roots(invF.aCoeff)));

                // An unstable candidate is kept only if it beats both the best stable residual and
                // the best unstable one so far.
                if (est_a_max > MaxAbsPole)
                {
                    if (resid_bd < min_fit)
                    {
                        if (resid_bd < min_Gntest)
                        {
                            b_bar = bc1;
                            a_bar = invF.aCoeff;
                            a_bar_bd = bd_cur + 1;
                            min_Gntest = resid_bd;

                            if (!RetryBestUnstable)
                            {
                                log.Write("Warning", string.Format(CultureInfo.InvariantCulture, Resources.IinterestingSolutionWasSkipped, est_a_max.ToString(CultureInfo.InvariantCulture)));
                            }
                        }
                    }
                }
                else
                {

                    if (resid_bd < min_fit)
                    {
                        b = bc1;
                        // Colloect denominator in a Vector
                        a = invF.aCoeff;
                        bulkDelay = bd_cur + 1;
                        min_fit = resid_bd;
                        // When the best stable candidate sits at the top of the range, the range
                        // grows by one, so the sweep keeps climbing while the upper edge keeps
                        // winning.
                        if (bd_cur == bd_max)
                        {
                            bd_max = bd_max + 1;
                        }

                    }
                }

                // When the best stable delay sits at the bottom of the range and the sweep has
                // reached the top, the range moves down by one. Example: range 3..5 with the best
                // at loop index 3 becomes 2..3; index 3 is refitted but must beat its own residual
                // to replace it, and this repeats while bd_min > 0.
                if (bulkDelay - 1 == bd_min && bd_cur == bd_max && bd_min > 0)
                {
                    // Open for bulk delay reduction (check: no increase in performance) 
                    bd_max = bd_min;
                    bd_min = bd_min - 1;
                    bd_cur = bd_min;
                }
                else
                    bd_cur = bd_cur + 1;
            }

            // From here the fitter reports again and enforces MaxAbsPole in every later fit.
            invF.shutup = false;
            invF.max_abs_pole = MaxAbsPole;
            // Check stability
            if (Matlab.isempty(a))
            {
                log.Write("Warning",
                    Resources.NoInitiallyStableSolutionFound);

                invF.init_vector = Matlab.valcat(a_bar[slice.init(1, a_bar.Length - 1, 1)], b_bar);
                // additional fitting
                // Max iterations are set to 2 to push the
                // solution deeper into the stability zone
                // of the fitting routine it is accepted
                // that best fit (a,b) parameter combination
                // is lost in some cases.

                invF.max_iter = 2;
                invF.max_fail = 1;
                invF.my_invfreqz(H_f0, f, Nb - 1, Na, a_bar_bd, G,
                                            FreqStyle.IWLSQP);

                var maxAbsPoleOfFit =
                    Matlab.max(Matlab.abs(Matlab.roots(invF.aCoeff)));

                if (maxAbsPoleOfFit > MaxAbsPole)
                {
                    log.Write("Error",
                        string.Format(CultureInfo.InvariantCulture, Resources.NoSolutionWasFound, maxAbsPoleOfFit.ToString(CultureInfo.InvariantCulture)));

                    throw new DfsModellerException(DfsInitErrorCode.DFSInitFailed, string.Format(CultureInfo.InvariantCulture, Resources.NoSolutionWasFound, maxAbsPoleOfFit.ToString(CultureInfo.InvariantCulture)));
                }
                // a_bar_bd already includes the +1, so it is used directly as the slice start and
                // as the delay.
                b = invF.bCoeff[slice.init(a_bar_bd, invF.bCoeff.Length - a_bar_bd, 1)];
                bulkDelay = a_bar_bd;
                a = invF.aCoeff;
            }

            // Finalize Solution
            //
            if (FinalizeSolution)
            {
                // prev_min_fit keeps the best stable residual from the sweep so the unstable retry
                // below is judged against the sweep and not against the refined result.
                double prev_min_fit = min_fit;
                // The fitter's own tolerance is saved because each IGN pass sets TolToFinalize on
                // the shared instance and must put it back.
                double tolval = invF.tol;
                // init_vector layout for every warm start: a without its first coefficient, then
                // the numerator b.
                invF.init_vector = Matlab.valcat(a[slice.init(1, a.Length - 1, 1)], b);
                invF.max_iter = MaxIterToFinalize[0]; // Initial level 
                invF.max_fail = MaxFailToFinalize[0]; // Initial level
                invF.my_invfreqz(H_f0, f, Nb - 1, Na, bulkDelay, G,
                                                FreqStyle.IWLSQP);
                if (GnFinalizeSolution)
                {
                    // Added because system is often to close to 
                    // instability after the IWLSQP fit.
                    invF.init_vector = Matlab.valcat(
                       invF.aCoeff[slice.init(1, invF.aCoeff.Length - 1, 1)],
                       invF.bCoeff[slice.init(bulkDelay, invF.bCoeff.Length - bulkDelay, 1)]);
                    invF.max_iter = MaxIterToFinalize[1]; // Second level
                    invF.max_fail = MaxFailToFinalize[1]; // Second level
                    invF.tol = TolToFinalize;
                    invF.my_invfreqz(H_f0, f, Nb - 1, Na, bulkDelay,
                                                        G, FreqStyle.IGN);
                    invF.tol = tolval; // To avoid potential bugs; set back to initial value
                }


                // Collect the numerator in a Vector
                Vector bc1 = invF.bCoeff[slice.init(bulkDelay, invF.bCoeff.Length - bulkDelay, 1)];
                double resid_bd = EvaluateCoefficients(bc1, invF.aCoeff,
                                                bulkDelay, H_f0, G, f, Opticrit.output_error);
                // Refinement only replaces the result when its residual is lower; all residuals
                // here and in the sweep are scored with G, not with the magnitude weight.
                if (resid_bd < min_fit)
                {
                    min_fit = resid_bd;
                    b = bc1;
                    a = invF.aCoeff;
                }


                // min_Gntest different from double.MaxValue means an unstable candidate was
                // recorded during the sweep.
                if (RetryBestUnstable && (min_Gntest != double.MaxValue) && 
                    (min_Gntest < prev_min_fit))
                {
                    // Retry best unstable fit if the fit is better than the
                    // best stable solution for the first GN run.
                    // The criterion is the objective function (output error)
                    invF.init_vector = Matlab.valcat(a_bar[slice.init(1, a_bar.Length - 1, 1)], b_bar);
                    invF.max_iter = MaxIterToFinalize[0]; // Initial level 
                    invF.max_fail = MaxFailToFinalize[0]; // Initial level
                    invF.my_invfreqz(H_f0, f, Nb - 1, Na, a_bar_bd, G, FreqStyle.IWLSQP);

                    // Added because system is often to close to
                    // instability after the IWLSQP fit.
                    if (GnFinalizeSolution)
                    {
                        invF.init_vector = Matlab.valcat(
                            invF.aCoeff[slice.init(1, invF.aCoeff.Length - 1, 1)],
                            invF.bCoeff[slice.init(a_bar_bd, invF.bCoeff.Length - a_bar_bd, 1)]);
                        invF.max_iter = MaxIterToFinalize[1]; // Second level
                        invF.max_fail = MaxFailToFinalize[1]; // Second level
                        invF.tol = TolToFinalize;
                        invF.my_invfreqz(H_f0, f, Nb - 1, Na, a_bar_bd,
                                                                G, FreqStyle.IGN);
                        invF.tol = tolval; // To avoid potential bugs; set back to initial value
                    }

                    // Collect the numerator in a Vector
                    bc1 = invF.bCoeff[slice.init(a_bar_bd, invF.bCoeff.Length - a_bar_bd, 1)];

                    resid_bd = EvaluateCoefficients(bc1, invF.aCoeff,
                        a_bar_bd, H_f0, G, f, Opticrit.output_error);

                    if (resid_bd < min_fit)
                    {
                        b = bc1;
                        a = invF.aCoeff;
                        bulkDelay = a_bar_bd;
                        min_fit = resid_bd;
                        log.Write("Warning",
                            Resources.AnInitiallyUnstableSolution.ToString(CultureInfo.InvariantCulture));
                    }
                }

                // Since the target is non linear in bd variable it
                //  might be beneficially to retry adjacent bd values
                // Check for any adjacent bd that fits better

                if (RetryAdjacentBulkdelays > 0)
                {
                    // Example: bulkDelay 5 with RetryAdjacentBulkdelays 1 tries delays 4 and 6;
                    // delays of 0 or less are skipped, and init_vector is cleared so each delay
                    // starts from a fresh fit.
                    var found = false;
                    var prev_bd = bulkDelay;
                    var cur_bd = bulkDelay;
                    bd_cur = cur_bd - RetryAdjacentBulkdelays;
                    while (bd_cur <= cur_bd + RetryAdjacentBulkdelays)
                    {
                        if ((bd_cur > 0) && (bd_cur != bulkDelay))
                        {
                            // Note a full optimization might be performed
                            invF.max_iter = MaxIterToFinalize[0]; // Initial level 
                            invF.max_fail = MaxFailToFinalize[0]; // Initial level
                            invF.init_vector = null; //Must be reset
                            invF.my_invfreqz(H_f0, f, Nb - 1, Na, bd_cur, G,
                                FreqStyle.IWLSQP);
                            if (GnFinalizeSolution)
                            {
                                invF.init_vector = Matlab.valcat(
                                    invF.aCoeff[slice.init(1, invF.aCoeff.Length - 1, 1)],
                                    invF.bCoeff[slice.init(bd_cur, invF.bCoeff.Length - bd_cur, 1)]);
                                invF.max_iter = MaxIterToFinalize[1]; // Second level
                                invF.max_fail = MaxFailToFinalize[1]; // Second level
                                invF.tol = TolToFinalize;
                                invF.my_invfreqz(H_f0, f, Nb - 1, Na,
                                                            bd_cur, G, FreqStyle.IGN);
                                invF.tol = tolval; // To avoid potential bugs; set back to initial value
                            }

                            //Collect the numerator in Vector
                            bc1 = invF.bCoeff[slice.init(bd_cur, invF.bCoeff.Length - bd_cur, 1)];

                            resid_bd = EvaluateCoefficients(bc1, invF.aCoeff, bd_cur,
                                                    H_f0, G, f, Opticrit.output_error);

                            if (resid_bd < min_fit)
                            {
                                min_fit = resid_bd;
                                b = bc1;
                                a = invF.aCoeff;
                                bulkDelay = bd_cur;
                                found = true;
                            }
                        } // End if bulkdelay accepted
                        bd_cur = bd_cur + 1;
                    } // For bulkdelays
                    // After an improvement the search walks one delay at a time in that direction:
                    // if 6 beat 5 it tries 7, 8 and so on, stopping at the first delay that does
                    // not improve or at delay 0.
                    if (found && (prev_bd != bulkDelay))
                    {
                        // Improvement occured. 
                        // Check in the direction of improvement until 
                        // no futher improvement is found. 

                        int bd_dir = 1;
                        if (bulkDelay > prev_bd)
                        {
                            bd_dir = 1;
                        }
                        else if (bulkDelay < prev_bd)
                        {
                            bd_dir = -1;
                        }
                        else
                        {
                            // Hopefully not impossible but assume some overseen bug
                            // if this message is observed. 
                            throw new DfsModellerException(DfsInitErrorCode.DFSInitMathError, Resources.MathError);
                        }
                        cur_bd = bulkDelay;
                        // found is cleared at the start of every step, so a step that fails or is
                        // skipped because cur_bd <= 0 ends the walk.
                        while (found)
                        {
                            // Requested to avoid never ending loop
                            found = false;
                            cur_bd = cur_bd + bd_dir;
                            if (cur_bd > 0 && cur_bd != bulkDelay)
                            {

                                invF.init_vector = null;
                                // Note a full optimization might be performed
                                invF.max_iter = MaxIterToFinalize[0]; // Initial level 
                                invF.max_fail = MaxFailToFinalize[0]; // Initial level
                                invF.my_invfreqz(H_f0, f, Nb - 1, Na, cur_bd,                                                                       G, FreqStyle.IWLSQP);

                                if (GnFinalizeSolution)
                                {
                                    invF.init_vector = Matlab.valcat(
                                        invF.aCoeff[slice.init(1, invF.aCoeff.Length - 1, 1)],
                                        invF.bCoeff[slice.init(cur_bd, invF.bCoeff.Length - cur_bd, 1)]);
                                    invF.max_iter = MaxIterToFinalize[1]; // Second level
                                    invF.max_fail = MaxFailToFinalize[1]; // Second level
                                    invF.tol = TolToFinalize;
                                    invF.my_invfreqz(H_f0, f, Nb - 1, Na, cur_bd, G, FreqStyle.IGN);
                                    invF.tol = tolval; // To avoid potential bugs; set back to initial value
                                }

                                // Collect the numberator in a Vector
                                bc1 = invF.bCoeff[slice.init(cur_bd, invF.bCoeff.Length - cur_bd, 1)];

                                resid_bd = EvaluateCoefficients(bc1, invF.aCoeff, cur_bd,
                                                H_f0, G, f, Opticrit.output_error);

                                if (resid_bd < min_fit)
                                {
                                    min_fit = resid_bd;
                                    b = bc1;
                                    a = invF.aCoeff;
                                    bulkDelay = cur_bd;
                                    found = true;
                                }
                            } // End if bulkdelay accepted
                        } // End While    

                    } // End if improved value found    
                } // End if extended search	
            }
        }




        // Get the cosine window value for the specified frequencies
        // Window = 0.5 - 0.5 * cos((f-fl*pi)/(fh-fl))
        //                pi*fl <= f <= pi*fh
        // f values are in radians
        public Vector GetCosineTaperedWindow(Vector f)
        {
            // Complete the window settings
            var Wfval = new Vector(f.Length, 1.0);

            // Note lLf a value in radians, e.g. [0,pi]
            var Wf_flo = LFCosineWindowFMin / SampleRate * 2 * Math.PI;//first column
            // Hz to radians is Hz / SampleRate * 2*pi; the defaults give about 0.0257, 0.1608 and
            // 2.9355 rad and exactly pi for the four edges.
            var Wf_fhi = LFCosineWindowFMax / SampleRate * 2 * Math.PI;// second column
            var Wf_tlo = HFCosineWindowFMin / SampleRate * 2 * Math.PI;
            var Wf_thi = HFCosineWindowFMax / SampleRate * 2 * Math.PI;

            // Bins between the two tapers keep the initial weight of 1.
            Wfval[f < Wf_flo] = 0.0;

            var Ilo = Matlab.find(f >= Wf_flo & f < Wf_fhi);
            // f*(SampleRate/2) equals pi*Hz, so the cosine argument is pi*(Hz - FMin)/(FMax -
            // FMin), running from 0 to pi across the band; the window therefore rises from 0 to 1.
            var Tmp = f[Ilo] * (SampleRate / 2);
            Wfval[Ilo] = 0.5 - 0.5 * Matlab.cos((Tmp - Math.PI * LFCosineWindowFMin) / (LFCosineWindowFMax - LFCosineWindowFMin));

            var Ilo1 = Matlab.find(f >= Wf_tlo & f < Wf_thi);
            var Tmp1 = f[Ilo1] * (SampleRate / 2);
            // The same argument with a plus sign makes this taper fall from 1 at
            // HFCosineWindowFMin to 0 at HFCosineWindowFMax.
            Wfval[Ilo1] = 0.5 + 0.5 * Matlab.cos((Tmp1 - Math.PI * HFCosineWindowFMin) / (HFCosineWindowFMax - HFCosineWindowFMin));

            // With the default HFCosineWindowFMax equal to half the sample rate this only zeroes
            // bins at pi or above, which the default grid never reaches.
            Wfval[f >= Wf_thi] = 0.0;

            return Wfval;
        }


        /// <summary>
        /// Places b after bd leading positions to form the delayed numerator and compares its
        /// response over a with H_f0. output_error returns the mean over bins of |wf*(H_f0 -
        /// model)|^2, and stable_gain the largest weighted absolute error. Example: unit weights
        /// and errors 0.1 and 0.3 on two bins give (0.01 + 0.09)/2 = 0.05 for output_error.
        /// </summary>
        public static double EvaluateCoefficients(Vector b, Vector a, int bd,
                    ComplexVector H_f0, Vector wf,
                    Vector f, Opticrit opticrit)
        {
            // Any other criterion value leaves D at 0.
            double D = 0;
            Vector invswitchCoeff = new Vector(bd + b.Length);
            invswitchCoeff[slice.init(bd, b.Length, 1)] = b;
            // Replaced by explicit signal length calculations.
            if (opticrit == Opticrit.output_error)
            {
                var freqrp_error = H_f0;
                freqrp_error -= Matlab.freqz(invswitchCoeff, a, f);
                D = Matlab.sum((Matlab.pow(Matlab.abs(wf*freqrp_error), 2)))/wf.Length;

            }

            else if (opticrit == Opticrit.stable_gain)
            {
                var freqrp_error = H_f0;
                freqrp_error = freqrp_error -Matlab.freqz(invswitchCoeff, a, f);
                D = Matlab.max(Matlab.abs(wf * freqrp_error));
            }
            return D;
        }

        /***************************************************************************
        % Helper function for bulk_delay_max_search_range.
        *****************************************************************************/
        public static void GetBulkDelaySearchRange(Vector wresp, int Nab,
            int bulk_delay_max_search_range, int bulk_delay_min_search_range,
                out int bd_min, out int bd_max) // out
        {
            // All initial measurements always have DC = 0 dB. 
            var IHA = Matlab.pow(wresp, 2); //pow(A,K) returns A .^ K (power to the element). K must be a scalar.



            // Per the comment on maxi, this is the index of the largest value of the energy summed
            // over a sliding window of Nab samples; subtracting Nab moves from the window end
            // toward its start, clamped at 0.
            var b_d_CO0 = Matlab.maxi(Matlab.conv(IHA, Vector.Ones(Nab)));//Returns the index of the maximum value/b_d_CO0
            var bd_CO0 = Math.Max(0, b_d_CO0-Nab);

            // Nab must lie in 0..24; the check runs before the second estimate, which uses a
            // window four times as long.
            if (Nab < 0 || Nab > 24)
            {
                throw new DfsModellerException(DfsInitErrorCode.DFSInitFailed, "Nab is out of range");
            }

            // A second estimate from a 4*Nab window, also shifted back by its length and clamped
            // at 0.
            b_d_CO0 = Matlab.maxi(Matlab.conv(IHA, Vector.Ones(4 * Nab)));
            var bd_CO10 = Math.Max(0, b_d_CO0 - 4*Nab);

            // The third estimate is the index of the largest single energy sample minus 3, clamped
            // at 0.
            var b_d_ANA = Matlab.maxi(IHA);
            var bd_ANA = Math.Max(0, b_d_ANA - 3);

            // summin the minimum of all 3 as both 
            // Ratatosk and MATLAB algorithms rely on this.
            bd_min = Math.Min(bd_CO0, Math.Min(bd_CO10, bd_ANA));
            bd_max = Math.Max(bd_CO0, Math.Max(bd_CO10, bd_ANA));

            // Example: estimates giving bd_min 2 and bd_max 15 span 14 delays; with a limit of 10,
            // delta is 4 and the range becomes 4..13. It is then slid so that it still holds
            // bd_CO0 and bd_ANA, keeping its width, and the bd_ANA check runs last and wins if the
            // two conflict.
            var bd_range = 1 + (bd_max - bd_min); //the last one is one by default
            var delta = bd_range - bulk_delay_max_search_range;
            if (delta > 0)
            {
                // Simple centering.
                bd_min = bd_min + (int)Math.Floor(delta / 2.0);
                bd_max = bd_max + (int)Math.Floor(-delta / 2.0);
                if (bd_max < bd_CO0)
                {
                    bd_max = bd_CO0;
                    bd_min = bd_max + 1 - bulk_delay_max_search_range;
                }
                else if (bd_min > bd_CO0)
                {
                    bd_min = bd_CO0;
                    bd_max = bd_min - 1 + bulk_delay_max_search_range;
                }

                if (bd_min > bd_ANA)
                {
                    bd_min = bd_ANA;
                    bd_max = bd_min - 1 + bulk_delay_max_search_range;
                }
                else if (bd_max < bd_ANA)
                {
                    bd_max = bd_ANA;
                    bd_min = bd_max + 1 - bulk_delay_max_search_range;
                }
            }
            else
            {
                // Also allow some increase in the range
                delta = bulk_delay_min_search_range - bd_range;
                // Example: bd_min = bd_max = 5 with a minimum width of 3 gives delta 2, so the
                // range becomes 4..6; bd_min is clamped at 0.
                if (delta > 0)
                {
                    bd_min = (int)Math.Max(0.0, Math.Floor(bd_min - delta / 2.0));
                    bd_max = bd_min + bulk_delay_min_search_range - 1;
                }
            }

        }

        public void ImpulseResponseSanityCheck(Vector init_resp, HiMicrophone mic)
        {
            //
            // The method checks for two situations
            // One the impulse response may have significant energy in the head measured 
            // some time after the main peak, eg. a double hitted peak in time, call that 
            // "the early head"
            //
            // Second the method checks for measured signals with signal energy either at 
            // the very beginning of the impulse response, caused by mis-triggering of the 
            // the measurement or repeated signal drown in the floor as the absolut level of 
            // the energy in the signal is very low.


            var N = init_resp.Length;
            // tt is half the length; with N = 200 the head covers indices 0..98 (tt - 1 samples)
            // and the tail covers 99..199.
            var tt = (int)(Math.Floor(.5 * N));


            var e = Matlab.pow(init_resp, 2);

            // find energy in the head.
            var envar_head = Matlab.mean(e[slice.init(0, tt - 1, 1)]);

             // find energy in the tail.
            var envar_tail = Matlab.mean(e[slice.init(tt - 1, e.Length - (tt - 1), 1)]);

            // Test to many zeros. This should prevent mistrigged measurement in the 
            // head of the impulse response.
            if (envar_head == 0 || envar_tail == 0)
            {
                if (mic.Equals(HiMicrophone.Front))
                {
                    log.Write("Error", Resources.NoisyFrontMeasurement.ToString(CultureInfo.InvariantCulture));
                  throw new DfsModellerException(DfsInitErrorCode.DFSInitUnstableDevice, Resources.NoisyFrontMeasurement);
                }
                else
                {
                    log.Write("Error", Resources.NoisyRearMeasurement.ToString(CultureInfo.InvariantCulture));
                  throw new DfsModellerException(DfsInitErrorCode.DFSInitUnstableDevice, Resources.NoisyRearMeasurement);
                }
            }

            // Test for IR with to much head energy. 
           double energy_head =
                10 * Math.Log10(envar_head);

           double energy_tail =
                10 * Math.Log10(envar_tail);

            // Example: mean head energy of -30 dB against a tail of -45 dB is only 15 dB apart,
            // short of the default 20, so the front or rear noisy code is thrown.
            if (energy_head < (energy_tail + MeanHeadToTailRatio))
            {

                DfsInitErrorCode dfsInitErrorCode = DfsInitErrorCode.DFSInitNoisyF;
                string msg;
                if (mic.Equals(HiMicrophone.Front))
                {
                    dfsInitErrorCode = DfsInitErrorCode.DFSInitNoisyF;
                    msg = Resources.NoisyFrontMeasurement1.ToString(CultureInfo.InvariantCulture);
                }               
                else
                {
                    dfsInitErrorCode = DfsInitErrorCode.DFSInitNoisyR;
                    msg = Resources.NoisyRearMeasurement1.ToString(CultureInfo.InvariantCulture);
                }

                msg = string.Format(CultureInfo.InvariantCulture, msg, energy_head.ToString(CultureInfo.InvariantCulture), energy_tail.ToString(CultureInfo.InvariantCulture), MeanHeadToTailRatio.ToString(CultureInfo.InvariantCulture));
                log.Write("Error", msg);
                throw new DfsModellerException(dfsInitErrorCode, msg);
            }


            // Find the largest peak in head over 
            // the largest peak in the tail. Tests on a single dataset show that even sudden
            // signal drop offs in the tail - due to noise floor - can have a significant
            // influence


            var absolutImpulseResponse = Matlab.abs(init_resp);

            // Find the max energy peak in head and tail
            var peakInHead = 20 *  Math.Log10(Matlab.max(absolutImpulseResponse[slice.init(0, tt - 1, 1)]));
             var peakInTail = 20 * Math.Log10(Matlab.max(absolutImpulseResponse[slice.init(tt - 1, absolutImpulseResponse.Length - (tt - 1), 1)]));

           // Test for IR with to much head energy. 
            if (peakInHead < (peakInTail + PeakHeadToTailRatio))
            {
                DfsInitErrorCode dfsInitErrorCode = DfsInitErrorCode.DFSInitNoisyF;
                string msg;
                if (mic.Equals(HiMicrophone.Front))
                {
                    dfsInitErrorCode = DfsInitErrorCode.DFSInitNoisyF;
                    msg = Resources.NoisyFrontMeasurement2.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    dfsInitErrorCode = DfsInitErrorCode.DFSInitNoisyR;
                    msg = Resources.NoisyRearMeasurement2.ToString(CultureInfo.InvariantCulture);
                }

                msg = string.Format(CultureInfo.InvariantCulture, msg,
                   energy_head.ToString(CultureInfo.InvariantCulture), energy_tail.ToString(CultureInfo.InvariantCulture),
                    MeanHeadToTailRatio.ToString(CultureInfo.InvariantCulture));
                log.Write("Error", msg);
                throw new DfsModellerException(dfsInitErrorCode, msg);
            }
        }


        /// <summary>
        /// Uses the same default grid as FastFit when f is empty and unit weights when wf is empty;
        /// this method never assigns f or wf, so the caller's vectors are left as they were.
        /// </summary>
        public ChannelEvaluation EvaluateImpulseResponses(Vector initialization_impulse_response,
                            Vector modeled_impulse_response, ref Vector f, ref Vector wf)
        {

            int numberOfBins;

            Vector Temp_f = f;
            Vector Temp_wf = wf;

            if (Matlab.isempty(f))
            {
                numberOfBins = Nbins;
                Temp_f = Matlab.linspace(0, numberOfBins - 1, numberOfBins) * (Math.PI / numberOfBins);
            }
            else
            {
                numberOfBins = Matlab.length(f);
            }
            if (Matlab.isempty(wf))
            {
                Temp_wf = new Vector(Matlab.length(Temp_f), 1.0);
            }

            var freqRespInit = Matlab.freqz(initialization_impulse_response, 1, Temp_f);
            var freqRespModel = Matlab.freqz(modeled_impulse_response, 1, Temp_f);

            var impRespInit = Matlab.abs(freqRespInit);
            var stabGainRespInit = Temp_wf * impRespInit;

            var absFreqRespDiff = Matlab.abs(freqRespInit - freqRespModel);
            var diffFreqRespWeightedAbs = Temp_wf * absFreqRespDiff;

            var evr = new ChannelEvaluation();

            // OutputError is the mean squared weighted difference in dB, and the baseline is the
            // same measure taken on the measured response alone, as if the model were zero.
            evr.OutputError = 10 * Math.Log10(Matlab.sum(
                Matlab.pow(diffFreqRespWeightedAbs, 2)) / numberOfBins);

            var origOutputError = 10 * Math.Log10(Matlab.sum(
                Matlab.pow(stabGainRespInit, 2)) / numberOfBins);

            evr.ReducedOutputError = origOutputError - evr.OutputError;

            // Do NOT change the max gain bin value just because it sounds better
            evr.MaximumStableGain = -20.0 * Math.Log10(Matlab.max(diffFreqRespWeightedAbs));
            var origMaxBin = -20.0 * Math.Log10(Matlab.max(stabGainRespInit));
            evr.AddedStableGain = evr.MaximumStableGain - origMaxBin;

            // The per-bin vectors use the unweighted magnitudes, unlike the scalar results above.
            evr.MaximumStableGainVector = Matlab.log10(absFreqRespDiff);
            evr.MaximumStableGainVector *= (-20.0);

            evr.BaselineMaximumStableGainVector = Matlab.log10(impRespInit);
            evr.BaselineMaximumStableGainVector *= (-20.0);

            evr.AddedStableGainVector = evr.MaximumStableGainVector - evr.BaselineMaximumStableGainVector;

            return evr;

        }


        #region bring back knot optimize code
        /// <summary>
        /// Picks the criterion EvaluateCoefficients computes: mean weighted squared error, or
        /// largest weighted absolute error.
        /// </summary>
        public enum Opticrit
        {
            output_error,
            stable_gain
        };
        #endregion
    }
}
