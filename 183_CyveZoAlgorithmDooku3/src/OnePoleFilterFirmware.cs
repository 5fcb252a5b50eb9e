using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// A one-pole filter in the firmware's symbol form: the feedback coefficient negated, then the
    /// taps, all halved and in 24-bit fixed point.
    /// </summary>
    public class OnePoleFilterFirmware
    {
        private readonly double _a;

        private readonly MathNet.Numerics.LinearAlgebra.Vector _b;

        public OnePoleFilterFirmware(FilterCoefficients filterCoefficients)
        {
            // Only the first A coefficient is used; a one-pole filter carries a single feedback term.
            _a = filterCoefficients.A.First();
            _b = filterCoefficients.B;
        }

        public int[] SymbolValue
        {
            get
            {
                var result = new List<int> { (-_a / 2).ToFix24() };
                result.AddRange((_b / 2).ToFix24());
                return result.ToArray();
            }
        }
    }
}
