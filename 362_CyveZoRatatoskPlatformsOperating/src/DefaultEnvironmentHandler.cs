/*
 * Handler whose environment-id mapping is read from the settings under the CyveZo brand.
 */
namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
  internal sealed class DefaultEnvironmentHandler : EnvironmentIdMappingHandler
  {
    internal DefaultEnvironmentHandler(string platformName) : base(platformName)
    {
      Brand = "CyveZo";
      SetMapping();
    }
  }
}
