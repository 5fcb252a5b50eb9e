namespace CyveZo.Fuse2.Noah4Host;

// The short code lists of the audiometric session records. 0 is unknown, 1 is "none", 21 to 23
// are user defined.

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
