/*
 * Extends BitModeRegister with write-only Round and Shift setters that translate a mode into the
 * flag bits it stands for, and exposes Ex under the name Bit24. Each mode's flags are held as a
 * template BitModeRegister per instance. Setting a mode copies only its own group of flags, R0 to
 * R2 for rounding and S0 and S1 for shifting, so rounding and shifting can be changed
 * independently without disturbing each other or Ex. Setting a mode that has no entry in its table
 * throws KeyNotFoundException.
 */
using System.Collections.Generic;

namespace CyveZo.Algorithm.Dooku2
{
  public class ModeRegister : BitModeRegister
  {
    /// <summary>
    /// Only None and Normal are mapped: None clears all three rounding flags, and Normal sets just
    /// R0.
    /// </summary>
    private readonly Dictionary<RoundMode, BitModeRegister> _roundMode = new Dictionary<RoundMode, BitModeRegister>
                                                                         {
                                                                           {
                                                                             RoundMode.None,
                                                                             new BitModeRegister { R0 = false, R1 = false, R2 = false }
                                                                             },
                                                                           {
                                                                             RoundMode.Normal,
                                                                             new BitModeRegister { R0 = true, R1 = false, R2 = false }
                                                                             }
                                                                         };

    public RoundMode Round
    {
      set
      {
        // All three flags are copied on every set, so switching from Normal to None clears R0
        // again.
        R0 = _roundMode[value].R0;
        R1 = _roundMode[value].R1;
        R2 = _roundMode[value].R2;
      }
    }


    /// <summary>
    /// Two bits encode four shifts: S0 alone means right once, S1 alone right twice, both set left
    /// once, and neither no shift.
    /// </summary>
    private readonly Dictionary<ShiftMode, BitModeRegister> _shiftMode = new Dictionary<ShiftMode, BitModeRegister>
                                                                         {
                                                                           {
                                                                             ShiftMode.NoShift,
                                                                             new BitModeRegister { S0 = false, S1 = false }
                                                                             },
                                                                           {
                                                                             ShiftMode.ShiftRightOnce,
                                                                             new BitModeRegister { S0 = true, S1 = false }
                                                                             },
                                                                           {
                                                                             ShiftMode.ShiftRightTwice,
                                                                             new BitModeRegister { S0 = false, S1 = true }
                                                                             },
                                                                           {
                                                                             ShiftMode.ShiftLeftOnce,
                                                                             new BitModeRegister { S0 = true, S1 = true }
                                                                             }
                                                                         };

    public ShiftMode Shift
    {
      set
      {
        // Both flags are overwritten each time, so ShiftLeftOnce followed by NoShift leaves S0 and
        // S1 false.
        S0 = _shiftMode[value].S0;
        S1 = _shiftMode[value].S1;
      }      
    }

    /// <summary>
    /// Reads and writes Ex directly, so both names refer to the same flag.
    /// </summary>
    public bool Bit24
    {
      get { return Ex; }
      set { Ex = value; }
    }
  }
}
