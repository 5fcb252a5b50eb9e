/*
 * Handles the impulse noise reduction settings through static property hooks: a validator,
 * transformations, encoders, a decoder and a value-domain coordinator. The desired mode is checked
 * against the input mode and then turned into the actual mode, which is passed on unchanged as the
 * recipe. In a separate path, compressor target gains are resampled onto band center frequencies,
 * then clamped, scaled and packed into a DSP command. The desired mode is stored as a short
 * holding its enum value, and the choices offered for it shrink to Off for some input modes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk.Product;
using CyveZo.Algorithm.Core;

namespace CyveZo.Algorithm.Dooku1 {
    [PropertyAttribute("InrGainReductionsSoft", typeof(Vector))]
    [PropertyAttribute("InrGainReductionsLoud", typeof(Vector))]
    [PropertyAttribute("ActualImpulseNoiseReductionMode", typeof(string), IsVisibleOn = "SoundProcessing")]
    [PropertyAttribute("DesiredImpulseNoiseReductionMode", typeof(string), IsVisibleOn = "SoundProcessing",
        DefaultValue = "Off",
        AllowedValues = new[] { "Off", "Mild", "Moderate", "Strong" })]
    public class ImpulseNoiseReduction : BlackboardComponent {
        public enum InrMode {
            Off,
            Mild,
            Moderate,
            Strong
        }

        // The desired mode is passed through unchanged only for these input modes.
        private static readonly InputModeType[] InputModeClassifierEnabled = { InputModeType.Normal, InputModeType.In_Situ, InputModeType.Sound_Quality, InputModeType.Telecoil, InputModeType.Sound_Environment, InputModeType.Relaxation_In_Silence, InputModeType.Music };

        // Validation accepts these input modes, but the mode transformation turns them to Off
        // because they are not in the enabled list.
        private static readonly InputModeType[] InputModeClassifierDisabled = { InputModeType.Parallel_IO, InputModeType.Channel_UP, InputModeType.Channel_DOWN, InputModeType.remote, InputModeType.Apple, InputModeType.Go_Command, InputModeType.Wind_Dynamics_up, InputModeType.Quiet_up };

        [PropertyValidator("InputMode", "DesiredImpulseNoiseReductionMode")]
        public static void ValidateImpulseNoiseReductionMode(string inputMode, string desiredImpulseNoiseReductionMode) {
            // Off is accepted for any input mode, so the input mode is not converted or checked in
            // that case.
            if (string.CompareOrdinal(desiredImpulseNoiseReductionMode, InrMode.Off.ToString()) == 0)
                return;

            InputModeType inputType = InputModeTypeConverter.ConvertToInputMode(inputMode);
            if (!InputModeClassifierEnabled.Contains(inputType) &&
                !InputModeClassifierDisabled.Contains(inputType))
                throw new PropertyValidationException("Unknown input mode for Impulse Noise Reduction.");
        }

        [PropertyTransformation]
        public static void ImpulseNoiseReductionModeTransform(
            string desiredImpulseNoiseReductionMode,
            string inputMode,
            out string actualImpulseNoiseReductionMode) {

            InputModeType inputType = InputModeTypeConverter.ConvertToInputMode(inputMode);
            // Any input mode outside the enabled list, including the modes in the disabled list,
            // ends up with Off.
            if (InputModeClassifierEnabled.Contains(inputType)) {
                actualImpulseNoiseReductionMode = desiredImpulseNoiseReductionMode;
            }
            else {
                actualImpulseNoiseReductionMode = InrMode.Off.ToString();
            }
        }

        [PropertyTransformation]
        public static void ImpulseNoiseReductionTransform(
            string actualImpulseNoiseReductionMode,
            out string impulseNoiseReductionModeRecipe)
        {
            impulseNoiseReductionModeRecipe = actualImpulseNoiseReductionMode;
        }

        [PropertyTransformation]
        public static void ImpulseNoiseReductionGains(
            Matrix agciTargetCompressorGain,
            int[] bandCenterFrequencies,
            int[] gainHandleFrequencies,
            out Vector inrGainReductionsSoft,
            out Vector inrGainReductionsLoud) {

            // With three rows, the first and last rows are used and the middle row is ignored.
            // With two rows, both are used. Any other count uses row 0 for both soft and loud.
            int rows = agciTargetCompressorGain.RowCount;

            Vector loud;
            Vector soft;
            if (rows == 3) {
                soft = agciTargetCompressorGain.GetRowVector(0);
                loud = agciTargetCompressorGain.GetRowVector(2);
            }
            else if (rows == 2) {
                soft = agciTargetCompressorGain.GetRowVector(0);
                loud = agciTargetCompressorGain.GetRowVector(1);
            }
            else {
                soft = agciTargetCompressorGain.GetRowVector(0);
                loud = agciTargetCompressorGain.GetRowVector(0);
            }
            // Gain values given at the gain-handle frequencies are interpolated onto the band
            // center frequencies, once for the soft row and once for the loud row.
            inrGainReductionsSoft = WarpUtility.InterpolationOneDimension(gainHandleFrequencies,
                soft,
                bandCenterFrequencies);
            inrGainReductionsLoud = WarpUtility.InterpolationOneDimension(gainHandleFrequencies,
                loud,
                bandCenterFrequencies);
        }

        [PropertyEncoder("InrGainReductionsSoft", "InrGainReductionsLoud", "ImpulseNoiseReductionGainCommandId")]
        public static DspCommand InrGainEncode(
            Vector inrGainReductionsSoft,
            Vector inrGainReductionsLoud,
            short impulseNoiseReductionGainCommandId) {

            // Each reduction is clamped to 0..100, so -3 becomes 0 and 120 becomes 100.
            IEnumerable<double> soft = from item in inrGainReductionsSoft
                                       select (item < 0.0 ? 0.0 : (item > 100.0 ? 100.0 : item));

            IEnumerable<double> loud = from item in inrGainReductionsLoud
                                       select (item < 0.0 ? 0.0 : (item > 100.0 ? 100.0 : item));
            // Scaling by 2.55 maps 0..100 onto 0..255 so that each value fits in one byte. For
            // example, 40 becomes 102 and 100 becomes 255.
            IEnumerable<double> hOut1Coef = from x in soft
                                            select Math.Round((x * 2.55));
            IEnumerable<double> hOut2Coef = from x in loud
                                            select Math.Round((x * 2.55));

            // The first lambda parameter receives the soft values and the second the loud values.
            // On a little-endian machine, soft 102 and loud 255 form 0xFF66. Zip stops at the end
            // of the shorter sequence.
            var result = hOut1Coef.Zip(hOut2Coef, (loud1, soft1) => BitConverter.ToInt16(new byte[] { (byte)loud1, (byte)soft1 }, 0));

            return new DspCommand(impulseNoiseReductionGainCommandId, false, result.ToArray());
        }

        [PropertyEncoder("DesiredImpulseNoiseReductionMode")]
        public static PersistentVariable EncodeData(string desiredImpulseNoiseReductionMode) {
            // Enum.Parse needs the string to match an enum name, and the number stored is the enum
            // value: Off 0, Mild 1, Moderate 2, Strong 3.
            InrMode tempMode = (InrMode)Enum.Parse(typeof(InrMode), desiredImpulseNoiseReductionMode);
            return PersistentVariable.Create(CommonHelpers.PersistentVariableName(MethodBase.GetCurrentMethod()), typeof(short), (short)tempMode);
        }

        [PropertyDecoder("DesiredImpulseNoiseReductionMode")]
        public static string DecodeData(Stream streamPersistentVariable) {
            PersistentVariable persistentVariable = PersistentVariable.Create(CommonHelpers.PersistentVariableName(MethodBase.GetCurrentMethod()), typeof(short));
            persistentVariable.Read(streamPersistentVariable);

            // The stored value is unboxed as a short before the enum cast. A number outside 0..3
            // converts back to text as its digits, not as a mode name.
            InrMode tempMode = (InrMode)(short)persistentVariable.Value;

            return tempMode.ToString();
        }

        [ValueDomainCoordinator("ImpulseNoiseReductionMode", "InputMode")]
        public static IEnumerable<string> SetDesiredImpulseNoiseReductionModeDomain(string inputMode) {
            // Enum.GetNames returns the names in value order, so Take(1) gives only "Off".
            string[] modes = (from mode in Enum.GetNames(typeof(InrMode)) select mode).ToArray();
            IEnumerable<String> modesOff = modes.Take(1);

            InputModeType input = InputModeTypeConverter.ConvertToInputMode(inputMode);
            // The listed input modes offer only Off. Every other input mode gets all four names.
            switch (input) {
                case InputModeType.Parallel_IO:
                case InputModeType.Channel_UP:
                case InputModeType.Channel_DOWN:
                case InputModeType.remote:
                case InputModeType.Apple:
                case InputModeType.Go_Command:
                case InputModeType.Wind_Dynamics_up:
                    return modesOff;
                default:
                    return modes;
            }
        }
    }
}
