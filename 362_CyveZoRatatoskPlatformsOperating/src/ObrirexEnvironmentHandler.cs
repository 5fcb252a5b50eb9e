/*
 * Handler whose environment-id mapping is read from the settings under the Obrirex brand.
 */
namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
  internal sealed class ObrirexEnvironmentHandler : EnvironmentIdMappingHandler
  {
    internal ObrirexEnvironmentHandler(string platformName) : base(platformName)
    {
      Brand = "Obrirex";
      SetMapping();
    }
  }
}
