/*
 * Works out wind noise reduction settings for a blackboard component and reads its live state back
 * from a device. The static transforms form a chain: the desired mode is checked against the input
 * mode to give the actual mode, and that actual mode becomes the recipe value. The validators
 * reject LPF coefficient arrays and sample rates that the filter does not fit.
 * UpdateDetectionMonitor reads device symbols and the configured power limits, then writes a 0 to
 * 1 detection level back to the blackboard. The encoder and decoder store the desired mode as a
 * short, using the enum's ordinal.
 */
using System;
using System.Linq;
using System.Reflection;

using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using System.IO;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>
    /// The three FromConfiguration properties are the power limits that UpdateDetectionMonitor
    /// reads. DetectionMonitor is the property it writes, so its range matches the 0 to 1 clamp
    /// there.
    /// </summary>
    [Property("WindNoiseReduction.DetectionMonitor", typeof(double), MinValue = 0d, MaxValue = 1d, IsVisibleOn = "SoundProcessing")]
    [Property("ActualWindNoiseReduction.ReductionMode", typeof(string), IsVisibleOn = "SoundProcessing")]
    [Property("DesiredWindNoiseReduction.ReductionMode", typeof(string), DefaultValue = "Off", AllowedValues = new string[] { "Off", "Mild", "Medium", "Strong" }, IsVisibleOn = "SoundProcessing")]
    [Property("WindNoiseReduction.MinimumMic1Power", typeof(int), FromConfiguration = true, DefaultValue = 70, MinValue = 0, MaxValue = 96, IsVisibleOn = "")]
    [Property("WindNoiseReduction.MinimumMic2Power", typeof(int), FromConfiguration = true, DefaultValue = 50, MinValue = 0, MaxValue = 96, IsVisibleOn = "")]
    [Property("WindNoiseReduction.DetectionMonitorMaximum", typeof(int), FromConfiguration = true, DefaultValue = 100, MinValue = 80, MaxValue = 120, IsVisibleOn = "")]
    public class WindNoiseReduction : BlackboardComponent
    {
        // The member order is the persisted format: Off=0, Mild=1, Medium=2, Strong=3. Reordering
        // or inserting members changes how stored values decode.
        private enum WindreductionMode
        {
            Off, Mild, Medium, Strong
        }

        public static void WindNoiseReductionModeTransform(string desiredWindNoiseReduction_ReductionMode, string inputMode, out string actualWindNoiseReduction_ReductionMode)
        {
            // Any input mode not listed in either group throws, so a new InputModeType must be
            // added here before it can be used.
            switch (InputModeTypeConverter.ConvertToInputMode(inputMode))
            {
                case InputModeType.INPUT_MODE_NORMAL:
                case InputModeType.INPUT_MODE_NOISE_ONLY:
                case InputModeType.INPUT_MODE_DIRECTIONAL:
                case InputModeType.INPUT_MODE_HARDY_DIRECTIONAL:
                case InputModeType.INPUT_MODE_AUTO_MIC:
                case InputModeType.INPUT_MODE_T_MIC_OMNI:
                case InputModeType.INPUT_MODE_RIC_OMNI:
                case InputModeType.INPUT_MODE_MIC_MUTE:
                case InputModeType.INPUT_MODE_PHONE:
                case InputModeType.INPUT_MODE_AUDIOLOOP_LAB_REF:
                case InputModeType.INPUT_MODE_FACTORY_CROSSTALK_CANCEL:
                case InputModeType.INPUT_MODE_SELFTEST:
                case InputModeType.INPUT_MODE_AUDIOLOOP:
                case InputModeType.INPUT_MODE_RIC_SOUNDPATH_ENABLED:
                    actualWindNoiseReduction_ReductionMode = desiredWindNoiseReduction_ReductionMode;
                    break;

                case InputModeType.INPUT_MODE_COMPLIANCE_TEST:
                case InputModeType.INPUT_MODE_COMPLIANCE_LIGHT:
                case InputModeType.INPUT_MODE_AZIMUTH_COMPLIANCE:
                case InputModeType.INPUT_MODE_AZIMUTH_LIGHT:
                case InputModeType.INPUT_MODE_DIRECTIONAL_COMPLIANCE:
                case InputModeType.INPUT_MODE_OMNI_COMPLIANCE:
                case InputModeType.INPUT_MODE_DIRECTIONAL_LIGHT:
                case InputModeType.INPUT_MODE_OMNI_LIGHT:
                case InputModeType.INPUT_MODE_REAR_MICROPHONE_ONLY:
                case InputModeType.INPUT_MODE_MONITORMIC_AT_EARTIP:
                    // Compliance, light, rear-mic-only and monitor-mic modes force "Off" whatever
                    // was requested. The enum name matches the "Off" allowed value.
                    actualWindNoiseReduction_ReductionMode = WindreductionMode.Off.ToString();
                    break;

                default:
                    throw new ArgumentException("Unknown input mode for Wind Noise Reduction.");
            }
        }

        public static void WindNoiseReductionTransform(string actualWindNoiseReduction_ReductionMode, out string windNoiseReductionModeRecipe)
        {
            // The recipe value is the actual mode string, passed through unchanged.
            windNoiseReductionModeRecipe = actualWindNoiseReduction_ReductionMode;
        }

        public static void WindNoiseReductionCalibrationTransform(
              int[] inputCalibration
            , int[] bandCenterFrequencies
            , double windNoiseReduction_CalibrationCalculationConstant
            , out double windNoiseReduction_CalibrationOffset)
        {
            // Calibration values are scaled by 100 before interpolation and divided by 100
            // afterwards, so the result can carry hundredths. For example, an interpolated 350
            // becomes 3.5 plus the constant.
            var bandGains
                = WarpUtility.InterpolateHandleToBand(inputCalibration.Select(i => i * 100).ToArray(), bandCenterFrequencies, new int[] { 500 })
                .Select(i => ((double)i) / 100 + windNoiseReduction_CalibrationCalculationConstant)
                .ToArray();

            // Only one target frequency (500) is requested, so the result holds exactly one
            // element.
            windNoiseReduction_CalibrationOffset = bandGains[0];
        }

        [PropertyValidator("WindNoiseReduction.LpfCoefficients")]
        public static void WindNoiseReductionLpfCoefficientsValidator(double[] windNoiseReduction_LpfCoefficients)
        {
            // Exactly five coefficients are accepted; both more and fewer fail validation.
            if (windNoiseReduction_LpfCoefficients.Length != 5)
            {
                throw new PropertyValidationException("There should be 5 LPF coefficients specified for Wind Noise Reduction. "
                    + "Please specify the correct number of LPF coefficients.");
            }
        }

        [PropertyValidator("SampleRate")]
        public static void WindNoiseReductionSampleRateValidator(int sampleRate)
        {
            // The coefficients suit only this one sample rate, so every other rate is rejected.
            if (sampleRate != 20833)
            {
                throw new PropertyValidationException("The Wind Noise Reduction LPF coefficients are not compatible with the current sample rate. "
                    + "Please change the sample rate or update the LPF coefficients.");
            }
        }

        /// <summary>
        /// Provides a mechanism for calculating the hearing instrument variable "WindNoiseReduction.DetectionMonitor"
        /// 
        /// Note 20151014: Currently there's a "hack" implemented here, because the amount of engineering knowledge on
        /// this parameter is rather limited. The "hack" is simple and is exchangeable for something more smart later, when
        /// need arises.
        /// </summary>
        /// <param name="channel">The Ratatosk Channel object describing what hardware Ratatosk should read from.</param>
        public void UpdateDetectionMonitor(Channel channel)
        {
            // The response entries are unboxed with a (short) cast, so the device must return them
            // as boxed shorts or the cast throws.
            var response = Blackboard.Commands.InvokeReadFromDevice(channel, "wnr_readsymbol_list");

            var wnrAlphaDb = ((short)response["wnr_alpha"]).FromDSPdB();
            var wnrMic1PowDb = ((short)response["wnr_mic1pow"]).FromDSPdB();
            var wnrMic2PowDb = ((short)response["wnr_mic2pow"]).FromDSPdB();

            // These casts require the stored values to be boxed ints, which matches the int type
            // declared in the class attributes.
            var minMic1PowDb = (int)Blackboard.Properties["WindNoiseReduction.MinimumMic1Power"].Value; 
            var minMic2PowDb = (int)Blackboard.Properties["WindNoiseReduction.MinimumMic2Power"].Value; 
            var maxMicPowDb = (int)Blackboard.Properties["WindNoiseReduction.DetectionMonitorMaximum"].Value; 

            //  wnrAlpha >= 0:
            //    The Detection Monitor displays 0.
            //
            //  wnrAlpha < 0:
            //    Display a value from 0 to 1 depending on how far the highest
            //    microphone power exceeds the larger of the minimum powers.
            double detectionMonitor;
            if (wnrAlphaDb < 0)
            {
                // Only the larger minimum is used as the baseline. For example, with defaults 70
                // and 50 the baseline is 70.
                var maxMicPowersDb = Math.Max(minMic1PowDb, minMic2PowDb);

                // With mic powers of 85 and 60 dB, the louder mic gives 85 − 70 = 15 dB. Powers
                // below the baseline clamp to 0.
                var diffMic1PowDb = Math.Max(Math.Max(wnrMic1PowDb, wnrMic2PowDb) - maxMicPowersDb, 0);
                // With default maximum 100 the range is 100 − 70 = 30 dB, so the example gives
                // 15/30 = 0.5. The tiny floor avoids dividing by zero when the maximum does not
                // exceed the baseline. In that case any positive excess clamps to 1.
                var diffMaxMicsPowDb = Math.Max(maxMicPowDb - maxMicPowersDb, 0.0000000001);
                detectionMonitor = Math.Min(diffMic1PowDb / diffMaxMicsPowDb, 1);
            }
            else
            {
                detectionMonitor = 0;
            }

            Blackboard.Properties["WindNoiseReduction.DetectionMonitor"].Value = detectionMonitor;
        }

        [PropertyEncoder( "DesiredWindNoiseReduction.ReductionMode")]
        public static PersistentVariable EncodeData(string desiredWindNoiseReduction_ReductionMode)
        {
            // Enum.Parse is case-sensitive here and throws for names outside the four members.
            var wind = (WindreductionMode)Enum.Parse(typeof(WindreductionMode), desiredWindNoiseReduction_ReductionMode);                                    
            return PersistentVariable.Create(CommonHelpers.PersistentVariableName(MethodBase.GetCurrentMethod()), typeof (short),(short)wind);
        }

        [PropertyDecoder( "DesiredWindNoiseReduction.ReductionMode")]
        public static string DecodeData(Stream streamPersistentVariable)
        {
            var pVariable = PersistentVariable.Create(CommonHelpers.PersistentVariableName(MethodBase.GetCurrentMethod()), typeof(short));
            pVariable.Read(streamPersistentVariable);
            // The stored short is cast straight back to the enum, so a value outside 0 to 3 yields
            // its number as a string, not a mode name.
            return ((WindreductionMode)(short)pVariable.Value).ToString();            
        }

    }
}
