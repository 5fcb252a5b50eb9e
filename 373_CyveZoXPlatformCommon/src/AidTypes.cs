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
        OpenFit,
        // Names the NAL-NL3 rule uses
        Unknown = OpenFit + 1,
        ReferenceAid,
        ImplantableMiddleEar,
        AidUnknown,
        LegacyNHLeftFile,
        LegacyNHRightFile,
        NHLeft,
        NHRight,
    }
}
