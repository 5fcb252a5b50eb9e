namespace CyveZo.Nibelung.SMP
{
    /// <summary>
    /// Names this assembly for the runtime information the CPD library dumps at start-up.
    /// </summary>
    public static class NibelungSmpLib
    {
    }
}
