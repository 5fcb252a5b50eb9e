/*
 * Maximum stable gain curve choices numbered 0 to 6; InputModeSetup stores one of them for each
 * input mode.
 */
namespace CyveZo.Algorithm.Dooku3
{
    public enum MaximumStableGainCurve
    {
        Default = 0,
        IadBmns = 1,
        FixedDirBmns = 2,
        FixedDirBmnsPinna = 3,
        Omni = 4,
        Dual = 5,
        Triple = 6
    }
}
