/*
 * Holds the algorithm's shared global settings as declared properties with defaults, and derives
 * the dependent ones: the power band count and levels from the gain curve configuration string,
 * soft, medium and loud levels from those levels, and the gain handle frequencies from the
 * bandwidth. Static fields read the firmware default arrays straight from the property attributes,
 * so the attribute text is their only definition. Validators reject power band level lists that
 * are negative or too long, and configurations the converter cannot parse. The utility methods
 * resize or split matrices by column and vectors by length, padding with repeats of the last
 * column or element.
 */
using System.Collections.Generic;
using System.Linq;

using MathNet.Numerics.LinearAlgebra;

using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>
    /// Allows configuration of bandwidth, number of automatics sliders and peak clipping
    /// </summary>
    [Property("Bandwidth", typeof(int), IsShared = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("NumberOfCompressorBands", typeof(int), IsShared = true, FromConfiguration = true, DefaultValue = 17)]
    [Property("NumberOfCompressorHandles", typeof(int), FromConfiguration = true, DefaultValue = 10)]
    [Property("BandCenterFrequencies", typeof(int[]), FromConfiguration = true, DefaultValue = "{0,168,340,518,706,908,1131,1383,1674,2019,2442,2981,3693,4672,6059,7997,10417}")]
    [Property("GainHandleFrequencies", typeof(int[]), DefaultValue = "{250,500,750,1000,1500,2000,3000,4000,6000,8000}")]
    [Property("NumberOfGainHandles", typeof(int), DefaultValue = 10)]
    [Property("GainCurveConfiguration", typeof(string), FromConfiguration = true, IsShared = true, DefaultValue = "TwoPowerBands(50,80)", AllowedValues = new[] { "OnePowerBand", "TwoPowerBands(50,80)", "ThreePowerBands(50,70,90)", "ThreePowerBands(50,65,80)" })]
    [Property("GainCurveConfigurationEnum", typeof(GainCurveConfigurationType))]
    [Property("NumberOfPowerBands", typeof(int), DefaultValue = 2)]
    [Property("PowerBandLevels", typeof(int[]), DefaultValue = "{ 50, 80 }")]
    [Property("SupportsFeedbackSuppression", typeof(bool), FromConfiguration = true, DefaultValue = true)]
    [Property("WarpFactor", typeof(double), FromConfiguration = true, IsShared = true, DefaultValue = 0.59)]
    [Property("SoftSoundPressureLevel", typeof(int), FromConfiguration = false, MinValue = 0, MaxValue = 120, DefaultValue = 50)]
    [Property("MediumSoundPressureLevel", typeof(int), FromConfiguration = false, MinValue = 0, MaxValue = 120, DefaultValue = 70)]
    [Property("LoudSoundPressureLevel", typeof(int), FromConfiguration = false, MinValue = 0, MaxValue = 120, DefaultValue = 80)]

    public class WarpGlobals : BlackboardComponent
    {
        // Static initialisers run in textual order, so this field must stay above
        // FirmwareNumberOfGainHandles, which reads its length.
        public static readonly int[] FirmwareGainHandleFrequencies = AttributeExtensions.GetPropertyAttributeDefaultValue<int[]>(typeof(WarpGlobals), "GainHandleFrequencies");
        public static readonly int FirmwareNumberOfGainHandles = FirmwareGainHandleFrequencies.Length;

        public static readonly int[] FirmwareBandCenterFrequencies = AttributeExtensions.GetPropertyAttributeDefaultValue<int[]>(typeof(WarpGlobals), "BandCenterFrequencies");
        #region PropertyValidation

        [PropertyValidator("PowerBandLevels")]
        public static void CheckPowerBandLevels(int[] powerBandLevels)
        {
            // Zero passes, since only negative levels throw, and at most three levels are
            // accepted.
            if (powerBandLevels.Any(s => s < 0))
            {
                throw new PropertyValidationException("PowerBandLevels shall be above zero");
            }

            if (powerBandLevels.Length > 3)
            {
                throw new PropertyValidationException("Unsupported length of PowerBandLevels: {0}", powerBandLevels.Length);
            }
        }

        [PropertyValidator("GainCurveConfiguration")]
        public static void ValidateGainCurveConfiguration(string gainCurveConfiguration)
        {
            // A null from ToArray marks an unsupported string; the transformations below index and
            // count its result only after this check.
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
                throw new PropertyValidationException("Unsupported GainCurveConfigurationEnum: " + gainCurveConfigurationEnum.ToString());
            }
        }

        #endregion

        #region PropertyTransformation

        [PropertyTransformation]
        public static void GainCurveConfigurationConversion(string gainCurveConfiguration, out GainCurveConfigurationType gainCurveConfigurationEnum)
        {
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
            // Count and levels come from the same parse, so when both are derived here
            // NumberOfPowerBands equals PowerBandLevels.Length.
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
            // Soft is the first level and loud the last; medium is the middle level only when
            // there are three levels, and otherwise the last. {50, 80} gives 50, 80, 80; {50, 70,
            // 90} gives 50, 70, 90; a single level fills all three. An empty array makes First
            // throw.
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

        [PropertyTransformation]
        public static void CalculateGainHandleFrequencies(int bandwidth, out int[] gainHandleFrequencies)
        {
            // TakeWhile stops at the first frequency above the bandwidth, which for the ascending
            // firmware list keeps exactly those at or below it: a bandwidth of 5000 keeps
            // 250..4000, eight handles, which CalculateNumberOfGainHandles then counts.
            gainHandleFrequencies = FirmwareGainHandleFrequencies.TakeWhile(f => f <= bandwidth).ToArray();
        }
        #endregion

        #region utilities
        // Takes numberOfColumns columns starting at startColumn; indices past the end reuse the
        // last column, so a 3-column matrix with start 1 and count 4 gives columns 1, 2, 2, 2. A
        // count of zero gives an empty matrix.
        public static Matrix Resize(Matrix matrix, int startColumn, int numberOfColumns)
        {
            if (numberOfColumns == 0)
            {
                return new Matrix();
            }

            var columns = new List<Vector>();

            for (int j = startColumn; j < startColumn + numberOfColumns; j++)
            {
                int column = j < matrix.ColumnCount ? j : matrix.ColumnCount - 1;
                columns.Add(matrix.GetColumnVector(column));
            }

            return Matrix.CreateFromColumns(columns);
        }

        public static Matrix[] Split(Matrix matrix, int numberOfColumns)
        {
            // The first part holds the leading numberOfColumns columns and the second the
            // remaining ones; when numberOfColumns equals ColumnCount the second part is the empty
            // matrix.
            return new[] { Resize(matrix, 0, numberOfColumns), Resize(matrix, numberOfColumns, matrix.ColumnCount - numberOfColumns) };
        }

        public static Vector[] Split(Vector vector, int numberOfColumns)
        {
            // Vector counterpart: the leading numberOfColumns elements, then the rest.
            return new[] { vector[slice.init(0, numberOfColumns, 1)], vector[slice.init(numberOfColumns, vector.Length - numberOfColumns, 1)] };
        }

        public static Vector Resize(Vector vector, int length)
        {
            // Vectors of equal or greater length are truncated; shorter ones are padded with
            // copies of their last element, so [1, 2, 3] resized to 5 gives [1, 2, 3, 3, 3].
            if (vector.Length >= length)
            {
                return vector[slice.init(0, length, 1)];
            }

            int padding = length - vector.Length;
            return Matlab.valcat(vector, Vector.Ones(padding) * vector.Last());
        }
        #endregion
    }
}
