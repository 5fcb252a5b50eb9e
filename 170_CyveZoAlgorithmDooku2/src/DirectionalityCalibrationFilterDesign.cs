/*
 * Checks the levels of two input spectra, fits a calibration filter with several numerator taps
 * and one denominator coefficient to a measured complex frequency response, and tests the result.
 * PerformFilterDesign first tests the levels of two 64-bin magnitude spectra. It then hands one of
 * them, with the real and imaginary parts of a cross spectrum, to LmsFilterDesign, which solves
 * reweighted least-squares problems with svd_local. TestFilterDesign then checks the pole, the
 * coefficient ranges and the magnitude error. Every test sets flags in one shared bool array, and
 * ValidateTestResult turns flags 3 to 10 into a single AlgorithmException. A separate static
 * method estimates a delay in microseconds from the phase between 1 kHz and 3 kHz.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using Complex = System.Numerics.Complex;

using CyveZo.Algorithm.Core;

using static MathNet.Numerics.LinearAlgebra.Matlab;
using static MathNet.Numerics.LinearAlgebra.slice;



namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Instances hold a logger and two fixed frequency grids. Alpha and NumberOfNumeratorTaps can
    /// be changed before PerformFilterDesign, and the design and the tests read them each time.
    /// </summary>
    public class DirectionalityCalibrationFilterDesign
    {
        #region Private Properties

        /// <summary>
        /// Thresholds in dB on the scale GetLevel returns. A level from 7 to 47 inclusive passes.
        /// Above 47 marks too much noise, below -8 marks a dead microphone, and anything from -8 up
        /// to 7 marks too little noise.
        /// </summary>
        private const double FmmDeadMicSplRef = -8.0;
        private const double FmmNoiseMinSplRef = 7.0;
        private const double FmmNoiseMaxSplRef = 47.0;

        /// <summary>
        /// 64 frequencies i·π/64 radians, from 0 to 63π/64. Every freqz check on the unmirrored
        /// 64-bin data uses this grid.
        /// </summary>
        private readonly Vector _worig = CreateWindow(); //Originally _w but "w" means frequency in a lot of code
        /// <summary>
        /// 127-point grid that runs from -63π/64 to 63π/64. It matches the mirrored spectra in
        /// LmsFilterDesign, and its real and imaginary rows give the 254 equations passed to
        /// svd_local.
        /// </summary>
        private readonly Vector _w1;     //Originally _w1
        private readonly FmmCalibrationLog _log;

        /// <summary>
        /// Entry i pairs with flag i of the bool arrays the tests fill: flag 3 (too loud) prints
        /// entry 3, and flag 6 (dead front microphone) prints entry 6. Only entries 3 to 10 are
        /// ever raised as exceptions.
        /// </summary>
        private static readonly string[] ErrMessage = new string[] {
            "ERROR  -12 - Overflow in DSP_FDrep",
            "ERROR  -11 - Overflow in DSP_FDimp",
            "ERROR  -10 - Overflow in DSP_FDmag",
            "ERROR  -9  - Noise level too high",
            "ERROR  -8  - Noise level too low",
            "ERROR  -7  - Dead rear microphone",
            "ERROR  -6  - Dead front microphone",
            "ERROR  -5  - Optimal filter is unstable (Pole is larger than 0.97)",
            "ERROR  -4  - Denominator coefficients are outside bounds <-2.0,2.0>",
            "ERROR  -3  - Optimal filter is not according tolerance specification (dB). \nPlease check the FMM filter design parameters and import new ones if needed (via Directionality Calibration Tab)",
            "ERROR  -2  - Run through filter design PC-code not successful",
            "ERROR  -1  - Numerator coefficients had to be scaled to fit within <-2.0,2.0>",
            "STATUS  0  - Calibration not started",
            "STATUS  1  - No Overflow in DSP_FDrep",
            "STATUS  2  - No Overflow in DSP_FDimp",
            "STATUS  3  - No Overflow in DSP_FDmag",
            "STATUS  4  - Rear microphone alive",
            "STATUS  5  - Front microphone alive",
            "STATUS  6  - Optimal filter is stable",
            "STATUS  7  - Denominator coefficients are within bounds <-2.0,2.0>",
            "STATUS  8  - Numerator coefficients did not need scaled to fit within  <-2.0,2.0>",
            "STATUS  9  - Optimal filter is according tolerance specification (dB)",
            "STATUS 10  - Calibration completed successfully" };
        #endregion

        #region Properties
        /// <summary>
        /// Largest pole magnitude the denominator may have. It also sets the starting 1 -
        /// Alpha·z^-1 weighting in LmsFilterDesign.
        /// </summary>
        public double Alpha = 0.97;
        /// <summary>
        /// Number of numerator coefficients in the returned B. The first solve in each iteration
        /// finds this many plus the one denominator coefficient.
        /// </summary>
        public int NumberOfNumeratorTaps = 8;
        #endregion

        public DirectionalityCalibrationFilterDesign(bool enableLogging)
        {
            // Field initializers run before the constructor body, so _worig already holds its 64
            // points here.
            _w1 = CreateWindow1(_worig);
            _log = new FmmCalibrationLog(enableLogging);
        }

        private static Vector CreateWindow()
        {
            double[] window = new double[64];
            for (int i = 0; i < window.Length; i++)
            {
                // Step of π/64, so the last point is 63π/64 and π itself is not included.
                window[i] = i * (Math.PI / window.Length);
            }
            return new Vector(window);
        }

        private static Vector CreateWindow1(Vector worig)
        {
            //[fliplr(-1 * worig(2:end)) worig]
            return Matlab.valcat(-1 * worig[init(length(worig) - 1, length(worig) - 1, -1)], worig);
        }

        /// <summary>
        /// Runs in order: level test, throw on bad levels, design, NaN check, then throw on design
        /// test failures. The spectra are expected to have 64 bins, because the design pairs them
        /// with the 127-point grid. Flag 11 (numerator scaled) never throws, so such a filter is
        /// still returned.
        /// </summary>
        public FilterCoefficients PerformFilterDesign(Vector fconjf, Vector rconjr, Vector reFconjr,
                                             Vector imFconjr,
                                             Vector correction4Fconjr,
                                             int frontDelay, Vector weights, Vector tolerances)
        {
            FilterCoefficients filter;

            try
            {
                _log.PrepareLogging();

                // Flags share their indices with ErrMessage, and all start false. The level test
                // and the design tests write to the same array.
                var tmpFDerror = new bool[21];

                //FidaLog
                _log.LogVector(fconjf, "fconjf");
                _log.LogVector(rconjr, "rconjr");
                _log.LogVector(reFconjr, "re_fconjr");
                _log.LogVector(imFconjr, "im_fconjr");
                _log.LogVector(correction4Fconjr, "correction4fconjr");


                //TEST ON PROPER LEVELS - RESULT IN TEMPFDERROR 3, 4, 5 or 6
                TestOnProperLevels(fconjf, rconjr, tmpFDerror);
                // Throws on any level failure, so the filter design only runs when both levels
                // passed. The later call can therefore only report flags 7 to 9.
                ValidateTestResult(tmpFDerror);

                //FILTERDATA1, FILTERDATA2
                var filterDesignOutput = Filter(rconjr, reFconjr, imFconjr, tmpFDerror, frontDelay, weights, tolerances);
                // rconjr becomes the magnitude that the cross spectrum is divided by. fconjf is
                // used only for its level.
                filter = filterDesignOutput.FilterCoefficients;


                //FIDA log
                _log.LogVector(Matlab.valcat(filter.B, filter.A), "coefsba");
                _log.LogVector(filterDesignOutput.Magnitude, "magdif");


                //TEST ON EXTREME VALUES IN FILTER-COEFFICIENTS 
                if (filter.A.Any(Double.IsNaN) || filter.B.Any(Double.IsNaN))
                {
                    // NaN coefficients are reported with entry 10, the message for an unsuccessful
                    // design run.
                    throw new AlgorithmException(DirectionalityCalibrationFilterDesign.ErrMessage[10]);
                }

                //Check for errors in filterdesign
                ValidateTestResult(tmpFDerror);
            }
            finally
            {
                // The log is closed even when a test throws.
                _log.LogClose();
            }
            return filter;
        }

        /// <summary>
        /// conj is the real magnitude that normalizes the cross spectrum built from reFconjr and
        /// imFconjr. uiFDh comes back from the design so TestFilterDesign can compare the fitted
        /// response with that normalized target.
        /// </summary>
        private LmsFilterDesignOutput Filter(Vector conj, IList<double> reFconjr, IList<double> imFconjr, IList<bool> tmpFDerror, int frontDelay, Vector weights, Vector tolerances)
        {

            //[FILTERDATA1, FILTERDATA2]
            var filter = LmsFilterDesign(conj, reFconjr, imFconjr, frontDelay, weights, out ComplexVector uiFDh);

            //FilterDesign Control
            var uiFDmag = TestFilterDesign(filter, uiFDh, tolerances, tmpFDerror);
            // The implicit conversion gives the per-bin dB error as a plain array for logging.
            double[] uiFDmagD = uiFDmag;

            return new LmsFilterDesignOutput
            {
                FilterCoefficients = filter,
                Magnitude = uiFDmagD
            };
        }

        #region Scripts

        /// <summary>
        /// Estimates a delay from the unwrapped phase of the cross spectrum over the bins from 1
        /// kHz to 3 kHz. The mean of phase/ω in samples is folded by one period and converted to
        /// microseconds. The first fftSize/2 entries of each input are used. The band must start
        /// above bin 0, where w is zero.
        /// </summary>
        public static double PerformDelayCalculation(int fsamp, int fftSize, Vector rconjr, Vector reFconjr, Vector imFconjr)
        {
            // Example: fsamp 16000 and fftSize 128 give 64 bins spaced 125 Hz, so 1000 Hz maps to
            // bin 8 and 3000 Hz to bin 24.
            int filterLength = fftSize / 2;
            var w = new Vector(filterLength);
            var freq = new double[filterLength];

            //Convert window from radians to frequency
            for (int i = 0; i < filterLength; i++)
            {
                w[i] = i * (Math.PI / filterLength);
                freq[i] = w[i] * fsamp / (2.0 * Math.PI);
            }

            //Test frequencies where delay is to be calculated
            int[] testFrequenciesHz = new[] { 1000, 3000 };		//Frequency in Hz
            int[] positions = new int[testFrequenciesHz.Length];				                //Index in array
            // Each starting error of 1e10 is larger than any real difference, so bin 0 always wins
            // the first comparison. With strict <, ties keep the lower bin.
            double[] addError = (double[])(1e10 * ones(testFrequenciesHz.Length));

            //return w and addError to minimum
            //For all test frequencies:
            for (int run = 0; run < testFrequenciesHz.Length; run++)
            {
                //For a window take all the elements:
                for (int n = 0; n < freq.Length; n++)
                {
                    //Finds minimum difference from frequency
                    if (Math.Abs(freq[n] - testFrequenciesHz[run]) < addError[run])
                    {
                        positions[run] = n;
                        addError[run] = Math.Abs(freq[n] - testFrequenciesHz[run]);
                    }
                }
            }

            int position1k = positions[0];
            int position3k = positions[1];

            // Builds the complex spectrum from the separate real and imaginary inputs.
            var _FDr = ComplexVector.Create(reFconjr[init(0, filterLength, 1)], imFconjr[init(0, filterLength, 1)]);
            var _abs_FDr = abs(_FDr);

            // Floors each magnitude at one ten-billionth of the peak. Rebuilding the spectrum from
            // that magnitude and its own angle keeps exact zeros from giving zero values.
            double _abs_FDr_max = max(_abs_FDr) / 1e10;
            _abs_FDr = max(_abs_FDr, _abs_FDr_max);
            Vector _angle_FDr = angle(_FDr);

            var h2 = exp(ComplexVector.Create(Vector.Zeros(_angle_FDr.Length), _angle_FDr));
            var uiFDh = _abs_FDr * h2;

            //_FDrep_FDimp_Ph
            Vector abs_rconjr = abs(rconjr[init(0, filterLength, 1)]);
            // Floors the rconjr magnitudes at one hundred-thousandth of their peak before
            // dividing, so the division never uses zero.
            double abs_rconjr_max = max(abs_rconjr) / 1e5;
            var abs_rconjr_max_Arr_max = max(abs_rconjr, abs_rconjr_max);
            var _FDr_Ph = angle(uiFDh / abs_rconjr_max_Arr_max);

            _FDr_Ph = unwrap(_FDr_Ph);

            //_FDrep_FDimp_Ph_1k
            //The second argument to MATLAB function mean is 1 and therefore redundant
            var fDr_Ph_1k_sum = mean(_FDr_Ph[init(position1k, position3k - position1k + 1, 1)]);
            // Removes whole turns from the band's mean phase. A mean of -7 rad gives -1.114 turns,
            // which truncates to -1, so k_1k = +2π. A mean of 3 rad truncates to 0 and is left
            // alone. The 1e-10 tips exact whole turns downward.
            var k_1k = -2.0 * Math.PI * Math.Truncate((fDr_Ph_1k_sum / (2.0 * Math.PI)) - 1e-10);

            //FDr_Ph_3k
            var _FDr_Ph_3k = sum((((_FDr_Ph + k_1k) / w)[init(position1k, position3k - position1k + 1, 1)])) / (position3k - position1k + 1);

            //FDr_Ph_1k
            var _FDr_Ph_1k = sum(((2.0 * Math.PI) / w[init(position1k, position3k - position1k + 1, 1)])) / (position3k - position1k + 1);

            // _FDr_Ph_3k is the band mean of (phase + k)/ω, a delay in samples. _FDr_Ph_1k is the
            // band mean of 2π/ω, the period in samples (16 at bin 8, 5.33 at bin 24). A value of
            // at least one period loses a period, and a value at or below minus one period gains
            // one.
            if (_FDr_Ph_3k >= _FDr_Ph_1k)		//long phase delay
            {
                _FDr_Ph_3k = _FDr_Ph_3k - _FDr_Ph_1k;
            }
            else if (_FDr_Ph_3k <= -_FDr_Ph_1k)			//short phase delay
            {
                _FDr_Ph_3k = _FDr_Ph_3k + _FDr_Ph_1k;
            }

            // Samples divided by fsamp give seconds, and the factor 1e6 gives microseconds. At 16
            // kHz, -4 samples gives -250.
            return (_FDr_Ph_3k * 1e6) / fsamp;
        }

        #endregion

        #region ValidateTestResult
        /// <summary>
        /// Gathers the message of every set flag from 3 to 10 into one exception, one line per
        /// flag, so several failures are reported together. If none is set it returns without
        /// effect.
        /// </summary>
        private static void ValidateTestResult(IList<bool> tmpFDerror)
        {
            var sb = new StringBuilder();

            if (tmpFDerror[3])
            {
                sb.AppendLine(ErrMessage[3]);
            }

            if (tmpFDerror[4])
            {
                sb.AppendLine(ErrMessage[4]);
            }

            if (tmpFDerror[5])
            {
                sb.AppendLine(ErrMessage[5]);
            }

            if (tmpFDerror[6])
            {
                sb.AppendLine(ErrMessage[6]);
            }

            if (tmpFDerror[7])
            {
                sb.AppendLine(ErrMessage[7]);
            }

            if (tmpFDerror[8])
            {
                sb.AppendLine(ErrMessage[8]);
            }

            if (tmpFDerror[9])
            {
                sb.AppendLine(ErrMessage[9]);
            }

            if (tmpFDerror[10])
            {
                sb.AppendLine(ErrMessage[10]);
            }

            if (sb.Length > 0)
            {
                throw new AlgorithmException(sb.ToString());
            }
        }
        #endregion

        #region TestonProperLevels
        /// <summary>
        /// Mean absolute value in dB after dropping the first 10 entries and scaling by 2^23. For
        /// example, a scaled mean of 100 gives 20 dB. An all-zero input gives log10(0), which is
        /// negative infinity and so counts as a dead microphone.
        /// </summary>
        private static double GetLevel(Vector input)
        {
            Vector iO = 8388608.0 * input[init(10, input.Length - 10, 1)];

            double level = 10.0 * Math.Log10(mean(abs(iO)));

            return level;
        }

        //TEST ON PROPER LEVELS - RESULT IN TEMPFDERROR 3, 4, 5 or 6
        private static void TestOnProperLevels(Vector fconjfL, Vector rconjrL, IList<bool> errorlist)
        {
            // Both inputs are tested the same way, and either one can set flag 3 or 4. A
            // dead-microphone result is split by input: flag 6 for fconjfL and flag 5 for rconjrL.
            double numblevel = GetLevel(fconjfL);
            double nummlevel = GetLevel(rconjrL);

            //If the level of the free-field simulated microphones is above 47dBSPL, noise is to loud
            if (numblevel > FmmNoiseMaxSplRef)
            {
                errorlist[3] = true;                    // Test failed - Output LOUD
            }
            //If the level of the free-field simulated microphones is below 7dBSPL, noise is to silent
            else if (numblevel < FmmNoiseMinSplRef)
            {
                //Microphone acts as deady microphone if the noise is smaller than -8dB
                if (numblevel < FmmDeadMicSplRef)
                {
                    errorlist[6] = true;                // Test failed - Dead front microphone
                }
                else
                {
                    errorlist[4] = true;                // Test failed - Output SILENT      
                }
            }

            //If the level of the free-field simulated microphones is above 47dBSPL, noise is to loud
            if (nummlevel > FmmNoiseMaxSplRef)
            {
                errorlist[3] = true;                    // Test failed - Output LOUD
            }
            //If the level of the free-field simulated microphones is below 7dBSPL, noise is to silent
            else if (nummlevel < FmmNoiseMinSplRef)
            {
                //Microphone acts as deady microphone if the noise is smaller than -8dB
                if (nummlevel < FmmDeadMicSplRef)
                {
                    errorlist[5] = true;                // Test failed - Dead rear microphone
                }
                else
                {
                    errorlist[4] = true;                // Test failed - Output SILENT      
                }
            }
        }
        #endregion

        #region LmsFilterDesign

        /// <summary>
        /// Fits B(e^jω)/(1 + a1·e^-jω) to h = delayed cross spectrum / uiFDmag on the mirrored
        /// grid, with weights that are recomputed over 100 iterations. Each iteration solves B -
        /// a1·h·e^-jω ≈ h by least squares, clamps a1 to |a1| ≤ Alpha if needed, and reweights by
        /// 1/|1 + a1·e^-jω|². A last numerator-only solve with a1 fixed gives B.
        /// </summary>
        private FilterCoefficients LmsFilterDesign(Vector uiFDmag,
                                                   IList<double> uiFDrep, IList<double> uiFDimp,
                                                   int frontDelay,
                                                   Vector uiFDv,
                                                   out ComplexVector uiFDh)
        {
            // Holds N numerator coefficients followed by a1. Solves that fit only B leave the last
            // slot untouched.
            double[] coefsba = new double[NumberOfNumeratorTaps + 1];
            // Denominator polynomial [1, a1]. Its only root is -a1, so its pole magnitude is |a1|.
            double[] tmp_delay = new double[] { 1d, 0d };
            ComplexVector e;
            ComplexVector vvd;

            // Applies a delay of frontDelay samples to the cross spectrum before it is normalized.
            ComplexVector delay1 = ApplyDelay(ComplexVector.Create(uiFDrep, uiFDimp), frontDelay);


            //Prevent division by zero;
            uiFDmag[FractionDataComparasionHelper.AlmostEqual(uiFDmag, 0)] = 1d;

            var xact1 = delay1;

            // Divides by the caller's magnitude after bins at zero were set to 1, so those bins
            // keep the raw delayed value.
            uiFDh = xact1 / uiFDmag;

            // Mirrors the 64 bins into 127 with conjugates on the negative side. This matches _w1
            // and gives the real-valued coefficients a symmetric target.
            var h = valcat(uiFDh[init(length(uiFDh) - 1, length(uiFDh) - 1, -1)].Conjugate(), uiFDh);
            var v = valcat(uiFDv[init(length(uiFDv) - 1, length(uiFDv) - 1, -1)], uiFDv);
            var vd = v.Clone();
            // Starting weight divisor |1 - Alpha·e^-jω|². At ω = 0 it is 0.03² = 0.0009, and near
            // π it is about 1.97² ≈ 3.88, so vd/den first weights low frequencies far more
            // heavily.
            var den2 = pow(abs(freqz(new double[] { 1d, -Alpha }, 1d, _worig)), 2);        // Compensate for transfer function of LMS algorithm
            var den = valcat(den2[init(length(den2) - 1, length(den2) - 1, -1)], den2);

            // Tap indices 0 to N-1, used as the exponents of the FIR basis.
            var numTaps = new Matrix(linspace(0, NumberOfNumeratorTaps - 1, NumberOfNumeratorTaps), 1);

            // 127×N matrix with entries e^-jωn. Each row times B gives the numerator response at
            // one frequency.
            var helperMatrix =
                Matlab.exp(new Complex(0, -1) *
                (Matlab.transpose(_w1) * numTaps));

            var expVec = Matlab.exp(ComplexVector.Create(
                Vector.Zeros(_w1.Length),
                -1 * _w1));

            int mm;
            const int numberOfIterations = 100;
            for (mm = 0; mm < numberOfIterations; mm++)
            {
                var first = vd / den;
                // The first pass uses vd/den alone. Later passes average the previous weights with
                // the new ones: a previous 2 and a new 4 give 3. This damps the changes between
                // iterations.
                var second = mm > 0 ? v.Clone() : first.Clone();
                v = (0.5 * second) + (0.5 * first);

                // Rows are scaled by sqrt(v), so the least-squares solve minimizes the sum of
                // v·|residual|².
                var vvDim = sqrt(v);
                vvd = vvDim * h;

                ////Design of coefficients for filter
                var hmat = new ComplexMatrix(_w1.Length, helperMatrix.ColumnCount + 1);
                for (int index = 0; index < _w1.Length; index++)
                {
                    // Row = sqrt(v)·[e^-jω0 … e^-jω(N-1), -h·e^-jω]. The last column carries the
                    // unknown a1 from moving h·a1·e^-jω to the left side.
                    hmat.SetRowVector(
                        valcat(vvDim[index] * helperMatrix.GetRowVector(index),
                    -vvDim[index] * h[index] * expVec[index]), index);
                }

                // Real parts above imaginary parts give a real 254×(N+1) system whose solution is
                // real coefficients.
                var hmat1 = vertcat(hmat.Real(), hmat.Imag());
                var hvec1 = valcat(vvd.Real(), vvd.Imag());

                svd_local(hmat1, hvec1, 254, NumberOfNumeratorTaps + 1, coefsba);
                // The solved a1 becomes the candidate denominator coefficient.
                tmp_delay[1] = coefsba[NumberOfNumeratorTaps];

                //When pole-value is larger than Alpha, we make a "unstable-test".
                if (max(abs(roots(tmp_delay))) > Alpha)
                {
                    // Keeps the sign of a1 but sets its size to Alpha. For example, a1 = -0.99
                    // becomes -0.97.
                    var neg_tmp_delay1to0 = tmp_delay[1] >= 0 ? Alpha : -Alpha;
                    e = (new Complex(neg_tmp_delay1to0, 0) * exp(ComplexVector.Create(Vector.Zeros(_w1.Length), -_w1))) + 1;

                    // With a1 fixed, the target becomes h·(1 + a1·e^-jω), and only the N numerator
                    // coefficients are solved.
                    vvd = vvDim * h * e;

                    //Design of coefficients for filter
                    var hmat2 = new ComplexMatrix(vvDim.Length, helperMatrix.ColumnCount);
                    for (int index = 0; index < vvDim.Length; index++)
                    {
                        hmat2.SetRowVector(
                        vvDim[index] * helperMatrix.GetRowVector(index),
                        index);
                    }

                    var hmat3 = vertcat(hmat2.Real(), hmat2.Imag());
                    var hvec2 = valcat(vvd.Real(), vvd.Imag());

                    svd_local(hmat3, hvec2, 254, NumberOfNumeratorTaps, coefsba);
                    tmp_delay[1] = neg_tmp_delay1to0;
                }

                // The weights for the next iteration use the current denominator instead of 1 -
                // Alpha·z^-1.
                den2 = pow(abs(new ComplexVector(freqz(tmp_delay, 1, _worig))), 2);
                den = valcat(den2[init(length(den2) - 1, length(den2) - 1, -1)], den2);
            }

            v = vd / den;
            var vv = sqrt(v);

            //Calcutes the new coefs for the Filter
            e = (new Complex(tmp_delay[1], 0)) * (exp(ComplexVector.Create(Vector.Zeros(_w1.Length), -_w1))) + 1;

            // The final solve uses unaveraged weights sqrt(vd/den) and the a1 left by the last
            // iteration.
            var hmat5 = new ComplexMatrix(vv.Length, helperMatrix.ColumnCount);
            for (int index = 0; index < vv.Length; index++)
            {
                hmat5.SetRowVector(
                    vv[index] * helperMatrix.GetRowVector(index),
                    index);
            }
            var hmat4 = vertcat(hmat5.Real(), hmat5.Imag());

            vvd = vv * h * e;
            var hvec4 = valcat(vvd.Real(), vvd.Imag());

            svd_local(hmat4, hvec4, 254, NumberOfNumeratorTaps, coefsba);

            // TestFilterDesign reads A.First() as the coefficient a1 that follows the leading 1.
            var A = new Vector(1, tmp_delay[1]);

            // Only the first N entries are taken, so a1 in the last slot is never returned as part
            // of B.
            var B = new Vector(Enumerable.Take(coefsba, NumberOfNumeratorTaps).ToArray());
            return new FilterCoefficients(B, A);
        }

        /// <summary>
        /// Multiplies the spectrum by the freqz response of a numerator whose only nonzero tap is
        /// at delaySamples, which is a pure delay of that many samples. Zero gives a numerator of
        /// {1} and leaves the spectrum unchanged. A negative delay cannot size the array.
        /// </summary>
        private static ComplexVector ApplyDelay(ComplexVector uiFd, int delaySamples)
        {
            int length = uiFd.Length;
            double[] numerator = new double[delaySamples + 1];
            numerator[delaySamples] = 1;

            var delay = Matlab.freqz(numerator, 1d, length);
            return uiFd * delay;
        }


        #endregion

        #region TestDesignFilter
        /// <summary>
        /// Sets flag 7 for a pole above Alpha, flag 8 for |a1| ≥ 1, flag 11 when numerator scaling
        /// is needed, and flag 9 when any bin's dB error exceeds its tolerance. It returns the
        /// per-bin absolute dB error between the target and the filter response on the 64-point
        /// grid.
        /// </summary>
        private double[] TestFilterDesign(FilterCoefficients coefsba, ComplexVector uiFDh, Vector uiFDs, IList<bool> uiFDerror)
        {
            // The root of [1, a1] is -a1, so this is |a1|.
            var _tempInt = max(abs(roots(new double[] { 1d, coefsba.A.First() })));

            //If _tempInt > _alpha test will fail
            if (_tempInt > Alpha)
            {
                uiFDerror[7] = true;                        // Test failed - Instable
            }

            //Denominator (coefsba[1]) must be smaller than 1 to pass test         
            if (Math.Abs(coefsba.A.First()) >= 1)
            {
                uiFDerror[8] = true;                        // Test failed - Denominator coefs Outside interval
            }

            //Numerator (coefsba[0]) must be inside [-2,2], since is stored in int8sat  
            var abs_denominatorCoefs = abs(coefsba.B);
            double max_abs_denominatorCoef = max(abs_denominatorCoefs);

            // Any coefficient with magnitude 2.0 or more triggers scaling.
            bool anyCoefficientOutsideBounds = any(abs_denominatorCoefs >= 2.0);

            var variableCoefs = coefsba.B;
            if (anyCoefficientOutsideBounds)
            {
                // Scales the whole numerator so its largest magnitude becomes 1.99. A maximum of
                // 2.5 gives a factor of 0.796. This scaled copy is used only in the magnitude
                // check below.
                variableCoefs = (1.99 / max_abs_denominatorCoef) * coefsba.B;

                uiFDerror[11] = true;                       // Numerator coefs has been scaled to fit <-2,2>
            }

            double[] desminator = new double[] { 1, coefsba.A.First() };
            // Filter magnitude on the unmirrored 64-point grid, matching the 64 bins of uiFDh.
            var filterCoefs = abs(new ComplexVector(freqz(variableCoefs, desminator, _worig)));

            // Absolute dB ratio per bin. A target of 1 against a response of 0.9 gives
            // 20·log10(1.111) ≈ 0.92 dB.
            var uiFDmag = abs(20.0 * log10(abs(uiFDh) / filterCoefs));

            // Bins whose tolerance is near zero are not checked, because their error is forced to
            // 0.
            uiFDmag[FractionDataComparasionHelper.AlmostEqual(uiFDs, 0)] = 0;

            //If _uiFDmag > _uiFDs, filterdesigned will fail.
            if (any((uiFDmag > uiFDs)))
            {
                uiFDerror[9] = true;                        // Test failed - Magnitude outside tolerance
            }

            // The returned errors keep the zeros set for bins that are not checked.
            return (double[])uiFDmag;
        }
        #endregion

        /// <summary>
        /// Pairs the designed coefficients with the per-bin dB errors for logging.
        /// </summary>
        private class LmsFilterDesignOutput
        {
            public FilterCoefficients FilterCoefficients;
            public Vector Magnitude;
        }

        #region Matlab non standard functions

        /// <summary>
        /// Computes the SVD of the m×n matrix a in place by Householder bidiagonalization and
        /// shifted QR. It then writes the least-squares solution ba = V·diag(1/w)·Uᵀ·b. Loops count
        /// from 1 and subtract 1 on each index. a is overwritten and ends up holding U. a needs at
        /// least m rows and n columns, b at least m entries, and ba at least n.
        /// </summary>
        private static void svd_local(IMatrix<double> a, IList<double> b, int m, int n, IList<double> ba)
        {
            double[] w = new double[n];
            double[,] v = new double[n, n];
            double[] rv1 = new double[n];
            double[,] V = new double[n, n];
            // T will hold V·diag(1/w)·Uᵀ, the n×m matrix that maps b to ba.
            double[,] T = new double[n, m];
            try
            {
                double g = 0, x = 0, scale = 0, anorm = 0;
                double s, f, h;
                double c, y, z;

                int l = 0;
                //line 52 - 240
                #region Householder reduction of a double matrix to bidiagonal form.
                for (int i = 1; i <= n; i++)
                {
                    int l1 = i + 1;
                    // rv1 holds the superdiagonal. On the first pass scale and g are 0, so rv1[0]
                    // is always 0, which later ends the splitting search by lower = 1.
                    rv1[i - 1] = scale * g;

                    g = scale = s = 0;


                    //line 62 - 149
                    #region Setup to do Householder transformation of columns.			

                    if (i <= m)
                    {
                        for (int k = i; k <= m; k++)
                        {
                            // Dividing by the column's absolute sum keeps the sum of squares from
                            // overflowing or underflowing. A zero sum skips the reflection for
                            // that column.
                            scale += Math.Abs(a[k - 1, i - 1]);
                        }


                        //line 72 - 139
                        #region  If nonzero scale

                        if (!FractionDataComparasionHelper.AlmostEqual(scale, 0.0))
                        {
                            for (int k = i; k <= m; k++)
                            {
                                a[k - 1, i - 1] = a[k - 1, i - 1] / scale;
                                s += a[k - 1, i - 1] * a[k - 1, i - 1];
                            }
                            f = a[i - 1, i - 1];
                            g = Math.Sqrt(s);
                            // g takes the sign opposite to f, so f - g adds magnitudes instead of
                            // cancelling. For f = 3 and s = 25, g = -5, h = -40 and the diagonal
                            // becomes 8.
                            if (f >= 0)
                            {
                                g = -g;
                            }
                            h = f * g - s;
                            a[i - 1, i - 1] = f - g;

                            //line 82 - 104
                            #region Perform Householder transformation.  Accumulate U.

                            if (i != n)
                            {
                                for (int j = l1; j <= n; j++)
                                {
                                    s = 0;
                                    for (int k = i; k <= m; k++)
                                    {
                                        s += a[k - 1, i - 1] * a[k - 1, j - 1];
                                    }
                                    f = s / h;
                                    for (int k = i; k <= m; k++)
                                    {
                                        a[k - 1, j - 1] = a[k - 1, j - 1] + f * a[k - 1, i - 1];
                                    }
                                }
                            }
                            #endregion


                            for (int k = i; k <= m; k++)
                            {
                                //line 117
                                a[k - 1, i - 1] = a[k - 1, i - 1] * scale;
                            }
                        }
                        #endregion

                    }
                    #endregion


                    #region line 147-182

                    // The bidiagonal's diagonal entry for column i. It is zero when the column
                    // below the diagonal was all zero.
                    w[i - 1] = scale * g;						// Non zero superdiagonal elements if g and scale did not go to zero

                    g = 0; s = 0; scale = 0;
                    if (i <= m && i != n)
                    {

                        for (int k = l1; k <= n; k++)
                        {
                            scale += Math.Abs(a[i - 1, k - 1]);
                        }

                        if (!FractionDataComparasionHelper.AlmostEqual(scale, 0.0))
                        {
                            for (int k = l1; k <= n; k++)
                            {
                                a[i - 1, k - 1] = a[i - 1, k - 1] / scale;
                                s += a[i - 1, k - 1] * a[i - 1, k - 1];
                            }
                            f = a[i - 1, l1 - 1];

                            g = Math.Sqrt(s);
                            if (f >= 0)
                            {
                                g = -g;
                            }
                            h = f * g - s;
                            a[i - 1, l1 - 1] = f - g;


                            for (int k = l1; k <= n; k++)
                            {
                                rv1[k - 1] = a[i - 1, k - 1] / h;
                            }

                            //line 154-177					
                            #region Perform Householder transformation.  Accumulate B.
                            if (i != m)
                            {
                                for (int j = l1; j <= m; j++)
                                {
                                    s = 0;
                                    for (int k = l1; k <= n; k++)
                                    {
                                        s += a[j - 1, k - 1] * a[i - 1, k - 1];
                                    }
                                    for (int k = l1; k <= n; k++)
                                    {
                                        a[j - 1, k - 1] = a[j - 1, k - 1] + s * rv1[k - 1];
                                    }
                                }
                            }
                            #endregion

                            for (int k = l1; k <= n; k++)
                            {
                                //line 180
                                a[i - 1, k - 1] = a[i - 1, k - 1] * scale;
                            }
                        }

                    }
                    #endregion

                    //line 237
                    double norm = Math.Abs(w[i - 1]) + Math.Abs(rv1[i - 1]);
                    // anorm is the largest |w| + |rv1| over all rows. The convergence tests
                    // measure negligible values against it.
                    if (norm > anorm)
                    {
                        anorm = norm;
                    }
                }
                #endregion



                #region Option to make the matrix V - Right-hand Eigenvectors
                //line 244-277
                //Accumulation of right-hand transformations.
                g = 0;
                // Builds V from the stored row reflections, last to first, starting from the
                // identity.
                for (int i = n; i >= 1; i--)
                {
                    int l1 = i + 1;
                    //line 248-269
                    if (i < n)
                    {
                        if (!FractionDataComparasionHelper.AlmostEqual(g, 0.0))
                        {

                            for (int j = l1; j <= n; j++)
                            {
                                //line 251
                                v[j - 1, i - 1] = (a[i - 1, j - 1] / a[i - 1, l1 - 1]) / g;
                            }
                            for (int j = l1; j <= n; j++)
                            {
                                s = 0;
                                for (int k = l1; k <= n; k++)
                                {
                                    s += a[i - 1, k - 1] * v[k - 1, j - 1];
                                }
                                for (int k = l1; k <= n; k++)
                                {
                                    //line 259
                                    v[k - 1, j - 1] = v[k - 1, j - 1] + s * v[k - 1, i - 1];
                                }
                            }

                        }

                        for (int j = l1; j <= n; j++)
                        {
                            v[i - 1, j - 1] = v[j - 1, i - 1] = 0;
                        }
                    }

                    //line 266
                    v[i - 1, i - 1] = 1;
                    // This row's superdiagonal entry feeds the next, lower i.
                    g = rv1[i - 1];
                }
                #endregion

                #region Option to V - Left-hand Eigenvectors (modified a matrix (update m x n a ))
                //line 278-308
                //Accumulation of left-hand transformations
                for (int i = n; i >= 1; i--)
                {
                    int l1 = i + 1;
                    // Builds U in a from the stored column reflections, last to first.
                    g = w[i - 1];
                    //line 281-285
                    if (i < n)
                    {
                        for (int j = l1; j <= n; j++)
                        {
                            a[i - 1, j - 1] = 0;
                        }
                    }

                    //line 287-303
                    #region Matrix a
                    if (FractionDataComparasionHelper.AlmostEqual(g, 0.0))
                    {
                        for (int j = i; j <= m; j++)
                        {
                            a[j - 1, i - 1] = 0;
                        }
                    }
                    else
                    {
                        // A zero singular value zeroes its U column. Otherwise the column is
                        // scaled by 1/w after the reflection is applied.
                        g = 1.0 / g;
                        if (i != n)
                        {
                            for (int j = l1; j <= n; j++)
                            {
                                s = 0;
                                for (int k = l1; k <= m; k++)
                                {
                                    s += a[k - 1, i - 1] * a[k - 1, j - 1];
                                }
                                f = (s / a[i - 1, i - 1]) * g;
                                for (int k = i; k <= m; k++)
                                {
                                    a[k - 1, j - 1] = a[k - 1, j - 1] + f * a[k - 1, i - 1];
                                }
                            }
                        }
                        for (int j = i; j <= m; j++)
                        {
                            a[j - 1, i - 1] = a[j - 1, i - 1] * g;
                        }
                    }
                    #endregion

                    // Adds the identity part of the reflection, I + u·uᵀ/h, on the diagonal.
                    a[i - 1, i - 1] = a[i - 1, i - 1] + 1;
                }
                #endregion

                #region line 307-380
                // Diagonalizes from the bottom up. Each singular value gets at most 30 QR sweeps.
                for (int k = n; k >= 1; k--)
                {
                    int kk = k;
                    for (int its = 1; its <= 30; its++)			// Set max iterations to 30					
                    {

                        #region Matlab
                        bool flag = true;
                        int nm;
                        int lower;

                        //line 313-336
                        for (lower = kk; lower >= 1; lower--)						// Test for splitting into submatrices
                        {
                            l = lower - 1;

                            // A negligible superdiagonal splits the matrix here. flag = false
                            // skips the cancellation below.
                            if (FractionDataComparasionHelper.AlmostEqual(anorm, (Math.Abs(rv1[lower - 1]) + anorm)))
                            {
                                flag = false;
                                break;                                 // w[k] can be ignored (Norm = anorm + rv1(j) due to a tiny rv1(j) "else"-statement)
                            }

                            // A negligible diagonal entry above means the superdiagonals from
                            // lower to kk must be zeroed by rotations, which the next block does.
                            if (FractionDataComparasionHelper.AlmostEqual(anorm, (Math.Abs(w[l - 1]) + anorm)))
                            {
                                break;				//No more elements in chain
                            }
                        }

                        //line 338-358
                        #region Cancellation of rv1(J), if l > 0

                        if (flag)
                        {
                            // Givens rotations push each rv1 value into w and update columns l and
                            // i of U.
                            c = 0;
                            s = 1;
                            for (int i = lower; i <= kk; i++)
                            {
                                f = s * rv1[i - 1];
                                if (FractionDataComparasionHelper.AlmostEqual(anorm, Math.Abs(f) + anorm))
                                {
                                    continue;			// No need to split (w[k] insigifigant).
                                }
                                g = w[i - 1];
                                //Finding norm
                                double pf1 = Math.Abs(f);
                                double pg1 = Math.Abs(g);
                                // Hypotenuse without overflow, computed as the larger value times
                                // sqrt(1 + ratio²). For 3 and 4 this gives 4·sqrt(1 + 0.5625) = 5.
                                h = pf1 > pg1 ? pf1 * Math.Sqrt(1.0 + (pg1 / pf1) * (pg1 / pf1)) : (!FractionDataComparasionHelper.AlmostEqual(pg1, 0.0) ? pg1 * Math.Sqrt(1.0 + (pf1 / pg1) * (pf1 / pg1)) : 0.0);
                                //Setting w[i] to the norm
                                w[i - 1] = h;
                                h = 1.0 / h;

                                c = g * h;
                                s = -f * h;
                                for (int j2 = 1; j2 <= m; j2++)
                                {
                                    y = a[j2 - 1, l - 1];
                                    z = a[j2 - 1, i - 1];
                                    a[j2 - 1, l - 1] = y * c + z * s;
                                    a[j2 - 1, i - 1] = z * c - y * s;
                                }
                            }
                        }
                        #endregion

                        //line 360-367
                        #region Convergence
                        z = w[kk - 1];
                        // Converged. A negative singular value is made positive, and its column of
                        // V is negated so the product is unchanged.
                        if (lower == kk)
                        {
                            if (!(z < 0))
                            {
                                break;
                            }
                            w[kk - 1] = -z;
                            //line 367   ( w(k + 1:end))
                            for (int j = 1; j <= n; j++)
                            {
                                v[j - 1, kk - 1] = -v[j - 1, kk - 1];
                            }
                            break;
                        }
                        #endregion

                        //line 369-371
                        #region QR algorithm
                        if (its == 30)
                        {
                            //("No convergence in 30 svdfit iterations")
                            return;
                        }

                        // Reached only while not converged and its < 30. At 30 sweeps the method
                        // returns before the solution step, so ba keeps whatever it held before.
                        x = w[lower - 1];
                        //z is same as w1[k]
                        nm = kk - 1;
                        y = w[nm - 1];
                        g = rv1[nm - 1];
                        h = rv1[kk - 1];

                        #region Calculating new f and h
                        // Shift taken from the bottom 2×2 block of the bidiagonal, which speeds
                        // convergence of w[kk-1].
                        f = ((y - z) * (y + z) + (g - h) * (g + h)) / (2 * h * y);
                        double pf = Math.Abs(f);
                        double p1 = Math.Abs(1.0);
                        // The same overflow-safe hypotenuse, here of f and 1.
                        g = pf > p1 ? pf * Math.Sqrt(1.0 + (p1 / pf) * (p1 / pf)) : (!FractionDataComparasionHelper.AlmostEqual(p1, 0.0) ? p1 * Math.Sqrt(1.0 + (pf / p1) * (pf / p1)) : 0.0);

                        double signedG = f >= 0 ? g : -g;
                        f = ((x - z) * (x + z) + h * ((y / (f + signedG)) - h)) / x;
                        #endregion

                        //line 330-343
                        #region Next QR transformation:
                        c = s = 1.0;
                        // Chases the bulge down the band with pairs of rotations. The first
                        // updates V, the second U.
                        for (int j = lower; j <= nm; j++)
                        {
                            int j1 = j + 1;
                            g = rv1[j1 - 1];
                            y = w[j1 - 1];
                            h = s * g;
                            g = c * g;
                            double pf2 = Math.Abs(f);
                            double pg = Math.Abs(h);
                            z = pf2 > pg ? pf2 * Math.Sqrt(1.0 + (pg / pf2) * (pg / pf2)) : (!FractionDataComparasionHelper.AlmostEqual(pg, 0.0) ? pg * Math.Sqrt(1.0 + (pf2 / pg) * (pf2 / pg)) : 0.0);

                            // Stores the rotated superdiagonal entry.
                            rv1[j - 1] = z;				// Setting rv1[l] = d = 0 (eq. at end of 353)

                            // Find norms from z
                            c = f / z;
                            s = h / z;
                            f = x * c + g * s;
                            g = g * c - x * s;
                            h = y * s;
                            y = y * c;
                            for (int j2 = 1; j2 <= n; j2++)
                            {
                                x = v[j2 - 1, j - 1];					//Eigenvector
                                z = v[j2 - 1, j1 - 1];					//Eigenvector
                                v[j2 - 1, j - 1] = x * c + z * s;
                                v[j2 - 1, j1 - 1] = z * c - x * s;
                            }

                            double pf3 = Math.Abs(f);
                            double ph = Math.Abs(h);
                            z = pf3 > ph ? pf3 * Math.Sqrt(1.0 + (ph / pf3) * (ph / pf3)) : (!FractionDataComparasionHelper.AlmostEqual(ph, 0.0) ? ph * Math.Sqrt(1.0 + (pf3 / ph) * (pf3 / ph)) : 0.0);
                            w[j - 1] = z;
                            // When the norm is zero, the previous c and s are kept for the U
                            // update.
                            if (!FractionDataComparasionHelper.AlmostEqual(z, 0.0))
                            {
                                z = 1.0 / z;
                                c = f * z;
                                s = h * z;
                            }

                            //line 341-348
                            f = (c * g) + (s * y);
                            x = (c * y) - (s * g);
                            for (int j3 = 1; j3 <= m; j3++)
                            {
                                y = a[j3 - 1, j - 1];
                                z = a[j3 - 1, j1 - 1];
                                a[j3 - 1, j - 1] = y * c + z * s;
                                a[j3 - 1, j1 - 1] = z * c - y * s;
                            }
                        }


                        // The top superdiagonal of the block is cleared. The new bottom
                        // superdiagonal and diagonal are stored for the next sweep.
                        rv1[lower - 1] = 0;
                        rv1[kk - 1] = f;
                        w[kk - 1] = x;
                        #endregion

                        #endregion
                        #endregion
                    }
                }

                #endregion

                //line 386
                #region Perturbing small singular values => to invert, otherwise it will be infinite
                for (int i = 0; i < n; i++)
                {
                    // Every singular value is inverted directly.
                    w[i] = 1.0 / w[i];
                }

                //line 390 Create W in short form (n x n diagonal-matrix)
                for (int i = 0; i < n; i++)
                {
                    for (int j = 0; j < n; j++)
                    {
                        // Scales column j of V by 1/w[j], which is the product V·diag(1/w).
                        V[i, j] = v[i, j] * w[j];
                    }
                }

                //line 394 Matlab code for T.
                for (int i = 0; i < n; i++)
                {
                    for (int j = 0; j < m; j++)
                    {
                        double sum = 0;
                        for (int k = 0; k < n; k++)
                        {
                            sum += V[i, k] * a[j, k];
                        }
                        // T[i,j] is row i of V·diag(1/w) times row j of U, so T = V·diag(1/w)·Uᵀ.
                        T[i, j] = sum;
                    }
                }

                //line 405
                for (int i = 0; i < n; i++)
                {
                    // ba is reset before summing, so earlier contents are overwritten once the SVD
                    // succeeds.
                    ba[i] = 0;
                    for (int j = 0; j < m; j++)
                    {
                        ba[i] += T[i, j] * b[j];
                    }
                }
                #endregion

            }
            #region error
            catch
            {
                // Any exception, including an index outside a or b, is replaced by this message,
                // and the original exception is not kept.
                throw new AlgorithmException("svd error : No Singular Value Decomposition possible.");
            }
            #endregion
        }
        #endregion
    }
}
