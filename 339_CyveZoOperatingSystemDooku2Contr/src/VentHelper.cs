/*
 * Maps free-form vent names to CommonVentType values through a fixed lookup table. FromString
 * removes spaces and hyphens, drops everything from the first opening parenthesis onward, and
 * looks up what is left. A name not in the table gives CommonVentType.Unknown, not an exception.
 */
using System.Collections.Generic;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    /// <summary>
    ///     Mapping of vent type names to CommonVentType enum values
    /// </summary>
    public static class VentHelper
    {
        /// <summary>
        /// Short and full forms map to the same value. For example, Open and OpenDome both give
        /// OpenDome, and None, NoDome and NoVent all give None. The dictionary uses the default
        /// string comparer, so keys are case-sensitive.
        /// </summary>
        private static readonly Dictionary<string, CommonVentType> CommonVentTypes = new Dictionary<string, CommonVentType>
                                                                                     {
                                                                                         {"None", CommonVentType.None},
                                                                                         {"NoDome", CommonVentType.None},
                                                                                         {"NoVent", CommonVentType.None},
                                                                                         {"ComplyTip", CommonVentType.ComplyTip},
                                                                                         {"Open", CommonVentType.OpenDome},
                                                                                         {"OpenDome", CommonVentType.OpenDome},
                                                                                         {"Tulip", CommonVentType.TulipDome},
                                                                                         {"TulipDome", CommonVentType.TulipDome},
                                                                                         {"Power", CommonVentType.PowerDome},
                                                                                         {"PowerDome", CommonVentType.PowerDome},
                                                                                         {"Standard", CommonVentType.StandardDome},
                                                                                         {"StandardDome", CommonVentType.StandardDome},
                                                                                         {"DoubleDome", CommonVentType.DoubleDome},
                                                                                         {"Pressure", CommonVentType.Pressure},
                                                                                         {"Large", CommonVentType.LargeVent},
                                                                                         {"LargeVent", CommonVentType.LargeVent},
                                                                                         {"Medium", CommonVentType.MediumVent},
                                                                                         {"MediumVent", CommonVentType.MediumVent},
                                                                                         {"Small", CommonVentType.SmallVent},
                                                                                         {"SmallVent", CommonVentType.SmallVent},
                                                                                         { "HollowShellLargeVent", CommonVentType.HollowShellLargeVent },
                                                                                         { "HollowShellMediumVent", CommonVentType.HollowShellMediumVent },
                                                                                     };

        /// <summary>
        ///     Returns the common vent type based on the vent name.
        ///     e.g. FromString("NoDome") == CommonVentType.NoVent
        /// </summary>
        /// <param name="vent">Vent name</param>
        /// <returns>CommonVentType</returns>
        public static CommonVentType FromString(string vent)
        {
            // For example, "Open Dome (large)" loses its spaces to become "OpenDome(large)", and
            // the split keeps "OpenDome". "Medium-Vent" becomes "MediumVent". A null vent throws
            // NullReferenceException from Replace.
            var ventName = vent.Replace(" ", string.Empty).Replace("-", string.Empty).Split('(')[0];
            // The lookup is exact and case-sensitive, so "opendome" returns Unknown, as does any
            // name left empty by normalization.
            return CommonVentTypes.ContainsKey(ventName) ? CommonVentTypes[ventName] : CommonVentType.Unknown;
        }
    }
}
