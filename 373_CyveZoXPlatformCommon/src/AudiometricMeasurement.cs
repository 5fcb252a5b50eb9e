namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Unit the audiogram is given in.
    /// </summary>
    public enum AudiometricMeasurement
    {
        Undefined = -1,
        dbHL,
        dbeHL,
        dbnHL,
        EquivalentSPL,
        HL = dbHL,
        Unknown = EquivalentSPL + 1
    }
}
