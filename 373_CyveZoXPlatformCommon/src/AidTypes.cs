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
        Receiver_in_the_ear_RITE = Receiver_in_the_Ear,
        Behind_the_ear_BTE = BTE,
        In_the_ear_ITE = ITE,
        Unknown = OpenFit + 1,
        ReferenceAid,
        ImplantableMiddleEar,
        AidUnknown,
        LegacyNHLeftFile,
        LegacyNHRightFile,
        NHLeft,
        NHRight,
        Receiver = Receiver_in_the_Ear,
        RIE = Receiver_in_the_Ear
    }
}
