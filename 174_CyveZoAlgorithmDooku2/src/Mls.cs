/*
 * Generates a ±1 sequence from a linear feedback shift register whose feedback taps come from a
 * fixed table keyed by length. Each key serves both as the sequence length and as the mask that
 * bounds the register, so only lengths listed in PossibleMlsSequence work. Any other length throws
 * KeyNotFoundException from the dictionary lookup.
 */
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku2
{
  public class Mls
  {
    private static readonly Dictionary<int, int> PolyMls = new Dictionary<int, int>
                                                           {
                                                             {              0x0003,              0x0003 },
                                                             {              0x0007,              0x0005 },
                                                             {              0x000F,              0x0009 },
                                                             {              0x001F,              0x0012 },
                                                             {              0x003F,              0x0021 },
                                                             {              0x007F,              0x0041 },
                                                             {              0x00FF,              0x00B1 },
                                                             {              0x01FF,              0x0108 },
                                                             {              0x03FF,              0x0240 },
                                                             {              0x07FF,              0x0402 },
                                                             {              0x0FFF,              0x084C }
                                                           };

    public static int[] PossibleMlsSequence
    {
      get { return PolyMls.Keys.ToArray(); }
    }

    public static int PolyMask(int nMask)
    {
      return PolyMls[nMask];
    }

    public static Vector GetMls(int length)
    {
      // The lookup both checks the length and yields the tap mask.
      int mask = PolyMls[length];
      // The register starts with all bits set, so it never begins in the all-zero state, which
      // would only ever feed back zeros.
      ushort lfsr = 0xFFFF;
      var nMask = (short) length;
      var mlVec = Vector.Zeros(length);

      for (int m = 0; m < length; m++)
      {
        // Only the tapped bits contribute to the feedback bit.
        short upper = (short) (lfsr & (short) mask);
        
        // These four shift-and-xor steps fold the 16-bit value onto its low bit. After the mask
        // below, val is the parity of the tapped bits: 1 when an odd number of them are set.
        short val = (short) (upper ^ (upper >> 8));
        val = (short) (val ^ (val >> 4));
        val = (short) (val ^ (val >> 2));
        val = (short) (val ^ (val >> 1));

        val &= 1;

        // Masking with the length value before the shift discards the upper bits so the register
        // stays bounded, and the parity bit then enters at bit 0.
        lfsr = (ushort) (lfsr & nMask);
        lfsr = (ushort) ((lfsr << 1) + val);
        
        // Afbildning til [+ 1;-1]
        mlVec[m] = -2 * val + 1;
      }

      // Each entry is +1 when the feedback bit was 0 and -1 when it was 1.
      return mlVec;
    }
  }
}
