namespace CyveZo.Nibelung.Updater
{
    /// <summary>
    /// Names this assembly for the runtime information the CPD library dumps at start-up.
    /// </summary>
    public static class NibelungUpdaterLib
    {
    }
}
