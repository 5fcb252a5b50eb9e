namespace CyveZo.Nibelung.HCI
{
    /// <summary>
    /// Names this assembly for the runtime information the CPD library dumps at start-up.
    /// </summary>
    public static class NibelungHciLib
    {
    }
}
