namespace CyveZo.Nibelung.GAP
{
    /// <summary>
    /// Names this assembly for the runtime information the CPD library dumps at start-up.
    /// </summary>
    public static class NibelungGapLib
    {
    }
}
