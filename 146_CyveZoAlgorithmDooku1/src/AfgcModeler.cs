namespace CyveZo.Algorithm.Dooku1
{
    using System;
    using MathNet.Numerics.LinearAlgebra;
    using dfsProp = global::CyveZo.Algorithm.Dooku1.DfsInitProp;

    using static MathNet.Numerics.LinearAlgebra.Matlab;
    using static DfsInitProp;

    /// <summary>
    /// This component is reponsible of initializing the parameters of the Afgc. It is a transposition of the CyveZoInitializationSchedule.m and CyveZoAfgcDspPerformer.m in Afgc's Matlab code.
    /// For more information see the following documents:
    /// MB50100000815 Analog Front-end Gain Control
    /// MB50100000772 Digital Signal Processing
    /// </summary>
    public class AfgcModeler
    {
        #region Properties

        public Int32 NumberOfCompressorBands { private get; set; }
        public Int16 BlockSize { private get; set; }

        public ShapingCoefficients AntiAliasingCoefficients { private get; set; }
        
        public dfsProp.DfsType DfsType { private get; set; }
        public Int32 PeakShift { private get; set; }
        public FixedFeedbackCorrectionFilter FixedFeedbackCorrectionFilter { private get; set; }
        public Vector WindowTuneA { private get; set; }
        public Vector WindowTuneB { private get; set; }

        public Double LBHeadroom { private get; set; }

        public Vector FeedbackPathReferenceGainOmni { get; private set; }
        public Vector FeedbackPathReferenceGainDual { get; private set; }

        public Double BetaMin { get; private set; }

        public Double ClampSumScale { get; set; }

        public Vector RawFront { get; set; }
        public Vector RawRear { get; set; }
        public Vector BulkDelays { get; set; }

        public Matrix WarpConversionMatrix { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a matrix with one row per band, each row holding the magnitude of the
        /// frequency-shifted window, warped and sampled at frequencyTarget and normalised so its
        /// peak is 1.
        /// </summary>
        public static Matrix WarpConversionMatrixCalculate(Vector frequencyTarget, Vector window, double allPassWarp, int numberOfCompressorBands)
        {
            // to get a precise representation of the warped window we need an increase in the frequency resolution
            var nFreqs = (Int32)Math.Pow(2, 13);
            var f = linspace(0, 1, nFreqs) * Math.PI; // DFT frequencies

            var warp = allPassWarp;
            // Maps each linear frequency through the first-order all-pass warp; with a warp of 0
            // this reduces to atan2(sin f, cos f) = f, so no warping.
            var fWarpedInv = atan2((1 - Math.Pow(warp, 2)) * sin(f), (1 + Math.Pow(warp, 2)) * cos(f) + 2 * warp);

            /* compute windowed frequency responses using interpolation to map to warped window.
               Build the interpolation as in the slowest (FOR-_)LOOP in CyveZoAfgcWarpedWinFFN_v01.m. */
            var fInvWarped = (Vector)interp1(fWarpedInv, f, f);
            var W = abs(freqz(window, 1, f));

            var numberOfAutoModeSettings = numberOfCompressorBands;
            var warpedWindowFrequencyResponses = Matrix.Zeros(numberOfAutoModeSettings, length(frequencyTarget));

            Action<Int32, Matrix> parallelLoopBody = (k, warpedWins) =>
            {
                // Spreads the band shifts evenly from 0 to nFreqs-1 bins; with 4 bands, k=1 gives
                // round(1/3*8191) = 2730. A single band divides by zero here.
                var shift = (Int32)Math.Round(k * 1.0 / (numberOfAutoModeSettings - 1) * (nFreqs - 1)); // shift window in frequency domain (Automode test settings)

                var iRe = Vector.Zeros(nFreqs);
                // Moves the window response up by the shift and fills the bins below the shift
                // with the response mirrored around zero frequency.
                iRe[slice.init(shift, nFreqs - shift, 1)] = W[slice.init(0, nFreqs - shift, 1)];
                iRe[slice.init(shift - 1, shift, -1)] = W[slice.init(1, shift, 1)];

                var iIm = Vector.Zeros(nFreqs);
                // Supplies the part that falls above pi, mirrored back down, so both halves add in
                // Si.
                iIm[slice.init(nFreqs - 1, shift + 1, -1)] = W[slice.init(nFreqs - 1 - shift, shift + 1, 1)];
                iIm[slice.init(0, nFreqs - shift - 1, 1)] = W[slice.init(shift + 1, nFreqs - shift - 1, 1)];

                var Si = sqrt((iRe ^ 2) + (iIm ^ 2));

                var warpedWin = interp1(f, Si, fInvWarped);
                // Normalising each band to a peak of 1 lets the rows be compared by shape alone.
                warpedWin /= max(warpedWin);

                var complexWindow = interp1(f, warpedWin, frequencyTarget);

                warpedWins.SetRowVector(complexWindow, k);
            };

            // Each iteration writes only its own row k, so the bands can run in parallel without
            // locking.
            System.Threading.Tasks.Parallel.For(0, numberOfAutoModeSettings, k => parallelLoopBody(k, warpedWindowFrequencyResponses));

            return warpedWindowFrequencyResponses;
        }

        public AntiAliasingFilter ReadAntiAliasingFilter()
        {
            var antiAliasingFilter = new AntiAliasingFilter
            {
                Numerator = AntiAliasingCoefficients.B.Coefficients,
                Denominator = AntiAliasingCoefficients.A.Coefficients
            };

            return antiAliasingFilter;
        }

        public void InitializationDfsInit()
        {
            // The largest absolute front sample decides whether the response must be moved to make
            // room after spike cancellation.
            var msa = maxi(abs(RawFront)); // lg time shift due to spike cancellation (after CL6-band DSP init), NOTE: Things with "lg" must be thought back into inputs to CL6-band DSP
            var acbSpace = 0;

            // Moves the data only when the peak exceeds one block and the first block already
            // holds nonzero samples.
            if (msa > BlockSize && any(abs(RawFront[slice.init(0, BlockSize, 1)]) > 0))
            {
                if (msa > 2 * BlockSize)
                    acbSpace = 2 * BlockSize;
                else
                    acbSpace = BlockSize;

                RawFront = circshift(RawFront, -acbSpace);
                // Putting the zeros in front after the negative rotation delays the signal by
                // acbSpace samples and makes the vector longer by the same amount.
                RawFront = valcat(Vector.Zeros(acbSpace), RawFront);
            }
            if (this.DfsType == dfsProp.DfsType.TypeOmniAndDual)
            {
                if (acbSpace > 0)
                {
                    // The rear path gets the same shift so front and rear stay aligned.
                    RawRear = circshift(RawRear, -acbSpace);
                    RawRear = valcat(Vector.Zeros(acbSpace), RawRear);
                }
            }
            else
                RawRear = null;

            // Adds the inserted shift to every bulk delay and subtracts one sample; with no shift,
            // each delay just drops by 1.
            BulkDelays = (Double)acbSpace + BulkDelays - 1;
        }

        #endregion

        #region Specifications

        public class AntiAliasingFilter
        {
            public Vector Denominator { get; internal set; }
            public Vector Numerator { get; internal set; }
        }

        #endregion
    }
}
