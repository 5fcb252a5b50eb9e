/*
 * Holds the six side-free natural sound names; each is the text before "-Left" or "-Right" in two
 * TsgNaturalSoundsAppValueIds values.
 */
namespace CyveZo.Fuse3.Shared.Common
{
  public static class TsgNaturalSoundsRatatoskValueIds
  {
    public const string BeachWavesOnRock = "Beach waves on rock";
    public const string Brook = "Brook";
    public const string IdyllicBeach = "Idyllic beach";
    public const string OceanSurf = "Ocean surf";
    public const string OceanWaves = "Ocean waves";
    public const string OceanWavesOnShore = "Ocean waves on shore";
  }
}
