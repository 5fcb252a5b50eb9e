namespace CyveZo.Fuse2.Noah4Host;

// The short code lists of the audiometric session records. 0 is unknown, 1 is "none", 21 to 23
// are user defined.

public enum TSignalType : short
{
    ST_Unknown = 0,
    ST_NoSignal = 1,
    ST_Tone = 2,
    ST_Warble = 3,
    ST_NBN = 4,
    ST_SN = 5,
    ST_WN = 6,
    ST_PN = 7,
    ST_AUX = 8,
    ST_MIC = 9,
    ST_User1 = 21,
    ST_User2 = 22,
    ST_User3 = 23
}

/// <summary>
/// Where the stimulus is presented: air conduction, bone conduction, free field or in situ, per ear
/// or binaural.
/// </summary>
public enum TSignalOutput : short
{
    SO_Unknown = 0,
    SO_NoSignalOutput = 1,
    SO_ACL = 2,
    SO_ACR = 3,
    SO_ACBin = 4,
    SO_BCL = 5,
    SO_BCR = 6,
    SO_BCBin = 7,
    SO_FFL = 8,
    SO_FFR = 9,
    SO_FFBin = 10,
    SO_IPL = 11,
    SO_IPR = 12,
    SO_IPBin = 13,
    SO_User1 = 21,
    SO_User2 = 22,
    SO_User3 = 23
}

public enum TPresentType : short
{
    PT_Unknown = 0,
    PT_NoPresentType = 1,
    PT_Continuous = 2,
    PT_Pulse = 3,
    PT_ABLB = 4,
    PT_AM = 5,
    PT_FM = 6,
    PT_Impulse = 7,
    PT_SiSi = 8,
    PT_User1 = 21,
    PT_User2 = 22,
    PT_User3 = 23
}

public enum TTransType : short
{
    TT_Unknown = 0,
    TT_NoTransType = 1,
    TT_TDH39 = 2,
    TT_HDA200 = 3,
    TT_EARTONE3A = 4,
    TT_DT48 = 5,
    TT_TDH49 = 6,
    TT_B71 = 7,
    TT_B72 = 8,
    TT_Beoton = 9,
    TT_Holmberg = 10,
    TT_User1 = 21,
    TT_User2 = 22,
    TT_User3 = 23
}

public enum TTransCalStand : short
{
    TC_Unknown = 0,
    TC_NoTransCalStand = 1,
    TC_ISO389 = 2,
    TC_ISO389_FFEQ = 3,
    TC_ISO7566 = 4,
    TC_ISO7566_FFEQ = 5,
    TC_ISO8798 = 6,
    TC_ISO8798_FFEQ = 7,
    TC_ISO226 = 8,
    TC_ISO226_FFEQ = 9,
    TC_ANSIS36 = 10,
    TC_ANSIS36_FFEQ = 11,
    TC_User1 = 21,
    TC_User2 = 22,
    TC_User3 = 23
}

/// <summary>
/// The decibel scale of the intensities: hearing level, sound pressure level, ...
/// </summary>
public enum TdBWeighting : short
{
    DW_Unknown = 0,
    DW_NodBWeighting = 1,
    DW_HTL = 2,
    DW_SPL = 3,
    DW_ABS = 4,
    DW_CSL = 5,
    DW_User1 = 21,
    DW_User2 = 22,
    DW_User3 = 23
}

public enum TPointStatus : short
{
    PS_Unknown = 0,
    PS_NoStatus = 1,
    PS_AlwaysResponse = 2,
    PS_NoResponse = 3,
    PS_NotMeasureable = 4,
    PS_DidNotTest = 5,
    PS_CouldNotTest = 6,
    PS_User1 = 21,
    PS_User2 = 22,
    PS_User3 = 23
}

public enum TSpeechThresholdType : short
{
    TH_Unknown = 0,
    TH_NotUsed = 1,
    TH_SRT = 2,
    TH_SDT = 3,
    TH_SAT = 4,
    TH_User1 = 21,
    TH_User2 = 22,
    TH_User3 = 23
}

/// <summary>
/// The frequencies a pure-tone average is taken over, one bit a frequency (0x4 500 Hz, 0x10 1 kHz,
/// 0x40 2 kHz).
/// </summary>
public enum TToneAvg : ushort
{
    CC_500_1k_2k = 0x4 | 0x10 | 0x40
}
