/*
 * Names twelve text values, one per natural sound and side, each formed from the matching
 * TsgNaturalSoundsRatatoskValueIds value plus "-Left" or "-Right", so "Brook" becomes "Brook-Left"
 * and "Brook-Right". Renaming a sound in one class but not the other breaks that correspondence.
 */
namespace CyveZo.Fuse3.Shared.Common
{
  public static class TsgNaturalSoundsAppValueIds
  {
    public const string BeachWavesOnRockLeft = "Beach waves on rock-Left";
    public const string BrookLeft = "Brook-Left";
    public const string IdyllicBeachLeft = "Idyllic beach-Left";
    public const string OceanSurfLeft = "Ocean surf-Left";
    public const string OceanWavesLeft = "Ocean waves-Left";
    public const string OceanWavesOnShoreLeft = "Ocean waves on shore-Left";
    public const string BeachWavesOnRockRight = "Beach waves on rock-Right";
    public const string BrookRight = "Brook-Right";
    public const string IdyllicBeachRight = "Idyllic beach-Right";
    public const string OceanSurfRight = "Ocean surf-Right";
    public const string OceanWavesRight = "Ocean waves-Right";
    public const string OceanWavesOnShoreRight = "Ocean waves on shore-Right";
  }
}
