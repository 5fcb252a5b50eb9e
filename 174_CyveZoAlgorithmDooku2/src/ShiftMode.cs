/*
 * Defines four shift modes: no shift, two right shifts, one left.
 */
namespace CyveZo.Algorithm.Dooku2
{
    public enum ShiftMode
    {
        NoShift = 0,
        ShiftRightOnce = 1,
        ShiftRightTwice = 2,
        ShiftLeftOnce = 3
    }
}
