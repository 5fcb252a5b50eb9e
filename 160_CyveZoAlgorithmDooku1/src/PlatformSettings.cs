/*
 * Declares platform-wide shared properties and derives the typed MechanicalPlatformType from the
 * configured MechanicalPlatform string.
 */
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>
    /// This default repeats PlatformDefines.SampleRate, so the two values must change together.
    /// </summary>
    [Property("SampleRate", typeof (int), DefaultValue = 20833, IsShared = true, IsVisibleOn = "")]
    [Property("MechanicalPlatform", typeof (string), DefaultValue = "BehindTheEar", AllowedValues = new[] {"BehindTheEar", "RemoteMic", "InTheEar"}, IsShared = true, FromConfiguration = true)]
    [Property("MechanicalPlatformType", typeof (MechanicalPlatformType))]
    public class PlatformSettings : BlackboardComponent
    {
        // Converts the string property into the enum property; parsing is case-sensitive, so only
        // the three allowed names succeed.
        [PropertyTransformation]
        public static void setMechanicalPlatformType(string mechanicalPlatform, out MechanicalPlatformType mechanicalPlatformType)
        {
            mechanicalPlatformType = MechanicalPlatformTypeConverter.ToMechanicalPlatformType(mechanicalPlatform);
        }
    }
}
