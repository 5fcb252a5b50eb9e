namespace CyveZo.Nibelung.NoahLink
{
    /// <summary>
    /// Names this assembly for the runtime information the CPD library dumps at start-up.
    /// </summary>
    public static class NibelungNoahLinkLib
    {
    }
}
