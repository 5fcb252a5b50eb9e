/*
 * Defines four mechanical platforms, with BehindTheEar as zero, and a converter that parses a name
 * case-sensitively through Enum.Parse, throwing for unknown text.
 */
using System;

namespace CyveZo.Algorithm.Palpatine6
{
    public enum MechanicalPlatformType
    {
        BehindTheEar = 0,
        RemoteMic,
        InTheEar,
        BAHA
    }

    public class MechanicalPlatformTypeConverter
    {
        public static MechanicalPlatformType ToMechanicalPlatformType( string mechanicalPlatform )
        {
            return (MechanicalPlatformType)Enum.Parse( typeof( MechanicalPlatformType ), mechanicalPlatform );
        }
    }
}
