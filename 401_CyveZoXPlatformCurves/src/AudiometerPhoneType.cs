namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// Earphone the audiogram was measured with.
    /// </summary>
    public enum AudiometerPhoneType
    {
        Unknown = 0,
        SupraAuralHeadPhone,
        Insert,
        InsertEarPhone,
        EarTone,
        ER,
        EAR
    }
}
