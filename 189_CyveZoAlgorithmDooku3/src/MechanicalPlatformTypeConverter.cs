/*
 * Parses a platform name with Enum.Parse, which is case-sensitive and throws on null, empty or
 * unknown names instead of returning a default.
 */
using System;

namespace CyveZo.Algorithm.Dooku3
{
    public class MechanicalPlatformTypeConverter
    {
        public static MechanicalPlatformType ToMechanicalPlatformType(string mechanicalPlatform)
        {
            return (MechanicalPlatformType)Enum.Parse(typeof(MechanicalPlatformType), mechanicalPlatform);
        }
    }
}
