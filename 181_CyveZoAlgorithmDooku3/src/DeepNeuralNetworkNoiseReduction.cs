using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Base version of <see cref="DeepNeuralNetworkNoiseReduction"/> implementing the 3 DNR modes with highest gain limits.
    /// </summary>
    [Property("DeepNeuralNetworkNoiseReductionModesSetup",
        typeof(Dictionary<string, int[]>),
        DefaultValue =
            "{(Mild;{6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6 }),(Moderate;{6, 6, 6, 6, 6, 6, 12, 12, 12, 12, 12, 12, 12, 12, 12, 12, 12}),(Strong;{9, 9, 9, 9, 9, 9, 15, 15, 15, 15, 15, 15, 15, 15, 15, 15, 15})}",
        Description = "Deep Neural Network Noise Reduction Modes",
        FromConfiguration = true,
        CustomSerializerType = typeof(DictionarySerializer<string, int[]>))]
    public class DeepNeuralNetworkNoiseReduction : DeepNeuralNetworkNoiseReductionBase
    {
        /// <summary>
        /// Coordinator function for deriving allowed <see cref="DeepNeuralNetworkNoiseReductionMode"/> values.
        /// </summary>
        /// <param name="deepNeuralNetworkAvailable">True if a Beethoven DNN is present (SoundProcessor "XDeepNeuralNetworkAvailable' is set)</param>
        /// <param name="pnr_Mode">PNR Mode</param>
        /// <param name="deepNeuralNetworkNoiseReductionModesSetup">Noise reduction modes</param>
        /// <returns>List of allowed <see cref="DeepNeuralNetworkNoiseReductionMode"/>values</returns>
        [ValueDomainCoordinator(
            "DeepNeuralNetworkNoiseReductionMode",
            "DeepNeuralNetworkAvailable",
            "Pnr.Mode",
            "DeepNeuralNetworkNoiseReductionModesSetup"
        )]
        public static IEnumerable<string> DnrModeCoordinator(
            bool deepNeuralNetworkAvailable,
            string pnr_Mode,
            Dictionary<string, int[]> deepNeuralNetworkNoiseReductionModesSetup)
        {
            // Both derived components defer to the shared base logic, so the allowed-mode rules
            // stay the same for the base and the extended variant.
            return DeepNeuralNetworkNoiseReductionBase.DnrModeCoordinator(
                deepNeuralNetworkAvailable, pnr_Mode, deepNeuralNetworkNoiseReductionModesSetup);
        }
    }

    /// <summary>
    /// A noise reduction algorithm with Beethoven DNN involved
    /// </summary>
    [Property("DeepNeuralNetworkNoiseReductionMode",
        typeof(string),
        IsVisibleOn = "SoundProcessing",
        AllowedValues = new[]
        {
            "Off",
            "Mild",
            "Moderate",
            "Strong"
        },
        DefaultValue = "Off")]
    [Property("DeepNeuralNetworkNoiseReductionModesSetup",
        typeof(Dictionary<string, int[]>),
        DefaultValue =
            "{(Mild;{6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6, 6 }),(Moderate;{6, 6, 6, 6, 6, 6, 12, 12, 12, 12, 12, 12, 12, 12, 12, 12, 12}),(Strong;{9, 9, 9, 9, 9, 9, 15, 15, 15, 15, 15, 15, 15, 15, 15, 15, 15})}",
        Description = "Deep Neural Network Noise Reduction Modes",
        FromConfiguration = true,
        CustomSerializerType = typeof(DictionarySerializer<string, int[]>))]
    public class DeepNeuralNetworkNoiseReduction1 : DeepNeuralNetworkNoiseReductionBase
    {
        /// <summary>
        /// Validator to check whether DNR Gain limit constituents should be within a set range.
        /// </summary>
        /// <param name="deepNeuralNetworkNoiseReductionModesSetup">DNR gain limit entries</param>
        [PropertyValidator("DeepNeuralNetworkNoiseReductionModesSetup")]
        public static void ValidateDeepNeuralNetworkNoiseReductionModesSetup(
            Dictionary<string, int[]> deepNeuralNetworkNoiseReductionModesSetup)
        {
            // Each mode carries one gain limit per band and 17 entries are required; the length
            // check runs before the range check, so a short array is reported as a size error even
            // if its values are also out of range.
            if (deepNeuralNetworkNoiseReductionModesSetup.Values.Any(
                array => array.Length != 17))
            {
                throw new PropertyValidationException($"Gain limits should be of size {17}");
            }

            // Limits are whole decibels from 0 to 20 inclusive; the default Strong setup peaks at
            // 15, so it passes. An empty dictionary passes both checks.
            if (!deepNeuralNetworkNoiseReductionModesSetup.Values.All(
                    array => array.All(value => value >= 0d && value <= 20d)))
            {
                throw new PropertyValidationException(
                    $"All DNR gain limits should be in the range {0d} to {20d} dB.");
            }
        }

        /// <summary>
        /// Coordinator function for deriving allowed <see cref="DeepNeuralNetworkNoiseReductionMode"/> values.
        /// </summary>
        /// <param name="deepNeuralNetworkAvailable">True if a Beethoven DNN is present (SoundProcessor "XDeepNeuralNetworkAvailable' is set)</param>
        /// <param name="pnr_Mode">PNR Mode</param>
        /// <param name="deepNeuralNetworkNoiseReductionModesSetup">Noise reduction modes</param>
        /// <returns>List of allowed <see cref="DeepNeuralNetworkNoiseReductionMode"/> values</returns>
        [ValueDomainCoordinator(
            "DeepNeuralNetworkNoiseReductionMode",
            "DeepNeuralNetworkAvailable",
            "Pnr.Mode",
            "DeepNeuralNetworkNoiseReductionModesSetup"
        )]
        public static IEnumerable<string> DnrModeCoordinator(
            bool deepNeuralNetworkAvailable,
            string pnr_Mode,
            Dictionary<string, int[]> deepNeuralNetworkNoiseReductionModesSetup)
        {
            return DeepNeuralNetworkNoiseReductionBase.DnrModeCoordinator(
                deepNeuralNetworkAvailable, pnr_Mode, deepNeuralNetworkNoiseReductionModesSetup);
        }

        /// <summary>
        /// Store DeepNeuralNetworkNoiseReduction mode in persistent memory
        /// </summary>
        /// <param name="deepNeuralNetworkNoiseReductionMode">DeepNeuralNetworkNoiseReduction mode</param>
        /// <returns>xDeepNeuralNetworkNoiseReductionModeRecipe</returns>
        [PropertyTransformation]
        public static void TransformDeepNeuralNetworkMode(
            string deepNeuralNetworkNoiseReductionMode,
            out string xDeepNeuralNetworkNoiseReductionModeRecipe)
        {
            // The mode string is passed through unchanged, so the recipe value is one of the
            // AllowedValues names.
            xDeepNeuralNetworkNoiseReductionModeRecipe = deepNeuralNetworkNoiseReductionMode;
        }

        /// <summary>
        /// Read back DeepNeuralNetworkNoiseReductionMode from data logger
        /// </summary>
        /// <param name="streamPersistentVariable">Persistent variable data stream</param>
        /// <returns>DeepNeuralNetworkNoiseReduction mode</returns>
        [PropertyDecoder("DeepNeuralNetworkNoiseReductionMode")]
        public static string DeepNeuralNetworkNoiseReductionDecoder(Stream streamPersistentVariable)
        {
            // The variable name is derived from this method, and the encoder names its variable
            // from its own method, so the decoder reads a variable whose name comes from a
            // different method.
            PersistentVariable persistentVariable = PersistentVariable.Create(
                CommonHelpers.PersistentVariableName(MethodBase.GetCurrentMethod()), typeof(short));
            persistentVariable.Read(streamPersistentVariable);

            string[] modeMappingTable = typeof(DeepNeuralNetworkNoiseReduction1).GetPropertyAttributeAllowedValues("DeepNeuralNetworkNoiseReductionMode");
            // The stored short is used as an index into the AllowedValues order, so 0 reads back
            // as "Off" and 3 as "Strong"; reordering or inserting entries in that attribute
            // changes how values already in device memory decode, and a value outside 0..3 throws.
            return modeMappingTable[(short)(persistentVariable.Value)];
        }

        /// <summary>
        /// Encoder that writes DeepNeuralNetworkNoiseReductionMode to data logger
        /// </summary>
        /// <param name="deepNeuralNetworkNoiseReductionMode">DeepNeuralNetworkNoiseReduction mode</param>
        /// <returns>Persistent variable with integer value corresponding to DeepNeuralNetworkNoiseReductionMode</returns>
        [PropertyEncoderAttribute("DeepNeuralNetworkNoiseReductionMode")]
        public static PersistentVariable DeepNeuralNetworkNoiseReductionEncoder(string deepNeuralNetworkNoiseReductionMode)
        {
            var valuesMapping = typeof(DeepNeuralNetworkNoiseReduction1).GetPropertyAttributeAllowedValues("DeepNeuralNetworkNoiseReductionMode");
            // IndexOf returns -1 for a mode not in AllowedValues, and that -1 is stored as is; the
            // index must match what the decoder looks up, so both sides read the same attribute
            // list.
            var valueIndex = (short)valuesMapping.ToList().IndexOf(deepNeuralNetworkNoiseReductionMode);

            return PersistentVariable.Create(
                CommonHelpers.PersistentVariableName(MethodBase.GetCurrentMethod()),
                typeof(short),
                valueIndex);
        }
    }

    /// <summary>
    /// Base version of the DeepNeuralNetworkNoiseReduction algorithm.
    /// </summary>
    public class DeepNeuralNetworkNoiseReductionBase : BlackboardComponent
    {
        private static readonly AlgoLogger Logger = new AlgoLogger();

        /// <summary>
        /// Common logic for the DNR mode coordinator.
        /// </summary>
        /// <param name="deepNeuralNetworkAvailable">True if a Beethoven DNN is present (SoundProcessor "XDeepNeuralNetworkAvailable' is set)</param>
        /// <param name="pnr_Mode">PNR Mode</param>
        /// <param name="deepNeuralNetworkNoiseReductionModesSetup">Noise reduction modes</param>
        /// <returns>List of allowed <see cref="DeepNeuralNetworkNoiseReductionMode"/> values</returns>
        public static IEnumerable<string> DnrModeCoordinator(
            bool deepNeuralNetworkAvailable,
            string pnr_Mode,
            Dictionary<string, int[]> deepNeuralNetworkNoiseReductionModesSetup)
        {
            Logger.Trace($"Parameter: {nameof(deepNeuralNetworkAvailable)} = {deepNeuralNetworkAvailable}, {nameof(pnr_Mode)} = {pnr_Mode}");
            // The list starts with "Off" so that at least one value is always allowed, even when
            // no DNN is present or the setup is empty.
            var dnrModes = new List<string>() { "Off" };
            // Without a DNN on the device, "Off" is the only allowed value whatever the PNR mode
            // or setup holds, and the setup dictionary is not read.
            if (!deepNeuralNetworkAvailable)
            {
                return dnrModes;
            }

            // Mode names come from the configured setup keys in dictionary enumeration order, so a
            // setup with Mild, Moderate and Strong yields {Off, Mild, Moderate, Strong}; "Off" is
            // always first and is the fallback taken by index 0 below.
            dnrModes.AddRange(deepNeuralNetworkNoiseReductionModesSetup.Select(s => s.Key));
            // The mode list is offered only when the entry in Pnr1.AllowedPnrMode matching
            // pnr_Mode has a true first item; otherwise only "Off" is allowed. Find returns the
            // default tuple when no entry matches, so an unknown PNR mode leaves only "Off"
            // instead of throwing.
            var possibleModes = Pnr1.AllowedPnrMode.Find(f => f.Item2 == pnr_Mode).Item1 ? dnrModes.ToArray() : new[] { dnrModes[0] };
            Logger.Debug($"PossibleModes: {{{string.Join(",", possibleModes)}}}");
            return possibleModes;
        }
    }
}
