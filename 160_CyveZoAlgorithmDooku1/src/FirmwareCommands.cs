/*
 * Builds firmware words: ModeRegister sets rounding and shift bits of a BitModeRegister from enum
 * choices, OnePoleFilterFirmware converts filter coefficients to and from 24-bit fixed-point
 * words, and OnePoleSetupFirmware packs buffer addresses and sizes into four 16-bit words.
 * Coefficients are halved before fixed-point conversion and doubled when read back, with the A
 * coefficient negated both ways.
 */
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku1
{
    public class ModeRegister : BitModeRegister
    {
        /// <summary>
        /// Template registers; a setter copies only the bits named in each template, leaving the
        /// other bits of this register unchanged.
        /// </summary>
        private readonly Dictionary<RoundMode, BitModeRegister> _roundMode = new Dictionary<RoundMode, BitModeRegister>
        {
            {RoundMode.None, new BitModeRegister{R0 = false, R1 = false, R2 = false}},
            {RoundMode.Normal, new BitModeRegister{R0 = true, R1 = false, R2 = false}},
        };

        private readonly Dictionary<ShiftMode, BitModeRegister> _shiftMode = new Dictionary<ShiftMode, BitModeRegister>
        {
            {ShiftMode.NoShift, new BitModeRegister{S0 = false, S1 = false}},
            {ShiftMode.ShiftRightOnce, new BitModeRegister{S0 = true, S1 = false}},
            {ShiftMode.ShiftRightTwice, new BitModeRegister{S0 = false, S1 = true}},
            {ShiftMode.ShiftLeftOnce, new BitModeRegister{S0 = true, S1 = true}},
        };

        /// <summary>
        /// Write-only; a value missing from the table throws KeyNotFoundException.
        /// </summary>
        public RoundMode Round
        {
            set
            {
                R0 = _roundMode[value].R0;
                R1 = _roundMode[value].R1;
                R2 = _roundMode[value].R2;
            }
        }

        public ShiftMode Shift
        {
            set
            {
                S0 = _shiftMode[value].S0;
                S1 = _shiftMode[value].S1;
            }
        }

        /// <summary>
        /// Exposes the base Ex bit under this name.
        /// </summary>
        public bool Bit24
        {
            get { return Ex; }
            set { Ex = value; }
        }
    }

    public class OnePoleFilterFirmware
    {
        internal double A;
        internal Vector B;

        public OnePoleFilterFirmware(FilterCoefficients filterCoefficients)
        {
            // Only the first A coefficient is kept; the rest of the A vector is dropped.
            A = filterCoefficients.A.First();
            B = filterCoefficients.B;
        }

        public int NumberOfTaps => B != null ? B.Length : 0;

        public int[] SymbolValue 
        {
            get
            {
                // Word 0 holds -A/2 and the following words hold B/2, so halving lets coefficients
                // of magnitude up to about 2 fit the Fix24 range of -1 to just under 1; A = 0.5
                // stores ToFix24(-0.25).
                List<int> ret = new List<int>()
                {
                    ConversionsExtensions.ToFix24(-A / 2)
                };
                ret.AddRange(ConversionsExtensions.ToFix24(B / 2));
                return ret.ToArray();
            }
        }

        public static FilterCoefficients ConvertFromSymbolValue(int[] value)
        {
            // Inverts SymbolValue: the first word becomes a one-element A vector negated and
            // doubled, the rest become B doubled, so value needs at least one element.
            return new FilterCoefficients
            {
                A = new Vector(1, value[0].FromFix24()) * -2,
                B = new Vector(value.Skip(1).ToArray().FromFix24()) * 2
            };
        }
    }

    public class OnePoleSetupFirmware
    {
        public int NumberOfCoefficients;
        public int InputDelay;
        public FirmwareBufferModule InputBufferModule;
        /// <summary>
        /// Offsets are reduced to 12 bits so negative offsets wrap inside the module's address
        /// range.
        /// </summary>
        private const int ModuleMask = 4095;

        public short[] SymbolValue
        {
        get    // Since we don't know the start addresses for period & output buffer we calculate their offsets from input buffer. This also assumes that all buffers are in the same module.
        {
            // Two's-complement wrap: for InputDelay 5, -5 + 1 = -4 and 4095 & -4 = 4092.
            var delayOffset = ModuleMask & (-InputDelay + 1);
            return new List<short>
            {
                (short) ((int) InputBufferModule + delayOffset),
                (short) ((int) InputBufferModule + NumberOfCoefficients + 4),
                (short) (ModuleMask & (-NumberOfCoefficients - 2)), // -2 as aPeriodAccessInput starts at -(numberOfTaps-2).
                (short) (NumberOfCoefficients / 2)
            }.ToArray();
        }
        }
    }
}
