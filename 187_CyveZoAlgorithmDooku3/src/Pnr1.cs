/*
 * Lists the PNR mode names, each flagged as a default mode or not, and narrows the values offered
 * for "Pnr.Mode" according to "DeepNeuralNetworkNoiseReductionMode".
 */
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku3
{
    public class Pnr1 : BlackboardComponent
    {
        /// <summary>
        /// The coordinator yields the modes in this order, because Where and Select keep it.
        /// </summary>
        public static readonly List<(bool isDefaultMode, string pnrMode)> AllowedPnrMode =
            new List<(bool isDefaultMode, string pnrMode)>
            {
                (true, "Off"),
                (false, "Very Mild"),
                (false, "Mild"),
                (false, "Moderate"),
                (false, "Medium"),
                (false, "Strong"),
                (false, "Very Strong"),
                (true, "Disable"),
                (false, "PerEnvironment")
            };

        [ValueDomainCoordinator("Pnr.Mode", "DeepNeuralNetworkNoiseReductionMode")]
        public static IEnumerable<string> PnrModeCoordinator(string deepNeuralNetworkNoiseReductionMode)
        {
            // Any value other than exactly "Off", null included, leaves only "Off" and "Disable";
            // "Off" yields all nine modes.
            return deepNeuralNetworkNoiseReductionMode != "Off"
                ? AllowedPnrMode.Where(s => s.isDefaultMode).Select(s => s.pnrMode)
                : AllowedPnrMode.Select(s => s.pnrMode);
        }
    }
}
