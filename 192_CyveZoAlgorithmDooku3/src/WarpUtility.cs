/*
 * Converts fitting parameters into fixed-point values for the signal processor and back. Gain
 * guard compression interpolates soft and loud handle gains onto band centre frequencies and turns
 * them into an offset and a Q15 slope. Calibration values are packed either as 6-bit fields, five
 * to every two 16-bit words, or as bytes, two to a word, and each packing has an unpacking
 * inverse. Time constant helpers convert smoothing times to per-block DSP-dB steps, normalise them
 * against a power-of-two scale, solve adaptive attack and release coefficients, and pair values
 * into 32-bit words with DspConverters.ToXY. All methods are static and share only the calibration
 * range constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Velvanex.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku3
{
    public static class WarpUtility
    {
        /// <summary>
        /// Calibration values span -31 to 32; subtracting the minimum maps them to 0..63, which
        /// fits the 6-bit fields used by the pack and unpack pair.
        /// </summary>
        private const int SystemCalibrationMaximum = 32;
        private const int SystemCalibrationMinimum = -31;


        /// <summary>
        /// Selects the attack or the release formula in SmoothTimeConstants.
        /// </summary>
        public enum TimeConstant
        {
            Attack,
            Release
        }

        /// <summary>
        /// Returns the gain extended back to 0 dB input for each band, in DSP dB, and the per-band
        /// gain slope scaled by 32767. Returns null when either gain array is missing or does not
        /// match the handle count.
        /// </summary>
        public static Tuple<short[], short[]> CalculateFullOnGainGuardCompression(GainCurveConfigurationType gainCurveConfiguration, int[] gainHandleFrequencies, IList<int> bandCenterFrequencies, double[] maximumSoftGain, double[] maximumLoudGain)
        {
            var powerBandLevels = GainCurveConfigurationConvert.ToArray(gainCurveConfiguration);

            var inputLevel = 0.0;
            // inputLevel is the reciprocal of the span between the first and last power band
            // levels, e.g. 1/30 for 50 and 80; with one power band it stays 0, making the slope
            // zero.
            if (gainCurveConfiguration != GainCurveConfigurationType.OnePowerBand)
            {
                inputLevel = 1.0 / (powerBandLevels.Last() - powerBandLevels.First());
            }

            if (maximumSoftGain == null || maximumLoudGain == null || (maximumSoftGain.Length != gainHandleFrequencies.Length) || (maximumLoudGain.Length != gainHandleFrequencies.Length))
            {
                return null;
            }

            // Soft gains at the handle frequencies are linearly interpolated onto each band centre
            // frequency and serve as the gain at the first power band level.
            var calculatedOffset = InterpolationOneDimension(gainHandleFrequencies, maximumSoftGain, bandCenterFrequencies);
            // The slope is loud minus soft gain over the level span: soft 20 dB and loud 14 dB
            // with levels 50 and 80 give (14 - 20)/30 = -0.2.
            var fullOnGainCompression = (InterpolationOneDimension(gainHandleFrequencies, maximumLoudGain, bandCenterFrequencies) - calculatedOffset) * inputLevel;
            // Extends the gain line back to 0 dB input: 20 - (-0.2 × 50) = 30 dB, which is then
            // converted to DSP dB.
            var fullOnGainInput = ConversionsExtensions.ToDSPdB(calculatedOffset - (fullOnGainCompression * powerBandLevels.First()));
            // Scales the slope to Q15 and rounds it: -0.2 × 32767 = -6553.4 becomes -6553. The
            // short cast holds the result only for slopes between -1 and 1.
            var fullOnGainOutput = Matlab.round(fullOnGainCompression * 32767).Select(s => (short)s).ToArray();
            return Tuple.Create(fullOnGainInput, fullOnGainOutput);
        }

        /// <summary>The same guards for a Dooku2 gain curve configuration, whose power bands are listed alike.</summary>
        public static Tuple<short[], short[]> CalculateFullOnGainGuardCompression(Dooku2.GainCurveConfigurationType gainCurveConfiguration, int[] gainHandleFrequencies, IList<int> bandCenterFrequencies, double[] maximumSoftGain, double[] maximumLoudGain) =>
            CalculateFullOnGainGuardCompression((GainCurveConfigurationType)gainCurveConfiguration, gainHandleFrequencies, bandCenterFrequencies, maximumSoftGain, maximumLoudGain);

        // Pack an array of int values in range -31 and +32 with step 1 into an array of short values
        public static short[] PackSystemCalibration(int[] systemCalibrationValues)
        {
            var values4BitWise = new short[systemCalibrationValues.Length];
            // Five values fill two words and the final two values fill one last word, so twelve
            // values need 12/2 - 1 = 5 words and seventeen need 7.
            var uiSystemCalibration = new short[(systemCalibrationValues.Length / 2) - 1];

            int iterator = 0;
            int pointer = 0;

            for (int i = 0; i < values4BitWise.Length; i++)
            {
                values4BitWise[i] = (short)(systemCalibrationValues[i] - SystemCalibrationMinimum);
                // After offsetting, a value outside 0..63 would not fit a 6-bit field, so inputs
                // must lie in -31..32.
                if (values4BitWise[i] < 0 || values4BitWise[i] >= 64)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Index {0} system calibration value is out of range.", i));
                }
            }

            while (iterator < (values4BitWise.Length - 2))
            {
                // First word of a round: value A in bits 15-10, value B in bits 9-4, and the upper
                // four bits of value C in bits 3-0. Shifting a value of up to 63 left by 10
                // exceeds the short range, so the cast keeps the bit pattern and such words come
                // out negative.
                short tempShiftedValue = (short)(values4BitWise[iterator] << 10 | (values4BitWise[iterator + 1] << 4));
                iterator += 2;
                tempShiftedValue |= (short)(values4BitWise[iterator] >> 2);
                // The lower two bits of value C are held back for the second word.
                short lastTwoBits = (short)(values4BitWise[iterator] & 3);

                iterator++;
                uiSystemCalibration[pointer] = tempShiftedValue;
                pointer++;

                // Second word: value D in bits 15-10, value E in bits 9-4, bits 3-2 zero, and the
                // held-back bits of C in bits 1-0.
                tempShiftedValue = (short)(values4BitWise[iterator] << 10 | (values4BitWise[iterator + 1] << 4));
                tempShiftedValue |= lastTwoBits;
                iterator += 2;
                uiSystemCalibration[pointer] = tempShiftedValue;
                pointer++;
            }

            // The last word carries the two values left after the loop, and its low four bits are
            // zero.
            uiSystemCalibration[pointer] = (short)(values4BitWise[iterator] << 10 | (values4BitWise[iterator + 1] << 4));
            return uiSystemCalibration;
        }

        // Unpack an array of short values into an array of int values in range -31 and +32 with step 1
        public static int[] UnPackSystemCalibration(short[] uiSystemCalibrationValues)
        {
            // Reverses the packing: five words yield 5 × 2 + 2 = 12 values, the same count that
            // PackSystemCalibration turns into five words.
            var values4BitWise = new int[(uiSystemCalibrationValues.Length * 2) + 2];
            short tempShiftedValue;


            int iterator = 0;
            int pointer = 0;

            while (pointer < values4BitWise.Length - 2)
            {
                // Each round reads two words and emits five values; the 0x3F masks strip the
                // neighbouring fields and the sign extension of negative shorts.
                tempShiftedValue = uiSystemCalibrationValues[iterator++];
                short lastTwoBits = uiSystemCalibrationValues[iterator++];
                values4BitWise[pointer++] = ((tempShiftedValue >> 10) & 0x3F) + SystemCalibrationMinimum;
                values4BitWise[pointer++] = ((tempShiftedValue >> 4) & 0x3F) + SystemCalibrationMinimum;
                // Rebuilds value C: the first word's low four bits, shifted up by two, become its
                // upper bits, and the second word's bits 1-0 supply the rest.
                values4BitWise[pointer++] = (((tempShiftedValue << 2) & 0x3F) + (lastTwoBits & 3)) + SystemCalibrationMinimum;
                values4BitWise[pointer++] = ((lastTwoBits >> 10) & 0x3F) + SystemCalibrationMinimum;
                values4BitWise[pointer++] = ((lastTwoBits >> 4) & 0x3F) + SystemCalibrationMinimum;
            }

            // The word after the last round holds the final two values.
            tempShiftedValue = uiSystemCalibrationValues[iterator];
            values4BitWise[pointer++] = ((tempShiftedValue >> 10) & 0x3F) + SystemCalibrationMinimum;
            values4BitWise[pointer] = ((tempShiftedValue >> 4) & 0x3F) + SystemCalibrationMinimum;

            for (int i = 0; i < values4BitWise.Length; i++)
            {
                if (values4BitWise[i] < SystemCalibrationMinimum || values4BitWise[i] > SystemCalibrationMaximum)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Index {0} unpacked system calibration value is out of range.", i));
                }
            }
            return values4BitWise;
        }

        public static double UnPackSystemCalibrationProductionOffset(short[] uiSystemCalibrationValues)
        {
            // The final word is read whole, as one DSP-dB value rather than as packed fields, and
            // converted to dB.
            var productionOffsetDb = Conversions.DspDb2Db(uiSystemCalibrationValues[uiSystemCalibrationValues.Length - 1]);
            return productionOffsetDb;
        }

        public static short[] PackCalibrationValue(double[] calibrationValue, double min, double max)
        {
            // The span max - min must lie in 0..255 so every offset value fits in one byte; each
            // value is then checked against min alone.
            if (max - min > 255 || max - min < 0)
            {
                throw new ArgumentException("Calibration value is out of range");
            }

            var resultLength = (calibrationValue.Length + 1) / 2;
            var result = new short[resultLength];
            var count = 0;
            var resultCount = 0;
            while (count < calibrationValue.Length)
            {
                if (calibrationValue[count] - min < 0 || calibrationValue[count] - min > 255)
                {
                    throw new ArgumentException("Calibration value is out of range");
                }

                // Stores the value minus min; Convert.ToUInt16 rounds fractional offsets to the
                // nearest integer, with ties to even.
                var highByte = Convert.ToUInt16(calibrationValue[count] - min);
                ushort lowByte = 0;

                // With an odd count, the last word's low byte stays zero.
                if (count + 1 < calibrationValue.Length)
                {
                    if (calibrationValue[count + 1] - min < 0 || calibrationValue[count + 1] - min > 255)
                    {
                        throw new ArgumentException("Calibration value is out of range");
                    }

                    lowByte = Convert.ToUInt16(calibrationValue[count + 1] - min);
                }

                // The first value goes in the high byte and the second in the low byte: with min
                // -10, the values -10, 5, 20 become 0x000F and 0x1E00. A high byte of 128 or more
                // gives a negative short with the same bits.
                result[resultCount] = (short)((highByte << 8) | lowByte);
                count += 2;
                resultCount++;
            }

            return result;
        }

        public static double[] UnpackCalibrationValue(short[] calibrationValue, int length, double min)
        {
            // Two words can hold three or four values, so length must be at least Length × 2 - 1.
            if (calibrationValue.Length * 2 - 1 > length)
            {
                throw new ArgumentException("Calibration value is out of range");
            }

            var result = new double[length];
            var count = 0;

            foreach (var singleValue in calibrationValue)
            {
                // The shift and the 0xFF mask drop sign extension from negative words before min
                // is added back: 0x1E00 gives 30 + (-10) = 20.
                result[count] = ((singleValue >> 8) & 0xFF) + min;
                count++;

                // For an odd length, the last word's low byte is skipped.
                if (count < length)
                {
                    result[count] = (singleValue & 0xFF) + min;
                    count++;
                }
            }

            return result;
        }

        public static Vector InterpolateHandleToBand(int[] handleValues, int[] handleFrequencies, int[] bandFrequencies)
        {
            Vector bandFrequenciesVector = bandFrequencies.ToVector();
            Vector resizedHandleValues = handleValues.ToVector();
            // Each end of the handle values gets a copy of the first or last value, paired with
            // the first or last band frequency. Bands outside the handle range therefore take the
            // nearest handle's value: with the default frequencies, band 0 Hz gets the 250 Hz
            // value and 10417 Hz gets the 8000 Hz value.
            resizedHandleValues = Matlab.valcat(Matlab.valcat(resizedHandleValues.First(), resizedHandleValues), resizedHandleValues.Last());
            var bandValues = Matlab.interp1(Matlab.valcat(Matlab.valcat(bandFrequenciesVector.First(), handleFrequencies.ToVector()), bandFrequenciesVector.Last()), resizedHandleValues, bandFrequenciesVector);
            // Results are floored, so 12.7 becomes 12 and -2.5 becomes -3.
            return Floor(bandValues);
        }

        public static Vector InterpolationOneDimension(int[] x, Vector y, IList<int> xi)
        {
            // Builds one linear interpolator over the handle points and evaluates it at each
            // requested frequency in order.
            var interpolator = Interpolation.CreateInterpolator(InterpolationType.Linear, x, (double[])y);
            var interpolatedValues = new double[xi.Count];
            for (var i = 0; i < xi.Count; i++)
            {
                interpolatedValues[i] = interpolator(xi[i]);
            }

            return new Vector(interpolatedValues);
        }

        private static Vector Floor(IVector<double> value)
        {
            var result = new double[value.Length];
            for (var i = 0; i < value.Length; i++)
            {
                result[i] = Math.Floor(value[i]);
            }

            return new Vector(result);
        }

        public static double SmoothTimeConstants(int sampleRate, short blockSize, TimeConstant timeConstant, int smoothTime, int compressionRatio, int softGain, int loudGain)
        {
            // Wraps the single time in a one-element vector and returns the only result.
            var unNorm = Vector.Create(new[] { (double)smoothTime });
            return SmoothTimeConstants(sampleRate, blockSize, timeConstant, unNorm, compressionRatio, softGain, loudGain).First();
        }

        public static Vector SmoothTimeConstants(int sampleRate, short blockSize, TimeConstant timeConstant, int[] smoothTime, int compressionRatio, int softGain, int loudGain)
        {
            return SmoothTimeConstants(sampleRate, blockSize, timeConstant, smoothTime.ToVector(), compressionRatio, softGain, loudGain);
        }

        public static Vector SmoothTimeConstants(int sampleRate, short blockSize, TimeConstant timeConstant, Vector smoothTime, int compressionRatio, int softGain, int loudGain)
        {
            // timeBlock is the number of processing blocks per millisecond: 32000 Hz with
            // 32-sample blocks gives 1, so smoothTime × timeBlock is the smoothing time in blocks.
            var timeBlock = sampleRate / (blockSize * 1000.0);
            // Ratios of one or more use +2 and the ratio itself; smaller ones use -2 and the
            // reciprocal of the ratio.
            var sign = compressionRatio >= 1 ? 2 : -2;
            double power = compressionRatio >= 1 ? compressionRatio : 1.0 / compressionRatio;
            // The power is held at 1.095 or more, and above 32 the exponent is fixed at -1; ratio
            // 2 gives exp = 1/2 - 1 = -0.5.
            power = Math.Max(1.095, power);
            var exp = power > 32 ? -1 : (1.0 / power) - 1;

            Vector output;
            if (timeConstant == TimeConstant.Attack)
            {
                // Algebraically this is loudGain + sign/exp - softGain spread over the blocks.
                // Loud 10, soft 20 and ratio 2 give 10 - 4 - 20 = -14 dB, and 10 ms at one block
                // per ms gives -1.4 dB per block.
                output = DoubleDb2DspDb((((loudGain * exp) + sign) / exp - softGain) / (smoothTime * timeBlock));
            }
            else
            {
                // Release mirrors this as -(softGain - sign/exp - loudGain): the same example
                // gives -(20 + 4 - 10) = -14 dB, again -1.4 dB per block.
                output = DoubleDb2DspDb(-(((softGain * exp) - sign) / exp - loudGain) / (smoothTime * timeBlock));
            }

            return output;
        }

        public static short[] NormalizedSmooth(Vector unNormalizedTime)
        {
            // The exponent e is the truncated log2 of the largest time plus one, and the scale
            // 65536 >> (16 - e) equals 2^e for e from 1 to 16: a maximum of 5 gives e = 3 and a
            // scale of 8.
            var unNormalizedTimeLog2Max = (int)(Math.Log(Matlab.max(unNormalizedTime)) / Math.Log(2)) + 1;
            var unNormalizedTimeResizeIndex = 65536 >> (16 - unNormalizedTimeLog2Max);

            // Small maxima give a non-positive exponent: for 0.1, e = -2 and the shift by 18
            // yields 0, so the scale falls back to 1.
            if (unNormalizedTimeResizeIndex == 0)
            {
                unNormalizedTimeResizeIndex = 1;
            }

            // Each time becomes time × 32768 / scale, rounded: 5 with scale 8 gives 20480. Values
            // are capped at 32767 to fit a short.
            var normalizedTime = Matlab.round(unNormalizedTime * 32768 / unNormalizedTimeResizeIndex);
            // The scale is emitted first, followed by the normalised values.
            return Matlab.valcat(unNormalizedTimeResizeIndex, Matlab.min(32767, normalizedTime)).Select(s => (short)s).ToArray();
        }

        public static int[] PackAdaptiveTimeConstants(int attackThreshold, int releaseThreshold, int[] attackTimeConstants, int[] releaseTimeConstants)
        {
            // The first entry packs both thresholds, converted to DSP dB, into one 32-bit value;
            // the first attack constant and the first release constant follow.
            var result = new List<int>
            {
                DspConverters.ToXY(ConversionsExtensions.ToDSPdB(attackThreshold), ConversionsExtensions.ToDSPdB(releaseThreshold)),
                attackTimeConstants.First(),
                releaseTimeConstants.First()
            };

            // The remaining constants follow in pairs, attack then release: five of each give [XY,
            // a0, r0, a1, a2, r1, r2, a3, a4, r3, r4].
            for (int i = 1; i < attackTimeConstants.Length; i += 2)
            {
                result.AddRange(attackTimeConstants.GetRange(i, 2));
                result.AddRange(releaseTimeConstants.GetRange(i, 2));
            }

            return result.ToArray();
        }

        public static int[] PackTo32Bits(int[] dataPack)
        {
            // Consecutive entries are paired into one 32-bit value each; with an odd length the
            // last entry is left out, so five entries give two results.
            var result = new int[dataPack.Length / 2];

            for (var i = 0; i < dataPack.Length / 2; i++)
            {
                result[i] = DspConverters.ToXY(dataPack[i * 2], dataPack[i * 2 + 1]);
            }

            return result;
        }

        public static int[] PackTo32Bits(short[] dataPack)
        {

            var result = new int[dataPack.Length / 2];

            for (var i = 0; i < dataPack.Length / 2; i++)
            {
                result[i] = DspConverters.ToXY(dataPack[i * 2], dataPack[i * 2 + 1]);
            }

            return result;
        }

        public static int[] SmoothAdaptTimeConstants(int sampleRate, short blockSize, Vector timeInMs, int thresholdFastToSlow, short ratio, double compressionRatio, double powerSoft, double powerLoud, double offset)
        {
            // Converts milliseconds to blocks as SmoothTimeConstants does.
            var time = timeInMs * (sampleRate / (blockSize * 1000.0));

            // Uses the same clamp and exponent as SmoothTimeConstants: a compression ratio of 2
            // gives exp -0.5.
            compressionRatio = Math.Max(1.095, compressionRatio);
            double exp;
            if (compressionRatio > 32)
            {
                exp = -1;
            }
            else
            {
                exp = (1.0 / compressionRatio) - 1;
            }

            // The target power lies offset/exp from the loud power: offset 3 with exp -0.5 puts it
            // 6 below powerLoud.
            var powerX = powerLoud + (offset / exp);

            return AgcLpfTimeConstantSmoother(powerLoud, powerSoft, powerX, time, ratio, thresholdFastToSlow);
        }

        private static int[] AgcLpfTimeConstantSmoother(double powerLoud, double powerSoft, double powerX, Vector timeBlockTime, double ratio, double thresholdFastToSlow)
        {
            var attackTimeConstants = new double[timeBlockTime.Length];
            var releaseTimeConstants = new double[timeBlockTime.Length];

            // These logarithms need powerLoud above both powerSoft and powerX, and a positive
            // threshold.
            var powerLoudMinusPowerSoft = Math.Log(powerLoud - powerSoft);
            var powerLoudMinusPowerX = Math.Log(powerLoud - powerX);
            var logThreshold = Math.Log(thresholdFastToSlow);
            var gammaSoft = logThreshold - powerLoudMinusPowerSoft;
            var gammaLoud = powerLoudMinusPowerX - logThreshold;
            // alpha is log((loud - X)/(loud - soft)), the log of the fraction of the soft-to-loud
            // gap still open at the target.
            var alpha = powerLoudMinusPowerX - powerLoudMinusPowerSoft;
            var lamda = (gammaSoft + ratio * gammaLoud) * alpha;

            for (var i = 0; i < timeBlockTime.Length; i++)
            {
                var a = (timeBlockTime[i] + 1) * alpha - (1 - ratio) * gammaLoud;
                var b = ((timeBlockTime[i] + 1) * alpha * ratio) + ((1 - ratio) * gammaSoft);
                // ii and iii become the logs of the attack and release factors, so their
                // exponentials must fall in [0, 1).
                var ii = lamda / a;
                var iii = lamda / b;
                var mm = (gammaSoft / ii) - 1;
                var n = gammaLoud / iii;
                var ref4 = mm + n;
                var attackTimeConstantFractionPower = Math.Exp(ii);
                var releaseTimeConstantFractionPower = Math.Exp(iii);

                var constraintToViolate1 = attackTimeConstantFractionPower < 0 || attackTimeConstantFractionPower >= 1 || releaseTimeConstantFractionPower < 0 || releaseTimeConstantFractionPower >= 1;
                // mm and n must each lie in 0..blocks and sum to the block count within 0.001;
                // otherwise one of the fallbacks below is used.
                var constraints2 = mm < 0 || mm > timeBlockTime[i] || n < 0 || n > timeBlockTime[i] || System.Math.Abs(ref4 - timeBlockTime[i]) > 0.001;
                if (constraintToViolate1 || constraints2)
                {
                    // When powerSoft lies within the threshold of powerLoud, the release factor
                    // alone covers the whole span. exp(alpha/(T+1)) raised to T+1 equals (loud -
                    // X)/(loud - soft), so the blend of loud and soft lands on powerX, and the
                    // 0.001 check confirms it.
                    if (powerSoft >= powerLoud - thresholdFastToSlow)
                    {
                        iii = alpha / (timeBlockTime[i] + 1);
                        releaseTimeConstantFractionPower = Math.Exp(iii);
                        if (Math.Abs(((1 - Math.Pow(releaseTimeConstantFractionPower, timeBlockTime[i] + 1)) * powerLoud) + (Math.Pow(releaseTimeConstantFractionPower, timeBlockTime[i] + 1) * powerSoft) - powerX) >= 0.001)
                        {
                            throw new Exception("Failed to reach target.");
                        }

                        // The attack exponent is then derived from the release exponent through
                        // the ratio.
                        ii = ratio / ((1.0 / iii) + ((ratio - 1) / alpha));
                        attackTimeConstantFractionPower = Math.Exp(ii);
                    }
                    else if (powerX <= powerLoud - thresholdFastToSlow)
                    {
                        // When the target already lies more than the threshold below powerLoud,
                        // the attack factor covers the span instead, and release is derived from
                        // it.
                        ii = alpha / (timeBlockTime[i] + 1);
                        attackTimeConstantFractionPower = Math.Exp(ii);
                        if (Math.Abs((1 - Math.Pow(attackTimeConstantFractionPower, timeBlockTime[i] + 1)) * powerLoud + Math.Pow(attackTimeConstantFractionPower, timeBlockTime[i] + 1) * powerSoft - powerX) >= 0.001)
                        {
                            throw new Exception("Failed to reach target.");
                        }

                        iii = 1.0 / (ratio / ii - ((ratio - 1) / alpha));
                        releaseTimeConstantFractionPower = Math.Exp(iii);
                    }
                    else
                    {
                        // Otherwise looser bounds (mm from -1, n up to blocks + 1) are rechecked
                        // with the original factors, and a failure throws.
                        constraints2 = mm < -1 || mm > timeBlockTime[i] || n < 0 || n > timeBlockTime[i] + 1 || Math.Abs(ref4 - timeBlockTime[i]) > 0.001;
                        if (constraints2)
                        {
                            throw new Exception("Failed to calculate time constants.");
                        }
                    }

                    constraintToViolate1 = attackTimeConstantFractionPower < 0 || attackTimeConstantFractionPower >= 1 || releaseTimeConstantFractionPower < 0 || releaseTimeConstantFractionPower >= 1;
                    if (constraintToViolate1)
                    {
                        throw new Exception("Time constants coefficients instants out of range");
                    }
                }

                // Each coefficient 1 - factor must lie in (0, 1], which means each factor must lie
                // in [0, 1).
                if (1 - attackTimeConstantFractionPower <= 0 || 1 - attackTimeConstantFractionPower > 1 || 1 - releaseTimeConstantFractionPower <= 0 || 1 - releaseTimeConstantFractionPower > 1)
                {
                    throw new Exception("Coefficient value out of range");
                }

                // A factor almost equal to zero is raised to 2^-15, the smallest Q15 step, so the
                // coefficient becomes 1 - 1/32768.
                var attackValue = FractionDataComparasionHelper.AlmostEqual(attackTimeConstantFractionPower, 0);
                var releaseValue = FractionDataComparasionHelper.AlmostEqual(releaseTimeConstantFractionPower, 0);

                if (attackValue)
                {
                    attackTimeConstantFractionPower = ((double)1 / (1 << 15));
                }

                if (releaseValue)
                {
                    releaseTimeConstantFractionPower = ((double)1 / (1 << 15));
                }

                attackTimeConstants[i] = 1 - attackTimeConstantFractionPower;
                releaseTimeConstants[i] = 1 - releaseTimeConstantFractionPower;
            }

            // Combines the attack and release coefficient vectors with ToXY into the returned
            // integers.
            var outputs = DspConverters.ToXY((Vector)attackTimeConstants, (Vector)releaseTimeConstants);

            return outputs;
        }

        private static Vector DoubleDb2DspDb(Vector db)
        {
            // Clamps to -768..767 dB, then scales by 128/3, so one unit is 3/128 dB and 767 maps
            // to about 32725, within a short.
            return (Matlab.max(-768, Matlab.min(767, db)) * 128 / 3);
        }
    }
}
