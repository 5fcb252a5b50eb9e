/*
 * Declares the int-backed enums that describe a measurement setup: coupler, mode, test signal,
 * signal output, averaging, MLE correction, ear piece, adapter, transducer, vocal effort,
 * reference microphone position, level unit, side, measurement identity and frequency resolution.
 * Every member has an explicit number, so casting an int selects a member by that number and not
 * by declaration order. Most of these enums put Undefined or None at zero, but several do not.
 * This matters for zero-initialized structs such as MeasurementConditions.
 */
namespace Privevex.IMC2.DataDefinitions
{
    public enum TCouplerType : int
    {
        Undefined       = 0,
        RealEar         = 1,
        CouplerType711  = 2,
        CouplerType2cc  = 3,
        FreibKK         = 4,
        FreibKKK        = 5,
        EarSimulator    = 6,
        CouplerType041  = 7
    }

    public enum TMeasurementMode : int
    {
        Undefined           = 0,
        Sweep               = 1,
        FastFourierTransform= 2,
        TimeMeasurement     = 3,
        Battery             = 4,
        Other               = 5
    }

    /// <summary>
    /// Values run from 0 to 34 without gaps, with Chirp as the highest.
    /// </summary>
    public enum TSignalType : int
    {
        Undefined           = 0,
        Tone                = 1,
        Warble              = 2,
        NarrNoise           = 3,
        TwoTone             = 4,
        WhiteNoise          = 5,
        PinkNoise           = 6,
        RainbowPassage      = 7,
        SpeechNoise         = 8,
        SpeechLike          = 9,
        LoudSpeech          = 10,
        OwnVoice            = 11,
        Icra2pb1f1mn        = 12,
        Icra3bsmnfn         = 13,
        Icra3bsmnmn         = 14,
        Icra6pbl            = 15,
        Icra6pbn            = 16,
        Icra6pbr            = 17,
        IcraUrgnml          = 18,
        IcraUrgnmn          = 19,
        IcraUrgnmr          = 20,
        SpeechNoiseILTASS   = 21,
        Aurins              = 22,
        ISTS                = 23,
        ISTSMPO             = 24,
        DriverControl       = 25,
        NarrowBandNoise     = 26,
        TrafficNoise        = 27,
        Ansi_S3_42          = 28,
        Patient             = 29,
        ICRAStationary      = 30,
        IEC_645_2           = 31,
        NormalSpeech        = 32,
        Other1              = 33,
        Chirp               = 34
    }

    public enum TSignalOutput : int
    {
        Undefined               = 0,
        InternalBox             = 1,
        ExternalBox             = 2,
        FreeField               = 3,
        InternalBoxCoil         = 4,
        ExternalBoxCoil         = 5,
        FreeFieldInductionCoil  = 6,
        AirConduction           = 7,
        Other                   = 8
    }

    /// <summary>
    /// Linear, not Undefined, is zero here, so an unset TAveragingType reads as Linear; Undefined
    /// is 5.
    /// </summary>
    public enum TAveragingType : int
    {
        Linear          = 0,
        Exponential     = 1,
        StableDetect    = 2,
        LTASS           = 3,
        Proprietary     = 4,
        Undefined       = 5
    }

    /// <summary>
    /// ITE is zero and Undefined is 10, so an unset TMLECorrection reads as ITE.
    /// </summary>
    public enum TMLECorrection : int
    {
        ITE         = 0,
        BTE         = 1,
        ITC         = 2,
        MITC        = 3,
        Body        = 4,
        Halfshell   = 5,
        CIC         = 6,
        IIC         = 7,
        FullConcha  = 8,
        RIC         = 9,
        Undefined   =10,
    }

    /// <summary>
    /// TEarPiece and TCouplerAdapter keep None at zero and put their UndefInt member last, at 5 and
    /// 4 respectively.
    /// </summary>
    public enum TEarPiece : int
    {
        None             = 0,
        Insert           = 1,
        CustomEarMould   = 2,
        OccludedEarMould = 3,
        Userdefined      =4,
        UndefInt=5,
    }

    public enum TCouplerAdapter : int
    {
        None            = 0,
        HA1             = 1,
        HA2             = 2,
        BodyAdapter     = 3,
        UndefInt        = 4,
    }

    public enum TTransducerType : int
    {
        Undefined       = 0,
        Speaker         = 1,
        Adapter         = 2,
        HearingAid      = 3,
        RemPrope    = 4,
        Other           = 5,
    }

    /// <summary>
    /// Moderate is zero, so an unset TVocalEffort reads as Moderate; None (4) and Undefined (5) are
    /// separate members.
    /// </summary>
    public enum TVocalEffort : int
    {
        Moderate        = 0,
        Raised          = 1,
        Loud            = 2,
        Soft            = 3,
        None            = 4,
        Undefined       = 5,
    }

    /// <summary>
    /// Undefined (0) and None (1) are distinct, so a zero value reads as Undefined and not as None.
    /// </summary>
    public enum TReferenceMicrophonePosition : int
    {
        Undefined       = 0,
        None            = 1,
        Head            = 2,
        FreeField       = 3,
        Userdefined     = 4,
    }

    /// <summary>
    /// dB10 is zero, so an unset TSignalLevel reads as dB10; UndefInt is 2.
    /// </summary>
    public enum TSignalLevel : int
    {
        dB10            = 0,
        CentiBel        = 1,
        UndefInt        = 2,
    }

    /// <summary>
    /// Left is zero, so any TSide field left unset reads as Left; Binaural is 2.
    /// </summary>
    public enum TSide : int
    {
        Left        = 0,
        Right       = 1,
        Binaural    = 2,
    }

    /// <summary>
    /// Values run from 0 to 13 without gaps, with XSPL90 as the highest.
    /// </summary>
    public enum TMeasurementIdentification : int
    {
        Undefined                       =  0,
        Audiometry                      =  1,
        UnaidedResponse                 =  2,
        OccludedResponse                =  3,
        InsertionResponseCompensated    =  4,
        AidedResponse                   =  5,
        InputOutput                     =  6,
        MPOmeasurement                  =  7,
        HarmonicDistortion              =  8,
        OcclusionEffect                 =  9,
        RealEarToCouplerDifference      = 10,
        FrequencyResponse               = 11,
        InsertionResponseUncompensated  = 12,
        XSPL90                          = 13
    }

    public enum TMeasurementResolution : int
    {
        Undefined               = 0,
        OneThirdOctave          = 1,
        OneSixthOctave          = 2,
        OneTwelveOctave         = 3,
        OneTwentyFourthOctave   = 4,
        Other                   = 5,
    }
}
