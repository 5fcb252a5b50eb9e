namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Acoustic transform applied to audiogram or real-ear inputs.
    /// </summary>
    public enum Acoustic_Transform_Procedures { DEFAULT, HA1_TIP, HA2_TIP, HA1_MOLD, HA2_MOLD, SF0, SF45, SF90,
        AAP,
        Measured_WithOEStandardTransducerDescription,
        Adjusted_WithOEStandardTransducerDescription,
        Measured_WithPESMindhearTransducerDescription,
        Adjusted_WithPESMindhearTransducerDescription,
        IEC_711, IEC_60318_1, ANSI_3_7, NBS_9A, ANSI_S3_22,
        None,
        RECD_Insert,
        REUG,
        AverageEar_ShortCanal,
        AverageEar_LongCanal
    }
}
