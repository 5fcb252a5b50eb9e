namespace CyveZo.Fuse2.Noah4Host;

// The short code lists of the real-ear records; -32767 (NU) is "not used".

public enum THIType_REM : short
{
    Hit_ITE = 1,
    Hit_BTE = 2,
    Hit_ITC = 3,
    Hit_MITC = 4,
    Hit_Body = 5,
    Hit_User1 = 6,
    Hit_User2 = 7,
    Hit_User3 = 8,
    Hit_User4 = 9,
    Hit_User5 = 10,
    Hit_Undefined = -32767
}

public enum TMeasurement_REM : short
{
    Meas_AudHand = 1,
    Meas_TargHand = 2,
    Meas_UnAided = 3,
    Meas_OcclResp = 4,
    Meas_InsertGain_C = 5,
    Meas_AidedResp = 6,
    Meas_InputOutput = 7,
    Meas_HarmDist = 8,
    Meas_OcclEff = 9,
    Meas_RECD = 10,
    Meas_SPL90 = 11,
    Meas_FOG = 12,
    Meas_FreqResp = 13,
    Meas_BattCurr = 14,
    Meas_InterDist = 15,
    Meas_EquivNoise = 16,
    Meas_AttackRec = 17,
    Meas_IndCoil = 18,
    Meas_User1 = 19,
    Meas_User2 = 20,
    Meas_User3 = 21,
    Meas_InsertGain_U = 50,
    Meas_NU = -32767
}

public enum TMeasMode_REM : short
{
    MM_Sweep = 1,
    MM_FFT = 2,
    MM_TimeMeas = 3,
    MM_Battery = 4,
    MM_User1 = 5,
    MM_User2 = 6,
    MM_User3 = 7,
    MM_NU = -32767
}

public enum TSignalType_REM : short
{
    ST_Tone = 1,
    ST_Warble = 2,
    ST_NarrNoise = 3,
    ST_TwoTone = 4,
    ST_WhiteNoise = 5,
    ST_PinkNoise = 6,
    ST_SpeechNoise = 7,
    ST_Patient = 8,
    ST_User1 = 9,
    ST_User2 = 10,
    ST_User3 = 11,
    ST_NU = -32767
}

public enum TSignalOutput_REM : short
{
    SO_InternalBox = 1,
    SO_ExternalBox = 2,
    SO_FF = 3,
    SO_InternalBoxCoil = 4,
    SO_ExternalBoxCoil = 5,
    SO_FFCoil = 6,
    SO_AC = 7,
    SO_User1 = 8,
    SO_User2 = 9,
    SO_User3 = 10,
    SO_NU = -32767
}
