/*
 * Declares shared platform properties, namely the sample rate and the mechanical platform name
 * with its allowed values. It also declares a MechanicalPlatformType property that a
 * transformation method derives from that name.
 */
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2
{
  [Property("SampleRate", typeof (int), DefaultValue = 20833, IsShared = true, IsVisibleOn = "")]
  [Property("MechanicalPlatform",
    typeof (string),
    DefaultValue = "BehindTheEar",
    AllowedValues = new[]
                    {
                      "BehindTheEar",
                      "RemoteMic",
                      "InTheEar"
                    },
    IsShared = true,
    FromConfiguration = true)]
  [Property("MechanicalPlatformType", typeof(MechanicalPlatformType))]
  public class PlatformSettings : BlackboardComponent
  {
    // The parameter names match the declared property names. The out value comes from
    // MechanicalPlatformTypeConverter applied to the platform string.
    [PropertyTransformationAttribute]
    public static void SetMechanicalPlatformType(string mechanicalPlatform, out MechanicalPlatformType mechanicalPlatformType)
    {
      mechanicalPlatformType = MechanicalPlatformTypeConverter.ToMechanicalPlatformType(mechanicalPlatform);
    }
  }
}
