/*
 * Declares two shared volume-limit properties in whole decibels and maps them to firmware
 * variables. Validators reject equal limits. Per-property encoders and decoders convert between dB
 * and DSP dB in osVolumeMax and osVolumeMin, and a combined encoder derives osAudioVolumeReset
 * from both limits.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

#endregion

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    [Property("MaximumVolumeIncrease", typeof(int), IsShared = true, MinValue = 0, MaxValue = 12, DefaultValue = 6,
        IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("MaximumVolumeDecrease", typeof(int), IsShared = true, MinValue = -18, MaxValue = 0, DefaultValue = -12,
        IsVisibleOn = "GlobalPropertiesProgram")]
    public class VolumeConfiguration : BlackboardComponent
    {
        #region Private Fields

        private const string OsMaximumVolumeIncrease = "osVolumeMax";
        private const string OsMaximumVolumeDecrease = "osVolumeMin";
        private const string OsAudioVolumeReset = "osAudioVolumeReset";

        #endregion

        #region Public Methods

        [PropertyValidator("MaximumVolumeIncrease", "MaximumVolumeDecrease")]
        public static void MaxVolumeIncreaseValidator(int maxIncrease, int maxDecrease)
        {
            // Given the ranges 0..12 and -18..0, the limits can only be equal when both are 0; the
            // next validator repeats the check with arguments swapped for the other property.
            if (maxIncrease == maxDecrease)
            {
                throw new PropertyValidationException("MaximumVolumeIncrease and MaximumVolumeDecrease could not be the same value");
            }
        }

        [PropertyValidator("MaximumVolumeDecrease", "MaximumVolumeIncrease")]
        public static void MaxVolumeDecreaseValidator(int maxDecrease, int maxIncrease)
        {
            if (maxIncrease == maxDecrease)
            {
               throw new PropertyValidationException("MaximumVolumeIncrease and MaximumVolumeDecrease could not be the same value");
            }
        }

        #region Volume Limit Handling

        [PropertyEncoder("MaximumVolumeIncrease")]
        public static FirmwareVariable MaximumVolumeIncreaseEncoder(int maximumVolumeIncrease)
        {
            return new FirmwareVariable(OsMaximumVolumeIncrease, Conversions.Db2DspDb((float)maximumVolumeIncrease));
        }

        [PropertyDecoder("MaximumVolumeIncrease")]
        public static Int32? MaximumVolumeIncreaseDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var maxvolincr = vars.FirstOrDefault(va => va.Name == OsMaximumVolumeIncrease);

            if (maxvolincr != null)
            {
                // Returns null, not 0, when osVolumeMax is absent from the read variables;
                // otherwise the DSP value is converted back to dB and then to int.
                return Convert.ToInt32(Conversions.DspDb2Db((short)maxvolincr.Value));
            }

            return null;
        }

        [PropertyEncoder("MaximumVolumeDecrease")]
        public static FirmwareVariable MaximumVolumeDecreaseEncoder(int maximumVolumeDecrease)
        {
            return new FirmwareVariable(OsMaximumVolumeDecrease, Conversions.Db2DspDb((float)maximumVolumeDecrease));
        }

        [PropertyDecoder("MaximumVolumeDecrease")]
        public static Int32? MaximumVolumeDecreaseDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var maxvoldecr = vars.FirstOrDefault(va => va.Name == OsMaximumVolumeDecrease);

            if (maxvoldecr != null)
            {
                // Same pattern as the increase decoder, for osVolumeMin.
                return Convert.ToInt32(Conversions.DspDb2Db((short)maxvoldecr.Value));
            }

            return null;
        }

        [PropertyEncoder("MaximumVolumeIncrease", "MaximumVolumeDecrease")]
        public static FirmwareVariable OsAudioVolumeResetEncoder(int maximumVolumeIncrease, int maximumVolumeDecrease)
        {
            // The distance between limits is taken in twelfths, and the shift is the decrease's
            // share of it times 21.25, clamped to 1..255 and rounded to short. Defaults 6 and -12
            // give a change of 1.5 and 12 / 1.5 * 21.25 = 170. Limits 0 and -18 give exactly 255,
            // and any decrease of 0 gives 1.
            double soundLevelChange = (maximumVolumeIncrease - maximumVolumeDecrease) / 12.0;
            double frontEqCntrlShft;

            // Equal limits would divide by zero, so the shift falls back to 1.
            if (soundLevelChange == 0)
            {
                frontEqCntrlShft = 1;
            }
            else
            {
                frontEqCntrlShft = -(double)maximumVolumeDecrease / soundLevelChange * 21.25;
            }

            frontEqCntrlShft = Math.Max(1, frontEqCntrlShft);
            frontEqCntrlShft = Math.Min(0xFF, frontEqCntrlShft);

            return new FirmwareVariable(OsAudioVolumeReset, Convert.ToInt16(frontEqCntrlShft));
            
        }

        #endregion
        #endregion
    }
}
