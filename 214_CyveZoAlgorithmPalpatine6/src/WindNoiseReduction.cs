/*
 * Computes wind noise reduction settings and a live detection level for a blackboard component.
 * Static transforms derive the effective reduction mode from the input mode, an On/Off init flag
 * and a calibration offset at 500 Hz. Validators hold the LPF coefficients to five and the sample
 * rate to 15625. At runtime UpdateDetectionMonitor invokes the "WindNoiseReduction.ReadFromDevice"
 * command, whose BLE and Hiscore overrides fetch three firmware variables. It then turns them into
 * a 0 to 1 monitor value written back to the blackboard. The three converted values stay in
 * instance fields until the next update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using Conversions = CyveZo.Ratatosk.Numeric.Conversions;

namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// DetectionMonitor is the computed output, limited to 0..1; the three thresholds come from
    /// configuration, and IsVisibleOn is empty so they are not shown in any program type.
    /// </summary>
    [Property("WindNoiseReduction.DetectionMonitor", typeof(double), IsVisibleOn = nameof(ProgramType.SoundProcessing), MinValue=0.0, MaxValue=1.0)]
    [Property("WindNoiseReduction.MinimumMic1Power", typeof(int), FromConfiguration = true, DefaultValue = 70, IsVisibleOn = "", MinValue = 0, MaxValue = 96)]
    [Property("WindNoiseReduction.MinimumMic2Power", typeof(int), FromConfiguration = true, DefaultValue = 50, IsVisibleOn = "", MinValue = 0, MaxValue = 96)]
    [Property("WindNoiseReduction.DetectionMonitorMaximum", typeof(int), FromConfiguration = true, DefaultValue = 100, IsVisibleOn = "", MinValue = 80, MaxValue = 120)]
    public class WindNoiseReduction : BlackboardComponent
    {
        //  variable names the firmware. Those variables are used to compute the detection monitor
        private string alphaName = "wnr_alpha";
        /// <summary>
        /// These names must equal the firmware variable names that the read overrides hard-code, or
        /// the Find calls in UpdateDetectionMonitor return null.
        /// </summary>
        private string mic1PowName = "wnr_mic1pow";
        private string mic2PowName = "wnr_mic2pow";

        // values that are updated upon device read
        private double alphaData;
        /// <summary>
        /// Each field holds a dB value and is overwritten on every UpdateDetectionMonitor call.
        /// </summary>
        private double mic1PowData;
        private double mic2PowData;

        /// <summary>
        /// Wind noise reduction is kept only for the first group of input modes and forced to "Off"
        /// for the second; an input mode that converts to an enum value in neither group throws
        /// ArgumentException. For example, mode "Strong" with Omni stays "Strong", but with
        /// TMicOmni it becomes "Off".
        /// </summary>
        public static void WindNoiseReductionModeTransform(string windNoiseReduction_ReductionMode, string inputMode, out string windNoiseReduction_ActualReductionMode)
        {
            switch (InputModeTypeConverter.ConvertToInputMode(inputMode))
            {
                case InputModeType.Omni:
                case InputModeType.FrontEndAttenuation:
                case InputModeType.AcousticDirectionality:
                case InputModeType.TelecoilScene:
                case InputModeType.AdaptiveDirectionality:
                case InputModeType.AdaptiveDirectionalityBeamforming:
                case InputModeType.AcousticDirectionalityOpenBeamformerA:
                case InputModeType.AcousticDirectionalityOpenBeamformerB:
                case InputModeType.AcousticDirectionalityOpenBeamformerC:
                case InputModeType.ReverseAcoustic:
                case InputModeType.Validation:
                case InputModeType.TinnitusSynthesizer:
                case InputModeType.Auto:
                case InputModeType.AllAround:
                    windNoiseReduction_ActualReductionMode = windNoiseReduction_ReductionMode;
                    break;
                case InputModeType.TMicDirectionality:
                case InputModeType.TMicOmni:
                case InputModeType.Bypass:
                case InputModeType.Electret1Omni:
                case InputModeType.Electret1Directional:
                case InputModeType.Electret2Directional:
                case InputModeType.ConnexClientAudio:
                case InputModeType.ConnexClientOutputSwitch:
                case InputModeType.WirelessAudioOmni:
                case InputModeType.WirelessAudioDirectional:
                case InputModeType.InputSeparationModeIOS:
                case InputModeType.GainAnalysis:
                case InputModeType.RemoteMicrophone:
                    windNoiseReduction_ActualReductionMode = "Off";
                    break;
            default:
                throw new ArgumentException("Unknown input mode for Wind Noise Reduction.");
            }
        }

        /// <summary>
        /// String.Compare is case-sensitive here, so only the exact text "Off" gives "Off"; "off",
        /// null or any other mode gives "On".
        /// </summary>
        public static void WindNoiseReductionInitModeTransform(string windNoiseReduction_ActualReductionMode, out string windNoiseReduction_ActualReductionModeInit)
        {
            if (String.Compare(windNoiseReduction_ActualReductionMode, "Off") == 0)
            {
                windNoiseReduction_ActualReductionModeInit = "Off";
            }
            else
            {
                windNoiseReduction_ActualReductionModeInit = "On";
            }
        }

        /// <summary>
        /// Calibration values are multiplied by 100 before interpolation and divided by 100.0
        /// afterwards, so two decimal places survive the integer interpolation. Only one handle
        /// (500 Hz) is requested, so result[0] is the whole answer. For example, an interpolated
        /// value of 1250 with a constant of 3.0 gives an offset of 15.5.
        /// </summary>
        public static void WindNoiseReductionCalibrationTransform(int[] inputCalibration, int[] bandCenterFrequencies, double windNoiseReduction_CalibrationCalculationConstant, out double windNoiseReduction_CalibrationOffset)
        {
            int[] frequencyHandles = {500};

            var result =
                WarpUtility.InterpolateHandleToBand(
                    inputCalibration.ToArray()
                        .Select(i => 100 * i)
                        .ToArray(),
                    bandCenterFrequencies, 
                    frequencyHandles)
                        .Select(i => i / 100.0 + windNoiseReduction_CalibrationCalculationConstant)
                        .ToArray();
            
            windNoiseReduction_CalibrationOffset = result[0];
        }

        [PropertyValidator("WindNoiseReduction.LpfCoefficients")]
        public static void WindNoiseReductionLpfCoefficientsValidator(double[] windNoiseReduction_LpfCoefficients)
        {
            // The LPF needs exactly five coefficients; any other count is rejected.
            if (windNoiseReduction_LpfCoefficients.Length != 5)
            {
                throw new PropertyValidationException("There should be 5 LPF coefficients specified for Wind Noise Reduction. Please specify the correct number of LPF coefficients.");
            }
        }

        [PropertyValidator("SampleRate")]
        public static void WindNoiseReductionSampleRateValidator(int sampleRate)
        {
            // The LPF coefficients suit only 15625 Hz, so every other sample rate fails
            // validation.
            if (sampleRate != 15625)
            {
                throw new PropertyValidationException("The Wind Noise Reduction LPF coefficients are not compatible with the current sample rate. Please change the sample rate or update the LPF coefficients.");
            }
        }

        /// <summary>
        /// The louder microphone is measured against the higher of the two configured minimums, and
        /// the result is scaled to the range up to the configured maximum. For example, with mic
        /// powers 80 and 60 dB and minimums 70 and 50, the floor is 70 and the span is 100 - 70 =
        /// 30, giving (80 - 70) / 30 ≈ 0.33.
        /// </summary>
        public void UpdateDetectionMonitor(Channel channel)
        {
            // The command is looked up by name, so the protocol-specific override registered for
            // it does the actual read.
            List<VariableSymbol> readVariables = (List<VariableSymbol>) this.Blackboard.Commands["WindNoiseReduction.ReadFromDevice"].Invoke(channel);

            // get the appropriate alpha, mic1pow and mic2pow variables
            VariableSymbol alphaVar = readVariables.Find(s => s.Name.Equals(alphaName));
            VariableSymbol mic1PowVar = readVariables.Find(s => s.Name.Equals(mic1PowName));
            VariableSymbol mic2PowVar = readVariables.Find(s => s.Name.Equals(mic2PowName));

            // convert device units to meaningful dB
            alphaData = Conversions.DspDb2Db((short)alphaVar.Value);
            mic1PowData =  Conversions.DspDb2Db((short)mic1PowVar.Value);
            mic2PowData = Conversions.DspDb2Db((short)mic2PowVar.Value);

            int minimumMic1Power = (int) this.Blackboard.Properties["WindNoiseReduction.MinimumMic1Power"].Value;
            int minimumMic2Power = (int) this.Blackboard.Properties["WindNoiseReduction.MinimumMic2Power"].Value;
            int detectionMonitorMaximum = (int)this.Blackboard.Properties["WindNoiseReduction.DetectionMonitorMaximum"].Value;
            double detectionMonitor;

            // A non-negative alpha forces the monitor to zero, whatever the microphone powers are.
            if (alphaData >= 0)
            {
                detectionMonitor = 0;
            }
            else
            {
                double minChannelPower = Math.Max(minimumMic1Power, minimumMic2Power);
                double maxChannelPower = Math.Max(mic1PowData, mic2PowData);

                // Powers below the floor clamp to 0, so quiet input gives 0 rather than a negative
                // value.
                double idx = Math.Max(maxChannelPower - minChannelPower, 0);
                // If the configured maximum is at or below the floor (possible, since the minimums
                // reach 96 and the maximum can be as low as 80), the 1e-10 floor avoids division
                // by zero, and any positive idx then clamps to 1.
                double lim = Math.Max(detectionMonitorMaximum - minChannelPower, 1e-10);

                detectionMonitor = Math.Min(idx/lim, 1.0);
            }

            this.Blackboard.Properties["WindNoiseReduction.DetectionMonitor"].Value = detectionMonitor;
        }

        [Hidden]
        public List<VariableSymbol> ReadFromDevice(Channel channel)
        {
            throw new BlackboardException("Missing the protocol specific implementation");
        }

        [Override("WindNoiseReduction.ReadFromDevice"), Protocols(Protocols.Ble), Hidden]
        public List<VariableSymbol> BleReadFromDevice(Channel channel)
        {

            List<VariableSymbol> combinedVariables = new List<VariableSymbol>();

            // Get variable symbols
            VariableSymbol alphaSymbol = this.Blackboard.Firmware.Variables["wnr_alpha"];
            VariableSymbol mic1PowSymbol = this.Blackboard.Firmware.Variables["wnr_mic1pow"];
            VariableSymbol mic2PowSymbol = this.Blackboard.Firmware.Variables["wnr_mic2pow"];

            // Cumulate variable count
            int variableWordCount = alphaSymbol.WordCount + mic1PowSymbol.WordCount + mic2PowSymbol.WordCount;

            // Each firmware word is two bytes, so three one-word variables need 6 bytes.
            int numberOfBytesToRead = variableWordCount * 2;

            // Direct read
            byte[] combDirectRead = (byte[])this.Blackboard.Commands[nameof(BleDirectReadHandler) + "." + nameof(BleDirectReadHandler.BleReadSymbols)].Invoke(channel,"DirectReadCommandId", (short)24, numberOfBytesToRead);
            // Indices 0..2 take the first three words in order. This matches the symbols only when
            // alpha, mic1pow and mic2pow lie consecutively from the fixed start 24, one word each.
            short[] combConv = DirectReadConvert.CombineBytesToShort(combDirectRead, variableWordCount);

            // Update variable
            alphaSymbol.Value = combConv[0];
            mic1PowSymbol.Value = combConv[1];
            mic2PowSymbol.Value = combConv[2];

            combinedVariables.Add(alphaSymbol);
            combinedVariables.Add(mic1PowSymbol);
            combinedVariables.Add(mic2PowSymbol);
            return combinedVariables;
        }

        [Override("WindNoiseReduction.ReadFromDevice"), Protocols(Protocols.Hiscore), Hidden]
        public List<VariableSymbol> LegacyReadFromDevice(Channel channel)
        {
            // The Hiscore path reads each symbol separately over the channel instead of using one
            // combined direct read.
            List<VariableSymbol> combinedVariables = new List<VariableSymbol>();

            // Get variable symbols
            VariableSymbol alphaSymbol = this.Blackboard.Firmware.Variables["wnr_alpha"];
            VariableSymbol mic1PowSymbol = this.Blackboard.Firmware.Variables["wnr_mic1pow"];
            VariableSymbol mic2PowSymbol = this.Blackboard.Firmware.Variables["wnr_mic2pow"];

            // Read from device
            alphaSymbol.Read(channel);
            mic1PowSymbol.Read(channel);
            mic2PowSymbol.Read(channel);

            // The list order does not matter to UpdateDetectionMonitor, which finds each entry by
            // name.
            combinedVariables.Add(alphaSymbol);
            combinedVariables.Add(mic1PowSymbol);
            combinedVariables.Add(mic2PowSymbol);
            return combinedVariables;
        }
    }
}
