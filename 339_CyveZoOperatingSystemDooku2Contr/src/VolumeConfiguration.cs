/*
 * Declares two shared program properties, the maximum volume increase and decrease in dB, and maps
 * them to firmware variables. The validators reject equal values from either property's side. The
 * encoders convert each dB value to the DSP dB form, and the decoders convert back, returning null
 * when the variable is absent. A third encoder takes both properties and derives the volume reset
 * value from their range.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    [Property("MaximumVolumeIncrease", typeof(int), DefaultValue = 6, MinValue = 0, MaxValue = 12,
        IsShared = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("MaximumVolumeDecrease", typeof(int), DefaultValue = -12, MinValue = -18, MaxValue = 0,
        IsShared = true, IsVisibleOn = "GlobalPropertiesProgram")]
    public class VolumeConfiguration : BlackboardComponent
    {

        private const string OsMaximumVolumeIncrease = "osVolumeMax";
        private const string OsMaximumVolumeDecrease = "osVolumeMin";
        private const string OsAudioVolumeReset = "osVolumeMicStreamResetValue";

        [PropertyValidator("MaximumVolumeIncrease", "MaximumVolumeDecrease")]
        public static void MaxVolumeIncreaseValidator(int maxIncrease, int maxDecrease)
        {
            // Under the declared ranges (0..12 and -18..0), the two values are equal only when
            // both are 0.
            if (maxIncrease == maxDecrease)
                throw new PropertyValidationException("MaximumVolumeIncrease and MaximumVolumeDecrease could not be the same value");
        }

        [PropertyValidator("MaximumVolumeDecrease", "MaximumVolumeIncrease")]
        public static void MaxVolumeDecreaseValidator(int maxDecrease, int maxIncrease)
        {
            // The same check with the arguments swapped, for the validator registered on the
            // decrease property.
            if (maxIncrease == maxDecrease)
                throw new PropertyValidationException("MaximumVolumeIncrease and MaximumVolumeDecrease could not be the same value");
        }

        [PropertyEncoder("MaximumVolumeIncrease")]
        public static FirmwareVariable MaximumVolumeIncreaseEncoder(int maximumVolumeIncrease)
        {
            return new FirmwareVariable(OsMaximumVolumeIncrease, Conversions.Db2DspDb(maximumVolumeIncrease));
        }

        [PropertyDecoder("MaximumVolumeIncrease")]
        public static int? MaximumVolumeIncreaseDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var variable = vars.FirstOrDefault(va => va.Name == OsMaximumVolumeIncrease);
            // Null tells the caller that the variable was not present in the firmware list.
            return variable == null ? (int?)null : Convert.ToInt32(Conversions.DspDb2Db((short) variable.Value));
        }

        [PropertyEncoder("MaximumVolumeDecrease")]
        public static FirmwareVariable MaximumVolumeDecreaseEncoder(int maximumVolumeDecrease)
        {
            return new FirmwareVariable(OsMaximumVolumeDecrease, Conversions.Db2DspDb(maximumVolumeDecrease));
        }

        [PropertyDecoder("MaximumVolumeDecrease")]
        public static int? MaximumVolumeDecreaseDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var variable = vars.FirstOrDefault(va => va.Name == OsMaximumVolumeDecrease);
            return variable == null ? (int?)null : Convert.ToInt32(Conversions.DspDb2Db((short) variable.Value));
        }

        [PropertyEncoder("MaximumVolumeIncrease", "MaximumVolumeDecrease")]
        public static FirmwareVariable OsAudioVolumeResetEncoder(int maximumVolumeIncrease, int maximumVolumeDecrease)
        {
            var diff = maximumVolumeIncrease - maximumVolumeDecrease;
            // Places the reset point by proportion within the range from decrease to increase, on
            // a 1..255 scale. For +6 and -12, diff is 18 and 255*12/18 gives 170; a diff of zero
            // falls back to 1.
            double resetValue = diff == 0 ? 1 : (double)(255 * -maximumVolumeDecrease) / diff;
            // Clamped to 1..255; with a decrease of 0 the formula gives 0, which becomes 1.
            resetValue = Math.Max(1d, resetValue);
            resetValue = Math.Min(255d, resetValue);
            // Convert.ToInt16 rounds to the nearest whole number, with halves going to even; for
            // +6 and -18, 255*18/24 = 191.25 becomes 191.
            return new FirmwareVariable(OsAudioVolumeReset, Convert.ToInt16(resetValue));
        }

    }
}
