/*
 * Category names compared as text; two identifiers differ from their values, with WirelessBeeps
 * holding "WirelessMelody" and RegularBeeps holding "Melody".
 */
namespace CyveZo.Fuse3.Shared.Common
{
  public static class UIFeatureCategories
  {
    public const string None = "None";
    public const string VC = "VC";
    public const string WirelessBeeps = "WirelessMelody";
    public const string RegularBeeps = "Melody";
    public const string ToggleButton = "ToggleButton";
  }
}
