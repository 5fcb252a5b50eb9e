// Stand-in for the enums of the NAL-NL3 .NET prescription library (namespace NALNL3), which no
// registry serves: only the members that 376_CyveZoXPlatformFittingRulesThird names.
namespace NALNL3
{
    public enum AgeGroup { Adult, Children }

    public enum AidType { Custom, Receiver_in_the_ear_RITE, Behind_the_ear_BTE, In_the_ear_ITE, Comply_50_200_5k_1_0_0_0, CIC, ITC, ITE, BTE }

    public enum CompressionSpeed { Custom, Slow, Fast, Low, Middle, High }

    public enum Coupler { IEC60318_Coupler, NBS_9A, American, IEC60318 }

    public enum Earpiece { Open, Standard, AD }

    public enum Experience { Experienced, New, FirstTimeAidUser }

    public enum FittingDepth { Normal, Maximum, Minimum, FullyOccluded, FullyOpen, SemiOccluded }

    public enum FittingType { Monoaural, Binaural }

    public enum Gender { Male, Female, Unspecified, Both }

    public enum InputSignalType { Noise, Speech, PureTone, WeightedSpeech, Noise65dB, Noise80dB }

    public enum Language { English, OtherThanEnglish, Language50to86, Language105 }

    public enum Limiting { Normal, PlusTen, Unlimited, NoLimiting, UclPeak, EfficientPeakLimiting }

    public enum MicDirection { Standard, Half }

    public enum MicPosition { Standard, Raised }

    public enum NL3Module { Full }

    public enum Tubing { Custom, Standard, Double, Thin, Slim, Angled, MixedSlim, Ring, Short, NoTubing, BetterHearingTipTube }

    public enum Vent { Closed, Open, CroM, CroS, CroL, CroXL, PartOccluded, None, OneBig, BigOTN, InCanal, InTheEar, Receiver, Custom }
}
