/*
 * Handles the StreamerName property, an array of three names that is checked against configurable
 * length limits and mapped to and from indexed GATT variables. Encoding yields one variable per
 * element, carrying the element's index. Decoding collects the matching variables in collection
 * order and falls back to the default names when none are present.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Ratatosk.Product;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    /// <summary>
    /// Does the acutual processing of the property for the StreamerName. The signature of the
    /// encode method needs to the same as that of the PropertyEncoder. Each PropertyEncoder
    /// correlates to one property.
    /// </summary>
	[Property("StreamerName"                   , typeof(string[])     , IsVisibleOn = "GlobalPropertiesProgram", DefaultValue = new[] { "TV", "Stereo", "Bedroom TV" })]
    [Property("StreamerNameMinLength"       , typeof(int), FromConfiguration = true, DefaultValue = 2, MinValue = 0)]
    [Property("StreamerNameMaxLength"       , typeof(int), FromConfiguration = true, DefaultValue = 20, MinValue = 0)]

    public class StreamerNameHandling : BlackboardComponent
    {
        // All three elements share this GATT variable name and differ only by index.
        const string GattStreamerName = "GNProxProgramName";

        /// <summary>
        /// Verification of the property. Ranges are defined in the listed properties as
        /// part of the validation attribute. Format MUST be observed.
        /// </summary>
        /// <param name="val">String value of programName</param>
        [PropertyValidator("StreamerName", "StreamerNameMinLength", "StreamerNameMaxLength")]
        public static void ValidateStreamerName(string[] val, int minLen, int maxLen)
        {
            if (val == null)
            {
                throw new PropertyValidationException("StreamerName Must be not be null");
            }

            // Exactly three elements are required, the same count as the default.
            if (val.Length != 3)
            {
                throw new PropertyValidationException("StreamerName must be an string[] of 3 elements");
            }

            // Each element is checked against both limits, so with limits 2 and 20 "TV" passes,
            // while "X" or a null element fails.
            if (val.Any(p => p == null || p.Length < minLen || p.Length > maxLen))
            {
                throw new PropertyValidationException("Element must not be null. The number of characters per element must be in range[" + minLen + ", " + maxLen + "]");
            }
        }

        [PropertyValidator("StreamerNameMinLength", "StreamerNameMaxLength")]
        public static void ValidateMinLength(int minLen, int maxLen)
        {
            // Together with ValidateMaxLength, the limits are checked whichever of them changes.
            // Equal limits pass, and a minimum above the maximum fails.
            if (minLen > maxLen)
            {
                throw new PropertyValidationException("StreamerNameMinLength should not be larger than StreamerNameMaxLength");
            }
        }

        [PropertyValidator("StreamerNameMaxLength", "StreamerNameMinLength")]
        public static void ValidateMaxLength(int maxLen, int minLen)
        {
            if (maxLen < minLen)
            {
                throw new PropertyValidationException("StreamerNameMaxLength should not be smaller than StreamerNameMinLength");
            }
        }


        [PropertyEncoder("StreamerName")]
        public static IEnumerable<GattVariable> EncodeStreamerName(string[] Name)
        {
            // Element i becomes variable index i, so { "TV", "Stereo", "Bedroom TV" } yields
            // indexes 0, 1 and 2.
            for (var i = 0; i < Name.Count(); i++)
            {
                yield return new GattVariable(GattStreamerName, Name[i], i);
            }
        }

        [PropertyDecoder("StreamerName")]
        [PropertyDecoderDependencies("StreamerNameMinLength", "StreamerNameMaxLength")]
        public static string[] DecodeStreamerName(ReadOnlyCollection<GattVariable> vars, int minLen, int maxLen)
        {
            var defaultVal = new[] { "TV", "Stereo", "Bedroom TV" };
            // Matching variables are taken in their order within vars, not sorted by index. A
            // value that is not a string becomes null through the as cast.
            var defaultVa = vars.Where(va => va.Name == GattStreamerName);
            if (defaultVa.Any())
            {
                var namePieces = defaultVa.ToArray();
                var returnAtt = new string[namePieces.Count()];
                for (var i = 0; i < namePieces.Count(); i++)
                {
                    returnAtt[i] = namePieces[i].Value as string;
                }
                return returnAtt;

            }
            // If no variable has the streamer name, the three default names are returned.
            return defaultVal;
        }

    }
}
