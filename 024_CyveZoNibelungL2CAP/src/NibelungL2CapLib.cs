namespace CyveZo.Nibelung.L2CAP
{
    /// <summary>
    /// Names this assembly for the runtime information the CPD library dumps at start-up.
    /// </summary>
    public static class NibelungL2CapLib
    {
    }
}
