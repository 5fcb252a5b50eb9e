namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Hearing aid style.
    /// </summary>
    public enum AidTypes
    {
        CIC,
        ITC,
        ITE,
        BTE,
        Custom,
        Earhooks,
        Earbuds,
        IIC,
        CROS,
        Receiver_in_the_Ear,
        OpenFit
    }
}
