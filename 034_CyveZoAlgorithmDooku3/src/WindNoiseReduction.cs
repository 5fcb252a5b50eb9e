/*
 * Defines a blackboard component for wind noise reduction whose class attributes declare its
 * properties, ranges and configuration defaults. Static transformations derive the actual mode
 * from the desired mode and input mode, pass it on as the recipe value, and turn calibration data
 * into a power offset. Validators reject LPF coefficient sets and sample rates the filter does not
 * support. An encoder and decoder pair stores the desired mode as a short through the private
 * enum. UpdateDetectionMonitor reads device values and writes a 0 to 1 detection level back to the
 * blackboard.
 */
using System;
using System.Linq;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku3
{
    [Property("WindNoiseReduction.DetectionMonitor", typeof(double),
        MinValue = 0, MaxValue = 1, IsVisibleOn = "SoundProcessing")] [Property("ActualWindNoiseReduction.ReductionMode", typeof (string),
         IsVisibleOn = "SoundProcessing")]
    [Property("DesiredWindNoiseReduction.ReductionMode", typeof(string),
        DefaultValue = "Off",
        AllowedValues = new[] {"Off", "Mild", "Medium", "Strong"},
        IsVisibleOn = "SoundProcessing")]
    [Property("WindNoiseReduction.MinimumMic1Power",
        typeof(int), FromConfiguration = true, DefaultValue = 70,
        MinValue = 0, MaxValue = 96, IsVisibleOn = "")]
    [Property("WindNoiseReduction.MinimumMic2Power",
        typeof(int), FromConfiguration = true, DefaultValue = 50,
        MinValue = 0, MaxValue = 96, IsVisibleOn = "")]
    [Property("WindNoiseReduction.DetectionMonitorMaximum",
        typeof(int), FromConfiguration = true, DefaultValue = 100,
        MinValue = 80, MaxValue = 120, IsVisibleOn = "")]
    public class WindNoiseReduction : BlackboardComponent
    {
        // The persisted short is the member's position (Off 0 to Strong 3), so reordering members
        // changes what stored values mean. Member names must match the AllowedValues strings, or
        // Enum.Parse in the encoder fails.
        private enum WindreductionMode
        {
            Off,
            Mild,
            Medium,
            Strong
        }
    
        [PropertyTransformation]
        public static void TransformWindNoiseReductionMode(
            string desiredWindNoiseReduction_ReductionMode,
            string inputMode,
            out string actualWindNoiseReduction_ReductionMode)
        {
            // When the input mode does not enable wind noise reduction, the actual mode becomes
            // "Off" whatever mode was desired.
            actualWindNoiseReduction_ReductionMode =
                InputModeSetups.GetWindNoiseReduction(inputMode) ? desiredWindNoiseReduction_ReductionMode : "Off";
        }

        [PropertyTransformation]
        public static void TransformWindNoiseReduction(
            string actualWindNoiseReduction_ReductionMode,
            out string windNoiseReductionModeRecipe)
        {
            windNoiseReductionModeRecipe = actualWindNoiseReduction_ReductionMode;
        }

        [PropertyTransformation]
        public static void TransformWindNoiseReductionCalibration(
            int[] inputCalibration, int[] bandCenterFrequencies,
            double windNoiseReduction_CalibrationCalculationConstant,
            out double windNoiseReduction_PowCalibrationOffset)
        {
            // Calibration values are multiplied by 100 before interpolation and divided by 100
            // afterwards, then the constant is added. For example, a value of 3 enters as 300, and
            // an interpolated 300 comes out as 3 plus the constant.
            var interpolatedCalibrationnHandle =
                WarpUtility.InterpolateHandleToBand(inputCalibration.Select(i => 100 * i).ToArray(),
                bandCenterFrequencies, new int[] { 500 }).Select(i => (i/100 + windNoiseReduction_CalibrationCalculationConstant)).ToArray();
            // Only one target frequency (500) is requested, so the result holds a single element.
            windNoiseReduction_PowCalibrationOffset = interpolatedCalibrationnHandle[0];
        }

        [PropertyValidator("WindNoiseReduction.LpfCoefficients")]
        public static void ValidateWindNoiseReductionLpfCoefficients(double[] windNoiseReduction_LpfCoefficients)
        {
            // Exactly four coefficients are accepted; any other count, including zero, throws.
            if (windNoiseReduction_LpfCoefficients.Length != 4)
            {
                throw new PropertyValidationException(
                    "There should be 4 LPF coefficients specified for Wind Noise Reduction. Please specify the correct number of LPF coefficients.");
            }
        }

        [PropertyValidator("SampleRate")]
        public static void ValidateWindNoiseReductionSampleRate(int sampleRate)
        {
            // The LPF coefficients only suit a rate of 20833, so every other sample rate is
            // rejected.
            if (sampleRate != 20833)
            {
                throw new PropertyValidationException(
                    "The Wind Noise Reduction LPF coefficients are not compatible with the current sample rate. Please change the sample rate or update the LPF coefficients.");
            }
        }

        /// <summary>
        /// Read parameters from device and update monitor as needed
        /// </summary>
        /// <param name="channel">Channel to the device</param>
        public void UpdateDetectionMonitor(Channel channel)
        {
            var windNoiseReductionReadRecipe =
                 Blackboard.Commands.InvokeReadFromDevice<WnrReadSymbolList>(channel);
            var alphaData = windNoiseReductionReadRecipe.AlphaData;
            var mic1PowData = windNoiseReductionReadRecipe.Mic1PowData;
            var mic2PowData = windNoiseReductionReadRecipe.Mic2PowData;
            
            // Extract parameters
            var mic1Min = (int)Blackboard.Properties["WindNoiseReduction.MinimumMic1Power"].Value;
            var mic2Min = (int)Blackboard.Properties["WindNoiseReduction.MinimumMic2Power"].Value;
            var monitorMaximum = (int)Blackboard.Properties["WindNoiseReduction.DetectionMonitorMaximum"].Value;

            // Calculate monitor
            double detectionMonitor;
            // A non-negative alpha reports no wind, whatever the microphone powers are.
            if (alphaData >= 0)
            {
                detectionMonitor = 0.0;
            }
            else
            {
                // The stricter of the two minimums sets the floor. With the defaults 70 and 50 the
                // floor is 70, and with a maximum of 100 the range is 30. Powers of 85 and 60 then
                // give an exceedance of 15 and a monitor of 0.5.
                var lowerLimitdBSPL = Math.Max(mic1Min, mic2Min);
                var exceedancedB = Math.Max((Math.Max(mic1PowData, mic2PowData) - lowerLimitdBSPL), 0.0);
                // The configured ranges allow a maximum of 80 with a minimum up to 96, which makes
                // the range zero or negative. The tiny floor prevents division by zero; any
                // positive exceedance then clamps to 1.
                var range = Math.Max((monitorMaximum - lowerLimitdBSPL), 0.0000000001);
                detectionMonitor = Math.Min((exceedancedB/range), 1.0);
            }

            // Update
            Blackboard.Properties["WindNoiseReduction.DetectionMonitor"].Value = detectionMonitor;
        }
        [PropertyDecoder("DesiredWindNoiseReduction.ReductionMode")]
        public static string DesiredWindNoiseReductionModeDecoder(
            System.IO.Stream streamPersistentVariable)
        {
            // The variable name is built from the running method through reflection, so renaming
            // this method changes which persisted variable is read.
            var adapter = PersistentVariable.Create(CommonHelpers.PersistentVariableName(
                System.Reflection.MethodBase.GetCurrentMethod()),
                typeof(short));
            adapter.Read(streamPersistentVariable);

            // A stored short outside 0 to 3 still casts, but ToString then returns the number
            // rather than a mode name.
            var persistedMode = (WindreductionMode)(short)adapter.Value;
            return persistedMode.ToString();
        }

        [PropertyEncoder("DesiredWindNoiseReduction.ReductionMode")]
        public static PersistentVariable DesiredWindNoiseReductionModeEncoder(string desiredWindNoiseReduction_ReductionMode)
        {
            // Enum.Parse is case-sensitive here and throws for any string that is not a member
            // name.
            var enumeratedMode = (WindreductionMode)Enum.Parse(typeof(WindreductionMode), desiredWindNoiseReduction_ReductionMode);
            return PersistentVariable.Create(CommonHelpers.PersistentVariableName(System.Reflection.MethodBase.GetCurrentMethod()),
                typeof(short),
                (short)enumeratedMode);
        }
    }
}
