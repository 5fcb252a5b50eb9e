namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using CyveZo.Ratatosk.Numeric;
    using CyveZo.Ratatosk.Product;

    /// <summary>
    /// Provides functionality to configure the Maximum Volume Levels.
    /// </summary>
    [Property("MaximumVolumeIncrease", typeof(int), IsShared = true, DefaultValue = 6, MinValue = 0, MaxValue = 12, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("MaximumVolumeDecrease", typeof(int), IsShared = true, DefaultValue = -12, MinValue = -18, MaxValue = 0, IsVisibleOn = "GlobalPropertiesProgram")]
    public class VolumeConfiguration : BlackboardComponent
    {
        /// <summary>
        /// The OS maximum volume level.
        /// </summary>
        private const string OsMaximumVolumeIncrease = "osVolumeMax";

        /// <summary>
        /// The OS minimum volume level.
        /// </summary>
        private const string OsMaximumVolumeDecrease = "osVolumeMin";

        /// <summary>
        /// The reset value for the mute function
        /// </summary>
        private const string OsAudioVolumeReset = "osVolumeMicStreamResetValue";

        /// <summary>
        /// Validates the volume increase.
        /// </summary>
        /// <param name="maxIncrease">The maximum increase.</param>
        /// <param name="maxDecrease">The maximum decrease.</param>
        /// <exception cref="PropertyValidationException">MaximumVolumeIncrease and MaximumVolumeDecrease could not be the same value</exception>
        [PropertyValidator("MaximumVolumeIncrease", "MaximumVolumeDecrease")]
        public static void MaxVolumeIncreaseValidator(int maxIncrease, int maxDecrease)
        {
            // Both validators apply the same rule, so the check runs whichever of the two
            // properties changes. With the declared ranges (0..12 and -18..0), the only value the
            // two can share is 0.
            if (maxIncrease == maxDecrease)
            {
                throw new PropertyValidationException("MaximumVolumeIncrease and MaximumVolumeDecrease could not be the same value");
            }
        }

        /// <summary>
        /// Validates the volume decrease.
        /// </summary>
        /// <param name="maxDecrease">The values</param>
        /// <param name="maxIncrease">The maximum decrease.</param>
        /// <exception cref="PropertyValidationException">MaximumVolumeIncrease and MaximumVolumeDecrease could not be the same value</exception>
        [PropertyValidator("MaximumVolumeDecrease", "MaximumVolumeIncrease")]
        public static void MaxVolumeDecreaseValidator(int maxDecrease, int maxIncrease)
        {
            if (maxIncrease == maxDecrease)
            {
                throw new PropertyValidationException("MaximumVolumeIncrease and MaximumVolumeDecrease could not be the same value");
            }
        }

        /// <summary>
        /// Encodes the Maximum Volume Increase property.
        /// </summary>
        /// <param name="maximumVolumeIncrease">The Maximum Volume Increase.</param>
        /// <returns>The firmware variable encoding the Maximum Volume Increase value.</returns>
        [PropertyEncoder("MaximumVolumeIncrease")]
        public static FirmwareVariable MaximumVolumeIncreaseEncoder(int maximumVolumeIncrease)
        {
            return new FirmwareVariable(OsMaximumVolumeIncrease, Conversions.Db2DspDb(maximumVolumeIncrease));
        }

        /// <summary>
        /// Decodes the Maximum Volume Increase property.
        /// </summary>
        /// <param name="vars">The firmware variables.</param>
        /// <returns>The decoded Maximum Volume Increase.</returns>
        [PropertyDecoder("MaximumVolumeIncrease")]
        public static int? MaximumVolumeIncreaseDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            // This takes the first variable with a matching name. If none matches, null is
            // returned so the property counts as not decoded, not as zero.
            FirmwareVariable maximumVolumeIncrease = vars.FirstOrDefault(va => va.Name == OsMaximumVolumeIncrease);
            if (maximumVolumeIncrease != null)
            {
                // The stored value is cast to short before conversion back to dB. Convert.ToInt32
                // rounds a fractional dB result to the nearest integer.
                return Convert.ToInt32(Conversions.DspDb2Db((short)maximumVolumeIncrease.Value));
            }

            return null;
        }

        /// <summary>
        /// Encodes the Maximum Volume Decrease property.
        /// </summary>
        /// <param name="maximumVolumeDecrease">The Maximum Volume Decrease.</param>
        /// <returns>The firmware variable encoding the Maximum Volume Decrease value.</returns>
        [PropertyEncoder("MaximumVolumeDecrease")]
        public static FirmwareVariable MaximumVolumeDecreaseEncoder(int maximumVolumeDecrease)
        {
            // The value is converted with the same Db2DspDb scaling as the increase, so the
            // decoder below must use DspDb2Db to round-trip it.
            return new FirmwareVariable(OsMaximumVolumeDecrease, Conversions.Db2DspDb(maximumVolumeDecrease));
        }

        /// <summary>
        /// Decodes the Maximum Volume Decrease property.
        /// </summary>
        /// <param name="vars">The firmware variables.</param>
        /// <returns>The decoded Maximum Volume Decrease.</returns>
        [PropertyDecoder("MaximumVolumeDecrease")]
        public static int? MaximumVolumeDecreaseDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            // This takes the first variable with a matching name. It returns null when osVolumeMin
            // is missing from the set.
            FirmwareVariable maximumVolumeDecrease = vars.FirstOrDefault(va => va.Name == OsMaximumVolumeDecrease);
            if (maximumVolumeDecrease != null)
            {
                return Convert.ToInt32(Conversions.DspDb2Db((short)maximumVolumeDecrease.Value));
            }

            return null;
        }

        /// <summary>
        /// Encodes the a new Audio Volume Reset derived from the Maximum Volume Decrease and Maximum Volume Increase values.
        /// </summary>
        /// <param name="maximumVolumeIncrease">The Maximum Volume Increase.</param>
        /// <param name="maximumVolumeDecrease">The Maximum Volume Decrease.</param>
        /// <returns>The firmware variable encoding the Audio Volume Reset value.</returns>
        [PropertyEncoder("MaximumVolumeIncrease", "MaximumVolumeDecrease")]
        public static FirmwareVariable OsAudioVolumeResetEncoder(int maximumVolumeIncrease, int maximumVolumeDecrease)
        {
            // Total range from low to high
            int offset = maximumVolumeIncrease - maximumVolumeDecrease;

            // The range is split into 12 steps. Example: increase 6 and decrease -12 give an
            // offset of 18 and a step of 1.5, so the reset is 12 / 1.5 * 21.25 = 170.
            double oneStepSize = offset / 12.0;

            // Volume with no audio signal, scaled from the lowest value of the range
            double volumeReset = offset == 0 ? 1.0 : -maximumVolumeDecrease / oneStepSize * 21.25;

            // The value must never be lower than 1
            volumeReset = Math.Max(1, volumeReset);

            // The value must never send a big value than 255 to the firmware
            volumeReset = Math.Min(255, volumeReset);

            // The clamps above keep the value within 1..255, so Convert.ToInt16 cannot overflow
            // here. Fractions are rounded, with halves going to even.
            return new FirmwareVariable(OsAudioVolumeReset, Convert.ToInt16(volumeReset));
        }
    }
}
