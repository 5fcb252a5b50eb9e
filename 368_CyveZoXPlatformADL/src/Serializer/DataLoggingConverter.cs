/*
 * Converts between the raw 32-bit words of a data logging record and the scaled double values used
 * as properties. VolumeHistogram, MeanVolume and SatisfyProgress each have two overloads: the
 * int-based one decodes and the double-based one encodes. Times are stored as counts of
 * 4.99968-second ticks and go through the TimeCoy helpers. Many fields pack two 16-bit values into
 * one word through Upper16Bits, Lower16Bits and PackToOne32Bit. The Crop helpers saturate words
 * whose sign bit is set before they are decoded. All members are static and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.XPlatform.ADL.Serializer
{
    /// <summary> A class for converting and verifying the raw data for the data logging item.</summary>
    /// <remarks>The conversions assumes that the different parts of the data logging properties have the same number
    /// as in the current data logging specification.</remarks>
    public class DataLoggingConverter
    {
        /// <summary>Calculate the <see cref="AdlPropertiesBasic.HistogramOnMeanVolumeControlLevelPreset1"/> from its
        /// serialized representation.</summary>
        /// <param name="value">The serialized value.</param>
        /// <returns>Histogram, where values in index outside the control counter max are the underflow.</returns>
        public static double[] VolumeHistogram(int[] value, int volumeControlCounterMax)
        {
            // Word 0 is a header. Its upper 16 bits (always 0..65535) pick which data word,
            // value[index + 1], holds the under/overflow bin. Its lower 16 bits, read below, are
            // that bin's divisor.
            int index = Upper16Bits(value[0]);
            if (index < 0 || index >= value.Length)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(AdlPropertiesBasic.HistogramOnMeanVolumeControlLevelPreset1),
                    index, $"The index in {nameof(AdlPropertiesBasic.HistogramOnMeanVolumeControlLevelPreset1)} shall be in range of 0 to 24");
            }
                
            int underOverflowTimeCoyote = Lower16Bits(value[0]);
            var log = new List<double>();
            // Data words are read as a ring that starts after the under/overflow word. With 25
            // words and index 2, this loop takes value[4..24] (21 bins) and the next loop wraps to
            // value[1..2], giving 23 regular bins. Each raw word is scaled by 3/128 and by the
            // counter max, so raw 368640 with counter max 8640 decodes to 1.0.
            for (var i = index + 1; i < value.Length - 1; i++)
            {
                log.Add(value[i + 1] * 3.0 / 128.0 / volumeControlCounterMax);
            }

            for (var i = 0; i < index; i++)
            {
                log.Add(value[i + 1] * 3.0 / 128.0 / volumeControlCounterMax);
            }

            // The under/overflow bin goes last and is scaled by the header's lower half instead of
            // the counter max. A zero divisor gives 0 instead of infinity or NaN, which covers the
            // all-zero header written for an empty histogram.
            log.Add(underOverflowTimeCoyote == 0 ? 0 : value[index + 1] * 3.0 / 128.0 / underOverflowTimeCoyote);
            
            // The result has value.Length - 1 entries, each rounded to three decimals.
            return Round3(log.ToArray());
        }

        /// <summary>Serialize the <see cref="AdlPropertiesBasic.HistogramOnMeanVolumeControlLevelPreset1" />.</summary>
        /// <param name="value">The deserialized <see cref="AdlPropertiesBasic.HistogramOnMeanVolumeControlLevelPreset1" />.</param>
        /// <param name="volumeControlCounterMax">The volume control counter max.</param>
        public static int[] VolumeHistogram(double[] value, int volumeControlCounterMax)
        {
            // The lower half of the header carries the counter max, which decoding uses as the
            // final bin's divisor, so that bin gets the same scale as the others.
            int controlCounterMax = volumeControlCounterMax;
            // The upper half of the header is the index of the last bin, so with 24 doubles it is
            // 23. Decoding that header takes value[1..23] in order and then value[24] as the final
            // bin, which keeps the order unchanged on a round trip.
            int underOverflowTimeCoyote = value.Length - 1;
            // This is the inverse of the decode factor: 8640 * 128 / 3 = 368640 raw per unit.
            double scale = volumeControlCounterMax * 128.0 / 3.0;
            var values = new List<int>();
            // All-zero input, including an empty array, gets a zero header, so the decoder gives 0
            // for the final bin.
            if (value.All(s => s == 0))
            {
                controlCounterMax = 0;
                underOverflowTimeCoyote = 0;
            }
            
            values.Add(PackToOne32Bit(underOverflowTimeCoyote, controlCounterMax));
            // Convert.ToInt32 rounds to nearest with ties to even, and throws OverflowException
            // when a scaled value falls outside the int range.
            values.AddRange(value.Select(t => Convert.ToInt32(t * scale)));
            return values.ToArray();
        }

        /// <summary>Calculate the <see cref="AdlPropertiesBasic.MeanVolumeControlLevelPerPreset" />
        /// or <see cref="AdlPropertiesBasic.MeanVolumeControlLevelPerEnvironmentPreset1" />
        /// from its serialized representation.</summary>
        public static double[] MeanVolume(IReadOnlyList<int> value, IReadOnlyList<int> useTimePerPreset)
        {
            var log = new List<double>();
            // Each raw word holds twice the mean times the preset's use time in raw ticks, so
            // halving and dividing by the matching tick count recovers the mean: 14400 with 720
            // ticks gives 14400 / 2 / 720 = 10. A zero use time leaves just the halved value.
            // useTimePerPreset needs at least value.Count entries.
            for (int i = 0; i < value.Count; i++)
            {
                double val = value[i] / 2.0;
                if (useTimePerPreset[i] != 0)
                    val /= useTimePerPreset[i];
                log.Add(val);
            }
            return log.ToArray();
        }

        /// <summary>Serialize the <see cref="AdlPropertiesBasic.MeanVolumeControlLevelPerPreset" />
        /// or <see cref="AdlPropertiesBasic.MeanVolumeControlLevelPerEnvironmentPreset1" />.</summary>
        /// <param name="value">The deserialized property.</param>
        /// <param name="useTimePerPreset">UseTimePerPreset or histogram per environment.</param>
        public static int[] MeanVolume(IReadOnlyList<double> value, IReadOnlyList<double> useTimePerPreset)
        {
            // Here the use times are in hours and are converted to ticks first: a mean of 10 over
            // 1 hour (720 ticks) gives 2 * 10 * 720 = 14400.
            return value.Select((t, i) => Convert.ToInt32(2 * t * TimeHours2TimeCoy(useTimePerPreset[i])))
                .ToArray();
        }
        
        /// <summary>Convert a jagged array into a multi dimensional array.</summary>
        public static double[,] To2D(double[][] value)
        {
            // The column count comes from the first row, so an empty outer array throws. A longer
            // later row throws IndexOutOfRangeException, and a shorter one leaves trailing zeros.
            var value2D = new double[value.Length, value[0].Length];
            for (int i = 0; i < value.Length; i++)
            {
                for (int j = 0; j < value[i].Length; j++)
                {
                    value2D[i, j] = value[i][j];
                }
            }
            return value2D;
        }

        /// <summary>Convert a multi dimensional array into a jagged array.</summary>
        public static double[][] ToJagged(double[,] value)
        {
            // Each row becomes its own array of GetLength(1) elements, so the jagged result always
            // has equal-length rows.
            var jagged = new double[value.GetLength(0)][];
            for (int i = 0; i < value.GetLength(0); i++)
            {
                jagged[i] = new double[value.GetLength(1)];
                for (int j = 0; j < value.GetLength(1); j++)
                {
                    jagged[i][j] = value[i, j];
                }
            }
            return jagged;
        }

        /// <summary>Calculate the <see cref="AdlPropertiesBasic.SatisfyProgressPercentage" />.</summary>
        /// <param name="value">The serialization of the value.</param>
        public static double[] SatisfyProgress(int value)
        {
            // Each 16-bit half is a fraction of short.MaxValue rounded to two decimals: upper
            // 16384 gives 0.5 and lower 8192 gives 0.25.
            return new[] { Math.Round(Upper16Bits(value) / (double)short.MaxValue, 2), Math.Round(Lower16Bits(value) / (double)short.MaxValue, 2) };
        }
        
        /// <summary>Serialize the <see cref="AdlPropertiesBasic.SatisfyProgressPercentage" />.</summary>
        /// <param name="value">The deserialization of the property.</param>
        public static int SatisfyProgress(double[] value)
        {
            // Inverse of the decoder: [0.5, 0.25] scales to 16383.5 and 8191.75, which Math.Round
            // (ties to even) turns into 16384 and 8192, packed as 16384 << 16 plus 8192. The lower
            // part is added without masking, so value[1] is expected to be within 0..1.
            return ((int)Math.Round((short.MaxValue) * value[0]) << 16) + (int)Math.Round((short.MaxValue) * value[1]);
        }
        
        /// <summary>
        /// Converts hours to raw ticks of 4.99968 seconds: 1 hour is 3600 / 4.99968 = 720.05,
        /// rounded to 720.
        /// </summary>
        public static int TimeHours2TimeCoy(double timeHours)
        {
            double timeSeconds = timeHours * 3600;
            return TimeSeconds2TimeCoy(timeSeconds);
        }
        
        /// <summary>
        /// Inverse conversion rounded to three decimals: 720 ticks is 3599.77 seconds, or 0.99994
        /// hours, returned as 1.0.
        /// </summary>
        public static double TimeCoy2TimeHours(int timeCoyote)
        {
            return Round3(TimeCoy2TimeHoursNoRound(timeCoyote));
        }

        internal static double TimeCoy2TimeHoursNoRound(int timeCoyote)
        {
            return TimeCoy2TimeSeconds(timeCoyote) / 3600;
        }

        /// <summary>
        /// Convert.ToInt32 rounds to nearest with ties to even, and throws OverflowException for
        /// more than int.MaxValue ticks.
        /// </summary>
        internal static int TimeSeconds2TimeCoy(double timeSeconds)
        {
            return Convert.ToInt32(timeSeconds / 4.99968);
        }

        /// <summary>
        /// The longest span a non-negative tick count can express: int.MaxValue ticks, about
        /// 1.07e10 seconds.
        /// </summary>
        internal static TimeSpan MaximumTime => TimeSpan.FromSeconds(TimeCoy2TimeSeconds(int.MaxValue));

        /// <summary>
        /// The multiplication is done in double, so large tick counts cannot overflow.
        /// </summary>
        internal static double TimeCoy2TimeSeconds(int timeCoyote) { return (timeCoyote * 4.99968); }

        internal static double[] TimeCoy2TimeHoursArray(IList<int> timeCoyote)
        {
            var timeHours = new double[timeCoyote.Count];
            for (var i = 0; i < timeCoyote.Count; i++)
            {
                timeHours[i] = TimeCoy2TimeHours(timeCoyote[i]);
            }

            return timeHours;
        }

        //Bit conversion....
        internal static int Upper16Bits(int word32) { return (int)((word32 & 0xFFFF0000L) >> 16); } 
        /// <summary>
        /// Lower16Bits always returns 0..65535. Upper16Bits masks against a long, so a negative
        /// word still gives a non-negative upper half (-1 gives 65535). Together they split a word
        /// without sign extension.
        /// </summary>
        internal static int Lower16Bits(int word32) { return (int)(word32 & 0x0000FFFF); } 
        /// <summary>
        /// Both arguments are masked to 16 bits before packing, so PackToOne32Bit(3, 5) is
        /// 0x00030005, and an upper value of 0x8000 or more gives a negative int.
        /// </summary>
        internal static int PackToOne32Bit(int upper, int lower) {return (int)((((int)(upper & 0x0000FFFF)) << 16) | (int)( lower  & 0x0000FFFF)); } 

        /// <summary>
        /// Splits each word into two entries, upper half first, so the output is twice as long.
        /// </summary>
        internal static int[] Int16Array2Int32Array(int[] inputArray)
        {
            int[] outputArray = new int[2 * inputArray.GetLength(0)];
            for (int i = 0; i < inputArray.GetLength(0); i++)
            {
                outputArray[i * 2] = Upper16Bits(inputArray[i]);
                outputArray[1 + i * 2] = Lower16Bits(inputArray[i]);
            }
            return outputArray;
        }

        /// <summary>
        /// Packs consecutive pairs back into words, with the first element as the upper half.
        /// Integer division drops a trailing odd element.
        /// </summary>
        internal static int[] Int32Array2Int16Array(int[] inputArray)
        {
            int[] outputArray = new int[inputArray.GetLength(0) / 2];
            for (int i = 0; i < outputArray.GetLength(0); i++)
            {
                outputArray[i] = PackToOne32Bit(inputArray[i * 2], inputArray[i * 2 + 1]);
            }
            return outputArray;
        }

        /// <summary>
        /// 0x80000000 is a uint literal, so the test runs in long after sign extension and is true
        /// exactly for negative input. Negative input saturates to int.MaxValue; non-negative
        /// values pass through unchanged.
        /// </summary>
        internal static int Crop32Bit(int input)
        {
            return ((input & 0x80000000) == 0) ? input : int.MaxValue; //if sign bit(musbit) is 1
        }

        internal static int[] Crop32BitArray(IList<int> input)
        {
            var crop32BitArray = new int[input.Count];
            for (int i = 0; i < input.Count; i++)
            {
                crop32BitArray[i] = Crop32Bit(input[i]);
            }
            return crop32BitArray;
        }
        
        /// <summary>
        /// Saturates each 16-bit half on its own. A set top bit in the upper half forces that half
        /// to 0x7FFF, then a set bit 15 forces the lower half to 0x7FFF. So 0xFFFF8001 becomes
        /// 0x7FFF7FFF, while 0x00030005 is unchanged.
        /// </summary>
        internal static int CropDouble16Bit(int input)
        {
            if ((input & 0x80000000) != 0) //if sign bit(msb) is 1 (negative)
                input = (0x7FFF0000 | (input & 0xFFFF));

            if ((input & 0x8000) != 0) //if sign bit is 1 (negative)
                input = (input & 0x7FFF0000) | 0x7FFF;
            return input;
        }

        public static double Round3(double value)
        {
            return Math.Round(value, 3);
        }
        
        private static double[] Round3(double[] value)
        {
            return value.Select(Round3).ToArray();
        }
    }
}
