/*
 * Parses a mechanical platform name into its enum case-sensitively; unknown names throw
 * ArgumentException.
 */
using System;

namespace CyveZo.Algorithm.Dooku1
{
    public class MechanicalPlatformTypeConverter
    {
        public static MechanicalPlatformType ToMechanicalPlatformType(string mechanicalPlatform)
        {
            return (MechanicalPlatformType) Enum.Parse(typeof (MechanicalPlatformType), mechanicalPlatform);
        }
    }
}
