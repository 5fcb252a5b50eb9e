/*
 * Maps vent description text to CommonVentType. Spaces and hyphens are removed, everything from
 * the first '(' on is dropped, and the rest must match a table key exactly, where short and long
 * names often share one value. Any other text yields Unknown.
 */
namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    using System.Collections.Generic;

    public static class VentHelper
    {
        /// <summary>
        /// The dictionary uses the default string comparer, so keys are case-sensitive, and
        /// "opendome" does not match.
        /// </summary>
        private static readonly Dictionary<string, CommonVentType> CommonVentTypes = new Dictionary<string, CommonVentType>
        {
            { "None", CommonVentType.None },
            { "NoDome", CommonVentType.None },
            { "NoVent", CommonVentType.None },
            { "ComplyTip", CommonVentType.ComplyTip },
            { "Open", CommonVentType.OpenDome },
            { "OpenDome", CommonVentType.OpenDome },
            { "Tulip", CommonVentType.TulipDome },
            { "TulipDome", CommonVentType.TulipDome },
            { "Power", CommonVentType.PowerDome },
            { "PowerDome", CommonVentType.PowerDome },
            { "Standard", CommonVentType.StandardDome },
            { "StandardDome", CommonVentType.StandardDome },
            { "DoubleDome", CommonVentType.DoubleDome },
            { "Pressure", CommonVentType.Pressure },
            { "Large", CommonVentType.LargeVent },
            { "LargeVent", CommonVentType.LargeVent },
            { "Medium", CommonVentType.MediumVent },
            { "MediumVent", CommonVentType.MediumVent },
            { "Small", CommonVentType.SmallVent },
            { "SmallVent", CommonVentType.SmallVent },
            { "HollowShellLargeVent", CommonVentType.HollowShellLargeVent },
            { "HollowShellMediumVent", CommonVentType.HollowShellMediumVent }
        };

        public static CommonVentType FromString(string vent)
        {
            // For example, "Large Vent (2 mm)" becomes "LargeVent" and "Open-Dome" becomes
            // "OpenDome". A null argument throws NullReferenceException.
            var formatted = vent.Replace(" ", string.Empty).Replace("-", string.Empty).Split('(')[0];

            if (!CommonVentTypes.ContainsKey(formatted))
            {
                return CommonVentType.Unknown;
            }

            return CommonVentTypes[formatted];
        }
    }
}
