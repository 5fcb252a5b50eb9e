namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Transducer the audiogram was measured with.
    /// </summary>
    public enum Transducer
    {
        Undefined = -1,
        INSERT_TIP = 0,
        INSERT_EARMOLD = 1,
        ABR_TIP = 2,
        ABR_EARMOLD = 3,
        TDH_HEADPHONE = 4,
        LOUDSPEAKERZERODEGREE = 5,
        LOUDSPEAKER45DEGREE = 6,
        LOUDSPEAKER90DEGREE = 7,
        REAL_EAR_SPL = 8,
        TDH39P = 9,
        TDH49P = 10,
        TDH50P = 11,
        Insert_Phone_ER2 = 12,
        Insert_Phone_EarBuds = 13,
        RadioEar_DD450 = 14,
        RadioEar_B71 = 15,
        Bone_Vibrator = 16,
        Unknown = Bone_Vibrator + 1
    }
}
