/*
 * Assigns a byte code to each vent choice; the codes run 0 to 21 in declaration order except
 * ComfortTip, which is 127. Each name here also appears in VentFeatureValueIDs.
 */
namespace CyveZo.Fuse3.Shared.Common
{
  public static class VentFeatureValueIDConstant
  {
    public const byte ComfortTip = 127;
    /// <summary>
    /// None is 0, the default of an unset byte, so an uninitialized byte field reads as None.
    /// </summary>
    public const byte None = 0;
    public const byte EarMoldPressure = 1;
    public const byte Earmold_Small = 2;
    public const byte Earmold_Medium = 3;
    public const byte Earmold_Large = 4;
    public const byte HollowShellMedium = 5;
    public const byte HollowShellLarge = 6;
    public const byte OpenDomeGrey = 7;
    public const byte TulipDomeGrey = 8;
    public const byte PowerDomeGrey = 9;
    public const byte EncasedReceiverMold_Pressure = 10;
    public const byte EncasedReceiverMold_Small = 11;
    public const byte CustomsPressureVent = 12;
    public const byte CustomsSmallVent = 13;
    public const byte CustomsMediumVent = 14;
    public const byte CustomsLargeVent = 15;
    public const byte ClosedDomeGrey = 16;
    public const byte OpenAllFit = 17;
    public const byte TulipAllFit = 18;
    public const byte VentedAllFit = 19;
    public const byte SleeveAllFit = 20;
    public const byte PowerAllFit = 21;
  }
}
