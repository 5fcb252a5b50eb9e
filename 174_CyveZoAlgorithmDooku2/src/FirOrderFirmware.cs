/*
 * Encodes a FIR filter order into four 16-bit words. The encoding is recomputed from the stored
 * order each time SymbolValue is read.
 */
using System;
using System.Collections.Generic;
using MathNet.Numerics;

namespace CyveZo.Algorithm.Dooku2
{
    public class FirOrderFirmware
    {
        private readonly int _order;

        public FirOrderFirmware(int order)
        {
            _order = order;
        }

        public short[] SymbolValue
        {
            get { return FirOrderEncoder(_order); }
        }

        public static short[] FirOrderEncoder(int firOrder)
        {
            // For order 32 this gives 4065, 4064, 15 and 16. Integer division makes order 33 give
            // 15 and 16 for the last two words as well.
            return new List<Int16>()
                   {
                       (short)((1 << 12) - firOrder + 1),
                       (short)((1 << 12) - firOrder),
                       (short)((firOrder / 2) - 1),
                       (short)((firOrder / 2))
                   }.ToArray();
        }
    }
}
