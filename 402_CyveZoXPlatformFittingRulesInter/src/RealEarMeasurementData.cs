namespace CyveZo.XPlatform.FittingRules.Interfaces
{
    /// <summary>
    /// A real-ear measurement (RECD or REUG) handed to a third-party fitting rule.
    /// </summary>
    public class RealEarMeasurementData
    {
    }
}
