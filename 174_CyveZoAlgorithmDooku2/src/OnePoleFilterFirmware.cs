/*
 * Converts one-pole filter coefficients to and from the integer symbol list for the firmware. The
 * first entry holds -A/2 and the rest hold B/2, each converted with ToFix24.
 * ConvertFromSymbolValue reverses this by doubling and negating.
 */
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku2
{
  public class OnePoleFilterFirmware
  {
    internal double A;

    internal Vector B;

    public OnePoleFilterFirmware(FilterCoefficients filterCoefficients)
    {
      // Only the first A coefficient is kept.
      A = filterCoefficients.A.First();
      B = filterCoefficients.B;
    }

    public int NumberOfTaps
    {
      // Reports zero taps while B is unset.
      get { return B == null ? 0 : B.Length; }
    }

    public int[] SymbolValue
    {
      get
      {
        // Der skal ikke rettes i symbol værdierne efter "reverted" matlab koden
        // Generalized one pole
        var result = new List<int>
                     {
                       (-A/2).ToFix24()
                     };

        result.AddRange((B/2).ToFix24());

        return result.ToArray();
      }
    }

    public static FilterCoefficients ConvertFromSymbolValue(int[] value)
    {
      // value must hold at least one entry: the first becomes A, and the rest become B.
      var a = new Vector(1, value[0].FromFix24())*(-2);
      return new FilterCoefficients(new Vector(value.Skip(1).FromFix24())*2, a);
    }
  }
}
