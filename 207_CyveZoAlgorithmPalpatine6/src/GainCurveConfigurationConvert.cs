/*
 * Maps gain curve configurations to fixed arrays of ascending integers. A configuration can be
 * given as an enum value or as its display string. The string overload first turns the text into
 * the enum and then looks up the array, so both paths share one table. Both paths throw
 * ArgumentException for input they do not recognise.
 */
using System;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Palpatine6
{
    public static class GainCurveConfigurationConvert
    {
        /// <summary>
        /// Builds a new array on each call, so a caller can change it without affecting later
        /// results; for example, ThreePowerBands_50_65_80 gives {50, 65, 80}.
        /// </summary>
        public static int[] ToArray( GainCurveConfigurationType config )
        {
            switch (config)
            {
                case GainCurveConfigurationType.OnePowerBand:
                    return new int[] { 50 };
                case GainCurveConfigurationType.TwoPowerBands_50_80:
                    return new int[] { 50, 80 };
                case GainCurveConfigurationType.ThreePowerBands_50_70_90:
                    return new int[] { 50, 70, 90 };
                case GainCurveConfigurationType.ThreePowerBands_50_65_80:
                    return new int[] { 50, 65, 80 };
                // Reached only by values cast from integers outside the four named members.
                default:
                    throw new ArgumentException( "Unknown GainCurveConfiguration: " + config.ToString() );
            }
        }

        public static int[] ToArray( string config )
        {
            return ToArray( ToGainCurveConfigurationType( config ) );
        }

        public static GainCurveConfigurationType ToGainCurveConfigurationType( string gainCurveConfiguration )
        {
            // Matching is exact and case-sensitive against display strings such as
            // "TwoPowerBands(50,80)". These strings differ from the member names, so Enum.Parse
            // could not do this mapping.
            switch (gainCurveConfiguration)
            {
                case "OnePowerBand":
                    return GainCurveConfigurationType.OnePowerBand;
                case "TwoPowerBands(50,80)":
                    return GainCurveConfigurationType.TwoPowerBands_50_80;
                case "ThreePowerBands(50,70,90)":
                    return GainCurveConfigurationType.ThreePowerBands_50_70_90;
                case "ThreePowerBands(50,65,80)":
                    return GainCurveConfigurationType.ThreePowerBands_50_65_80;
                default:

                    throw new ArgumentException( "Illegal GainCurveConfiguration value: " + gainCurveConfiguration );
            }
        }
    }
}
