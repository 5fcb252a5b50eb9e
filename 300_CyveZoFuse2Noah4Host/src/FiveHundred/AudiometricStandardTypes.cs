using System.Xml.Serialization;

namespace CyveZo.Fuse2.Noah4Host.FiveHundred
{
    // The rest of the audiometric standard 500 (http://www.privevex.com/Measurement/Audiogram) that
    // PRIVEVEXAudiometricStandard names: the curve elements, their points and the code lists, with
    // the members the session reader uses.

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public class PRIVEVEXAudiometricStandardMostComfortableLevel
    {
        public AudioMetricMeasurementConditions_Type AudMeasurementConditions { get; set; }

        [XmlElement("TonePoints")]
        public TonePoints_Type[] TonePoints { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public class PRIVEVEXAudiometricStandardUncomfortableLevel
    {
        public AudioMetricMeasurementConditions_Type AudMeasurementConditions { get; set; }

        [XmlElement("TonePoints")]
        public TonePoints_Type[] TonePoints { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public class PRIVEVEXAudiometricStandardSpeechDiscriminationAudiogram
    {
        public AudioMetricMeasurementConditions_Type AudMeasurementConditions { get; set; }

        [XmlElement("SpeechDiscriminationPoints")]
        public SpeechScorePoint_Type[] SpeechDiscriminationPoints { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public class PRIVEVEXAudiometricStandardSpeechReceptionThresholdAudiogram { }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public class PRIVEVEXAudiometricStandardSpeechMostComfortableLevel { }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public class PRIVEVEXAudiometricStandardSpeechUncomfortableLevel { }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public class PRIVEVEXAudiometricStandardDecayAudiogram { }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public class PRIVEVEXAudiometricStandardAlternateBinauralLoudnessBalanceAudiogram { }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public class PRIVEVEXAudiometricStandardStengerAudiogram { }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public class PRIVEVEXAudiometricStandardDifferenceLimenIntensity { }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public class PRIVEVEXAudiometricStandardDifferenceLimenFrequency { }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public class PRIVEVEXAudiometricStandardShortIncrementSensitivityIndex { }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public class MeasurementNotes_Type { }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public class FrequenciesUsedForToneAverage_Type { }

    /// <summary>
    /// One tone point: the stimulus and masking frequency (Hz) and level (dB) and the point's status.
    /// </summary>
    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public class TonePoints_Type
    {
        [XmlElement(DataType = "integer")]
        public string StimulusFrequency { get; set; }

        public decimal StimulusLevel { get; set; }

        [XmlElement(DataType = "integer")]
        public string MaskingFrequency { get; set; }

        public decimal MaskingLevel { get; set; }

        [XmlIgnore]
        public bool MaskingLevelSpecified { get; set; }

        public PointStatus_Type TonePointStatus { get; set; }
    }

    /// <summary>
    /// One speech point: the presentation level (dB) and the score in percent.
    /// </summary>
    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public class SpeechScorePoint_Type
    {
        public decimal StimulusLevel { get; set; }

        public decimal ScorePercent { get; set; }
    }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public enum SignalOutput_Type
    {
        Unknown,
        NoSignalOutput,
        AirConductorLeft,
        AirConductorRight,
        AirConductorBinaural,
        BoneConductorLeft,
        BoneConductorRight,
        BoneConductorBinaural,
        FreeFieldLeft,
        FreeFieldRight,
        FreeFieldBinaural,
        InsertPhoneLeft,
        InsertPhoneRight,
        InsertPhoneBinaural,
        User1,
        User2,
        User3
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public enum AudioMetricMeasurementConditions_TypeStimulusSignalType
    {
        Unknown,
        NoSignalApplied,
        Tone,
        Warble,
        NarrowBandNoise,
        SpeechNoise,
        WhiteNoise,
        PinkNoise,
        Auxiliary,
        Microphone,
        User1,
        User2,
        User3
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public enum AudioMetricMeasurementConditions_TypeStimulusPresentationType
    {
        Unknown,
        NoPresentationType,
        Continuous,
        Pulse,
        ABLB,
        AM,
        FM,
        Impulse,
        SiSi,
        User1,
        User2,
        User3
    }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public enum dBweighting_Type
    {
        Unknown,
        NodBWeighting,
        HL,
        SPL,
        ABS,
        CSL,
        User1,
        User2,
        User3
    }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public enum Transducer_Type
    {
        Unknown,
        NoTransducerType,
        TDH39,
        HDA200,
        EARTONE3A,
        DT48,
        TDH49,
        B71,
        B72,
        Beoton,
        Holmberg,
        User1,
        User2,
        User3
    }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public enum TransducerCalibrationStandard_Type
    {
        Unknown,
        NoTransducerCalibrationStandard,
        ISO389,
        ISO7566,
        ISO8798,
        ISO226,
        ANSIS36,
        User1,
        User2,
        User3
    }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public enum HearingInstrumentCondition_Type
    {
        Unknown,
        NoCondition,
        Unaided,
        Aided1,
        Aided2,
        User1,
        User2,
        User3
    }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public enum AuxiliaryParameter_Type
    {
        Unknown,
        NoAuxiliaryParameter,
        User1,
        User2,
        User3
    }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public enum SpeechThreshold_Type
    {
        Unknown,
        NotUsed,
        SRT,
        SDT,
        SAT,
        User1,
        User2,
        User3
    }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public enum PointStatus_Type
    {
        Unknown,
        NoStatus,
        AlwaysResponse,
        NoResponse,
        NotMeasurable,
        DidNotTest,
        CouldNotTest,
        User1,
        User2,
        User3
    }
}
