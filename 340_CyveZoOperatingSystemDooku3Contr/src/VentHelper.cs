/*
 * Normalizes free-text vent or dome names to CommonVentType through a fixed lookup table. The
 * table holds both short and suffixed spellings, such as "Open" and "OpenDome", and maps "None",
 * "NoDome" and "NoVent" alike to None. Any name not in the table comes back as Unknown instead of
 * throwing.
 */
using System.Collections.Generic;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    public static class VentHelper
    {
        private static readonly Dictionary<string, CommonVentType> CommonVentTypes = new Dictionary<string, CommonVentType>
        {
            { "None",                  CommonVentType.None },
            { "NoDome",                CommonVentType.None },
            { "NoVent",                CommonVentType.None },
            { "ComplyTip",             CommonVentType.ComplyTip },
            { "Open",                  CommonVentType.OpenDome },
            { "OpenDome",              CommonVentType.OpenDome },
            { "Tulip",                 CommonVentType.TulipDome },
            { "TulipDome",             CommonVentType.TulipDome },
            { "Power",                 CommonVentType.PowerDome },
            { "PowerDome",             CommonVentType.PowerDome },
            { "Standard",              CommonVentType.StandardDome },
            { "StandardDome",          CommonVentType.StandardDome },
            { "DoubleDome",            CommonVentType.DoubleDome },
            { "Pressure",              CommonVentType.Pressure },
            { "Large",                 CommonVentType.LargeVent },
            { "LargeVent",             CommonVentType.LargeVent },
            { "Medium",                CommonVentType.MediumVent },
            { "MediumVent",            CommonVentType.MediumVent },
            { "Small",                 CommonVentType.SmallVent },
            { "SmallVent",             CommonVentType.SmallVent },
            { "HollowShellLargeVent",  CommonVentType.HollowShellLargeVent },
            { "HollowShellMediumVent", CommonVentType.HollowShellMediumVent }
        };

        public static CommonVentType FromString(string vent)
        {
            // Spaces and hyphens are removed and everything from the first '(' on is dropped, so
            // "Open Dome (large)" becomes "OpenDome". Matching stays case-sensitive, so "open"
            // gives Unknown, and a null vent throws NullReferenceException.
            var key = vent.Replace(" ", string.Empty).Replace("-", string.Empty).Split('(')[0];
            if (!CommonVentTypes.ContainsKey(key))
                return CommonVentType.Unknown;
            return CommonVentTypes[key];
        }
    }
}
