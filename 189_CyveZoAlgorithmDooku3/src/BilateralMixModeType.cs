/*
 * Fixed or adaptive bilateral mixing, as DirectionalitySetup stores for HassMode and AabbMode.
 */
namespace CyveZo.Algorithm.Dooku3
{
    public enum BilateralMixModeType
    {
        Fixed = 0,
        Adaptive = 1
    }
}
