/*
 * Numeric codes, held as shorts, that tag a record with its kind of data. Most measurement kinds
 * are split by ear into an adjacent pair, left and then right. Fitting codes start at 0x81,
 * general record kinds start at 0x100, and 0x200 is marked reserved.
 */
namespace CyveZo.Fuse2.Noah4Host;

public static class NoahDataTypes
{
    public const short DTC_Audiogram = 0x0001;
    /// <summary>
    /// From here to 0x1E each left code is odd and its right code is the next even value, for
    /// example 3 and 4 for REM.
    /// </summary>
    public const short DTC_REM_L = 0x0003;
    public const short DTC_REM_R = 0x0004;
    public const short DTC_HITest_L = 0x0005;
    public const short DTC_HITest_R = 0x0006;
    public const short DTC_ERA_L = 0x0007;
    public const short DTC_ERA_R = 0x0008;
    public const short DTC_SOE_L = 0x0009;
    public const short DTC_SOE_R = 0x000A;
    public const short DTC_TEOE_L = 0x000B;
    public const short DTC_TEOE_R = 0x000C;
    public const short DTC_DPOE_L = 0x000D;
    public const short DTC_DPOE_R = 0x000E;
    public const short DTC_Impedance_L = 0x000F;
    public const short DTC_Impedance_R = 0x0010;
    public const short DTC_LoudnessScaling_L = 0x0011;
    public const short DTC_LoudnessScaling_R = 0x0012;
    public const short DTC_MCR_L = 0x0013;
    public const short DTC_MCR_R = 0x0014;
    public const short DTC_NYS_L = 0x0015;
    public const short DTC_NYS_R = 0x0016;
    public const short DTC_VideoOtoscopy_L = 0x0017;
    public const short DTC_VideoOtoscopy_R = 0x0018;
    public const short DTC_DPIOC_L = 0x0019;
    public const short DTC_DPIOC_R = 0x001A;
    public const short DTC_OAEProbeFitting_L = 0x001B;
    public const short DTC_OAEProbeFitting_R = 0x001C;
    public const short DTC_OAEScreening_L = 0x001D;
    public const short DTC_OAEScreening_R = 0x001E;
    public const short DTC_OtherMeasurement_L = 0x007D;
    public const short DTC_OtherMeasurement_R = 0x007E;
    public const short DTC_HISelection_L = 0x0081;
    public const short DTC_HISelection_R = 0x0082;
    public const short DTC_HIFitting_L = 0x0083;
    public const short DTC_HIFitting_R = 0x0084;
    public const short DTC_RCSelection = 0x0085;
    public const short DTC_HIInfo = 0x0087;
    /// <summary>
    /// Unlike the earlier pairs, this left code, 0x88, is even and the right one is 0x89, so parity
    /// alone cannot give the side.
    /// </summary>
    public const short DTC_OtherFitting_L = 0x0088;
    public const short DTC_OtherFitting_R = 0x0089;
    public const short DTC_JournalEntry = 0x100;
    public const short DTC_OtherInfo = 0x101;
    public const short DTC_OrderForm = 0x102;
    public const short DTC_QuestionaireInfo = 0x103;
    public const short DTC_FileAttachment = 0x104;
    /// <summary>
    /// 0x12C to 0x12E are 300 to 302 in decimal.
    /// </summary>
    public const short DTC_eTONAProductOrder = 0x12C;
    public const short DTC_eTONAStatusUpdate = 0x12D;
    public const short DTC_eTONATransactionProductOrder = 0x12E;
    public const short DTC_Reserved = 0x200;



}
