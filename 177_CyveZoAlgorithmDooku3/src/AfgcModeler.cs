/*
 * Computes per-mode, per-band directional gain tables and negative headroom limits (BetaMinBte,
 * BetaMinMie) by comparing measured raw feedback impulse responses with filter-based models of the
 * same paths. A caller first sets the input properties, then calls InitializationDfsInit to align
 * the raw responses and bulk delays to the block size, then InitializationAfgc. InitializationAfgc
 * models each path by filtering an impulse placed at its bulk delay, fills the chain-response
 * dictionary and, for non-omni DFS types, calls CalculateDirectionalGains. That method compares
 * each directional chain with the current configuration through AfgcInitProcessResponses and
 * GetFeedbackPathReferenceGains, which reduce spectra to per-band dB levels through
 * WarpConversionMatrix. The results land in the DirGain properties and are also written to the
 * DfsModellerScriptWriter instance.
 */
using System; 
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MathNet.Numerics.LinearAlgebra;

using CyveZo.Algorithm.Core.Filter;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku3
{
    using Complex = MathNet.Numerics.Complex;
    using static CyveZo.Algorithm.Dooku3.DirectionalityCalibrationImport;
    using static CyveZo.Algorithm.Dooku3.DfsInit;

    public class AfgcModeler
    {
        public AfgcModeler()
        {
            
        }
        
        /// <summary>
        /// Write-only input used as the row count of the zero Mie gain matrix when the DFS type has
        /// no Mie chain; CalculateDirectionalGains reads its band count from the blackboard
        /// instead.
        /// </summary>
        public int NumberOfCompressorBands { private get; set; } 
        
        /// <summary>
        /// Write-only FIR compensation for the Mie microphone; only its B coefficients are applied,
        /// after the chain's Mie response.
        /// </summary>
        public FilterCoefficients SCompMie { private get; set; }

        /// <summary>
        /// Write-only; InitializationDfsInit shifts the raw responses by one or two multiples of
        /// this value.
        /// </summary>
        public short BlockSize { private get; set; }

        /// <summary>
        /// Selects which chains exist: Omni skips the directional gain calculation, the dual types
        /// keep RawRear, and the triple type also keeps RawMie and BulkDelayMie.
        /// </summary>
        public DfsType DfsType { private get; set; } 
        
        /// <summary>
        /// Supplies the B/A/C coefficients and their scales from which InitializationAfgc builds
        /// the model of each feedback path.
        /// </summary>
        public FixedFeedbackCorrectionFilter FixedFeedbackCorrectionFilter { private get; set; } 
        
        /// <summary>
        /// Denominator of the window-tune filter; InitializationAfgc takes the element-wise minimum
        /// of its magnitude and the anti-aliasing magnitude.
        /// </summary>
        public Vector WindowTuneA { get; set; }

        public Vector WindowTuneB { get; set; } 
        
        /// <summary>
        /// Upper cap, in dB, on every headroom derived from model errors, so a near-perfect model
        /// cannot produce an unbounded value.
        /// </summary>
        public double LBHeadroom { get; set; } 
        
        /// <summary>
        /// Output of InitializationAfgc: minus the smaller of LBHeadroom and the front model's
        /// signal-to-error ratio in dB.
        /// </summary>
        public double BetaMinBte { get; private set; } 
        
        /// <summary>
        /// Set only for the triple DFS type, in the same way as BetaMinBte but from the Mie path.
        /// </summary>
        public double BetaMinMie { get; private set; }   
        
        /// <summary>
        /// One row per directional mode and one column per compressor band, in linear gain divided
        /// by 2^DirGainScaleBte.
        /// </summary>
        public Matrix DirGainBte { get; set; }
        
        public Matrix DirGainMie { get; set; }

        /// <summary>
        /// Power-of-two exponent by which the stored DirGainBte values were divided; 0 means they
        /// were not scaled.
        /// </summary>
        public int DirGainScaleBte { get; set; }

        public int DirGainScaleMie { get; set; }

        public double ClampSumScale { get; set; }

        /// <summary>
        /// Raw front impulse response; InitializationDfsInit may prepend zeros to it, and its
        /// length sets the length of every modelled impulse response.
        /// </summary>
        public Vector RawFront { get; set; } 
        
        public Vector RawRear { get; set; } 
        
        public Vector RawMie { get; set; } 
        
        /// <summary>
        /// Per-microphone bulk delays in samples; element 0 is the front path and element 1 the
        /// rear path.
        /// </summary>
        public Vector BulkDelays { get; set; }

        public Vector BulkDelayMie { get; set; }
        
        public ShapingCoefficients AntiAliasingCoefficients { private get; set; }
        
        /// <summary>
        /// Maps a 128-point linear frequency grid onto compressor bands; must be set before
        /// GetFeedbackPathReferenceGains, whose output length is its row count.
        /// </summary>
        public Matrix WarpConversionMatrix { get; set; }
        
        private const int NumberOfBassBoostLevels = 4;


        /// <summary>
        /// Keyed by directional mode; each value maps a bass-boost level to per-input chain
        /// responses. Filled only by ConstructDirectionalChainResponseDictionary, and its count
        /// sets the number of gain rows.
        /// </summary>
        private readonly Dictionary<AfgcDirectionalChainResponsesModes, DirChainResponses> _directionalChainResponseDictionary =
            new Dictionary<AfgcDirectionalChainResponsesModes, DirChainResponses>();

        /// <summary>
        /// Builds a band-by-frequency weighting matrix. It centres a copy of the window's magnitude
        /// response at each of nBan evenly spaced bins of an 8192-point grid, maps it through the
        /// inverse all-pass frequency warp, normalizes it to a peak of 1 and samples it at
        /// frequencyTarget.
        /// </summary>
        public static Matrix WarpConversionMatrixCalculate(Vector frequencyTarget, Vector
            window, double allPassWarp, int numberOfCompressorBands) {
            var nFreqs = (int) Math.Pow(2, 13);
            Vector f = Matlab.linspace(0, 1, nFreqs) * Math.PI;
            // Phase of a first-order all-pass with coefficient allPassWarp, giving the warped
            // frequency for each linear frequency in f.
            Vector tr = Matlab.atan2((1 - Math.Pow(allPassWarp,2))*Matlab.sin(f), 
                (1 + Math.Pow(allPassWarp,2))*Matlab.cos(f) + 2*allPassWarp);
            // Swapping the x and y roles in interp1 inverts the warp, so fInvWarped[i] is the
            // linear frequency that warps onto f[i].
            Vector fInvWarped = Matlab.interp1(tr, f, f);
            var w = Matlab.abs(Matlab.freqz(window, 1, f));
            var nBan = numberOfCompressorBands;
            var warpConversionMatrix = Matrix.Zeros(nBan, Matlab.length(frequencyTarget));
            // Each iteration writes only its own row k, so the parallel loop shares the matrix
            // without overlapping writes.
            Parallel.For(0, nBan, k =>
            {
                // Centre bin of band k; with nBan = 17, band 1 gives round(8191/16) = 512. Needs
                // nBan >= 2, because the ratio divides by nBan - 1.
                var sk = (int) Math.Round(((double) k / (nBan - 1)) * (nFreqs - 1));
                var wLow = Vector.Zeros(nFreqs);
                // wLow holds w shifted up to start at bin sk, with the bins below sk filled by w
                // mirrored about sk.
                wLow[slice.init(sk, nFreqs - sk, 1)] = w[slice.init(0, nFreqs - sk, 1)];
                wLow[slice.init(sk - 1, sk, -1)] = w[slice.init(1, sk, 1)];
                var wHigh = Vector.Zeros(nFreqs);
                // wHigh is the matching copy that ends just past bin sk: w shifted down by sk+1,
                // with the top bins filled by its mirror.
                wHigh[slice.init(nFreqs - 1, sk + 1, -1)] = w[slice.init(nFreqs - sk - 1, sk + 1, 1)];
                wHigh[slice.init(0, nFreqs - sk - 1, 1)] = w[slice.init(sk + 1, nFreqs - sk - 1, 1)];
                // Root-sum-of-squares of the two halves gives a magnitude curve centred on bin sk.
                var frw = Matlab.sqrt((wLow ^ 2) + (wHigh ^ 2));
                var frw2 = Matlab.interp1(f, frw, fInvWarped);
                // Normalizing after warping makes each row peak at 1 before it is resampled onto
                // the target grid.
                frw2 /= Matlab.max(frw2);
                var frw3 = Matlab.interp1(f, frw2, frequencyTarget);
                warpConversionMatrix.SetRowVector(frw3, k);
            });
            return warpConversionMatrix;
        }

        /// <summary>
        /// Numerator and denominator of the anti-aliasing filter, in the form freqz expects.
        /// </summary>
        public class AntiAliasingFilter
        {
            public Vector Denominator { get; internal set; }
            
            public Vector Numerator { get; internal set; }
        }

        /// <summary>
        /// Needs AntiAliasingCoefficients to be set; it passes on the B and A coefficient vectors
        /// without copying them itself.
        /// </summary>
        public AntiAliasingFilter ReadAntiAliasingFilter()
        {
            return new AntiAliasingFilter
            {
                Numerator = AntiAliasingCoefficients.B.Coefficients,
                Denominator = AntiAliasingCoefficients.A.Coefficients
            };
        }


        /// <summary>
        /// Must run once, before InitializationAfgc, because it rewrites RawFront, RawRear, RawMie
        /// and BulkDelays in place. A second call would shift them again.
        /// </summary>
        public void InitializationDfsInit()
        {
            var maxRawFrt = Matlab.maxi(Matlab.abs(RawFront));
            var processDelay = 0;
            // A process delay is applied only when maxRawFrt exceeds one block and at least one of
            // the first BlockSize front samples is nonzero.
            if ((maxRawFrt > BlockSize)
                && (Matlab.any(Matlab.abs(RawFront[slice.init(0, BlockSize, 1)]) > 0)))
            {
                // With BlockSize 32: a value of 70 gives 64, 40 gives 32, and 20 leaves the delay
                // at 0.
                processDelay = maxRawFrt > 2 * BlockSize ? 2 * BlockSize : BlockSize;
                // The left circular shift moves the response earlier, and the prepended zeros then
                // make the vector processDelay samples longer.
                RawFront = Matlab.circshift(RawFront, -processDelay);
                RawFront = Matlab.valcat(Vector.Zeros(processDelay), RawFront);
            }

            if (DfsType == DfsType.TypeOmniAndDual || DfsType == DfsType.TypeOmniAndDualAndTriple)
            {
                if (processDelay > 0)
                {
                    // The rear and Mie responses get the same shift, so all chains stay
                    // time-aligned with the front response.
                    RawRear = Matlab.circshift(RawRear, -processDelay);
                    RawRear = Matlab.valcat(Vector.Zeros(processDelay), RawRear);
                    
                    if (DfsType == DfsType.TypeOmniAndDualAndTriple)
                    {
                        RawMie = Matlab.circshift(RawMie, -processDelay);
                        RawMie = Matlab.valcat(Vector.Zeros(processDelay), RawMie);    
                    }
                }
            }
            else
            {
                // Single-microphone types drop the rear and Mie responses, so later code must not
                // read them.
                RawRear = null;
                RawMie = null;
            }            
            
            // Element-wise over every microphone: each bulk delay gains the process delay and
            // loses one sample, e.g. 5 becomes 4 + processDelay.
            BulkDelays = processDelay + BulkDelays - 1;
            
            if (DfsType == DfsType.TypeOmniAndDualAndTriple)
                BulkDelayMie = processDelay + BulkDelayMie - 1;
        }
    
        /// <summary>
        /// Needs every input property set and InitializationDfsInit already run. It calls
        /// ConstructDirectionalChainResponseDictionary, which uses Dictionary.Add, so a second call
        /// on the same instance throws on duplicate keys.
        /// </summary>
        public void InitializationAfgc(Blackboard blackboard)
        {
            // The blackboard's DFS type decides whether the Mie headroom is computed, while the
            // DfsType property drives the other branches.
            var dfsType = blackboard.Properties.GetDfsType();

            Vector evaluationFrequencyVector = Matlab.linspace(0, 1,128) * Math.PI;
            var antiAliasingFilter = ReadAntiAliasingFilter();
            var antiAaLargestAttenuation = Matlab.abs(Matlab.freqz(antiAliasingFilter.Numerator, 
                antiAliasingFilter.Denominator, 
                evaluationFrequencyVector));
            // The element-wise minimum keeps, at each of the 128 frequencies, the stronger
            // attenuation of the anti-aliasing filter and the window-tune filter.
            antiAaLargestAttenuation = Matlab.min(antiAaLargestAttenuation,
                Matlab.abs(Matlab.freqz(WindowTuneB.ToArray(), WindowTuneA.ToArray(),
                    evaluationFrequencyVector)));
            // Scaling by 4 raises this combined window by about 12 dB before it weights the
            // spectra.
            antiAaLargestAttenuation = antiAaLargestAttenuation * 4;

            
            var nFilterDelay = Matlab.length(RawFront); 

            // IIR filter for evaluation model errors.
            var filterBSca = FixedFeedbackCorrectionFilter.OutScale 
                              * FixedFeedbackCorrectionFilter.BScale 
                              * FixedFeedbackCorrectionFilter.B;
            // A leading 1 is prepended as a0, so the stored A coefficients are the feedback terms
            // only.
            var filterASca = Matlab.valcat(1, FixedFeedbackCorrectionFilter.AScale * FixedFeedbackCorrectionFilter.A);

            var rawFrontTooBigInputGain = Vector.Zeros(nFilterDelay);
            // A unit impulse at the front bulk delay plus one, filtered through the model, gives
            // the modelled front path with the same length as RawFront.
            rawFrontTooBigInputGain[(int) BulkDelays[0] + 1] = 1;
            
            rawFrontTooBigInputGain = Matlab.filter(filterBSca, filterASca, rawFrontTooBigInputGain);

            // Evaluate model error for the rear chain
            Vector rawRearTooBigInputGain = null;
            if (DfsType == DfsType.TypeOmniAndDual || DfsType == DfsType.TypeOmniAndDualAndTriple)
            {
                if (BulkDelays.Length > 0)
                {
                    rawRearTooBigInputGain = Vector.Zeros(nFilterDelay);
                    rawRearTooBigInputGain[(int) BulkDelays[1] + 1] = 1;
                    rawRearTooBigInputGain = Matlab.filter(filterBSca, filterASca, rawRearTooBigInputGain);
                    // The rear model also passes through the scaled C FIR after the shared IIR.
                    rawRearTooBigInputGain = Matlab.filter(FixedFeedbackCorrectionFilter.CScale * FixedFeedbackCorrectionFilter.C, 1, 
                        rawRearTooBigInputGain);
                }
            }
            // Evaluate model error for THREE-MIC chains

            var headroomSummation = 0.0;
            Vector rawMieTooBigInputGain = null;
            const double modelHeadroom = 10.0;
            
            // Signal-to-model-error ratio in dB: raw energy over residual energy. A raw response
            // ten times the residual in amplitude gives 10*log10(100) = 20 dB.
            var headroomRawFrt = modelHeadroom * Math.Log10(
                                     Matlab.sum(RawFront ^ 2) / Matlab.sum((RawFront - rawFrontTooBigInputGain) ^ 2));
            // The smaller of the cap and the measured ratio is used, and it is stored negated as
            // the minimum beta.
            var betaMaxForModelErrors = Math.Min(LBHeadroom, headroomRawFrt);
            BetaMinBte = - betaMaxForModelErrors;
            if (dfsType == DfsType.TypeOmniAndDualAndTriple)
            {
                var filterBScaMie = FixedFeedbackCorrectionFilter.OutScale *
                                     FixedFeedbackCorrectionFilter.BScaleMie
                                     * FixedFeedbackCorrectionFilter.BMie;
                var filterAScaMie = Matlab.valcat(1,
                    FixedFeedbackCorrectionFilter.AScaleMie * FixedFeedbackCorrectionFilter.AMie);
                
                rawMieTooBigInputGain = Vector.Zeros(nFilterDelay);
                rawMieTooBigInputGain[(int)BulkDelayMie[0] + 1] = 1;
                // The Mie model uses its own B/A coefficients and scales, but the same output
                // scale as the front.
                rawMieTooBigInputGain = Matlab.filter(filterBScaMie, filterAScaMie, rawMieTooBigInputGain);
                
                var headroomRawMie = modelHeadroom * Math.Log10(
                                         Matlab.sum(RawMie ^ 2) / Matlab.sum((RawMie - rawMieTooBigInputGain) ^ 2));
                headroomSummation = Math.Min(LBHeadroom, headroomRawMie);
                BetaMinMie = -headroomSummation;
            }
            ConstructDirectionalChainResponseDictionary(blackboard);
            // 8 modes, or 10 when the deep-neural-network option adds the two DirEta modes.
            var nModes = _directionalChainResponseDictionary.Count;
            var hasDnnExtensionLicense = blackboard.Properties.GetDeepNeuralNetworkAvailable();

            // Omni returns early with zero gain tables and scales, before anything is written to
            // the script writer.
            if (DfsType == DfsType.TypeOmni)
            {
                DirGainBte = Matrix.Zeros(hasDnnExtensionLicense ? 10 : 8, 17);
                DirGainMie = Matrix.Zeros( 8, 17);
                DirGainScaleBte = 0;
                DirGainScaleMie = 0;
                return;
            }
            // The BTE gains are always computed against the front model, using the front headroom
            // limit.
            var (dirGainBte, dirGainScaleBte) = CalculateDirectionalGains(blackboard, nModes, rawFrontTooBigInputGain, rawMieTooBigInputGain,
                evaluationFrequencyVector, antiAaLargestAttenuation, betaMaxForModelErrors, RawMie, RawFront, RawRear, rawRearTooBigInputGain,
                SCompMie, LBHeadroom, InputModeForAfgc.Bte);
            var dirGainMieScaleForModes = 0.0;
            // Without a Mie chain, the Mie table stays all zeros with scale 0.
            var dirGainMieModes = Matrix.Zeros(nModes, NumberOfCompressorBands);
            if (DfsType == DfsType.TypeOmniAndDualAndTriple)
            {
                (dirGainMieModes, dirGainMieScaleForModes) = CalculateDirectionalGains(blackboard, nModes,
                    rawFrontTooBigInputGain, rawMieTooBigInputGain,
                    evaluationFrequencyVector, antiAaLargestAttenuation, headroomSummation, RawMie, RawFront, RawRear,
                    rawRearTooBigInputGain,
                    SCompMie, LBHeadroom, InputModeForAfgc.Mie);
            }
            DirGainScaleBte = (int)dirGainScaleBte;
            DirGainScaleMie = (int)dirGainMieScaleForModes;
            DirGainBte = dirGainBte;
            if (blackboard.Properties.GetDeepNeuralNetworkAvailable())
            {
                // With the deep-neural-network option, only the first 8 mode rows of the Mie table
                // are kept.
                DirGainMie = dirGainMieModes[slice.init(0, 8)];
            }
            else
            {
                DirGainMie = dirGainMieModes;
            }

            // Records the results under fixed keys; the scales are written as doubles.
            var scriptWriter = DfsModellerScriptWriter.GetInstance;
            scriptWriter.Write("Afgc.DnnCalibration", hasDnnExtensionLicense);
            scriptWriter.Write("Afgc.DirGainBte", DirGainBte);
            scriptWriter.Write("Afgc.DirGainMie", DirGainMie);
            scriptWriter.Write("Afgc.DirGainScaleBte", (double)DirGainScaleBte);
            scriptWriter.Write("Afgc.DirGainScaleMie", (double)DirGainScaleMie);
        }

        /// <summary>
        /// Returns per-band dB levels of the raw path, the model path and their difference. The
        /// difference is raised by the headroom, e.g. 20 dB multiplies it by 10^(20*0.05) = 10.
        /// </summary>
        public Vector AfgcInitProcessResponses(Vector raw, Vector response, 
            Vector frequency, Vector windowIncludingAntiAliasing, double headroom)
        {
            // Converting to dB here and back two lines down returns |H_raw| again, so the raw
            // magnitude reaches the next call in linear units.
            var freqResponseLevelRaw = -20 * Matlab.log10(Matlab.abs(Matlab.freqz(raw, 1, frequency)));
            var respPathResponseLevel = Matlab.abs(Matlab.freqz(response, 1, frequency));
            var rawPathResponseLevel = Matlab.pow(10, -freqResponseLevelRaw / 20);
            var responseResponse = Matlab.freqz(response, 1, frequency);
            var rawResponse = Matlab.freqz(raw, 1, frequency);
            var responseBasedOnModelingError =
                Matlab.abs((Complex)Math.Pow(10, headroom * 0.05) * ((ComplexVector)rawResponse -
                                                              (ComplexVector)responseResponse));
            return GetFeedbackPathReferenceGains(respPathResponseLevel, rawPathResponseLevel,
                responseBasedOnModelingError, windowIncludingAntiAliasing);
        }

        /// <summary>
        /// For each band row of WarpConversionMatrix, weights the three windowed magnitude spectra
        /// by that row. It computes energy-normalized and peak levels in dB for each, six
        /// candidates in all, and keeps the largest.
        /// </summary>
        public Vector GetFeedbackPathReferenceGains(Vector internalFeedbackReference, 
            Vector initializationFeedbackPath,
            Vector responseBasedOnModelingError, 
            Vector windowIncludingAntiAliasing)
        {
            var nFreqRows = WarpConversionMatrix.RowCount;
            var respPathResponseLevel2 = Matlab.abs(internalFeedbackReference * windowIncludingAntiAliasing);
            var rawFrtResponse2 = Matlab.abs(initializationFeedbackPath * windowIncludingAntiAliasing);
            var responseBasedOnModelingError2 = Matlab.abs(responseBasedOnModelingError * windowIncludingAntiAliasing);
            var feedbackPathReferenceGain = Vector.Zeros(nFreqRows);
            // Starts at -200 dB; every entry of row n is overwritten before that row's maximum is
            // taken.
            var wrCandidates = -200 * Matrix.Ones(nFreqRows, 6);
            Parallel.For(0, nFreqRows, n =>
            {
                var warpedConversion = WarpConversionMatrix.GetRowVector(n);
                // Each row is scaled to a peak of 1, so the peak candidates are not biased by the
                // band's height.
                warpedConversion /= Matlab.max(warpedConversion);
                // Subtracting this energy turns the sum into a weighted mean level. With a flat
                // 0.5 response over weights of 1, both the mean and the peak give about -6.02 dB.
                var warpedConvEnergySum = 10 * Math.Log10(Matlab.sum(warpedConversion ^ 2));
                var responsePath = respPathResponseLevel2 * warpedConversion;
                wrCandidates[n, 0] = 10 * Math.Log10(Matlab.sum(responsePath ^ 2)) 
                                     - warpedConvEnergySum;
                wrCandidates[n, 1] = 20 * Math.Log10(Matlab.max(responsePath));
                var rawPathResponse = rawFrtResponse2 * warpedConversion;
                wrCandidates[n, 2] = 10 * Math.Log10(Matlab.sum(rawPathResponse ^ 2))
                                    - warpedConvEnergySum;
                wrCandidates[n, 3] = 20 * Math.Log10(Matlab.max(rawPathResponse)); 
                var responseBasedOnModelingError3 = 
                responseBasedOnModelingError2 * warpedConversion;
                wrCandidates[n, 4] = 10 * Math.Log10(Matlab.sum(responseBasedOnModelingError3 ^ 2))
                                    - warpedConvEnergySum;
                wrCandidates[n, 5] = 20 * Math.Log10(Matlab.max(responseBasedOnModelingError3));
                // The reference gain of band n is the worst case, the maximum of all six
                // candidates.
                feedbackPathReferenceGain[n] = Matlab.max(wrCandidates.GetRowVector(n));
            });
            return feedbackPathReferenceGain;
        }
        
        /// <summary>
        /// Returns a mode-by-band linear gain matrix scaled into the range up to 1 by a power of
        /// two, together with that exponent. Each row is the largest dB increase over the current
        /// configuration's reference gains across the four bass-boost levels of that mode's chain.
        /// </summary>
        public (Matrix DirGain, double DirGainScale) 
            CalculateDirectionalGains(Blackboard blackboard, 
            int nModes,
            Vector respFront, 
            Vector respMie, 
            Vector f, 
            Vector w, 
            double headroom, 
            Vector rawMie,
            Vector rawFront,
            Vector rawRear,
            Vector respRear,
            FilterCoefficients sCompMie,
            double lBHeadroom,
            InputModeForAfgc inputModeType)
        {
            var nCompressorBands = blackboard.Properties.GetNumberOfCompressorBands();
            var dirGain = Matrix.Zeros(nModes, nCompressorBands);
            // Baseline per-band levels of the selected microphone's raw and model responses, which
            // every chain result is compared with.
            var currentPairConfig = (inputModeType == InputModeForAfgc.Mie) 
                ? AfgcInitProcessResponses(rawMie, respMie, f, w, headroom) 
                : AfgcInitProcessResponses(rawFront, respFront, f, w, headroom);
            // One row per bass-boost level, overwritten for each mode.
            var referenceGain = Matrix.Zeros(4, nCompressorBands);
            var modeIndex = 0;

            var chainResponseDictionaries = _directionalChainResponseDictionary;
            
            // modeIndex follows the dictionary's enumeration order, so each row of dirGain
            // corresponds to that order.
            foreach (var chainResponsesDictionary in chainResponseDictionaries)
            {
                var directionalChainResponsesModesDictionary = chainResponsesDictionary.Value;
                const int nResponseModes = 4;
                
                for (var iResponseMode = 0;
                    iResponseMode < nResponseModes;
                    iResponseMode++)
                {
                    // Row 0 holds High and row 3 holds Low; each lookup throws if the mode's entry
                    // lacks that level.
                    var chainResponseBassBoostMapping = new Dictionary<int, ChainResponseBassBoostLevel>
                    {
                        {0, ChainResponseBassBoostLevel.High},
                        {1, ChainResponseBassBoostLevel.Med},
                        {2, ChainResponseBassBoostLevel.Mild},
                        {3, ChainResponseBassBoostLevel.Low}
                    };
                    var chainResponses = directionalChainResponsesModesDictionary[
                        chainResponseBassBoostMapping[iResponseMode]];
                    
                    var f_A = blackboard.Properties.GetFrmFilterCoefficients();
                    var inputCalibrationProductionOffset = blackboard.Properties.GetInputCalibrationProductionOffset();
                    // Converts the production offset from dB to linear; 6 dB gives about 1.995,
                    // which scales only the FRM numerator.
                    var ampOffsetFactor = Math.Pow(10, inputCalibrationProductionOffset / 20);
                    // Only the first A coefficient is kept, after a leading 1, so both filters are
                    // first-order in the denominator.
                    var f_AFRM = new FilterCoefficients(f_A.B * ampOffsetFactor, new double[]{1, f_A.A.First()});
                    var fZoomRear = blackboard.Properties.GetZoomRearFilterCoefficients();
                    var f_AZoomRear = new FilterCoefficients(fZoomRear.B, new double[]{1, fZoomRear.A.First()}); 
                    var (refRespChain, respChain) = ExtractDualResponses(rawFront, respFront, rawRear,respRear, f_AFRM, f_AZoomRear, chainResponses);

                    if (inputModeType == InputModeForAfgc.Mie)
                    {
                        
                        // For the Mie input, the Mie microphone's raw and model responses pass
                        // through the chain's Mie response and sCompMie, then are added to the
                        // dual-microphone sums.
                        var refRespChainMieTmp = Matlab.filter(chainResponses[ChainResponseInputMode.Mie], 1,
                            rawMie);
                        refRespChainMieTmp = Matlab.filter(sCompMie.B, 1, refRespChainMieTmp);
                        var respChainMieTmp = Matlab.filter(chainResponses[ChainResponseInputMode.Mie], 1, 
                            respMie);
                        respChainMieTmp = Matlab.filter(sCompMie.B, 1, 
                            respChainMieTmp);
                        refRespChain = refRespChain + refRespChainMieTmp;
                        respChain = respChain + respChainMieTmp;
                    }
                    
                    // Same signal-to-model-error ratio as in InitializationAfgc, now for the whole
                    // chain and capped by lBHeadroom.
                    var refMaxLevel = 10 * Math.Log10(Matlab.sum(
                        (refRespChain) ^ 2)
                        / Matlab.sum((refRespChain - respChain) ^ 2));
                    var maxHeadroom = Math.Min(lBHeadroom, refMaxLevel);

                    var tmp = AfgcInitProcessResponses(refRespChain, respChain, f, w, maxHeadroom);
                    // A positive value in a band means the chain has more reference gain there
                    // than the current configuration, in dB.
                    referenceGain.SetRowVector(tmp - currentPairConfig, iResponseMode);
                }
                // Element-wise maximum over the four bass-boost rows, i.e. the worst case per
                // band.
                var maxForChains = Matlab.max(Matlab.max(Matlab.max(referenceGain.GetRowVector(0),
                                        referenceGain.GetRowVector(1)),
                                        referenceGain.GetRowVector(2)),
                                        referenceGain.GetRowVector(3));
                if (!chainResponsesDictionary.Key.Equals(AfgcDirectionalChainResponsesModes.Mie))
                {
                    // Converts the dB difference to linear gain: 6 dB becomes about 2.
                    dirGain.SetRowVector(Matlab.pow(10,0.05*maxForChains), modeIndex);
                }
                else
                {
                    // The Mie mode writes row 0 and not modeIndex: unity gain for BTE input, the
                    // computed gain for Mie input.
                    dirGain.SetRowVector(inputModeType == InputModeForAfgc.Bte 
                        ? Matlab.ones(maxForChains.Length) 
                        : Matlab.pow(10,0.05*maxForChains), 0);
                }
                modeIndex++;
            }
            var maxDirBuildGain = new Vector();
            for (var i = 0; i < nCompressorBands; i++)
            {
                // Concatenating the columns flattens the whole matrix, so the maximum below runs
                // over every mode and band.
                maxDirBuildGain = Matlab.valcat(maxDirBuildGain, dirGain.GetColumnVector(i));
            }

            var maxDirGain = maxDirBuildGain.Max();
            var scaleDirGain = 0.0;
            if (maxDirGain > 1)
            {
                // Smallest exponent that brings the maximum to at most 1; a maximum of 5.3 gives
                // ceil(2.41) = 3, and dividing by 8 leaves 0.6625.
                scaleDirGain = Math.Ceiling(Math.Log(maxDirGain,2));

            }

            var nModeRows = dirGain.RowCount;
            var nCompressorBandsColumns = dirGain.ColumnCount;
            // When the maximum is at most 1 the scale stays 0, and the matrix is returned
            // unscaled.
            if (scaleDirGain.ToInt24() != 0)
            {
                for (var iRow = 0; iRow < nModeRows; iRow++)
                {
                    for (var  iColumn = 0; iColumn < nCompressorBandsColumns; iColumn++)
                    {
                        dirGain[iRow, iColumn] /= Math.Pow(2, scaleDirGain);
                    }
                }
            }
            return (dirGain, scaleDirGain);
        }

        /// <summary>
        /// Adds eight modes in a fixed order, with Mie first, plus DirEtaBilMix0 and DirEtaBilMix1
        /// when the deep-neural-network option is available. Dictionary.Add throws if any key is
        /// already present.
        /// </summary>
        public void ConstructDirectionalChainResponseDictionary(Blackboard blackboard)
        {
            var directionalityCalibrationImport = blackboard.Properties.GetDirectionalityCalibrationData();
            var monBilMix0ChainResponses = directionalityCalibrationImport.FixedDirectionalityMonBilMix0();
            var monBilMix1ChainResponses = directionalityCalibrationImport.FixedDirectionalityMonBilMix1();
            var pr2MicsChainResponses = directionalityCalibrationImport.FixedDirectionalityPinnaRestorationTwoMicsImpulses();
            var dirBimMix0ChainResponses = directionalityCalibrationImport.FixedDirectionalityDirBilMix0Impulses();
            var dirBilMix1ChainResponses = directionalityCalibrationImport.FixedDirectionalityDirBilMix1Impulses();
            var besMonChainResponses = directionalityCalibrationImport.BESMonitorImpulse();

            var mieDirectionalResponses = new DirChainResponses();
            // The Mie and Omni modes use the same three blackboard vectors for every bass-boost
            // level.
            Array values = Enum.GetValues(typeof(ChainResponseBassBoostLevel)); 
            foreach (ChainResponseBassBoostLevel xType in values)
            {
                mieDirectionalResponses.Add(xType, new ChainResponses
                {
                    {
                        ChainResponseInputMode.Front,
                        (Vector) blackboard.Properties["FixedDirectionalityFrontRespMie"].Value
                    },
                    {
                        ChainResponseInputMode.Rear,
                        (Vector) blackboard.Properties["FixedDirectionalityRearRespMie"].Value
                    },
                    {
                        ChainResponseInputMode.Mie,
                        (Vector) blackboard.Properties["FixedDirectionalityMieRespMie"].Value
                    }
                });
            }
            var omniDirectionalResponses = new DirChainResponses();
            foreach (ChainResponseBassBoostLevel xType in values)
            {
                // Omni uses the Mie response for the front input and the rear response for both
                // the rear and Mie inputs.
                omniDirectionalResponses.Add(xType,
                    new ChainResponses
                    {
                        {
                            ChainResponseInputMode.Front,
                            (Vector) blackboard.Properties["FixedDirectionalityMieRespMie"].Value
                        },
                        {
                            ChainResponseInputMode.Rear,
                            (Vector) blackboard.Properties["FixedDirectionalityRearRespMie"].Value
                        },
                        {
                            ChainResponseInputMode.Mie,
                            (Vector) blackboard.Properties["FixedDirectionalityRearRespMie"].Value
                        }
                    });
            }

            _directionalChainResponseDictionary.Add(AfgcDirectionalChainResponsesModes.Mie, mieDirectionalResponses);
            _directionalChainResponseDictionary.Add(AfgcDirectionalChainResponsesModes.MonBilMix0, monBilMix0ChainResponses);
            _directionalChainResponseDictionary.Add(AfgcDirectionalChainResponsesModes.MonBilMix1, monBilMix1ChainResponses);
            _directionalChainResponseDictionary.Add(AfgcDirectionalChainResponsesModes.Pr2Mic, pr2MicsChainResponses);
            _directionalChainResponseDictionary.Add(AfgcDirectionalChainResponsesModes.DirBilMix0, dirBimMix0ChainResponses);
            _directionalChainResponseDictionary.Add(AfgcDirectionalChainResponsesModes.DirBilMix1, dirBilMix1ChainResponses);
            _directionalChainResponseDictionary.Add(AfgcDirectionalChainResponsesModes.Omni, omniDirectionalResponses);
            _directionalChainResponseDictionary.Add(AfgcDirectionalChainResponsesModes.BesMon, besMonChainResponses);
            
            var hasDnnExtensionLicense = blackboard.Properties.GetDeepNeuralNetworkAvailable();

            // Without the option, the dictionary ends with 8 entries, matching the 8-row zero
            // table used for Omni.
            if (!hasDnnExtensionLicense)
            {
                return;
            }

            var dirEtaBilMix0ChainResponses = directionalityCalibrationImport.FixedDirectionalityDirEtaBilMix0Impulses();
            var dirEtaBilMix1ChainResponses = directionalityCalibrationImport.FixedDirectionalityDirEtaBilMix1Impulses();
            _directionalChainResponseDictionary.Add(AfgcDirectionalChainResponsesModes.DirEtaBilMix0, dirEtaBilMix0ChainResponses);
            _directionalChainResponseDictionary.Add(AfgcDirectionalChainResponsesModes.DirEtaBilMix1, dirEtaBilMix1ChainResponses);
        }

        /// <summary>
        /// Chooses which microphone's raw and model responses CalculateDirectionalGains compares
        /// against.
        /// </summary>
        public enum InputModeForAfgc
        {
            Mie = 0,
            Bte = 1,
        }
        
        /// <summary>
        /// Keys of the chain-response dictionary. Mie has special row handling, and the two DirEta
        /// modes exist only with the deep-neural-network option.
        /// </summary>
        public enum AfgcDirectionalChainResponsesModes
        {
            Mie = 0,
            MonBilMix0,
            MonBilMix1,
            Pr2Mic,
            DirBilMix0,
            DirBilMix1,
            Omni,
            BesMon,
            DirEtaBilMix0,
            DirEtaBilMix1
        }
    }
}
