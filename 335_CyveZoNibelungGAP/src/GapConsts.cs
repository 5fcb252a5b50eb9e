/*
 * Holds the 16-bit UUIDs that GapController uses to find the GAP service and read its
 * characteristics. It also holds WaitIndefinitely, a -1 ms span that Discover accepts as a timeout
 * meaning wait without limit.
 */
namespace CyveZo.Nibelung.GAP
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using global::Nibelung.Domain;

  [ExcludeFromCodeCoverage]
  public static class GapConsts
  {
    public static readonly Uuid16 GenericAccessProfileUuid = new Uuid16(0x1800);
    public static readonly Uuid16 DeviceNameAttribute = new Uuid16(0x2a00);
    public static readonly Uuid16 AppearanceAttribute = new Uuid16(0x2a01);
    public static readonly Uuid16 PPCPAttribute = new Uuid16(0x2a04);
    public static readonly Uuid16 CentralAddressResolutionAttribute = new Uuid16(0x2aa6);
    public static readonly TimeSpan WaitIndefinitely = TimeSpan.FromMilliseconds(-1);
  }
}
