/*
 * Maps free-text vent names to CommonVentType. It removes spaces and hyphens, drops everything
 * from the first "(" and matches the rest case-sensitively against known aliases, returning
 * Unknown when nothing matches.
 */
using System;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    public static class VentHelper
    {
        public static CommonVentType FromString(string vent)
        {
            // "Open Dome (8 mm)" becomes "OpenDome" and maps to OpenDome, and "Power-Dome" becomes
            // "PowerDome"; a null vent throws, and "open dome" gives Unknown because case is not
            // ignored.
            switch (vent.Replace(" ", string.Empty).Replace("-", string.Empty).Split('(')[0])
            {
                case "None":
                case "NoDome":
                case "NoVent":
                    return CommonVentType.None;
                case "ComplyTip":
                    return CommonVentType.ComplyTip;
                case "Open":
                case "OpenDome":
                    return CommonVentType.OpenDome;
                case "TulipDome":
                case "Tulip":
                    return CommonVentType.TulipDome;
                case "PowerDome":
                case "Power":
                    return CommonVentType.PowerDome;
                case "Standard":
                case "StandardDome":
                    return CommonVentType.StandardDome;
                case "DoubleDome":
                    return CommonVentType.DoubleDome;
                case "Pressure":
                    return CommonVentType.Pressure;
                case "LargeVent":
                case "Large":
                    return CommonVentType.LargeVent;
                case "Medium":
                case "MediumVent":
                    return CommonVentType.MediumVent;
                case "SmallVent":
                case "Small":
                    return CommonVentType.SmallVent;
                // Hollow shell names only match in full, so "HollowShell Large" becomes
                // "HollowShellLarge" and falls to Unknown.
                case "HollowShellLargeVent":
                    return CommonVentType.HollowShellLargeVent;
                case "HollowShellMediumVent":
                    return CommonVentType.HollowShellMediumVent;
                default:
                    return CommonVentType.Unknown;
            }
        }
    }
}
