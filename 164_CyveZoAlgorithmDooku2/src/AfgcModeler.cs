/*
 * Turns raw impulse responses and modeled path responses into per-band gain limits and directional
 * gain tables. The caller first fills the settable properties. InitializationDfsInit then trims
 * leading samples from the raw responses and adjusts BulkDelays, which InitializationAfgc reads,
 * so it must run first. InitializationAfgc filters impulses through the correction filter, derives
 * the beta limits, rebuilds the shared static chain-response table and, for non-Standard DFS
 * types, calls CalculateDirectionalGains. Band gains come from GetFeedbackPathReferenceGains,
 * which needs WarpConversionMatrix set beforehand with one column per point of the 128-point grid
 * used here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core.Filter;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2
{
    using static Math;
    using static MathNet.Numerics.LinearAlgebra.Matlab;
    using static MathNet.Numerics.LinearAlgebra.slice;

    public class AfgcModeler
    {
        #region Enums

        /// <summary>
        /// Selects which input feeds CalculateDirectionalGains: the Mie inputs or the front (Bte)
        /// inputs.
        /// </summary>
        public enum InputModeForAfgc { Mie, Bte }

        /// <summary>
        /// Keys of the shared chain-response table; the Mie key is handled specially when
        /// directional gains are computed.
        /// </summary>
        public enum AfgcDirectionalChainResponsesModes
        {
            Mie,
            BesMon,
            Pr2Mic,
            BilMix0,
            BilMix1,
            Omni
        }
        #endregion

        #region Fields

        /// <summary>
        /// One per bass boost property of DirChainResponses; the switch in
        /// CalculateDirectionalGains maps index 3 and above to the High level.
        /// </summary>
        private const int NumberOfBassBoostLevels = 4;
        /// <summary>
        /// Static and shared by every instance; ConstructDirectionalChainResponseDictionary clears
        /// and refills it, and CalculateDirectionalGains enumerates it, so it must be built first.
        /// </summary>
        private static readonly Dictionary<Enum, DirChainResponses> DirectionalChainResponseDictionary = new Dictionary<Enum, DirChainResponses>();

        #endregion

        public class AntiAliasingFilter
        {
            public Vector Denominator { get; internal set; }
            public Vector Numerator { get; internal set; }
        }

        #region Properties

        /// <summary>
        /// Write-only from outside; these values are consumed internally by the initialization
        /// methods.
        /// </summary>
        public int NumberOfCompressorBands { private get; set; }
        public FilterCoefficients SCompMie { private get; set; }
        public short BlockSize { private get; set; }
        public ShapingCoefficients AntiAliasingCoefficients { private get; set; }
        public DfsInitProp.DfsType DfsType { private get; set; }
        public FixedFeedbackCorrectionFilter FixedFeedbackCorrectionFilter { private get; set; }
        public Vector WindowTuneA { get; set; }
        public Vector WindowTuneB { get; set; }
        public double LBHeadroom { get; set; }
        /// <summary>
        /// Set by InitializationAfgc as the negated headroom limit in dB.
        /// </summary>
        public double BetaMinBte { get; private set; }
        public double BetaMinMie { get; private set; }
        public Vector DirGainBte { get; set; }
        public Vector DirGainMie { get; set; }
        public int DirGainScaleBte { get; set; }
        public int DirGainScaleMie { get; set; }
        public double ClampSumScale { get; set; }
        public Vector RawFront { get; set; }
        public Vector RawRear { get; set; }
        public Vector RawMie { get; set; }
        /// <summary>
        /// Adjusted in place by InitializationDfsInit; its first element positions the modeled
        /// impulse, and its second element is used for the omni types.
        /// </summary>
        public Vector BulkDelays { get; set; }
        public Vector BulkDelayMie { get; set; }
        /// <summary>
        /// Rows are bands and columns are frequency points; the column count must match the grid
        /// used with GetFeedbackPathReferenceGains.
        /// </summary>
        public Matrix WarpConversionMatrix { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Builds one weighting row per band: the window's magnitude response is centred on the
        /// band, folded at both edges, mapped through the inverse all-pass warp, normalized to peak
        /// 1 and sampled at frequencyTarget.
        /// </summary>
        public static Matrix WarpConversionMatrixCalculate(Vector frequencyTarget, Vector window, double allPassWarp, int numberOfCompressorBands)
        {
            // 8192 points on a linear grid from 0 to π.
            var nFreqs = (int)Pow(2, 13);

            var f = linspace(0, 1, nFreqs) * PI;

            // Phase of the first-order all-pass with coefficient allPassWarp, giving the warped
            // frequency for each grid point.
            var n = atan2((1 - Pow(allPassWarp, 2)) * sin(f), ((1 + Pow(allPassWarp, 2)) * cos(f) + 2 * allPassWarp));
            // Swapping the axes in interp1 inverts the warp, giving the linear frequency that maps
            // to each grid point.
            var fInvWarped = interp1(n, f, f);
            var w = abs(freqz(window, 1, f));
            var nBan = numberOfCompressorBands;

            var m = Matrix.Zeros(nBan, length(frequencyTarget));

            // Each iteration writes only its own row k of m, so the parallel loop shares no
            // mutable state.
            Parallel.For(0, nBan, k =>
            {
                // Band centres are spread evenly over the grid; with 4 bands, k = 0..3 gives bins
                // 0, 2730, 5461 and 8191.
                var fk = (int)Math.Round((double)k / (nBan - 1) * (nFreqs - 1));

                var al = Vector.Zeros(nFreqs);

                // Copies the window response so its zero-frequency value lands on bin fk, running
                // upward from there.
                al[init(fk, (nFreqs - 1 - fk + 1), 1)] = w[init(0, (nFreqs - 1 - fk + 1), 1)];
                // Mirrors the window response below fk, so bin fk-1 gets w[1], down to bin 0.
                al[init(fk - 1, fk, -1)] = w[init(1, fk, 1)];

                var ar = Vector.Zeros(nFreqs);

                // Reflects the response about the top bin, so energy that would pass π folds back
                // into the band.
                ar[init((nFreqs - 1), (fk + 1), -1)] = w[init((nFreqs - 1 - fk), (fk + 1), 1)];

                // Fills the lower part of ar with the tail of w beyond fk.
                ar[init(0, (nFreqs - fk - 2 + 1), 1)] = w[init(fk + 1, (nFreqs - fk - 2 + 1), 1)];

                // Combines the two folded copies as a root-sum-of-squares magnitude.
                var amp = sqrt((al ^ 2) + (ar ^ 2));

                var ampInterp = interp1(f, amp, fInvWarped);

                // Normalizes so the row's peak weight is 1 before resampling to the target grid.
                ampInterp = ampInterp / max(ampInterp);

                var x = interp1(f, ampInterp, frequencyTarget);

                m.SetRowVector(x, k);
            });

            return m;
        }

        /// <summary>
        /// Packages the B coefficients as numerator and A as denominator, as freqz expects.
        /// </summary>
        public AntiAliasingFilter ReadAntiAliasingFilter()
        {
            return new AntiAliasingFilter() { Numerator = AntiAliasingCoefficients.B.Coefficients, Denominator = AntiAliasingCoefficients.A.Coefficients };
        }

        /// <summary>
        /// Drops leading samples when the peak of RawFront lies beyond one block and the first
        /// block holds any non-zero sample. The same count is applied to the rear and Mie responses
        /// and is added to the bulk delays.
        /// </summary>
        public void InitializationDfsInit()
        {
            // Index of the largest absolute sample of RawFront.
            var idx = maxi(abs(RawFront));
            var numberOfSamplesToDisacardUpfront = 0;

            if (idx > BlockSize && any((abs(RawFront[init(0, BlockSize, 1)]) > 0)))
            {
                // One block when the peak is within two blocks, else two; with BlockSize 32 and
                // peak at index 80, 64 samples are discarded.
                numberOfSamplesToDisacardUpfront = idx > (2 * BlockSize) ? (2 * BlockSize) : BlockSize;
                RawFront = circshift(RawFront, -numberOfSamplesToDisacardUpfront);
                // Rotating left then prepending zeros leaves N zeros, then the samples from N on,
                // then the first N samples, so the length grows by N.
                RawFront = valcat(Vector.Zeros(numberOfSamplesToDisacardUpfront), RawFront);
            }

            var isOmniscientDfs = DfsType == DfsInitProp.DfsType.TrueOmni || DfsType == DfsInitProp.DfsType.TrueOmniBilMix;

            if (isOmniscientDfs)
            {

                if (numberOfSamplesToDisacardUpfront > 0)
                {
                    RawRear = circshift(RawRear, -numberOfSamplesToDisacardUpfront);
                    RawRear = valcat(Vector.Zeros(numberOfSamplesToDisacardUpfront), RawRear);

                    if (DfsType == DfsInitProp.DfsType.TrueOmniBilMix)
                    {
                        RawMie = circshift(RawMie, -numberOfSamplesToDisacardUpfront);
                        RawMie = valcat(Vector.Zeros(numberOfSamplesToDisacardUpfront), RawMie);
                    }
                }
            }
            else
            {
                // Non-omni types use only the front response, so the other raw responses are
                // released.
                RawRear = null;
                RawMie = null;
            }

            // Vector plus scalar: with 64 discarded, a delay of 10 becomes 73.
            BulkDelays = numberOfSamplesToDisacardUpfront + BulkDelays - 1;

            if (DfsType == DfsInitProp.DfsType.TrueOmniBilMix)
                BulkDelayMie = numberOfSamplesToDisacardUpfront + BulkDelayMie - 1;

        }

        /// <summary>
        /// Computes the beta limits and the directional gain tables. It relies on BulkDelays and
        /// the raw responses already adjusted by InitializationDfsInit.
        /// </summary>
        public void InitializationAfgc(Blackboard blackboard)
        {
            // The Mie beta branch below tests this blackboard value, while the other branches test
            // the DfsType property.
            var dfsType = blackboard.Properties.GetDfsType();
            var frequency = linspace(0, 1, 128) * PI;
            var antiAliasingFilter = ReadAntiAliasingFilter();
            // Magnitude response of the anti-aliasing filter on 128 points from 0 to π.
            var wAntiAliasing = Matlab.abs(Matlab.freqz(antiAliasingFilter.Numerator, antiAliasingFilter.Denominator, frequency));

            // Takes the pointwise lower of the anti-aliasing response and the window-tune
            // response, then scales it by 4.
            wAntiAliasing = min(wAntiAliasing, abs(freqz(WindowTuneB.ToArray(), WindowTuneA.ToArray(), frequency)));

            wAntiAliasing *= 4;

            var n = length(RawFront);
            var bScaled = FixedFeedbackCorrectionFilter.OutScale * FixedFeedbackCorrectionFilter.BScale * FixedFeedbackCorrectionFilter.B;
            // A leading 1 is prepended, so A holds only the coefficients after the first.
            var aVector = valcat(1, FixedFeedbackCorrectionFilter.AScale * FixedFeedbackCorrectionFilter.A);

            var responseOnMieFeedbackPath = Vector.Zeros(n);

            // An impulse is placed one sample past the bulk delay and run through the scaled
            // correction filter to model the path's impulse response.
            responseOnMieFeedbackPath[(int)BulkDelays.First() + 1] = 1; //we need to start one sample after the bulkdelay, since some elements in A are not zero
            responseOnMieFeedbackPath = filter(bScaled, aVector, responseOnMieFeedbackPath);

            Vector responseOnMieFeedbackPathZeroDelay = null;
            if (DfsType == DfsInitProp.DfsType.TrueOmni || DfsType == DfsInitProp.DfsType.TrueOmniBilMix)
            {
                // Indexes the second bulk delay; this response is then passed on as the rear
                // response.
                if (BulkDelays.Length > 0)
                {
                    responseOnMieFeedbackPathZeroDelay = Vector.Zeros(n);
                    responseOnMieFeedbackPathZeroDelay[(int)BulkDelays[1] + 1] = 1; //we need to start one sample after the bulkdelay, since some elements in A are not zero

                    responseOnMieFeedbackPathZeroDelay = filter(bScaled, aVector, responseOnMieFeedbackPathZeroDelay);
                    // The additional C stage applies only to this second modeled response.
                    responseOnMieFeedbackPathZeroDelay = filter(FixedFeedbackCorrectionFilter.CScale * FixedFeedbackCorrectionFilter.C, 1, responseOnMieFeedbackPathZeroDelay);

                }
            }

            var betaMieMax = 0.0;
            Vector responseOnMieFeedbackPathMie = null;
            // Ratio in dB of raw energy to modeling-error energy; an error with 1% of the raw
            // energy gives 20 dB.
            var betaMin = 10 * Log10(sum(RawFront ^ 2) / sum((RawFront - responseOnMieFeedbackPath) ^ 2)); //max change of gain

            // The usable limit is capped by LBHeadroom, and BetaMinBte stores it negated.
            var betaBteMax = Min(LBHeadroom, betaMin);

            BetaMinBte = -betaBteMax;

            // The Mie path repeats the same steps with its own coefficients and bulk delay.
            if (dfsType == DfsInitProp.DfsType.TrueOmniBilMix)
            {
                var bScaledAfc = FixedFeedbackCorrectionFilter.OutScale * FixedFeedbackCorrectionFilter.BScaleMie * FixedFeedbackCorrectionFilter.BMie;
                var aVectorAfc = valcat(1, FixedFeedbackCorrectionFilter.AScaleMie * FixedFeedbackCorrectionFilter.AMie);

                responseOnMieFeedbackPathMie = Vector.Zeros(n);

                responseOnMieFeedbackPathMie[(int)BulkDelayMie.First() + 1] = 1; //we need to start one sample after the bulkdelay, since some elements in A are not zero
                responseOnMieFeedbackPathMie = filter(bScaledAfc, aVectorAfc, responseOnMieFeedbackPathMie);


                var betaMinMie = 10 * Log10(sum(RawMie ^ 2) / sum((RawMie - responseOnMieFeedbackPathMie) ^ 2)); //max change of gain

                betaMieMax = Min(LBHeadroom, betaMinMie);

                BetaMinMie = -betaMieMax;
            }
            // Rebuilds the shared table; its six entries set numberOfModes and the gain vector
            // length.
            ConstructDirectionalChainResponseDictionary(blackboard);
            var numberOfModes = DirectionalChainResponseDictionary.Count;
            // Standard DFS gets all-zero gains and scale 0, sized modes times bands.
            if (DfsType == DfsInitProp.DfsType.Standard)
            {
                DirGainBte = Vector.Zeros(numberOfModes * NumberOfCompressorBands);
                DirGainMie = Vector.Zeros(numberOfModes * NumberOfCompressorBands);
                DirGainScaleBte = 0;
                DirGainScaleMie = 0;
            }
            else
            {
                // The Bte gains always use the front inputs; Mie gains are computed only for
                // TrueOmniBilMix and stay zero otherwise.
                var outputTuple = CalculateDirectionalGains(blackboard, numberOfModes, responseOnMieFeedbackPath, responseOnMieFeedbackPathMie, frequency, wAntiAliasing, betaBteMax, RawMie, RawFront, RawRear, responseOnMieFeedbackPathZeroDelay, SCompMie, LBHeadroom, InputModeForAfgc.Bte);

                var dirGainBte = outputTuple.Item1;
                var dirGainScaleBte = outputTuple.Item2;
                var dirGainScaleMie = 0.0;
                var dirGainMie = Vector.Zeros(numberOfModes * NumberOfCompressorBands);

                if (DfsType == DfsInitProp.DfsType.TrueOmniBilMix)
                {
                    var mieGainOutputTuple = CalculateDirectionalGains(blackboard, numberOfModes, responseOnMieFeedbackPath, responseOnMieFeedbackPathMie, frequency, wAntiAliasing, betaMieMax, RawMie, RawFront, RawRear, responseOnMieFeedbackPathZeroDelay, SCompMie, LBHeadroom, InputModeForAfgc.Mie);

                    dirGainMie = mieGainOutputTuple.Item1;
                    dirGainScaleMie = mieGainOutputTuple.Item2;
                }

                // The returned shifts are whole numbers from Ceiling, so the int cast keeps their
                // value.
                DirGainScaleBte = (int)dirGainScaleBte;
                DirGainScaleMie = (int)dirGainScaleMie;
                DirGainBte = dirGainBte;
                DirGainMie = dirGainMie;

                // The computed tables are written out under fixed names.
                var scriptWriter = DfsModellerScriptWriter.GetInstance;

                scriptWriter.Write("Afgc.DirGainBte", DirGainBte);
                scriptWriter.Write("Afgc.DirGainMie", DirGainMie);
                scriptWriter.Write("Afgc.DirGainScaleBte", DirGainScaleBte);
                scriptWriter.Write("Afgc.DirGainScaleMie", DirGainScaleMie);
            }
        }

        /// <summary>
        /// Returns per-band gains in dB for a raw response and its modeled counterpart over the
        /// given grid.
        /// </summary>
        public Vector AfgcInitProcessResponses(Vector raw, Vector response, Vector frequency, Vector windowIncludingAntiAliasing, double headroom)
        {
            var spectrumStd = -20 * log10(abs(freqz(raw, 1, frequency)));

            var reponseSpectrum = Matlab.abs(freqz(response, 1, frequency));
            // Negating the negated dB value gives back the raw magnitude spectrum.
            var muteResponse = 10.0 ^ (-spectrumStd / 20);

            ComplexVector responseComplex = freqz(response, 1, frequency), rawComplex = freqz(raw, 1, frequency);

            // Magnitude of the modeling error, boosted by headroom dB; 6 dB multiplies it by about
            // 1.995.
            var unmutedResponse = abs(Pow(10, headroom * 0.05) * (rawComplex - responseComplex));

            var feedbackPathReferenceGain = GetFeedbackPathReferenceGains(reponseSpectrum, muteResponse, unmutedResponse, windowIncludingAntiAliasing);

            return feedbackPathReferenceGain;
        }

        /// <summary>
        /// For each band, weights three windowed magnitude spectra by that band's row of
        /// WarpConversionMatrix and keeps the largest of six dB figures.
        /// </summary>
        public Vector GetFeedbackPathReferenceGains(Vector internalFeedbackReference, Vector initializationFeedbackPath, Vector responseBasedOnModelingError, Vector windowIncludingAntiAliasing)
        {
            // One output per band; spectra must have as many points as the matrix has columns,
            // because the products are element-wise.
            var N = WarpConversionMatrix.RowCount;
            var rr1 = abs(internalFeedbackReference * windowIncludingAntiAliasing);
            var rr2 = abs(initializationFeedbackPath * windowIncludingAntiAliasing);
            var rr3 = abs(responseBasedOnModelingError * windowIncludingAntiAliasing);
            var feedbackPathReferenceGain = Vector.Zeros(N);

            // Each row's six candidates are all overwritten before the row maximum is taken.
            var wrCandidates = -200 * Matrix.Ones(N, 6);
            Parallel.For(0, N, k =>
            {
                var Rw = WarpConversionMatrix.GetRowVector(k);

                // With peak weight 1, p1 is the weights' total power in dB.
                Rw = Rw / max(Rw);

                var p1 = 10 * Log10(sum(Rw ^ 2));
                var amplitude = rr1 * Rw;
                // Weighted energy minus weight power gives a weighted mean power; with L equal
                // weights it is the plain mean power over those L points.
                wrCandidates[k, 0] = 10 * Log10(sum(amplitude ^ 2)) - p1;
                // Peak weighted amplitude in dB, so a narrow peak is not averaged away.
                wrCandidates[k, 1] = 20 * Log10(max(amplitude));


                amplitude = rr2 * Rw;
                wrCandidates[k, 2] = 10 * Log10(sum(amplitude ^ 2)) - p1;
                wrCandidates[k, 3] = 20 * Log10(max(amplitude));

                amplitude = rr3 * Rw;
                wrCandidates[k, 4] = 10 * Log10(sum(amplitude ^ 2)) - p1;
                wrCandidates[k, 5] = 20 * Log10(max(amplitude));

                feedbackPathReferenceGain[k] = max(wrCandidates.GetRowVector(k));
            });

            return feedbackPathReferenceGain;
        }

        /// <summary>
        /// Returns gains for every table mode and band, flattened band by band, with a power-of-two
        /// shift that keeps the largest gain at or below 1.
        /// </summary>
        public (Vector, double) CalculateDirectionalGains(Blackboard blackboard, int nModes, Vector respFront, Vector respMie, Vector f, Vector w, double headroom, Vector rawMie, Vector rawFront, Vector rawRear, Vector respRear, FilterCoefficients sCompMie, double lBHeadroom, InputModeForAfgc inputModeType)
        {
            var nBan = blackboard.Properties.GetNumberOfCompressorBands();
            var dirGain = Matrix.Zeros(nModes, nBan);
            // Reference band gains (dB) that each chain's gains are measured against.
            var references = inputModeType == InputModeForAfgc.Mie
                ? AfgcInitProcessResponses(rawMie, respMie, f, w, headroom)
                : AfgcInitProcessResponses(rawFront, respFront, f, w, headroom);

            var outer = Matrix.Zeros(NumberOfBassBoostLevels, nBan);

            // Row index for non-Mie modes, advancing in enumeration order of the table.
            var sIdx = 0;

            foreach (var mode in DirectionalChainResponseDictionary)
            {
                for (var i = 0; i < NumberOfBassBoostLevels; i++)
                {
                    ChainResponses dirChan;

                    // Maps level index 0..3 to Low, Mild, Medium and High.
                    switch(i)
                    {
                        case 0:
                            dirChan = mode.Value.BassBoostLevelLow;
                            break;

                        case 1:
                            dirChan = mode.Value.BassBoostLevelMild;
                            break;

                        case 2:
                            dirChan = mode.Value.BassBoostLevelMedium;
                            break;

                        default:
                            dirChan = mode.Value.BassBoostLevelHigh;
                            break;
                    }

                    // These blackboard reads do not depend on the loop variables.
                    var front = blackboard.Properties.GetFrmFilterCoefficients();

                    var frontStim = blackboard.Properties.GetInputCalibrationProductionOffset();

                    var frontScale = Pow(10, frontStim / 20);

                    // The front filter gain is scaled by the production offset (6 dB gives about
                    // 1.995) and its denominator reduced to one pole.
                    var frontModified = new FilterCoefficients(front.B * frontScale, new[] { 1.0, front.A.First() });

                    var rear = blackboard.Properties.GetZoomRearFilterCoefficients();
                    var rearModified = new FilterCoefficients(rear.B, new[] { 1.0, rear.A.First() });

                    var rr = DfsInit.ExtractDualResponses(rawFront, respFront, rawRear, respRear, frontModified, rearModified, dirChan);
                    var yy = rr.Item1;
                    var yyr = rr.Item2;

                    // For Mie input, the Mie chain output of the raw and modeled Mie responses,
                    // shaped by sCompMie, is added to both signals.
                    if (inputModeType == InputModeForAfgc.Mie)
                    {
                        var feedbackPathResponse = filter(dirChan.MIE, 1, rawMie);
                        feedbackPathResponse = filter(sCompMie.B, 1, feedbackPathResponse);

                        var responseBasedOnModelingError = filter(dirChan.MIE, 1, respMie);
                        responseBasedOnModelingError = filter(sCompMie.B, 1, responseBasedOnModelingError);

                        yy += feedbackPathResponse;
                        yyr += responseBasedOnModelingError;
                    }

                    // Same energy ratio in dB as the beta limits, here per chain, bounding the
                    // headroom passed on.
                    var maxGainReductionBetweenEitherMuteOrUnmuted = 10 * Log10(sum(yy ^ 2) / sum((yy - yyr) ^ 2));
                    var lBHeadroomTemp = Min(lBHeadroom, maxGainReductionBetweenEitherMuteOrUnmuted);

                    // Row i holds this bass-boost level's band gains minus the references, in dB.
                    outer.SetRowVector(AfgcInitProcessResponses(yy, yyr, f, w, lBHeadroomTemp) - references, i);
                }

                // Per-band maximum over the four bass-boost levels.
                var maxx = max(max(max(outer.GetRowVector(0), outer.GetRowVector(1)), outer.GetRowVector(2)), outer.GetRowVector(3));

                // Converts dB to linear amplitude. The Mie mode always goes to row 0: unity gains
                // for Bte input, computed gains for Mie input.
                if (!mode.Key.Equals(AfgcDirectionalChainResponsesModes.Mie))
                {
                    dirGain.SetRowVector(pow(10, 0.05 * maxx), sIdx);
                }
                else if (inputModeType == InputModeForAfgc.Bte)
                    dirGain.SetRowVector(ones(maxx.Length), 0);
                else
                    dirGain.SetRowVector(pow(10, 0.05 * maxx), 0);

                sIdx++;
            }

            // Concatenates the columns, so all modes for band 0 come first, then band 1, and so
            // on.
            var gainVector = new Vector();

            for (var i = 0; i < nBan; i++)
                gainVector = valcat(gainVector, dirGain.GetColumnVector(i));

            var maxGain = gainVector.Max();

            var gainShift = 0.0;

            // A largest gain of 2.5 gives log2 of about 1.32, so a shift of 2 and division by 4;
            // gains at or below 1 keep shift 0.
            if (maxGain > 1)
                gainShift = Ceiling(Log(maxGain, 2));

            if (gainShift.ToInt24() != 0)
                gainVector /= Pow(2, gainShift);

            return new ValueTuple<Vector, double>(gainVector, gainShift);
        }

        /// <summary>
        /// Refills the shared table with six entries from blackboard properties; the Mie and Omni
        /// entries reuse one ChainResponses content for all four bass-boost levels.
        /// </summary>
        public static void ConstructDirectionalChainResponseDictionary(Blackboard blackboard)
        {
            // The casts assume these property values already hold the listed types.
            var additiveMieResponses = (DirChainResponses)blackboard.Properties["FixedDirectionalityBesMonitorImpulses"].Value;
            var pr2MicResponses = (DirChainResponses)blackboard.Properties["FixedDirectionalityPinnaRestorationTwoMicsImpulses"].Value;
            var bilMix0Responses = (DirChainResponses)blackboard.Properties["FixedDirectionalityBilMix0Impulses"].Value;
            var bilMix1Responses = (DirChainResponses)blackboard.Properties["FixedDirectionalityBilMix1Impulses"].Value;

            var frontRespMie = (Vector)blackboard.Properties["FixedDirectionalityFrontRespMie"].Value;
            var rearRespMie = (Vector)blackboard.Properties["FixedDirectionalityRearRespMie"].Value;
            var mieRespMie = (Vector)blackboard.Properties["FixedDirectionalityMieRespMie"].Value;

            var respMie = (Vector)blackboard.Properties["FixedDirectionalityMieRespMie"].Value;
            var respBte = (Vector)blackboard.Properties["FixedDirectionalityRearRespMie"].Value;
            var marchToneResponse = (Vector)blackboard.Properties["FixedDirectionalityRearRespMie"].Value;

            var mieReferences = new DirChainResponses(new ChainResponses(frontRespMie, rearRespMie, mieRespMie),
                                                       new ChainResponses(frontRespMie, rearRespMie, mieRespMie),
                                                       new ChainResponses(frontRespMie, rearRespMie, mieRespMie),
                                                       new ChainResponses(frontRespMie, rearRespMie, mieRespMie));

            var omniReferences = new DirChainResponses(new ChainResponses(respMie, respBte, marchToneResponse),
                                                        new ChainResponses(respMie, respBte, marchToneResponse),
                                                        new ChainResponses(respMie, respBte, marchToneResponse),
                                                        new ChainResponses(respMie, respBte, marchToneResponse));

            // Clearing first lets repeated calls rebuild the table without duplicate-key failures
            // from Add.
            DirectionalChainResponseDictionary.Clear();
            DirectionalChainResponseDictionary.Add(AfgcDirectionalChainResponsesModes.Mie, mieReferences);
            DirectionalChainResponseDictionary.Add(AfgcDirectionalChainResponsesModes.BesMon, additiveMieResponses);
            DirectionalChainResponseDictionary.Add(AfgcDirectionalChainResponsesModes.Pr2Mic, pr2MicResponses);
            DirectionalChainResponseDictionary.Add(AfgcDirectionalChainResponsesModes.BilMix0, bilMix0Responses);
            DirectionalChainResponseDictionary.Add(AfgcDirectionalChainResponsesModes.BilMix1, bilMix1Responses);
            DirectionalChainResponseDictionary.Add(AfgcDirectionalChainResponsesModes.Omni, omniReferences);
        }

        #endregion
    }
}
