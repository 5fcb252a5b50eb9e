/*
 * Holds one channel's averaged spectra, read from the calibration firmware, and exposes them
 * scaled and, for the cross terms, normalised. The constructor reads the six raw vectors, the bit
 * shift and the round count once. Each property getter then recomputes its result from those raw
 * fields on every call, and nothing is cached. ScaleData multiplies by 2^(2*bitshift)/rounds. The
 * correction vectors are built from the unscaled raw fields and multiply the real and imaginary
 * cross terms element by element, before fftf and fconjr pair them into complex vectors.
 */
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku2.Calibration
{
    internal class CalibrationData
    {
        private readonly int _bitshift;
        private readonly int _rounds;
        private readonly Vector _fconjf;
        private readonly Vector _rconjr;
        private readonly Vector _refftf;
        private readonly Vector _imfftf;
        private readonly Vector _refconjr;
        private readonly Vector _imfconjr;

        public CalibrationData(ReadOnlyDictionary<string, VariableSymbol> appFirmwareVariableSymbols, Channel channel)
        {
            _bitshift = appFirmwareVariableSymbols.GetBitShiftAll(channel);
            // Clamps the round count to at least 1 so ScaleData never divides by zero or by a
            // negative count; a firmware value of 0 or -3 becomes 1.
            _rounds = System.Math.Max(appFirmwareVariableSymbols.GetRounds(channel), (short)1);
            _fconjf = appFirmwareVariableSymbols.GetDirFiltersState(channel);
            _rconjr = appFirmwareVariableSymbols.GetMagState(channel);
            _refconjr = appFirmwareVariableSymbols.GetRepState(channel);
            _imfconjr = appFirmwareVariableSymbols.GetImgState(channel);
            _refftf = appFirmwareVariableSymbols.GetFftFRe(channel);
            _imfftf = appFirmwareVariableSymbols.GetFftFIm(channel);
        }

        /// <summary>
        /// f(w)f(w)*
        /// </summary>
        public Vector fconjf
        {
            get { return ScaleData(_fconjf); }
        }

        /// <summary>
        /// r(w)r(w)*
        /// </summary>
        public Vector rconjr
        {
            get { return ScaleData(_rconjr); }
        }

        /// <summary>
        /// Re{f(w)r(w)*}
        /// </summary>
        public Vector refftf
        {
            get { return ScaleData(_refftf) * correction4f; }
        }

        /// <summary>
        /// Im{f(w)r(w)*}
        /// </summary>
        public Vector imfftf
        {
            get { return ScaleData(_imfftf) * correction4f; }
        }

        /// <summary>
        /// Re{r(w)f(w)*}
        /// </summary>
        public Vector refconjr
        {
            get { return ScaleData(_refconjr) * correction4fconjr; }
        }

        /// <summary>
        /// Im{r(w)f(w)*}
        /// </summary>
        public Vector imfconjr
        {
            get { return ScaleData(_imfconjr) * correction4fconjr; }
        }   

        /// <summary>
        /// f(w)r(w)*
        /// </summary>
        public ComplexVector fconjr
        {
            get { return ComplexVector.Create(refconjr, imfconjr); }
        }
       
        /// <summary>
        /// f(w)r(w)*
        /// </summary>
        public ComplexVector fftf
        {
            get { return ComplexVector.Create(refftf, imfftf); }
        }
        
        /// <summary>
        /// Apply signal corrections to f(w)r(w)*
        /// </summary>
        public Vector correction4fconjr
        {
            get { return CalculateCorrection4FConjR(_fconjf, _rconjr, _refconjr, _imfconjr); }
        }
        
        /// <summary>
        /// Apply signal corrections to f(w)r(w)*
        /// </summary>
        public Vector correction4f
        {
            get { return CalculateCorrection4F(_fconjf, _refftf, _imfftf); }
        }

        private Vector ScaleData(Vector vector)
        {
            // Example: bitshift 3 and rounds 2 give 2^6/2 = 32, so every element is multiplied by
            // 32.
            return vector*((System.Math.Pow(2, 2*_bitshift))/_rounds);
        }

        private static Vector CalculateCorrection4FConjR(Vector symb1, Vector symb2, Vector symb3, Vector symb4)
        {
            // Elementwise, symb1*symb2 divided by symb3^2 + symb4^2, that is fconjf times rconjr
            // over the squared magnitude of the refconjr/imfconjr pair.
            var cor4FConjR = (symb1 * symb2) / (Matlab.pow(symb3, 2) + Matlab.pow(symb4, 2));
            var m = Matlab.sqrt(cor4FConjR);
            // Where the numerator is almost zero the entry is forced to 0, which also covers bins
            // where the denominator is zero too and 0/0 would give NaN.
            m[(symb1 * symb2).AlmostEqual(0)] = 0;
            return m;
        }

        private static Vector CalculateCorrection4F(Vector symb1, Vector symb2, Vector symb3)
        {
            var cor4F = Matlab.pow(symb2, 2) + Matlab.pow(symb3, 2);
            // Example: symb1 = 4, symb2 = 1 and symb3 = 1 give sqrt(4/2), about 1.414.
            var m = Matlab.sqrt(symb1 / cor4F);
            // Bins where symb1 is almost zero are set to 0 regardless of the denominator.
            m[symb1.AlmostEqual(0)] = 0;
            return m;
        }
    }
}
