/*
 * Holds three earpiece settings and packs them into a three-byte array in vent, tube, dome order.
 */
using System;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
  public class EarPieceConfiguration
  {
    public byte VentConfiguration;
    public byte TubeLength;
    public byte DomeSize;

    internal byte[] ToByteArray()
    {
      return new byte[]
      {
        VentConfiguration,
        TubeLength,
        DomeSize
      };
    }
  }
}
