/*
 * Declares the algorithm's global properties through attributes and supplies the static rules that
 * check and derive them. Validators reject unsupported power band levels and gain curve strings.
 * Transformations turn a gain curve string into its enum, its power band levels and their count,
 * and then turn those levels into soft, medium and loud sound pressure levels. They also derive
 * the handle count and the bandwidth. Static fields expose attribute defaults without an instance,
 * and the remaining helpers resize and split matrices and vectors, padding with the last column or
 * entry.
 */
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku3
{
    [Property("Bandwidth", typeof(int), IsShared = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("NumberOfCompressorBands", typeof(int), IsShared = true, FromConfiguration = true, DefaultValue = 17)]
    [Property("NumberOfCompressorHandles", typeof(int), FromConfiguration = true, DefaultValue = 10)]
    [Property("BandCenterFrequencies", typeof(int[]), FromConfiguration = true, DefaultValue = "{0,168,340,518,706,908,1131,1383,1674,2019,2442,2981,3693,4672,6059,7997,10417}")]
    [Property("BandCrossFrequencies", typeof(int[]), FromConfiguration = true, DefaultValue = "{100,240,418,606,808,1031,1283,1474,1819,2242,2681,3393,4172,5459,6997,9417}", IsShared = true)]
    [Property("GainHandleFrequencies", typeof(int[]), FromConfiguration = true, DefaultValue = "{250,500,750,1000,1500,2000,3000,4000,6000,8000}")]
    [Property("NumberOfGainHandles", typeof(int), DefaultValue = 10)]

    [Property("GainCurveConfiguration", typeof(string), FromConfiguration = true, IsShared = true, DefaultValue = "TwoPowerBands(50,80)", AllowedValues = new[] { "OnePowerBand", "TwoPowerBands(50,80)", "ThreePowerBands(50,70,90)", "ThreePowerBands(50,65,80)" })]
    [Property("GainCurveConfigurationEnum", typeof(GainCurveConfigurationType))]
    [Property("NumberOfPowerBands", typeof(int), DefaultValue = 2)]
    [Property("PowerBandLevels", typeof(int[]), DefaultValue = "{ 50, 80 }")]

    [Property("SupportsFeedbackSuppression", typeof(bool), FromConfiguration = true, DefaultValue = true)]
    [Property("WarpFactor", typeof(double), FromConfiguration = true, IsShared = true, DefaultValue = 0.59)]

    public class WarpGlobals : BlackboardComponent
    {
        // Read from the attribute's DefaultValue, not from any configured value, so these stay the
        // built-in lists (ten handle frequencies, seventeen band centres) whatever a configuration
        // supplies.
        public static readonly int[] GainHandleFrequencies = typeof(WarpGlobals).GetPropertyAttributeDefaultValue<int[]>("GainHandleFrequencies");
        // Computed once at type load from the default list, giving 10; the NumberOfGainHandles
        // property is derived separately by CalculateNumberOfGainHandles.
        public static readonly int NumberOfGainHandles = GainHandleFrequencies.Length;
        public static readonly int[] BandCenterFrequencies = typeof(WarpGlobals).GetPropertyAttributeDefaultValue<int[]>("BandCenterFrequencies");

        [PropertyValidator("PowerBandLevels")]
        public static void ValidatePowerBandLevels(int[] powerBandLevels)
        {
            // Any negative level fails; zero passes this check.
            if (powerBandLevels.Any(s => s < 0))
            {
                throw new PropertyValidationException("PowerBandLevels shall be above zero");
            }

            // More than three levels fails, matching the three-band maximum among the allowed gain
            // curve strings; an empty array passes both checks.
            if (powerBandLevels.Length > 3)
            {
                throw new PropertyValidationException("Unsupported length of PowerBandLevels: {0}", powerBandLevels.Length);
            }
        }

        [PropertyValidator("GainCurveConfiguration")]
        public static void ValidateGainCurveConfiguration(string gainCurveConfiguration)
        {
            // A null result from ToArray marks the string as unsupported.
            if (GainCurveConfigurationConvert.ToArray(gainCurveConfiguration) == null)
            {
                throw new PropertyValidationException("Unsupported GainCurveConfiguration: " + gainCurveConfiguration);
            }
        }

        [PropertyValidator("GainCurveConfigurationEnum")]
        public static void ValidateGainCurveConfigurationEnum(GainCurveConfigurationType gainCurveConfigurationEnum)
        {
            if (GainCurveConfigurationConvert.ToArray(gainCurveConfigurationEnum) == null)
            {
                throw new PropertyValidationException("Unsupported GainCurveConfigurationEnum: " + gainCurveConfigurationEnum);
            }
        }

        [PropertyTransformation]
        public static void ConvertGainCurveConfiguration(string gainCurveConfiguration, out GainCurveConfigurationType gainCurveConfigurationEnum)
        {
            // Indexes the map directly, with no fallback for strings outside it.
            gainCurveConfigurationEnum = GainCurveConfigurationConvert.MapStringToEnum[gainCurveConfiguration];
        }

        [PropertyTransformation]
        public static void CalculateNumberOfGainHandles(int[] gainHandleFrequencies, out int numberOfGainHandles)
        {
            numberOfGainHandles = gainHandleFrequencies.Length;
        }

        [PropertyTransformation]
        public static void CalculateNumberOfPowerBands(string gainCurveConfiguration, out int numberOfPowerBands)
        {
            // The count is the length of the level list, consistent with the defaults
            // TwoPowerBands(50,80), {50, 80} and 2.
            numberOfPowerBands = GainCurveConfigurationConvert.ToArray(gainCurveConfiguration).Length;
        }

        [PropertyTransformation]
        public static void CalculatePowerBandLevels(string gainCurveConfiguration, out int[] powerBandLevels)
        {
            powerBandLevels = GainCurveConfigurationConvert.ToArray(gainCurveConfiguration);
        }

        [PropertyTransformation]
        public static void CalculateSoundPressureLevels(int[] powerBandLevels, out int softSoundPressureLevel, out int mediumSoundPressureLevel, out int loudSoundPressureLevel)
        {
            // Soft takes the first level and loud the last; medium is the last unless there are
            // three levels, and then it is the middle one. {50, 80} gives 50, 80, 80; {50, 65, 80}
            // gives 50, 65, 80; a single level gives that value to all three. First throws on an
            // empty array.
            softSoundPressureLevel = powerBandLevels.First();
            mediumSoundPressureLevel = powerBandLevels.Last();
            if (powerBandLevels.Length == 3)
            {
                mediumSoundPressureLevel = powerBandLevels[1];
            }
            loudSoundPressureLevel = powerBandLevels.Last();
        }

        [PropertyTransformation]
        public static void CalculateBandwidth(string audioBandwidth, out int bandwidth)
        {
            bandwidth = BandwidthConvert.CalculateBandwidth(audioBandwidth);
        }
        // Copies numberOfColumns columns starting at startColumn, and positions past the last
        // column repeat the last column. A 3-column matrix resized from column 2 with 3 columns
        // therefore yields columns 2, 2, 2. A count of zero returns an empty Matrix.
        public static Matrix Resize(Matrix matrix, int startColumn, int numberOfColumns)
        {
            if (numberOfColumns == 0)
            {
                return new Matrix();
            }
            var columns = new List<Vector>();
            for (int column = startColumn; column < startColumn + numberOfColumns; column++)
            {
                int column1 = column < matrix.ColumnCount ? column : matrix.ColumnCount - 1;
                columns.Add(matrix.GetColumnVector(column1));
            }
            return Matrix.CreateFromColumns(columns);
        }

        public static Matrix[] Split(Matrix matrix, int numberOfColumns)
        {
            // The first part holds the leading numberOfColumns columns and the second the rest;
            // when numberOfColumns equals ColumnCount the second count is zero and Resize returns
            // an empty Matrix.
            return new[]
            {
                Resize(matrix, 0, numberOfColumns),
                Resize(matrix, numberOfColumns, matrix.ColumnCount - numberOfColumns)
            };
        }

        // Split a vector into two vectors at the given number of entries.
        public static Vector[] Split(Vector vector, int numberOfColumns)
        {
            // The first part has numberOfColumns entries and the second the remaining Length minus
            // that.
            return new[]
            {
                vector[slice.init(0, numberOfColumns)],
                vector[slice.init(numberOfColumns, vector.Length - numberOfColumns)]
            };
        }

        // Resize the input vector by adding rows of values from the last entry of the input vector or by trimming the data
        public static Vector Resize(Vector vector, int length)
        {
            // Input of equal or greater length is trimmed to its first length entries.
            if (vector.Length >= length)
            {
                return vector[slice.init(0, length)];
            }
            // Shorter input is padded with copies of its last entry: [1, 2, 3] to length 5 gives
            // [1, 2, 3, 3, 3].
            int numberOfRows = length - vector.Length;
            return Matlab.valcat(vector, Vector.Ones(numberOfRows) * vector.Last());
        }
    }
}
