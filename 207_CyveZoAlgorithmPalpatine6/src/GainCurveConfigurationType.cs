/*
 * Four gain curve setups, numbered zero to three in declared order.
 */
namespace CyveZo.Algorithm.Palpatine6
{
    public enum GainCurveConfigurationType
    {
        OnePowerBand = 0,
        TwoPowerBands_50_80,
        ThreePowerBands_50_70_90,
        ThreePowerBands_50_65_80
    }
}
