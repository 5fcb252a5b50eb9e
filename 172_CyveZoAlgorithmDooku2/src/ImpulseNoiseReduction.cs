/*
 * Turns a desired impulse noise reduction mode and a compressor gain matrix into values for the
 * signal processor. The input mode gates the desired mode into an actual mode, which is forwarded
 * unchanged as a recipe value. The desired mode is also stored as a short persistent variable,
 * which the decoder turns back into a mode name. Separately, two gain rows are taken from the
 * matrix, interpolated onto band center frequencies, then clipped, scaled to a byte range and
 * packed two per short into one DSP command.
 */
using System;
using System.IO;
using System.Reflection;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;
using System.Collections.Generic;
using System.Linq;

using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku2
{
    [Property("InrGainReductionsSoft", typeof(Vector))]
    [Property("InrGainReductionsLoud", typeof(Vector))]
    [Property("ActualImpulseNoiseReductionMode", typeof(string), IsVisibleOn = "SoundProcessing")]
    [Property("DesiredImpulseNoiseReductionMode", typeof(string), DefaultValue = "Off", AllowedValues = new[] { "Off", "Mild", "Moderate", "Strong" }, IsVisibleOn = "SoundProcessing")]

    public class ImpulseNoiseReduction : BlackboardComponent
    {
        #region Properties
        // Input modes in which the desired mode passes through as the actual mode; any other input
        // mode forces Off.
        private static readonly InputModeType[] InputModeClassifierEnabled = new[]
        {
            InputModeType.Unaided,
            InputModeType.SpeechConversation,
            InputModeType.SpeechInNoise,
            InputModeType.Listening,
            InputModeType.Music,
            InputModeType.BabyCry,
        };

        [PropertyTransformation]
        public static void TransformDesiredImpulseNoiseReductionMode(string desiredImpulseNoiseReductionMode,
                                                             string inputMode,
                                                             out string actualImpulseNoiseReductionMode)
        {
            var inputModeType = InputModeTypeConverter.ConvertToInputMode(inputMode);
            // For example, desired "Strong" with an input mode that converts to Music yields
            // "Strong", while one that converts to Telecoil yields "Off".
            actualImpulseNoiseReductionMode = InputModeClassifierEnabled.Contains(inputModeType)
                                                  ? desiredImpulseNoiseReductionMode
                                                  : nameof(InrMode.Off);
        }

        [PropertyTransformation]
        public static void TransformActualImpulseNoiseReductionMode(string actualImpulseNoiseReductionMode, out string impulseNoiseReductionModeRecipe)
        {
            impulseNoiseReductionModeRecipe = actualImpulseNoiseReductionMode;
        }

        // Member order sets the stored numbers: Off is 0, Mild 1, Moderate 2 and Strong 3. The
        // encoder, decoder and domain method all rely on this order.
        public enum InrMode
        {
            Off,
            Mild,
            Moderate,
            Strong
        }

        [PropertyTransformation]
        public static void CalculateImpulseNoiseReductionGains(Matrix agciTargetCompressorGain,
                                                               int[] bandCenterFrequencies,
                                                               int[] gainHandleFrequencies,
                                                               out Vector inrGainReductionsSoft,
                                                               out Vector inrGainReductionsLoud)
        {
            var numberOfRows = agciTargetCompressorGain.RowCount;

            Vector originalInrGainReductionsSoft; Vector originalInrGainReductionsLoud;

            // Row choice depends on matrix height. With two rows, soft and loud are rows 0 and 1.
            // With three rows, the middle row is skipped and row 2 is loud.
            if (numberOfRows == 2)
            {
                originalInrGainReductionsSoft = agciTargetCompressorGain.GetRowVector(0);
                originalInrGainReductionsLoud = agciTargetCompressorGain.GetRowVector(1);
            }
            else if (numberOfRows == 3)
            {
                originalInrGainReductionsSoft = agciTargetCompressorGain.GetRowVector(0);
                originalInrGainReductionsLoud = agciTargetCompressorGain.GetRowVector(2);
            }
            else
            {
                // Any other row count, including one, uses row 0 for both soft and loud.
                originalInrGainReductionsSoft = agciTargetCompressorGain.GetRowVector(0);
                originalInrGainReductionsLoud = agciTargetCompressorGain.GetRowVector(0);
            }

            // Both vectors are resampled from the gain-handle frequency grid onto the band center
            // frequencies, so their length follows bandCenterFrequencies rather than the matrix
            // width.
            inrGainReductionsSoft = WarpUtility.InterpolationOneDimension(gainHandleFrequencies, originalInrGainReductionsSoft, bandCenterFrequencies);
            inrGainReductionsLoud = WarpUtility.InterpolationOneDimension(gainHandleFrequencies, originalInrGainReductionsLoud, bandCenterFrequencies);
        }

        [PropertyEncoder("InrGainReductionsSoft", "InrGainReductionsLoud", "ImpulseNoiseReductionGainCommandId")]
        public static DspCommand InrGainEncoder(Vector inrGainReductionsSoft,
                                                Vector inrGainReductionsLoud,
                                                short impulseNoiseReductionGainCommandId)
        {
            // Gains are clamped to 0–100 before scaling, so -5 becomes 0 and 130 becomes 100.
            var clippedInrGainsSoft = ((IEnumerable<double>)inrGainReductionsSoft).Select(item => item < 0 ? 0 : (item > 100 ? 100 : item));
            var clippedInrGainsLoud = ((IEnumerable<double>)inrGainReductionsLoud).Select(item => item < 0 ? 0 : (item > 100 ? 100 : item));

            // Scaling by 2.55 maps 100 to 255, so each result fits in one byte. Math.Round rounds
            // halves to even, so 50 gives 127.5 and then 128.
            var scaledInrGainsSoft = clippedInrGainsSoft.Select(x => Math.Round(x * 2.55));
            var scaledInrGainsLoud = clippedInrGainsLoud.Select(x => Math.Round(x * 2.55));

            // Each pair becomes one short built from two bytes, with the soft value first despite
            // the lambda's parameter names. On a little-endian machine soft is the low byte, so
            // soft 40 (102) and loud 100 (255) give 0xFF66, read as -154. Zip stops at the shorter
            // sequence.
            var commandArrayFinal = scaledInrGainsSoft.Zip(scaledInrGainsLoud, (loud, soft) => BitConverter.ToInt16(new[] { (byte)loud, (byte)soft }, 0));

            return new DspCommand(impulseNoiseReductionGainCommandId, false, commandArrayFinal.ToArray());
        }

        [PropertyEncoder("DesiredImpulseNoiseReductionMode")]
        public static PersistentVariable InrNoiseReductionModeEncoder(string desiredImpulseNoiseReductionMode)
        {
            // Enum.Parse is case-sensitive and throws for a name outside InrMode, so only the four
            // member names can be encoded.
            var desiredImpulseNoiseReductionModeEnum = (InrMode)Enum.Parse(typeof(InrMode), desiredImpulseNoiseReductionMode);
            // The mode is stored as its enum number in a short, for example Moderate as 2.
            return PersistentVariable.Create(CommonHelpers.PersistentVariableName(MethodBase.GetCurrentMethod()), typeof(short), (short)desiredImpulseNoiseReductionModeEnum);
        }

        [PropertyDecoder("DesiredImpulseNoiseReductionMode")]
        public static string InrNoiseReductionModeDecoder(Stream streamPersistentVariable)
        {
            var persistentVariable = PersistentVariable.Create(CommonHelpers.PersistentVariableName(MethodBase.GetCurrentMethod()), typeof(short));
            persistentVariable.Read(streamPersistentVariable);
            // The short is cast back to InrMode. A number outside 0 to 3 comes back as its digits
            // rather than as a member name.
            return ((InrMode)(short)persistentVariable.Value).ToString();
        }

        [ValueDomainCoordinator("ImpulseNoiseReductionMode", "InputMode")]
        public static IEnumerable<string> SetDesiredImpulseNoiseReductionModeDomain(string inputMode)
        {
            var modes = Enum.GetNames(typeof(InrMode)).ToArray();

            // GetNames orders names by value, so taking the first yields just "Off".
            var onlyOff = modes.Take(1);

            var inputModeType = InputModeTypeConverter.ConvertToInputMode(inputMode);
            switch (inputModeType)
            {
                // These input modes, which include Telecoil beyond the pass-through list, allow
                // only Off to be chosen.
                case InputModeType.Telecoil:
                case InputModeType.Unaided:
                case InputModeType.SpeechConversation:
                case InputModeType.SpeechInNoise:
                case InputModeType.Listening:
                case InputModeType.Music:
                case InputModeType.BabyCry:
                    return onlyOff;
                // Every other input mode offers all four mode names.
                default:
                    return modes;
            }
        }
        #endregion
    }
}
