/*
 * Gives the text key for each vent choice, using the same identifiers as the byte codes in
 * VentFeatureValueIDConstant, so a value can be matched between the two classes by name.
 * DoubleDomeGrey is the only name with no byte code there, so a lookup that starts from a byte
 * code cannot reach it.
 */
namespace CyveZo.Fuse3.Shared.Common
{
  public static class VentFeatureValueIDs
  {
    /// <summary>
    /// The value differs from the identifier: ComfortTip holds "ComplyTip", and text matching uses
    /// the value.
    /// </summary>
    public const string ComfortTip = "ComplyTip";
    public const string None = "None";
    /// <summary>
    /// EarMoldPressure holds "Earmold_Pressure", with a lowercase m and an underscore.
    /// </summary>
    public const string EarMoldPressure = "Earmold_Pressure";
    public const string Earmold_Small = "Earmold_Small";
    public const string Earmold_Medium = "Earmold_Medium";
    public const string Earmold_Large = "Earmold_Large";
    public const string HollowShellMedium = "HollowShellMedium";
    public const string HollowShellLarge = "HollowShellLarge";
    public const string OpenDomeGrey = "OpenDomeGrey";
    public const string TulipDomeGrey = "TulipDomeGrey";
    public const string PowerDomeGrey = "PowerDomeGrey";
    public const string EncasedReceiverMold_Pressure = "EncasedReceiverMold_Pressure";
    public const string EncasedReceiverMold_Small = "EncasedReceiverMold_Small";
    public const string CustomsPressureVent = "CustomsPressureVent";
    public const string CustomsSmallVent = "CustomsSmallVent";
    public const string CustomsMediumVent = "CustomsMediumVent";
    public const string CustomsLargeVent = "CustomsLargeVent";
    public const string ClosedDomeGrey = "ClosedDomeGrey";
    public const string DoubleDomeGrey = "DoubleDomeGrey";
    public const string OpenAllFit = "OpenAllFit";
    public const string TulipAllFit = "TulipAllFit";
    public const string VentedAllFit = "VentedAllFit";
    public const string SleeveAllFit = "SleeveAllFit";
    public const string PowerAllFit = "PowerAllFit";
  }
}
