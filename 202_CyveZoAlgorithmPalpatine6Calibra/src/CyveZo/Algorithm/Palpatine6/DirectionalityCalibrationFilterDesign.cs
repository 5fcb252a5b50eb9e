/*
 * Designs an IIR filter from measured front and rear microphone spectra, checks it, and packs it
 * into nine DSP shorts; it also estimates the front/rear delay in microseconds.
 * PerformFilterDesign drives the design: it refills the shared static tables, flags dead
 * microphones, and runs the iterative weighted least-squares fit in LMSFilterDesign, which solves
 * each linear system with svd_local. It then tests the result in TestFilterDesign and scales it in
 * CoefsConversion. Once the length checks pass, any raised flag makes ValidateTestResult throw, so
 * a design either returns coefficients or ends in an AlgorithmException. The static arrays and the
 * log writer are shared by every call, and when logging is on, CreateFmmLogfile must run first.
 */
using System;
using System.IO;
using System.Globalization;

using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;

using CyveZo.Algorithm.Core;


namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// The filter design takes 64 complex linear phase frequency responses, 
    /// computed from the ears of the fitting subject reconstructed into corresponding 
    /// super hearing free-field frequency responses, and finds an optimal IIR filter
    /// that can be implemented at the DSP. The filter is a filter that should 
    /// improve or preserve the 'virtual' figure of eight directional response
    /// of one of the microphones.
    /// </summary>
    ///
    public class DirectionalityCalibrationFilterDesign
    {
        /**
		 * ** flag setting of errors *** 
		 * tmpFDerror[3] flag indicating dead rear microphone
		 * tmpFDerror[4] flag indicating dead front microphone
		 * tmpFDerror[5] flag indicating optimal filter is unstable
		 * tmpFDerror[6] flag indicating denominator coefficient is outside bounds
		 * tmpFDerror[7] flag indicating optimal filter is not according to tolerance specification
		 * tmpFDerror[8] flag indicating numerator coefficients needed to be scaled
		 */
        private static double[,] tmpFDh = new double[64, 2];
        /// <summary>
        /// Shared static tables that PrepareVariables rewrites at the start of each design: tmpFDw
        /// holds the 64 bin frequencies in rad/sample, tmpFDv the fitting weights and tmpFDs the dB
        /// tolerances. tmpFDh above is filled with the target (front·conj(rear))/|rear|² by
        /// LMSFilterDesign and read back by TestFilterDesign, so LMSFilterDesign must run first.
        /// </summary>
        private static double[] tmpFDw = new double[64];
        private static double[] tmpFDv = new double[64];
        private static double[] tmpFDs = new double[64];

        /// <summary>
        /// When true, CreateFmmLogfile must be called before any design, because PrepareLogging and
        /// LogVector write to streamwriter_ without a null check.
        /// </summary>
        public static bool EnableLogging = false;

        /// <summary>
        /// Indexed by error-flag number: ValidateTestResult appends errMessage_[k] for each raised
        /// flag k in 3..8. The 21 entries match the 21-element flag array built in
        /// PerformFilterDesign.
        /// </summary>
        private static string[] errMessage_ = new string[] {
            "ERROR -10 - Overflow in DSP_FDrep",
            "ERROR  -9  - Overflow in DSP_FDimp",
            "ERROR  -8  - Overflow in DSP_FDmag",
            "ERROR  -7  - Dead rear microphone",
            "ERROR  -6  - Dead front microphone",
            "ERROR  -5  - Optimal filter is unstable (Pole is larger than 0.97)",
            "ERROR  -4  - Denominator coefficients are outside bounds <-2.0,2.0>",
            "ERROR  -3  - Optimal filter is not according tolerance specification (dB)",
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

        /// <summary>
        /// Opened once by CreateFmmLogfile and shared by every later design; LogVector flushes it
        /// after each line.
        /// </summary>
        static StreamWriter streamwriter_ = null;

        /// <summary>
        /// Create the filter design logfile (fmmlog.txt in the documents folder) when logging is enabled.
        /// </summary>
        public static void CreateFmmLogfile()
        {
            if (EnableLogging)
            {
                // The null check makes repeated calls reuse the first writer. The constructor
                // argument true opens the file in append mode, so lines from earlier runs are
                // kept.
                if (streamwriter_ == null)
                {
                    streamwriter_ = new StreamWriter(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), @".\fmmlog.txt"), true);
                }
            }
        }

        /// <summary>
        /// Preparations used in PerformFilterDesign Matlab file
        /// </summary>
        private static void PrepareVariables()
        {
            // Calculate Frequency Index and put it in UI_FDw
            for (int i = 0; i < 64; ++i)
            {
                // Bin i sits at i·π/64 rad/sample, so the grid runs from DC at i = 0 up to 63π/64,
                // one step short of Nyquist; bin 32 is π/2.
                tmpFDw[i] = i * (System.Math.PI / 64);
            }

            // Weights put in UI_FDv
            tmpFDv[0] = 0.0;
            // Fitting weights per bin: bins 0, 1 and 59..63 get weight zero and drop out of the
            // least-squares fit in LMSFilterDesign. Bin 2 counts half, bins 3..12 count fully, and
            // from bin 13 the weight falls steadily toward the top of the band.
            tmpFDv[1] = 0.0;
            tmpFDv[2] = 0.5;
            tmpFDv[3] = 1.0;
            tmpFDv[4] = 1.0;
            tmpFDv[5] = 1.0;
            tmpFDv[6] = 1.0;
            tmpFDv[7] = 1.0;
            tmpFDv[8] = 1.0;
            tmpFDv[9] = 1.0;
            tmpFDv[10] = 1.0;
            tmpFDv[11] = 1.0;
            tmpFDv[12] = 1.0;
            tmpFDv[13] = 0.9190;
            tmpFDv[14] = 0.8223;
            tmpFDv[15] = 0.7415;
            tmpFDv[16] = 0.6730;
            tmpFDv[17] = 0.6145;
            tmpFDv[18] = 0.5640;
            tmpFDv[19] = 0.5201;
            tmpFDv[20] = 0.4816;
            tmpFDv[21] = 0.4476;
            tmpFDv[22] = 0.4174;
            tmpFDv[23] = 0.3905;
            tmpFDv[24] = 0.3664;
            tmpFDv[25] = 0.3446;
            tmpFDv[26] = 0.3249;
            tmpFDv[27] = 0.3070;
            tmpFDv[28] = 0.2907;
            tmpFDv[29] = 0.2758;
            tmpFDv[30] = 0.2621;
            tmpFDv[31] = 0.2496;
            tmpFDv[32] = 0.2380;
            tmpFDv[33] = 0.2346;
            tmpFDv[34] = 0.2210;
            tmpFDv[35] = 0.2086;
            tmpFDv[36] = 0.1971;
            tmpFDv[37] = 0.1866;
            tmpFDv[38] = 0.1769;
            tmpFDv[39] = 0.1680;
            tmpFDv[40] = 0.1597;
            tmpFDv[41] = 0.1520;
            tmpFDv[42] = 0.1448;
            tmpFDv[43] = 0.1382;
            tmpFDv[44] = 0.1320;
            tmpFDv[45] = 0.1262;
            tmpFDv[46] = 0.1207;
            tmpFDv[47] = 0.1157;
            tmpFDv[48] = 0.1109;
            tmpFDv[49] = 0.1064;
            tmpFDv[50] = 0.1011;
            tmpFDv[51] = 0.0953;
            tmpFDv[52] = 0.0899;
            tmpFDv[53] = 0.0849;
            tmpFDv[54] = 0.0700;
            tmpFDv[55] = 0.0600;
            tmpFDv[56] = 0.0500;
            tmpFDv[57] = 0.0250;
            tmpFDv[58] = 0.0100;
            tmpFDv[59] = 0.0;
            tmpFDv[60] = 0.0;
            tmpFDv[61] = 0.0;
            tmpFDv[62] = 0.0;
            tmpFDv[63] = 0.0;

            // Max allowed deviation (dB) from the desired response
            tmpFDs[0] = 0;
            // Tolerance per bin in dB for TestFilterDesign. A zero entry (bins 0, 1 and 46..63)
            // means the bin is not tested at all, and the limit widens from 0.5 dB at the low bins
            // to 4 dB at bins 42..45.
            tmpFDs[1] = 0;
            tmpFDs[2] = 2;
            tmpFDs[3] = 0.5;
            tmpFDs[4] = 0.5;
            tmpFDs[5] = 0.5;
            tmpFDs[6] = 0.5;
            tmpFDs[7] = 0.5;
            tmpFDs[8] = 0.5;
            tmpFDs[9] = 0.6;
            tmpFDs[10] = 0.7;
            tmpFDs[11] = 0.8;
            tmpFDs[12] = 0.9;
            tmpFDs[13] = 1;
            tmpFDs[14] = 1;
            tmpFDs[15] = 1;
            tmpFDs[16] = 1;
            tmpFDs[17] = 1;
            tmpFDs[18] = 1;
            tmpFDs[19] = 1;
            tmpFDs[20] = 1;
            tmpFDs[21] = 1;
            tmpFDs[22] = 1;
            tmpFDs[23] = 1;
            tmpFDs[24] = 1;
            tmpFDs[25] = 1.5;
            tmpFDs[26] = 1.5;
            tmpFDs[27] = 1.5;
            tmpFDs[28] = 1.5;
            tmpFDs[29] = 1.5;
            tmpFDs[30] = 1.5;
            tmpFDs[31] = 1.5;
            tmpFDs[32] = 1.5;
            tmpFDs[33] = 2;
            tmpFDs[34] = 2;
            tmpFDs[35] = 2;
            tmpFDs[36] = 2;
            tmpFDs[37] = 2;
            tmpFDs[38] = 2;
            tmpFDs[39] = 2.5;
            tmpFDs[40] = 3;
            tmpFDs[41] = 3.5;
            tmpFDs[42] = 4;
            tmpFDs[43] = 4;
            tmpFDs[44] = 4;
            tmpFDs[45] = 4;
            tmpFDs[46] = 0;
            tmpFDs[47] = 0;
            tmpFDs[48] = 0;
            tmpFDs[49] = 0;
            tmpFDs[50] = 0;
            tmpFDs[51] = 0;
            tmpFDs[52] = 0;
            tmpFDs[53] = 0;
            tmpFDs[54] = 0;
            tmpFDs[55] = 0;
            tmpFDs[56] = 0;
            tmpFDs[57] = 0;
            tmpFDs[58] = 0;
            tmpFDs[59] = 0;
            tmpFDs[60] = 0;
            tmpFDs[61] = 0;
            tmpFDs[62] = 0;
            tmpFDs[63] = 0;
        }

        /** 
		@method: Design function
		Package of the design function
		
		@param: fconjf - front freq response *conj(front freq response),fft n / 2
		rconjr - rear freq response *conj(rear freq response),fft n / 2
		re_fconjr - real part of front freq response * conj(rear freq response),fft n / 2
		im_fconjr - imaginary part of front freq response * conj(rear freq response),fft n / 2
		fftlengthinhalf - value of fft n / 2
		correction4fconjr - correction values, only logged
		
		@return : short[] the DSP file coeffs
							   
		*/
        public static short[] PerformFilterDesign(double[] fconjf, double[] rconjr, double[] re_fconjr, double[] im_fconjr, int fftlengthinhalf, double[] correction4fconjr)
        {
            // Any array whose length differs from fftlengthinhalf ends the design with null
            // instead of an exception. The later stages index 64 bins, so fftlengthinhalf is
            // expected to be at least 64; correction4fconjr is not checked and is only logged.
            if (fconjf.Length != fftlengthinhalf)
            {
                return null;
            }
            if (rconjr.Length != fftlengthinhalf)
            {
                return null;
            }
            if (re_fconjr.Length != fftlengthinhalf)
            {
                return null;
            }
            if (im_fconjr.Length != fftlengthinhalf)
            {
                return null;
            }
            // Writes the timestamp header; with EnableLogging set, this needs the writer from
            // CreateFmmLogfile.
            PrepareLogging();

            // Refills the shared grid, weights and tolerances before anything below reads them.
            PrepareVariables();

            // Only flags 3..8 are set or tested in this class. All start false, and the array is
            // new on each call, so one run's flags never reach the next.
            Boolean[] tmpFDerror = new Boolean[21];
            for (int i = 0; i < 21; ++i)
            {
                tmpFDerror[i] = false;
            }

            LogVector(fconjf, "fconjf");
            LogVector(rconjr, "rconjr");
            LogVector(re_fconjr, "re_fconjr");
            LogVector(im_fconjr, "im_fconjr");
            LogVector(correction4fconjr, "correction4fconjr");

            // Sets flag 3 or 4 when the rear or front power spectrum is too weak; running it
            // before any fitting lets a dead microphone stop the run early.
            TestOnDeadMics(fconjf, rconjr, re_fconjr, tmpFDerror);

            // The two zeros passed as coefficients cannot be NaN, so this call throws only on the
            // dead-microphone flags.
            ValidateTestResult(tmpFDerror, new Double[2]);

            //call filter design ported from matlab
            double[] coefsba = LMSFilterDesign(tmpFDv, rconjr, re_fconjr, im_fconjr, tmpFDh, tmpFDw);

            // Raises flags 5 to 8 and may rescale the numerator of coefsba in place, which is why
            // coefsba is logged only after this call.
            double[] magdif = TestFilterDesign(coefsba, tmpFDs, tmpFDh, tmpFDw, tmpFDerror);

            LogVector(coefsba, "coefsba");
            LogVector(magdif, "magdif");

            // Throws if any test failed, including the numerator-scaling flag 8, or if a
            // coefficient is NaN; only a design that passes every check reaches the conversion.
            ValidateTestResult(tmpFDerror, coefsba);

            // convert the filter design coeffs to be ready to copy to FDcoef_fg
            return CoefsConversion(coefsba);
        }

        /// <summary>
        /// Performs a delay calculation using the BPS delay calculation formula
        /// </summary>
        /// <param name="fsamp"></param>
        /// <param name="fftsize"></param>
        /// <param name="rconjr"></param>
        /// <param name="re_fconjr"></param>
        /// <param name="im_fconjr"></param>
        /// <returns>delay in microseconds</returns>
        public static double PerformDelayCalculation(int fsamp, int fftsize, double[] rconjr, double[] re_fconjr, double[] im_fconjr)
        {
            // Integer division, so an odd fftsize drops the last bin, e.g. 129 gives 64 bins.
            int fftLengthInHalf = fftsize / 2;

            double[] w = new double[fftLengthInHalf];
            double[] df = new double[fftLengthInHalf];
            double dfd;
            for (int i = 0; i < fftLengthInHalf; i++)
            {

                // w is the bin frequency in rad/sample and df the same in Hz; with fsamp 16000 and
                // fftsize 128, bin i is at i·125 Hz.
                w[i] = i * (Math.PI / fftLengthInHalf);
                df[i] = w[i] * fsamp / (2 * Math.PI);
            }

            // The delay is averaged over the band between the bins nearest 1 kHz and 3 kHz; with
            // 125 Hz bins these are bins 8 and 24.
            int[] frq = new int[] { 1000, 3000 };
            int[] onShot = new int[frq.Length];
            // Each best distance starts at 1e10, so the first bin always wins its first
            // comparison.
            double[] mindF = (double[])(1E10 * Matlab.ones(frq.Length));

            for (int j = 0; j < frq.Length; j++)
            {

                for (int i = 0; i < df.Length; i++)
                {
                    // Strict less-than keeps the lower bin on a tie, e.g. a target exactly halfway
                    // between two bins picks the lower one.
                    if (Math.Abs(df[i] - frq[j]) < mindF[j])
                    {
                        onShot[j] = i;
                        mindF[j] = Math.Abs(df[i] - frq[j]);
                    }
                }
            }

            int onShotLow = onShot[0];
            int onShotHi = onShot[1];

            // tmpBFC refers to the caller's rconjr array, so the floored rear power written below
            // changes the caller's data.
            double[] tmpBFC = rconjr;

            Complex[] tmpBFC1 = new Complex[fftLengthInHalf];
            for (int i = 0; i < fftLengthInHalf; i++)
            {
                // Rebuilds the cross-spectrum front·conj(rear) as complex numbers from its real
                // and imaginary parts.
                tmpBFC1[i] = new Complex(re_fconjr[i], im_fconjr[i]);
            }

            double[] tmpBFC2 = new double[fftLengthInHalf];
            Complex[] tmpBFC3 = new Complex[fftLengthInHalf];

            double m_dsp_behind_mask = 0;
            for (int i = 0; i < fftLengthInHalf; i++)
            {
                tmpBFC2[i] = cabs(tmpBFC1[i]);
                m_dsp_behind_mask = Math.Max(tmpBFC2[i], m_dsp_behind_mask);
            }

            // The floor is 1e-10 of the largest cross-spectrum magnitude, so a zero bin keeps a
            // defined, non-zero magnitude.
            m_dsp_behind_mask = m_dsp_behind_mask / 10000000000;

            for (int i = 0; i < fftLengthInHalf; i++)
            {
                tmpBFC2[i] = Math.Max(tmpBFC2[i], m_dsp_behind_mask);
            }

            for (int i = 0; i < fftLengthInHalf; i++)
            {
                // Keeps each bin's angle and swaps its magnitude for the floored one; a bin that
                // was exactly zero has angle 0 and becomes the floor value on the real axis.
                tmpBFC3[i] = cexp(cnum(0, cangle(tmpBFC1[i])));
                tmpBFC1[i] = tmpBFC2[i] * tmpBFC3[i];

            }


            m_dsp_behind_mask = 0;
            for (int i = 0; i < fftLengthInHalf; i++)
            {

                tmpBFC2[i] = cabs((Complex)tmpBFC[i]);
                m_dsp_behind_mask = Math.Max(tmpBFC2[i], m_dsp_behind_mask);
            }

            // The rear power gets a milder floor, 1e-5 of its maximum; cabs of a real value is its
            // absolute value.
            m_dsp_behind_mask = m_dsp_behind_mask / 100000;

            for (int i = 0; i < fftLengthInHalf; i++)
            {
                tmpBFC[i] = Math.Max(tmpBFC2[i], m_dsp_behind_mask);
            }

            for (int i = 0; i < fftLengthInHalf; i++)
            {
                // Dividing by the positive floored rear power leaves the angle of the
                // cross-spectrum unchanged, so this is the phase of front relative to rear in each
                // bin.
                tmpBFC2[i] = cangle(tmpBFC1[i] / tmpBFC[i]);

            }

            // Unwrapped in place, so later bins continue the phase of earlier ones instead of
            // folding back into (−π, π].
            tmpBFC2 = simpleUnwrap(tmpBFC2);

            double BehindMicPhaseAverage = 0;
            // Sums bins onShotLow through onShotHi inclusive.
            for (int i = onShotLow; i <= onShotHi; i++)
            {
                BehindMicPhaseAverage = BehindMicPhaseAverage + tmpBFC2[i];
            }

            BehindMicPhaseAverage = BehindMicPhaseAverage / (onShotHi - onShotLow);

            // Counts the whole turns in the average phase, truncated toward zero; the 1e-10 keeps
            // an average of exactly one turn at zero turns. Example: an average of 7.0 rad gives
            // 7.0/2π ≈ 1.114, truncated to 1, so tmpBFDelay = −2π; an average of −1.0 gives
            // −0.159, truncated to 0, so there is no shift.
            double asdf = Math.Truncate(((BehindMicPhaseAverage / (2 * Math.PI)) - 1E-10));
            double tmpBFDelay = -(asdf * 2 * Math.PI);

            double[] delayfigure = new double[fftLengthInHalf];
            for (int i = 0; i < fftLengthInHalf; i++)
            {
                // Phase divided by frequency gives a delay in samples per bin. Bin 0 has w = 0 and
                // yields a non-finite value, but only bins onShotLow..onShotHi are read below.
                delayfigure[i] = (tmpBFC2[i] + tmpBFDelay) / w[i];
            }

            double mio1 = 0;
            double mio2 = 0;
            // mio1 accumulates the per-bin delays and mio2 the reciprocal frequencies over the
            // same band.
            for (int i = onShotLow; i <= onShotHi; i++)
            {
                mio1 = mio1 + delayfigure[i];
                mio2 = mio2 + 1 / w[i];
            }

            mio1 = mio1 / (onShotHi - onShotLow + 1);
            // mio1 becomes the mean delay in samples, and mio2 becomes 2π times the mean of 1/w,
            // the average period in samples of the band frequencies. Example: at 16 kHz with 125
            // Hz bins, bin 8 has a period of 16 samples and bin 24 about 5.3.
            mio2 = mio2 * 2 * Math.PI / (onShotHi - onShotLow + 1);

            // A mean delay at or beyond one average period in either direction is moved one period
            // toward zero. Only one period is removed per call.
            if (mio1 >= mio2)
            {
                mio1 = mio1 - mio2;
            }
            else if (mio1 <= -mio2)
            {
                mio1 = mio1 + mio2;
            }


            // Converts samples to microseconds, e.g. 0.5 samples at 16000 Hz gives 0.5/16000·10^6
            // = 31.25 µs.
            dfd = mio1 * (1.0 / fsamp) * 1000000;
            return dfd;
        }
        /// <summary>
        /// Writes the contents of vec to the current logfile, or returns silently if logging is disabled.
        /// </summary>
        /// <param name="vec"></param>
        /// <param name="varname"></param>
        private static void LogVector(double[] vec, string varname)
        {
            if (EnableLogging)
            {
                string strdouble = varname + " = ";
                foreach (double d in vec)
                {
                    // The en-US culture fixes '.' as the decimal separator whatever the machine
                    // settings are; every value, including the last, is followed by a comma.
                    strdouble += d.ToString(CultureInfo.CreateSpecificCulture("en-US")) + ",";
                }

                // Flushing after each line keeps the file complete even if a later step throws.
                streamwriter_.WriteLine(strdouble);
                streamwriter_.Flush();
            }
        }
        /// <summary>
        /// Writes a timestamped header to the logfile when logging is enabled.
        /// </summary>
        private static void PrepareLogging()
        {
            // Uses streamwriter_ directly, so with EnableLogging set this throws if
            // CreateFmmLogfile was never called.
            if (EnableLogging)
            {
                streamwriter_.WriteLine("");
                streamwriter_.WriteLine("=============================");
                streamwriter_.WriteLine(DateTime.Now.ToString());
                streamwriter_.WriteLine("=============================");
                streamwriter_.WriteLine("");
            }
        }

        /// <summary>
        /// Validates the test results from the filter design test, e.g. dead mics, faulty matches on magnitude curves or instability, throws upon encountering a not satisfied test criteria
        /// </summary>
        /// <param name="tmpFDerror"></param>
        /// <param name="FMMCoeff">For NaN checks on coeffs</param>
        private static void ValidateTestResult(Boolean[] tmpFDerror, Double[] FMMCoeff)
        {
            // All raised flags are collected into one message, one line each, before anything is
            // thrown, so the caller sees every failed check at once.
            string errormessage = "";
            if (tmpFDerror[3])
            {
                errormessage += errMessage_[3] + "\n";
            }
            if (tmpFDerror[4])
            {
                errormessage += errMessage_[4] + "\n";
            }
            if (tmpFDerror[5])
            {
                errormessage += errMessage_[5] + "\n";
            }
            if (tmpFDerror[6])
            {
                errormessage += errMessage_[6] + "\n";
            }
            if (tmpFDerror[7])
            {
                errormessage += errMessage_[7] + "\n";
            }
            if (tmpFDerror[8])
            {
                errormessage += errMessage_[8] + "\n";
            }
            // An empty message means no flag in 3..8 was set.
            if (errormessage.Length > 0)
            {
                throw new AlgorithmException(errormessage);
            }
            // check for NaNs in FMMCoeff
            foreach (double d in FMMCoeff)
            {
                // A NaN coefficient reports errMessage_[6] even though no flag was raised for it.
                if (double.IsNaN(d))
                {
                    throw new AlgorithmException(errMessage_[6]);
                }
            }
        }

        /// <summary>
        /// Divides each input value by the corresponding correction value
        /// </summary>
        /// <param name="toCorrect"></param>
        /// <param name="correction4fconjr"></param>
        /// <returns></returns>
        private static double[] CorrectParameter(double[] toCorrect, double[] correction4fconjr)
        {
            for (int i = 0; i < toCorrect.Length; i++)
            {
                toCorrect[i] /= correction4fconjr[i];
            }

            return toCorrect;
        }

        /// <summary>
        /// Tests that none of the input mics are faulty based on dead mic detection.
        /// </summary>
        /// <param name="fconjf_l"></param>
        /// <param name="rconjr_l"></param>
        /// <param name="re_fconjr"></param>
        /// <param name="errorlist"></param>
        /// <returns></returns>
        private static Boolean TestOnDeadMics(double[] fconjf_l, double[] rconjr_l, double[] re_fconjr, Boolean[] errorlist)
        {
            // Check if the mic is working
            int len = rconjr_l.GetLength(0);
            // The length of rconjr_l is used for both arrays; PerformFilterDesign has already
            // checked that fconjf_l has the same length.
            double fr_tot_dc_mic = 0;
            double re_tot_dc_mic = 0;
            double[] tmprconjr = new double[len];
            double[] tmpfconjf = new double[len];

            // The ten bins at each end stay zero, yet the mean below divides by the full length,
            // and each power is scaled by 16384 first. With 64 bins, 44 bins are summed and the
            // sum is divided by 64.
            for (int i = 10; i < len - 10; i++)
            {
                tmpfconjf[i] = 16384 * fconjf_l[i];
                tmprconjr[i] = 16384 * rconjr_l[i];
            }

            for (int i = 0; i < len; i++)
            {
                fr_tot_dc_mic += Math.Abs(tmpfconjf[i]);
                re_tot_dc_mic += Math.Abs(tmprconjr[i]);
            }

            fr_tot_dc_mic = fr_tot_dc_mic / len;
            re_tot_dc_mic = re_tot_dc_mic / len;

            // A mean scaled level under 0.5 marks the microphone dead. Example: 64 bins each at
            // 1e-5 give 44·0.16384/64 ≈ 0.113, below the limit. The result reaches the caller only
            // through errorlist, because the return value is always true.
            if (fr_tot_dc_mic < 0.5)
            {
                errorlist[4] = true; //ERROR FR LVL 4
            }
            if (re_tot_dc_mic < 0.5)
            {
                errorlist[3] = true; //ERROR RE LVL 5
            }

            return true;
        }

        /// <summary>
        /// Helper function for PerformFilterDesign - matlab code
        /// </summary>
        /// <param name="UI_FDv"></param>
        /// <param name="UI_FDmag"></param>
        /// <param name="UI_FDrep"></param>
        /// <param name="UI_FDimp"></param>
        /// <param name="UI_FDh"></param>
        /// <param name="UI_FDw"></param>
        /// <returns></returns>
        public static double[] LMSFilterDesign(double[] UI_FDv, double[] UI_FDmag, double[] UI_FDrep, double[] UI_FDimp, double[,] UI_FDh, double[] UI_FDw)
        {
            // ndelay is the exponent of an extra delay in the target; with 0, the factor
            // e^{-j·w·0} is 1.
            int ndelay = 0;
            // Eight numerator taps b0..b7 plus one denominator coefficient a1, returned in coeffba
            // as [b0..b7, a1].
            int filterOrder = 8;
            double[] coeffba = new double[filterOrder + 1];

            int i;

            // The 127-point arrays form a two-sided grid. Index 63 + i holds bin i (0..63), and
            // index 63 − k holds the mirror of bin k (1..63) at −w with the conjugate response, so
            // the fitted coefficients come out real.
            Complex[] tmpFD_h2 = new Complex[127];
            Complex[] tmpFD_tmpexp = new Complex[127];
            Complex[] tmpFD_tmpexp0 = new Complex[127];
            Complex[] tmp1 = new Complex[127];
            Complex[,] tmpFD_A2 = new Complex[127, filterOrder];
            Complex[,] tmpFD_tmp = new Complex[127, filterOrder + 1];

            // Real and imaginary parts of each complex equation are stacked, rows 0..126 real and
            // rows 127..253 imaginary, giving the 254-row real systems passed to svd_local.
            double[] tmpFD_b2 = new double[2 * 127];
            double[,] tmpFD_tmp2 = new double[2 * 127, filterOrder + 1];
            double[,] tmpFD_A = new double[2 * 127, filterOrder];

            // b is the largest allowed pole radius; a fitted |a1| above b + epsilon, i.e. 0.971,
            // is clamped to ±0.97.
            double b = 0.9700;
            double epsilon = 0.001;
            // miu blends each new weight with the previous pass's weight, half and half.
            double miu = 0.5;

            double[] tmpFD_magf = new double[127];
            double[] tmpFD_w2 = new double[64];
            double[] tmpFD_w1 = new double[127];
            double[] tmpFD_v = new double[127];
            double[] tmpFD_Z = new double[127];
            double[] tmpFD_Z_inv1 = new double[127];
            double[] tmpFD_f1 = new double[127];
            double[] tmpFD_f0 = new double[127];
            double[] tmpFD_freqmag = new double[127];
            double[] tmpFD_magsq = new double[127];
            double tmp_pole = 0;
            double[] coefs = new double[filterOrder];
            double[] tmpFD_filt_coef_den = new double[2];
            //Call ApplyDelay before filter design//
            ApplyDelay(UI_FDrep, UI_FDimp, UI_FDw, 3);

            // The delay was applied in place, so the caller's cross-spectrum arrays now hold the
            // delayed values. This loop builds the target h = (front·conj(rear))/|rear|² per bin
            // in UI_FDh, the shared table that TestFilterDesign reads later.
            for (i = 0; i < 64; ++i)
            {
                tmpFD_w2[i] = UI_FDw[i];
                // A zero rear power is replaced by 1 in the caller's array, so that bin's target
                // is the raw cross-spectrum rather than a division by zero.
                if (FractionDataComparasionHelper.AlmostEqual(UI_FDmag[i], 0))
                {
                    UI_FDmag[i] = 1.0000;
                }
                UI_FDh[i, 0] = UI_FDrep[i] / UI_FDmag[i];
                UI_FDh[i, 1] = UI_FDimp[i] / UI_FDmag[i];
                tmpFD_h2[i + 63] = cnum(UI_FDh[i, 0], UI_FDh[i, 1]);
                tmpFD_w1[i + 63] = UI_FDw[i];
                tmpFD_f0[i + 63] = UI_FDv[i];
                tmpFD_f1[i + 63] = UI_FDv[i];
            }
            for (i = 0; i < 63; ++i)
            {
                // Negative-frequency half: conj(h) at −w mirrors bins 63 down to 1, with the same
                // weights.
                tmpFD_h2[i] = cconj(cnum(UI_FDh[63 - i, 0], UI_FDh[63 - i, 1]));  //63-i = 63-1-j
                tmpFD_w1[i] = -1 * UI_FDw[63 - i];
                tmpFD_f0[i] = UI_FDv[63 - i];
                tmpFD_f1[i] = UI_FDv[63 - i];
            }

            // The starting denominator guess is 1 − 0.97·e^{-jw}. Its squared magnitude on the 64
            // bins, mirrored onto the 127-point grid, divides the weights in the first pass.
            tmpFD_freqmag = (double[])Matlab.abs(new ComplexVector((Complex[])Matlab.freqz((Vector)new double[] { 1, -0.97 }, 1, (Vector)tmpFD_w2)));
            for (i = 0; i < 64; i++)
            {
                tmpFD_magsq[i] = System.Math.Pow(tmpFD_freqmag[i], 2);
            }
            for (i = 0; i < 64; i++)
            {
                tmpFD_Z[i + 63] = tmpFD_magsq[i];
            }
            for (i = 0; i < 63; i++)
            {
                tmpFD_Z[i] = tmpFD_magsq[63 - i]; //i=63-k     k=63-i
            }
            /// <summary>
            /// originally for i = 1:100
            /// </summary>            
            Complex[] tmpFD_A_k = new Complex[127];
            // Runs 100 fixed reweighting passes with no convergence test. Each pass fits the
            // numerator and a1 as one linear problem, then uses the new denominator magnitude to
            // reweight the next pass.
            for (int k = 0; k < 100; k++)
            {
                for (i = 0; i < 127; i++)
                {
                    // Why divide by |A|²: since B/A − h = (B − h·A)/A, scaling the linear
                    // equations by magf = sqrt(f1/|A|²) makes each squared residual equal f1·|B/A
                    // − h|², the weighted error of the actual filter.
                    tmpFD_Z_inv1[i] = tmpFD_f1[i] / tmpFD_Z[i];
                    // On the first pass there is no previous weight, so f0 is set to the new one
                    // and the blend below equals it; the UI_FDv copy placed in f0 earlier is
                    // overwritten.
                    if (k > 0)
                    {
                        tmpFD_f0[i] = tmpFD_v[i];
                    }
                    else
                    {
                        tmpFD_f0[i] = tmpFD_Z_inv1[i];
                    }
                    // v = 0.5·previous + 0.5·new weight, which damps swings of the weights between
                    // passes. magf is its square root because the equations are scaled by magf and
                    // least squares squares it.
                    tmpFD_v[i] = miu * tmpFD_f0[i] + (1 - miu) * (tmpFD_Z_inv1[i]);
                    tmpFD_magf[i] = System.Math.Sqrt(tmpFD_v[i]);

                    for (int j = 0; j < filterOrder; j++)
                    {
                        // Column j is magf·e^{-j·j·w}, the weighted contribution of numerator tap
                        // b_j.
                        tmpFD_A2[i, j] = cexp(cnum(0, -1 * j * tmpFD_w1[i]));
                        tmpFD_tmp[i, j] = cmul(cnum(tmpFD_magf[i], 0), tmpFD_A2[i, j]);

                        tmpFD_tmp2[i, j] = tmpFD_tmp[i, j].Real;
                        tmpFD_tmp2[i + 127, j] = tmpFD_tmp[i, j].Imag;

                    }
                    tmpFD_A_k[i] = cexp(cnum(0, -1 * tmpFD_w1[i]));
                    // Column 8 is −magf·h·e^{-jw} for a1, and the right side below is magf·h. The
                    // system therefore says B(w) − a1·h·e^{-jw} ≈ h, i.e. B ≈ h·(1 + a1·e^{-jw}).
                    tmpFD_tmp[i, filterOrder] = cmul(cnum(-1 * tmpFD_magf[i], 0), cmul(tmpFD_h2[i], tmpFD_A_k[i]));
                    tmpFD_tmp2[i, filterOrder] = tmpFD_tmp[i, filterOrder].Real;
                    tmpFD_tmp2[i + 127, filterOrder] = tmpFD_tmp[i, filterOrder].Imag;

                    // With ndelay 0 this factor is 1 for every bin, so the right side is just
                    // magf·h.
                    tmpFD_tmpexp[i] = cexp(cnum(0, -1 * tmpFD_w1[i] * ndelay));
                    tmpFD_tmpexp0[i] = cmul(cnum(tmpFD_magf[i], 0), cmul(tmpFD_h2[i], tmpFD_tmpexp[i]));
                    tmpFD_b2[i] = tmpFD_tmpexp0[i].Real;
                    tmpFD_b2[i + 127] = tmpFD_tmpexp0[i].Imag;
                }

                // Least-squares solve over 254 rows and 9 unknowns. The solver overwrites the
                // matrix, which is why the matrix is rebuilt in every pass, and a false return
                // from non-convergence leaves coeffba as it was.
                svd_local(tmpFD_tmp2, tmpFD_b2, 254, filterOrder + 1, coeffba);

                for (int j = 0; j < filterOrder; j++)
                {
                    coefs[j] = coeffba[j];
                }
                // The unclamped a1 becomes the denominator [1, a1] that reweights the next pass.
                tmpFD_filt_coef_den[0] = 1;
                tmpFD_filt_coef_den[1] = coeffba[filterOrder];

                // abc(1, a1, 0) solves z² + a1·z = 0, whose roots are 0 and −a1, so it returns
                // |a1|. Example: a1 = −0.99 gives 0.99 > 0.971; a1 < 0 picks tmp_pole = 2, and the
                // pole is fixed at −0.97.
                if (abc(1, coeffba[filterOrder], 0) > (b + epsilon))
                {
                    if (tmpFD_filt_coef_den[1] >= 0)
                    {
                        tmp_pole = 1;
                        for (i = 0; i < 127; i++)
                        {
                            tmpFD_tmpexp[i] = cadd(cexp(cnum(0, 0)), cmul(cnum(b, 0), cexp(cnum(0, -1 * tmpFD_w1[i]))));
                        }
                    }
                    else
                    {
                        tmp_pole = 2;
                        for (i = 0; i < 127; i++)
                        {
                            tmpFD_tmpexp[i] = cadd(cexp(cnum(0, 0)), cmul(cnum(-1 * b, 0), cexp(cnum(0, -1 * tmpFD_w1[i]))));
                        }
                    }
                    // With a1 fixed, only the eight numerator columns remain, and the known a1
                    // term moves to the right side as magf·h·(1 ± 0.97·e^{-jw}).
                    for (i = 0; i < 127; i++)
                    {
                        for (int j = 0; j < filterOrder; j++)
                        {
                            tmpFD_A[i, j] = tmpFD_tmp[i, j].Real;
                            tmpFD_A[i + 127, j] = tmpFD_tmp[i, j].Imag;
                        }
                        tmp1[i] = cmul(cnum(tmpFD_magf[i], 0), cmul(tmpFD_h2[i], tmpFD_tmpexp[i]));
                        tmpFD_b2[i] = tmp1[i].Real;
                        tmpFD_b2[i + 127] = tmp1[i].Imag;
                    }

                    // Numerator-only solve; with n = 8, column 8 takes no part in the system.
                    svd_local(tmpFD_A, tmpFD_b2, 254, filterOrder, coeffba);

                    for (int j = 0; j < filterOrder; j++)
                    {
                        coefs[j] = coeffba[j];
                    }
                    // tmp_pole served as a branch marker, 1 or 2, and only here takes the
                    // coefficient value ±b.
                    if (tmp_pole == 1)
                    {
                        tmp_pole = b;
                    }
                    else
                    {
                        tmp_pole = -b;
                    }
                    tmpFD_filt_coef_den[0] = 1;
                    tmpFD_filt_coef_den[1] = tmp_pole;
                }
                // The accepted denominator [1, a1] gives the |A|² that weights the next pass.
                tmpFD_freqmag = (double[])Matlab.abs(new ComplexVector((Complex[])Matlab.freqz((Vector)tmpFD_filt_coef_den, 1, (Vector)tmpFD_w2)));
                for (i = 0; i < 64; i++)
                {
                    tmpFD_magsq[i] = System.Math.Pow(tmpFD_freqmag[i], 2);
                }
                for (i = 0; i < 64; i++)
                {
                    tmpFD_Z[i + 63] = tmpFD_magsq[i];
                }
                for (i = 0; i < 63; i++)
                {
                    tmpFD_Z[i] = tmpFD_magsq[63 - i];
                }
            }


            // Final pass: the weights are recomputed from the last denominator without the miu
            // blend.
            for (i = 0; i < 127; i++)
            {
                tmpFD_Z_inv1[i] = tmpFD_f1[i] / tmpFD_Z[i];
                tmpFD_magf[i] = System.Math.Sqrt(tmpFD_Z_inv1[i]);
            }
            for (i = 0; i < 127; i++)
            {
                // The denominator stays fixed as in the clamped case; only the numerator is
                // solved, with the a1 term on the right side.
                tmpFD_tmpexp[i] = cadd(cexp(cnum(0, 0)), cmul(cnum(tmpFD_filt_coef_den[1], 0), cexp(cnum(0, -1 * tmpFD_w1[i]))));
                for (int j = 0; j < filterOrder; j++)
                {
                    tmpFD_A[i, j] = tmpFD_tmp[i, j].Real;
                    tmpFD_A[i + 127, j] = tmpFD_tmp[i, j].Imag;
                }
                tmp1[i] = cmul(cnum(tmpFD_magf[i], 0), cmul(tmpFD_h2[i], tmpFD_tmpexp[i]));
                tmpFD_b2[i] = tmp1[i].Real;
                tmpFD_b2[i + 127] = tmp1[i].Imag;
            }

            // The solve writes entries 0..7 only; entry 8 keeps whatever the last solve left until
            // the next assignment.
            svd_local(tmpFD_A, tmpFD_b2, 254, filterOrder, coeffba);
            for (int j = 0; j < filterOrder; j++)
            {
                coefs[j] = coeffba[j];
            }

            // Stores a1 after the numerator solve.
            coeffba[filterOrder] = tmpFD_filt_coef_den[1];

            return coeffba;

        }
        /// <summary>
        /// Pretty much from C-code, applies the delay to Rep and Imp based on the delaySamples.
        /// </summary>
        /// <param name="UI_FDrep"></param>
        /// <param name="UI_FDimp"></param>
        /// <param name="UI_FDw"></param>
        /// <param name="delaySamples"></param>
        private static void ApplyDelay(double[] UI_FDrep, double[] UI_FDimp, double[] UI_FDw, int delaySamples)
        {
            // For delaySamples 3 this is b = [0, 0, 0, 1], the numerator of a pure three-sample
            // delay, whose response has unit magnitude and a phase falling linearly with
            // frequency.
            double[] b = new double[delaySamples + 1];
            int length = UI_FDrep.Length; //assumed w is length 64 
            for (int i = 0; i < delaySamples; ++i)
            {
                b[i] = 0;
            }
            b[delaySamples] = 1;
            var tmpDelay = Matlab.freqz((Vector)b, 1, length);

            for (int i = 0; i < length; ++i)
            {
                Complex refImp = new Complex(UI_FDrep[i], UI_FDimp[i]);
                // Multiplying keeps each bin's magnitude and adds the delay's phase; the results
                // go back into the caller's arrays.
                refImp = refImp * tmpDelay[i];
                UI_FDrep[i] = refImp.Real;
                UI_FDimp[i] = refImp.Imag;
            }
        }

        /** 
		@method : Test_FilterDesign
		
		@param		: double[] coefsba - the numerator coefficients followed by the denominator coefficient
						  double[] UI_FDs - the max allowed deviation (dB) from the desired free field response 
						  UI_FDh - the desired frequency response (complex)[64][2]
						  UI_FDw - the frequency vector in angular representation
						  UI_FDerror - the error flags
		
		@return the magnitude deviation in dB 		
		
		Output: UI_FDerror[5] : ERROR — Optimal filter is unstable
				 UI_FDerror[6] : ERROR — Denominator coefficient is outside bounds
				 UI_FDerror[7] : ERROR — Optimal filter is not according tolerance specification[dB]
				 UI_FDerror[8] : ERROR — Numerator coefficients had to be scaled
		
		Test_FilterDesign() 
		-Perform test on the Optimal filter for stability.			
		-Filter coefficients are checked if they are outside bounds < -2.0, 2.0 >
		-Filter is within tolerance specification.
		
		
		*/
        public static double[] TestFilterDesign(double[] coefsba, double[] UI_FDs, double[,] UI_FDh, double[] UI_FDw, Boolean[] UI_FDerror)
        {
            double fil_a2;
            // Index 8 is a1, and entries 0..7 are the numerator.
            int filterOrder = 9 - 1;

            // Gives |a1|, as in LMSFilterDesign; a value above 0.97 raises the instability flag 5.
            fil_a2 = abc(1, coefsba[filterOrder], 0);
            if (fil_a2 > 0.97)
            {
                UI_FDerror[5] = true; //OOBOUND
            }
            // |a1| ≥ 1 puts the pole on or outside the unit circle and raises flag 6.
            if (Math.Abs(coefsba[filterOrder]) >= 1.0)
            {
                UI_FDerror[6] = true;
            }

            // tmp tracks the largest numerator magnitude over taps 0..7.
            var tmp = Math.Abs(coefsba[0]);
            bool outOfBounds = false;
            if (Math.Abs(coefsba[0]) >= 2.0)
            {
                outOfBounds = true;
            }
            for (int j = 1; j < filterOrder; j++)//count from 1 to 7
            {
                if (Math.Abs(coefsba[j]) >= 2.0)
                {
                    outOfBounds = true;
                }
                if (Math.Abs(coefsba[j]) > tmp)
                {
                    tmp = Math.Abs(coefsba[j]);
                }
            }

            // Every tap is scaled by the same factor, so the largest lands at 1.99 and the
            // response shape is kept. Example: a largest |b| of 2.5 gives a factor of 0.796, so
            // that tap becomes ±1.99 and b = 1.0 becomes 0.796. The change is made in the caller's
            // coefsba.
            if (outOfBounds)
            {
                for (int j = 0; j < filterOrder; j++)//count from 0 to 7
                {
                    coefsba[j] = 1.99 / tmp * coefsba[j];
                }
                UI_FDerror[8] = true; //DATA UPDATED
            }


            double[] tmpFD_magf = new double[64];
            double[] tmpFD_magdif_dB = new double[64];
            double[] tmpFDfir = new double[filterOrder];

            for (int i = 0; i < filterOrder; ++i)
            {
                tmpFDfir[i] = coefsba[i];
            }

            double[] iir = new double[2];

            iir[0] = 1;
            iir[1] = coefsba[filterOrder];
            // Magnitude of the designed filter B(z)/(1 + a1·z^{-1}) on the 64-bin grid; after
            // scaling, it uses the scaled numerator.
            tmpFD_magf = (double[])Matlab.abs(new ComplexVector((Complex[])Matlab.freqz((Vector)tmpFDfir, (Vector)iir, (Vector)UI_FDw)));

            for (int i = 0; i < 64; ++i)
            {
                // A zero tolerance excludes the bin: its deviation is reported as 0 and never
                // exceeds the limit.
                if (FractionDataComparasionHelper.AlmostEqual(UI_FDs[i], 0))
                {
                    tmpFD_magdif_dB[i] = 0;
                }
                else
                {
                    // Absolute dB gap between the target |h| and the filter magnitude. Example:
                    // |h| = 1 and a filter magnitude of 0.9 give |20·log10(1.111)| ≈ 0.92 dB,
                    // which fails the 0.5 dB limit of bin 3 but passes the 1 dB limit of bin 13.
                    tmpFD_magdif_dB[i] = Math.Abs(20 * Math.Log10(cabs(new Complex(UI_FDh[i, 0], UI_FDh[i, 1])) / tmpFD_magf[i]));
                }

                // Any single bin over its limit raises flag 7; the whole deviation vector is still
                // computed and returned for logging.
                if (tmpFD_magdif_dB[i] > UI_FDs[i])
                {
                    UI_FDerror[7] = true;
                }
            }
            return tmpFD_magdif_dB;
        }

        /** 
		@method : convert the filter design coefficients that are
					ready to copy to FDcoef_fg
					The inverted 'a' coefficient goes first, followed by the 8 'b' coefficients
		
		@param: double[] coefsba - filter coefficients
		
		@return : short[] - the DSP file coeffs
						 
		
		*/
        public static short[] CoefsConversion(double[] coefsba)
        {
            // Output layout: index 0 holds the negated a1, and indices 1..8 hold b0..b7.
            short[] dspcoefsba = new short[9];
            int filterorder = 8;

            /* Iterate over the 8 b-coefs */
            for (int i = 1; i <= filterorder; i++)
            {
                // Maps (−2, 2) onto the short range as value/2·32767, converted through float and
                // then truncated toward zero by the cast. Example: b = 1.0 gives 16383.5, stored
                // as 16383; b = 1.99 gives 32602.665, stored as 32602.
                dspcoefsba[i] = (short)(float)(coefsba[i - 1] / 2 * short.MaxValue);
            }

            /* Invert the 'a' coef sign in the DSP file and clamp it at -32767, -1 => FMM will uncontrollably 'oscillate' and cause an overflow */
            float a_temp = (float)(coefsba[filterorder] * (-1) * short.MaxValue);
            // Only the negative side is clamped. Example: a1 = 0.5 gives −16383.5, stored as
            // −16383; a1 = −0.97 gives about 31783.99, stored as 31783.
            if (a_temp < -short.MaxValue)
            {
                a_temp = -short.MaxValue;
            }
            dspcoefsba[0] = (short)a_temp;
            return dspcoefsba;

        }

        /** 
		  @method: convert the mic parameter DCoffset
		  
		  @param: UI_DCoffsetfront: Front DC off set value
				  UI_DCoffsetrear: Rear DC off set value
		  
		  @return : double[]
					
		  
		  */
        public static double[] DCoffsetConversion(int UI_DCoffsetfront, int UI_DCoffsetrear)
        {
            // Copies the two integer offsets into a double array, front at index 0 and rear at
            // index 1.
            double[] dcoffset = new double[2];

            dcoffset[0] = UI_DCoffsetfront;

            dcoffset[1] = UI_DCoffsetrear;

            return dcoffset;
        }


        /** 
		@method: abc
		3 float values, returns the largest 2nd order root

		@param: double a 
				double b - a value 
				double c - a value 
		
		@return : double - the largest 2nd order root
		
		*/
        static private double abc(double a, double b, double c)
        {
            // Discriminant of a·x² + b·x + c; a must be non-zero because it divides below.
            double tmp = b * b - 4 * a * c;
            double result1, result2;
            // With a negative discriminant the two roots are conjugates of equal magnitude, so
            // either result is the answer.
            if (tmp < 0) /*** complex solutions ***/
            {
                result1 = cabs(new Complex(-0.5 * b / a, 0) + new Complex(0, 0.5 / a * Math.Sqrt(-1 * tmp)));
                result2 = cabs(new Complex(-0.5 * b / a, 0) + new Complex(0, -0.5 / a * Math.Sqrt(-1 * tmp)));

            }
            else /*** no complex values ***/
            {
                // Magnitudes of the two real roots; with a = 1, b = 0.5 and c = 0 these are 0 and
                // 0.5, and 0.5 is returned.
                result1 = Math.Abs(-0.5 * b / a + 0.5 / a * Math.Sqrt(tmp));
                result2 = Math.Abs(-0.5 * b / a - 0.5 / a * Math.Sqrt(tmp));
            }

            // On a tie the second result is returned, which has the same value.
            if (result1 > result2)
            {
                return result1;
            }
            else
            {
                return result2;
            }
        }

        /// <summary>
        /// Helper function for computing SVD. Not-so-clean port from C-code using some clean C#-porting.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="m"></param>
        /// <param name="n"></param>
        /// <param name="ba"></param>
        /// <returns></returns>
        static private bool svd_local(double[,] a, double[] b, int m, int n, double[] ba)
        {

            /* ccsvd header */

            double[] w, e;
            double[,] v, vw, aa;

            // w receives the singular values, v the right singular vectors and e the superdiagonal
            // of the bidiagonal form, while a (m×n) is overwritten with the left singular vectors.
            // The decomposition loops count from 1, so every access subtracts 1.
            w = new Double[n];
            v = new Double[n, n];
            e = new Double[n];
            vw = new Double[n, n];
            aa = new Double[n, m + 1];

            /* original svdcmp header */
            int flag, i, its, j, jj, k, l;
            int nm = 0;
            double c, f, h, x, y, z;
            double anorm = 0.0;
            double g = 0.0;
            double p, q, r, s;
            double scale = 0.0;
            double tmp;
            const int MAXITS = 30;

            // Any runtime exception inside, such as an index out of range from mismatched m and n,
            // is rethrown as an AlgorithmException with a fixed message and without the original
            // exception.
            try
            {

                // Householder bidiagonalization: for each column i, one reflection zeroes column i
                // below the diagonal and another zeroes row i right of the superdiagonal. Scaling
                // by the absolute sum before taking the norm avoids overflow and underflow.
                for (i = 1; i <= n; i++)          /* i <= n */
                {
                    l = i + 1;
                    // On the first pass scale and g are both 0, so e[0] is always 0; the split
                    // search below relies on this to stop at l = 1.
                    e[i - 1] = scale * g;
                    double c_t = 0;
                    {
                        s = c_t;
                        g = c_t;
                        scale = c_t;
                    }
                    if (i <= m)
                    {
                        for (k = i; k <= m; k++)   /* k <= m */
                        {
                            scale = scale + Math.Abs(a[k - 1, i - 1]);
                        }

                        if (FractionDataComparasionHelper.AlmostEqual(scale, 0) == false)
                        {
                            for (k = i; k <= m; k++)    /* k <= m */
                            {
                                a[k - 1, i - 1] = a[k - 1, i - 1] / scale;
                                s = s + a[k - 1, i - 1] * a[k - 1, i - 1];
                            }
                            f = a[i - 1, i - 1];
                            g = Math.Sqrt(s);
                            // g takes the sign opposite to f, so f − g adds magnitudes instead of
                            // cancelling.
                            if (f >= 0) g = -g;
                            h = f * g - s;
                            a[i - 1, i - 1] = f - g;
                            if (i != n)
                            {
                                for (j = l; j <= n; j++)      /* j <= n */
                                {
                                    s = 0;
                                    for (k = i; k <= m; k++)  /* k <= m */
                                    {
                                        s = s + a[k - 1, i - 1] * a[k - 1, j - 1];
                                    }
                                    f = s / h;
                                    for (k = i; k <= m; k++)    /* k <= m */
                                    {
                                        a[k - 1, j - 1] = a[k - 1, j - 1] + f * a[k - 1, i - 1];
                                    }
                                }
                            }
                            for (k = i; k <= m; k++)      /* k <= m */
                            {
                                a[k - 1, i - 1] = a[k - 1, i - 1] * scale;
                            }
                        }
                    }
                    // The diagonal entry left by the column reflection becomes w[i].
                    w[i - 1] = scale * g;
                    double c_t1 = 0;
                    {
                        s = c_t1;
                        g = c_t1;
                        scale = c_t1;
                    }
                    // The row reflection is skipped for the last column, which has no entry to the
                    // right of the superdiagonal.
                    if (i <= m && i != n)
                    {
                        for (k = l; k <= n; k++)      /* k <= n */
                        {
                            scale = scale + Math.Abs(a[i - 1, k - 1]);
                        }
                        if (FractionDataComparasionHelper.AlmostEqual(scale, 0) == false)
                        {
                            for (k = l; k <= n; k++)    /* k <= n */
                            {
                                a[i - 1, k - 1] = a[i - 1, k - 1] / scale;
                                s = s + a[i - 1, k - 1] * a[i - 1, k - 1];
                            }
                            f = a[i - 1, l - 1];
                            g = Math.Sqrt(s);
                            if (f >= 0) g = -g;
                            h = f * g - s;
                            a[i - 1, l - 1] = f - g;
                            for (k = l; k <= n; k++)      /* k <= n */
                            {
                                e[k - 1] = a[i - 1, k - 1] / h;
                            }
                            if (i != m)
                            {
                                for (j = l; j <= m; j++)  /* j <= m */
                                {
                                    s = 0;
                                    for (k = l; k <= n; k++)      /* k <= n */
                                    {
                                        s = s + a[j - 1, k - 1] * a[i - 1, k - 1];
                                    }
                                    for (k = l; k <= n; k++)      /* k <= n */
                                    {
                                        a[j - 1, k - 1] = a[j - 1, k - 1] + s * e[k - 1];
                                    }
                                }
                            }
                            for (k = l; k <= n; k++)      /* k <= n */
                            {
                                a[i - 1, k - 1] = a[i - 1, k - 1] * scale;
                            }
                        }
                    }
                    // anorm is the largest |w| + |e| over all columns; later tests treat a value
                    // as zero when adding it to anorm does not change anorm.
                    r = Math.Abs(w[i - 1]) + Math.Abs(e[i - 1]);
                    if (r > anorm)
                    {
                        anorm = r;
                    }
                }



                // Accumulates the right-hand transformations into v, from the last column back to
                // the first.
                g = 0;
                for (i = n; i >= 1; i += -1)    /* i >= 1  i <= n*/
                {
                    l = i + 1;
                    if (i < n)
                    {
                        if (FractionDataComparasionHelper.AlmostEqual(g, 0) == false)
                        {
                            for (j = l; j <= n; j++)  /* j <= n */
                            {
                                // Dividing twice, by the stored row element and by g, avoids
                                // underflow, as in the bidiagonalization.
                                v[j - 1, i - 1] = a[i - 1, j - 1] / a[i - 1, l - 1] / g;
                            }

                            for (j = l; j <= n; j++)  /* j <= n */
                            {
                                s = 0;
                                for (k = l; k <= n; k++)      /* k <= n */
                                {
                                    s = s + a[i - 1, k - 1] * v[k - 1, j - 1];
                                }
                                for (k = l; k <= n; k++)      /* k <= n */
                                {
                                    v[k - 1, j - 1] = v[k - 1, j - 1] + s * v[k - 1, i - 1];
                                }
                            }
                        }

                        for (j = l; j <= n; j++)  /* j <= n */
                        {
                            v[i - 1, j - 1] = 0;
                            v[j - 1, i - 1] = 0;
                        }
                    }
                    v[i - 1, i - 1] = 1;
                    g = e[i - 1];
                }


                // Accumulates the left-hand transformations in place in a, turning it into the m×n
                // matrix of left singular vectors.
                for (i = n; i >= 1; i += -1)    /* i >= 1  i <= n */
                {
                    l = i + 1;
                    g = w[i - 1];
                    if (i < n)
                    {
                        for (j = l; j <= n; j++)  /* j <= n */
                        {
                            a[i - 1, j - 1] = 0;
                        }
                    }

                    // A zero singular value leaves its column of a zero apart from the diagonal 1
                    // added below.
                    if (FractionDataComparasionHelper.AlmostEqual(g, 0))
                    {
                        for (j = i; j <= m; j++)      /* j <= m */
                        {
                            a[j - 1, i - 1] = 0;
                        }
                    }
                    else
                    {
                        g = 1 / g;
                        if (i != n)
                        {
                            for (j = l; j <= n; j++)  /* j <= n */
                            {
                                s = 0;
                                for (k = l; k <= m; k++)  /* k <= m */
                                {
                                    s = s + a[k - 1, i - 1] * a[k - 1, j - 1];
                                }
                                f = s / a[i - 1, i - 1] * g;
                                for (k = i; k <= m; k++)      /* k <= m */
                                {
                                    a[k - 1, j - 1] = a[k - 1, j - 1] + f * a[k - 1, i - 1];
                                }
                            }
                        }
                        for (j = i; j <= m; j++)      /* j <= m */
                        {
                            a[j - 1, i - 1] = a[j - 1, i - 1] * g;
                        }
                    }
                    // Adds the identity part of the accumulated reflection on the diagonal.
                    a[i - 1, i - 1] = a[i - 1, i - 1] + 1;
                }


                // Diagonalizes the bidiagonal form by implicit-shift QR sweeps, one singular value
                // at a time starting from the last, with at most MAXITS = 30 sweeps each.
                for (k = n; k >= 1; k += -1)  /* 1 <= k <= n */
                {
                    for (its = 1; its <= MAXITS; its++)   /* 1 <= its <= MAXITS */
                    {
                        flag = 1;

                        // Searches down from k for a split. A negligible e[l] means block l..k is
                        // already separated; a negligible w[nm] means e[l] must first be cancelled
                        // by rotations.
                        for (l = k; l >= 1; l += -1)        /* 1 <= l <= k */
                        {
                            nm = l - 1;
                            // At l = 1, e[0] is zero, so anorm and |e[0]| + anorm are equal and
                            // the search always ends there at the latest.
                            if (FractionDataComparasionHelper.AlmostEqual(anorm, Math.Abs(e[l - 1]) + anorm))
                            {
                                flag = 0;
                                break;
                            }
                            if (FractionDataComparasionHelper.AlmostEqual(anorm, Math.Abs(w[nm - 1]) + anorm))
                            {
                                break;
                            }
                        }

                        // If flag is still 1, the search stopped on a negligible w[nm], and these
                        // rotations cancel e from l up to k before the QR step.
                        if ((flag) > 0)
                        {
                            c = 0;
                            s = 1;
                            for (i = l; i <= k; i++)
                            {
                                f = s * e[i - 1];
                                if (FractionDataComparasionHelper.AlmostEqual(anorm, Math.Abs(f) + anorm) == false)
                                {
                                    g = w[i - 1];
                                    p = Math.Abs(f);
                                    q = Math.Abs(g);
                                    // Computes sqrt(p² + q²) by dividing by the larger operand so
                                    // the squares cannot overflow; if both are zero the result is
                                    // 0.
                                    h = p > q ? p * Math.Sqrt(1 + q / p * (q / p)) : (q != 0 ? q * Math.Sqrt(1 + p / q * (p / q)) : 0);
                                    w[i - 1] = h;
                                    h = 1 / h;
                                    c = g * h;
                                    s = -f * h;
                                    for (j = 1; j <= m; j++)
                                    {
                                        y = a[j - 1, nm - 1];
                                        z = a[j - 1, i - 1];
                                        a[j - 1, nm - 1] = y * c + z * s;
                                        a[j - 1, i - 1] = z * c - y * s;
                                    }
                                }
                            }
                        }
                        z = w[k - 1];

                        // When l == k the singular value has converged. A negative one is made
                        // positive and the matching column of v negated, so every converged
                        // singular value is non-negative.
                        if (l == k)
                        {
                            if (!(z < 0))
                            {
                                break;
                            }
                            else
                            {
                                w[k - 1] = -z;
                                for (j = 1; j <= n; j++)
                                {
                                    v[j - 1, k - 1] = -v[j - 1, k - 1];
                                }

                                break;
                            }
                        }

                        // With no convergence after 30 sweeps the method returns false at once,
                        // and ba is not written.
                        if (its == MAXITS)
                        {
                            return false;
                        }

                        // The shift comes from the bottom 2×2 block: x = w[l−1] starts the block,
                        // y and z are its last two diagonal entries, and g and h are the last two
                        // superdiagonal entries.
                        x = w[l - 1];
                        nm = k - 1;
                        y = w[nm - 1];
                        g = e[nm - 1];
                        h = e[k - 1];
                        f = ((y - z) * (y + z) + (g - h) * (g + h)) / (2 * h * y);

                        p = Math.Abs(f);
                        q = Math.Abs(1.0);
                        // Here q is 1, so g = sqrt(f² + 1), and r takes the sign of f.
                        g = p > q ? p * Math.Sqrt(1 + q / p * (q / p)) : (q != 0 ? q * Math.Sqrt(1 + p / q * (p / q)) : 0);
                        r = f >= 0 ? g : -g;
                        f = ((x - z) * (x + z) + h * (y / (f + r) - h)) / x;
                        c = 1;
                        s = 1;


                        // Chases the bulge down the block with Givens rotations, applying each
                        // right rotation to v and each left rotation to a.
                        for (j = l; j <= nm; j++)
                        {
                            i = j + 1;
                            g = e[i - 1];
                            y = w[i - 1];
                            h = s * g;
                            g = c * g;

                            p = Math.Abs(f);
                            q = Math.Abs(h);
                            z = p > q ? p * Math.Sqrt(1 + q / p * (q / p)) : (q != 0 ? q * Math.Sqrt(1 + p / q * (p / q)) : 0);
                            e[j - 1] = z;

                            c = f / z;
                            s = h / z;
                            f = x * c + g * s;
                            g = g * c - x * s;
                            h = y * s;
                            y = y * c;
                            for (jj = 1; jj <= n; jj++)
                            {
                                x = v[jj - 1, j - 1];
                                z = v[jj - 1, i - 1];
                                v[jj - 1, j - 1] = x * c + z * s;
                                v[jj - 1, i - 1] = z * c - x * s;
                            }

                            p = Math.Abs(f);
                            q = Math.Abs(h);
                            z = p > q ? p * Math.Sqrt(1 + q / p * (q / p)) : (q != 0 ? q * Math.Sqrt(1 + p / q * (p / q)) : 0);
                            w[j - 1] = z;
                            // If z is zero, any rotation angle works, and c and s keep the values
                            // from the previous rotation.
                            if (FractionDataComparasionHelper.AlmostEqual(z, 0) == false)
                            {
                                z = 1 / z;
                                c = f * z;
                                s = h * z;
                            }
                            f = c * g + s * y;
                            x = c * y - s * g;

                            for (jj = 1; jj <= m; jj++)
                            {
                                y = a[jj - 1, j - 1];
                                z = a[jj - 1, i - 1];
                                a[jj - 1, j - 1] = y * c + z * s;
                                a[jj - 1, i - 1] = z * c - y * s;
                            }
                        }
                        // Ends the sweep by zeroing the top superdiagonal entry of the block and
                        // storing the updated bottom entries.
                        e[l - 1] = 0;
                        e[k - 1] = f;
                        w[k - 1] = x;
                    }
                }



                /*---------------------------------------------------------------------------------------------*/
                /* original fn svbksb (converted to C# and inserted into ccsvd fn) */
                /*---------------------------------------------------------------------------------------------*/

                for (i = 0; i < n; i++)
                {
                    // Takes the reciprocal of each singular value with no threshold; a zero one
                    // gives an infinite reciprocal, since double division does not throw.
                    w[i] = 1 / w[i];
                }

                // vw = V·diag(1/w); tmp restarts at 0 for every entry, so each entry is just
                // v[i,j]·w[j].
                tmp = 0.0;
                for (i = 0; i < n; i++)
                {
                    for (j = 0; j < n; j++)
                    {
                        tmp = 0.0;
                        tmp = tmp + v[i, j] * w[j];
                        vw[i, j] = tmp;
                    }
                }

                // aa = vw·Uᵀ, the n×m pseudo-inverse of the original matrix.
                for (i = 0; i < n; i++)
                {
                    for (j = 0; j < m; j++)
                    {
                        tmp = 0.0;
                        for (k = 0; k < n; k++)
                        {
                            tmp = tmp + vw[i, k] * a[j, k];
                        }
                        aa[i, j] = tmp;
                    }
                }

                // ba = pseudo-inverse times b, the least-squares solution minimizing |A·x − b|.
                for (i = 0; i < n; i++)
                {
                    ba[i] = 0.0;
                    for (j = 0; j < m; j++)
                    {
                        ba[i] = ba[i] + aa[i, j] * b[j];
                    }
                }
            }
            catch
            {
                throw new AlgorithmException("svd error : No Singular Value Decomposition possible.");
            }

            return true;
        }

        /// <summary>
        /// Adjusts phase in place and returns the same array. Each step compares a value with the
        /// already corrected previous one and removes a single 2π jump, e.g. [3.0, −3.0] becomes
        /// [3.0, 3.283].
        /// </summary>
        private static double[] simpleUnwrap(double[] phase)
        {
            double delta = 0.0;
            double jump = 0.0;

            for (int i = 0; i < phase.Length - 1; i++)
            {
                delta = phase[i + 1] - phase[i];
                // A difference of exactly π is left alone.
                if (Math.Abs(delta) > Math.PI)
                {
                    jump = Math.Sign(delta) * 2 * Math.PI;
                    phase[i + 1] = phase[i + 1] - jump;
                }
            }
            return phase;
        }

        private static Complex cnum(double double1, double double2)
        {
            return new Complex(double1, double2);
        }

        private static Complex cconj(Complex cdouble)
        {
            return new Complex(cdouble.Real, -cdouble.Imag);
        }

        private static Complex cadd(Complex cdouble1, Complex cdouble2)
        {
            double R1 = cdouble1.Real;
            double I1 = cdouble1.Imag;
            double R2 = cdouble2.Real;
            double I2 = cdouble2.Imag;
            return new Complex((R1 + R2), (I1 + I2));
        }
        /// <summary>
        /// Computes (a + jb)(c + jd) = (ac − bd) + j(ad + bc).
        /// </summary>
        private static Complex cmul(Complex cdouble1, Complex cdouble2)
        {
            double R1 = cdouble1.Real;
            double I1 = cdouble1.Imag;
            double R2 = cdouble2.Real;
            double I2 = cdouble2.Imag;
            double R3 = R1 * R2 - I1 * I2;
            double I3 = R1 * I2 + I1 * R2;
            return new Complex(R3, I3);
        }
        private static Complex cdiv(Complex cdouble1, Complex cdouble2)
        {
            double R1 = cdouble1.Real;
            double I1 = cdouble1.Imag;
            double R2 = cdouble2.Real;
            double I2 = cdouble2.Imag;
            double m_abs = R2 * R2 + I2 * I2;
            return cmul(cdouble1, cconj(cdouble2)) / m_abs;
        }
        /// <summary>
        /// cabs = abs(x)     absolute value
        /// </summary>
        /// <param name="cdouble"></param>
        /// <returns></returns>
        private static double cabs(Complex cdouble)
        {
            // Magnitude as the plain square root of the sum of squares.
            return Math.Sqrt(cdouble.Real * cdouble.Real + cdouble.Imag * cdouble.Imag);
        }

        /// <summary>
        /// Computes e^{A+jB} = e^A(cos B + j sin B); with A = 0 this is the unit phasor used for
        /// the e^{-jkw} terms.
        /// </summary>
        private static Complex cexp(Complex cdouble)
        {
            double A = cdouble.Real;
            double B = cdouble.Imag;
            return new Complex(Math.Exp(A) * Math.Cos(B), Math.Exp(A) * Math.Sin(B));
        }

        /// <summary>
        /// Angle in (−π, π] from Atan2, imaginary part first.
        /// </summary>
        private static double cangle(Complex cdouble)
        {
            return (Math.Atan2(cdouble.Imag, cdouble.Real));
        }
    }
}
