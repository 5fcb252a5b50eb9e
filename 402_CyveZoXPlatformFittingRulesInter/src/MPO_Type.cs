namespace CyveZo.XPlatform.FittingRules.Interfaces
{
    /// <summary>
    /// Where the maximum power output is given: in the real ear or in the 2cc coupler.
    /// </summary>
    public enum MPO_Type
    {
        Standard,
        RealEar,
        Cpler2cc,
        NAL_SecondMPO
    }
}
