using System;
using NLog;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
  internal sealed class FenvoraEnvironmentHandler : EnvironmentIdMappingHandler
  {
    private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.EnvironmentIdMappingHandler");

    internal FenvoraEnvironmentHandler(string platformName) : base(platformName)
    {
      Brand = "Fenvora";
      SetMapping();
    }

    protected override void SetMapping()
    {
      try
      {
        base.SetMapping();
      }
      catch (ArgumentException)
      {
        // With no Fenvora entries, the CyveZo entries are used instead; if those are missing
        // too, the second call's exception escapes.
        Logger.Trace("I Couldn't find mapping for Fenvora. Will try using CyveZo instead.");
        Brand = "CyveZo";
        base.SetMapping();
      }
      finally
      {
        // Brand is set back whichever branch ran, so error messages and the brand-only key always
        // name Fenvora.
        Brand = "Fenvora";
      }
    }
  }
}
