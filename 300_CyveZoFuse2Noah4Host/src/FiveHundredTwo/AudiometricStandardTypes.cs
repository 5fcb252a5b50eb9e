using System.Xml.Serialization;

namespace CyveZo.Fuse2.Noah4Host.FiveHundredTwo
{
    // The rest of the audiometric standard 502 (http://www.privevex.com/Measurement/Audiogram/502)
    // that PRIVEVEXAudiometricStandard names: the curve elements, the measurement conditions, their
    // points and the code lists, with the members the session reader uses.

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
    public class PRIVEVEXAudiometricStandardMostComfortableLevel
    {
        public AudioMetricMeasurementConditions_Type AudMeasurementConditions { get; set; }

        [XmlElement("TonePoints")]
        public TonePoints_Type[] TonePoints { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
    public class PRIVEVEXAudiometricStandardUncomfortableLevel
    {
        public AudioMetricMeasurementConditions_Type AudMeasurementConditions { get; set; }

        [XmlElement("TonePoints")]
        public TonePoints_Type[] TonePoints { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
    public class PRIVEVEXAudiometricStandardSpeechDiscriminationAudiogram
    {
        public AudioMetricMeasurementConditions_Type AudMeasurementConditions { get; set; }

        [XmlElement("SpeechDiscriminationPoints")]
        public SpeechScorePoint_Type[] SpeechDiscriminationPoints { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
    public class PRIVEVEXAudiometricStandardSpeechReceptionThresholdAudiogram { }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
    public class PRIVEVEXAudiometricStandardSpeechMostComfortableLevel { }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
    public class PRIVEVEXAudiometricStandardSpeechUncomfortableLevel { }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
    public class PRIVEVEXAudiometricStandardDecayAudiogram { }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
    public class PRIVEVEXAudiometricStandardAlternateBinauralLoudnessBalanceAudiogram { }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
    public class PRIVEVEXAudiometricStandardStengerAudiogram { }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
    public class PRIVEVEXAudiometricStandardDifferenceLimenIntensity { }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
    public class PRIVEVEXAudiometricStandardDifferenceLimenFrequency { }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
    public class PRIVEVEXAudiometricStandardShortIncrementSensitivityIndex { }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
    public class MeasurementNotes_Type { }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
    public class FrequenciesUsedForToneAverage_Type { }

    /// <summary>
    /// One tone point: the stimulus and masking frequency (Hz) and level (dB) and the point's status.
    /// </summary>
    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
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

        public AdditionalMaskingPoint_Type AdditionalMaskingPoint { get; set; }
    }

    /// <summary>
    /// A second, masked measurement of a tone point: its level (dB) and status.
    /// </summary>
    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
    public class AdditionalMaskingPoint_Type
    {
        public decimal AdditionalStimulusLevel { get; set; }

        public PointStatus_Type AdditionalMaskingPointStatus { get; set; }
    }

    /// <summary>
    /// How a curve was measured: stimulus and masking signal, output, scale, transducer and the
    /// hearing instrument's condition.
    /// </summary>
    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
    public class AudioMetricMeasurementConditions_Type
    {
        public AudioMetricMeasurementConditions_TypeStimulusSignalType StimulusSignalType { get; set; } = AudioMetricMeasurementConditions_TypeStimulusSignalType.NoSignalApplied;

        public AudioMetricMeasurementConditions_TypeStimulusSignalType MaskingSignalType { get; set; } = AudioMetricMeasurementConditions_TypeStimulusSignalType.NoSignalApplied;

        public SignalOutput_Type StimulusSignalOutput { get; set; } = SignalOutput_Type.NoSignalOutput;

        public SignalOutput_Type MaskingSignalOutput { get; set; } = SignalOutput_Type.NoSignalOutput;

        public dBweighting_Type StimulusdBWeighting { get; set; } = dBweighting_Type.NodBWeighting;

        public dBweighting_Type MaskingdBWeighting { get; set; } = dBweighting_Type.NodBWeighting;

        public Transducer_Type StimulusTransducerType { get; set; } = Transducer_Type.NoTransducerType;

        public HearingInstrumentCondition_Type HearingInstrument_1_Condition { get; set; } = HearingInstrumentCondition_Type.NoCondition;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
    public class PRIVEVEXAudiometricStandardWeberPoint { }

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
    public class PRIVEVEXAudiometricStandardSupplementaryData { }

    /// <summary>
    /// One speech point: the presentation level (dB) and the score in percent.
    /// </summary>
    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
    public class SpeechScorePoint_Type
    {
        public decimal StimulusLevel { get; set; }

        public decimal ScorePercent { get; set; }
    }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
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

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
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


    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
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

    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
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


    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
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



    [XmlType(Namespace = "http://www.privevex.com/Measurement/Audiogram/502")]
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
