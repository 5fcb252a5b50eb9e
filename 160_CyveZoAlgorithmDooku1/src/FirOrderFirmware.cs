/*
 * Encodes a FIR order into four 16-bit values: 4097 − order, 4096 − order, order/2 − 1 and
 * order/2. For order 64 these are 4033, 4032, 31 and 32. SymbolValue recomputes them from the
 * stored order on every read.
 */
namespace CyveZo.Algorithm.Dooku1
{
    using System.Collections.Generic;
    using JetBrains.Annotations;

    public class FirOrderFirmware
    {
        [NotNull]
        public short[] SymbolValue => FirOrderEncoder(_order);

        private readonly int _order;

        public FirOrderFirmware(int order)
        {
            _order = order;
        }

        public static short[] FirOrderEncoder(int firOrder)
        {
            return new List<short> { (short)(4096 - firOrder + 1), (short)(4096 - firOrder), (short)((firOrder / 2) - 1), (short)(firOrder / 2) }.ToArray();
        }
    }
}
