namespace CyveZo.Fuse2.Noah4Host.FiveHundred {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.privevex.com/Measurement/Audiogram", IsNullable = false)]
    public partial class PRIVEVEXAudiometricStandard {
        
        private PRIVEVEXAudiometricStandardToneThresholdAudiogram[] toneThresholdAudiogramField;
        
        private PRIVEVEXAudiometricStandardUncomfortableLevel[] uncomfortableLevelField;
        
        private PRIVEVEXAudiometricStandardMostComfortableLevel[] mostComfortableLevelField;
        
        private PRIVEVEXAudiometricStandardSpeechDiscriminationAudiogram[] speechDiscriminationAudiogramField;
        
        private PRIVEVEXAudiometricStandardSpeechReceptionThresholdAudiogram[] speechReceptionThresholdAudiogramField;
        
        private PRIVEVEXAudiometricStandardSpeechMostComfortableLevel[] speechMostComfortableLevelField;
        
        private PRIVEVEXAudiometricStandardSpeechUncomfortableLevel[] speechUncomfortableLevelField;
        
        private MeasurementNotes_Type toneNotesField;
        
        private MeasurementNotes_Type speechNotesField;
        
        private FrequenciesUsedForToneAverage_Type frequenciesUsedForToneAverageField;
        
        private PRIVEVEXAudiometricStandardDecayAudiogram[] decayAudiogramField;
        
        private PRIVEVEXAudiometricStandardAlternateBinauralLoudnessBalanceAudiogram alternateBinauralLoudnessBalanceAudiogramField;
        
        private PRIVEVEXAudiometricStandardStengerAudiogram stengerAudiogramField;
        
        private PRIVEVEXAudiometricStandardDifferenceLimenIntensity[] differenceLimenIntensityField;
        
        private PRIVEVEXAudiometricStandardDifferenceLimenFrequency[] differenceLimenFrequencyField;
        
        private PRIVEVEXAudiometricStandardShortIncrementSensitivityIndex[] shortIncrementSensitivityIndexField;
        
        private byte[] privateAudiogramDataField;
        
        private string versionField;
        
        private bool validatedByNOAHField;
        
        private bool validatedByNOAHFieldSpecified;
        
        private string convertedFromDataStandardField;
        
        public PRIVEVEXAudiometricStandard() {
            this.versionField = "500";
        }

        [System.Xml.Serialization.XmlElementAttribute("ToneThresholdAudiogram")]
        public PRIVEVEXAudiometricStandardToneThresholdAudiogram[] ToneThresholdAudiogram {
            get {
                return this.toneThresholdAudiogramField;
            }
            set {
                this.toneThresholdAudiogramField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("UncomfortableLevel")]
        public PRIVEVEXAudiometricStandardUncomfortableLevel[] UncomfortableLevel {
            get {
                return this.uncomfortableLevelField;
            }
            set {
                this.uncomfortableLevelField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("MostComfortableLevel")]
        public PRIVEVEXAudiometricStandardMostComfortableLevel[] MostComfortableLevel {
            get {
                return this.mostComfortableLevelField;
            }
            set {
                this.mostComfortableLevelField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("SpeechDiscriminationAudiogram")]
        public PRIVEVEXAudiometricStandardSpeechDiscriminationAudiogram[] SpeechDiscriminationAudiogram {
            get {
                return this.speechDiscriminationAudiogramField;
            }
            set {
                this.speechDiscriminationAudiogramField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SpeechReceptionThresholdAudiogram")]
        public PRIVEVEXAudiometricStandardSpeechReceptionThresholdAudiogram[] SpeechReceptionThresholdAudiogram {
            get {
                return this.speechReceptionThresholdAudiogramField;
            }
            set {
                this.speechReceptionThresholdAudiogramField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SpeechMostComfortableLevel")]
        public PRIVEVEXAudiometricStandardSpeechMostComfortableLevel[] SpeechMostComfortableLevel {
            get {
                return this.speechMostComfortableLevelField;
            }
            set {
                this.speechMostComfortableLevelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SpeechUncomfortableLevel")]
        public PRIVEVEXAudiometricStandardSpeechUncomfortableLevel[] SpeechUncomfortableLevel {
            get {
                return this.speechUncomfortableLevelField;
            }
            set {
                this.speechUncomfortableLevelField = value;
            }
        }
        
        public MeasurementNotes_Type ToneNotes {
            get {
                return this.toneNotesField;
            }
            set {
                this.toneNotesField = value;
            }
        }
        
        public MeasurementNotes_Type SpeechNotes {
            get {
                return this.speechNotesField;
            }
            set {
                this.speechNotesField = value;
            }
        }
        
        public FrequenciesUsedForToneAverage_Type FrequenciesUsedForToneAverage {
            get {
                return this.frequenciesUsedForToneAverageField;
            }
            set {
                this.frequenciesUsedForToneAverageField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("DecayAudiogram")]
        public PRIVEVEXAudiometricStandardDecayAudiogram[] DecayAudiogram {
            get {
                return this.decayAudiogramField;
            }
            set {
                this.decayAudiogramField = value;
            }
        }
        
        public PRIVEVEXAudiometricStandardAlternateBinauralLoudnessBalanceAudiogram AlternateBinauralLoudnessBalanceAudiogram {
            get {
                return this.alternateBinauralLoudnessBalanceAudiogramField;
            }
            set {
                this.alternateBinauralLoudnessBalanceAudiogramField = value;
            }
        }
        
        public PRIVEVEXAudiometricStandardStengerAudiogram StengerAudiogram {
            get {
                return this.stengerAudiogramField;
            }
            set {
                this.stengerAudiogramField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("DifferenceLimenIntensity")]
        public PRIVEVEXAudiometricStandardDifferenceLimenIntensity[] DifferenceLimenIntensity {
            get {
                return this.differenceLimenIntensityField;
            }
            set {
                this.differenceLimenIntensityField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("DifferenceLimenFrequency")]
        public PRIVEVEXAudiometricStandardDifferenceLimenFrequency[] DifferenceLimenFrequency {
            get {
                return this.differenceLimenFrequencyField;
            }
            set {
                this.differenceLimenFrequencyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ShortIncrementSensitivityIndex")]
        public PRIVEVEXAudiometricStandardShortIncrementSensitivityIndex[] ShortIncrementSensitivityIndex {
            get {
                return this.shortIncrementSensitivityIndexField;
            }
            set {
                this.shortIncrementSensitivityIndexField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
        public byte[] PrivateAudiogramData {
            get {
                return this.privateAudiogramDataField;
            }
            set {
                this.privateAudiogramDataField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "integer")]
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ValidatedByNOAH {
            get {
                return this.validatedByNOAHField;
            }
            set {
                this.validatedByNOAHField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValidatedByNOAHSpecified {
            get {
                return this.validatedByNOAHFieldSpecified;
            }
            set {
                this.validatedByNOAHFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "integer")]
        public string ConvertedFromDataStandard {
            get {
                return this.convertedFromDataStandardField;
            }
            set {
                this.convertedFromDataStandardField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public partial class PRIVEVEXAudiometricStandardToneThresholdAudiogram {
        
        private AudioMetricMeasurementConditions_Type audMeasurementConditionsField;
        
        private TonePoints_Type[] tonePointsField;

        public AudioMetricMeasurementConditions_Type AudMeasurementConditions {
            get {
                return this.audMeasurementConditionsField;
            }
            set {
                this.audMeasurementConditionsField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("TonePoints")]
        public TonePoints_Type[] TonePoints {
            get {
                return this.tonePointsField;
            }
            set {
                this.tonePointsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    [System.Xml.Serialization.XmlRootAttribute("AudMeasurementConditions", Namespace = "http://www.privevex.com/Measurement/Audiogram", IsNullable = false)]
    public partial class AudioMetricMeasurementConditions_Type {
        
        private AudioMetricMeasurementConditions_TypeStimulusSignalType stimulusSignalTypeField;
        
        private AudioMetricMeasurementConditions_TypeStimulusSignalType maskingSignalTypeField;
        
        private SignalOutput_Type stimulusSignalOutputField;
        
        private SignalOutput_Type maskingSignalOutputField;
        
        private dBweighting_Type stimulusdBWeightingField;

        private dBweighting_Type maskingdBWeightingField;

        private AudioMetricMeasurementConditions_TypeStimulusPresentationType stimulusPresentationTypeField;

        private AudioMetricMeasurementConditions_TypeStimulusPresentationType maskingPresentationTypeField;

        private Transducer_Type stimulusTransducerTypeField;

        private Transducer_Type maskingTransducerTypeField;

        private string transducerDescriptionField;

        private TransducerCalibrationStandard_Type stimulusTransducerCalibrationStandardField;

        private TransducerCalibrationStandard_Type maskingTransducerCalibrationStandardField;

        private HearingInstrumentCondition_Type hearingInstrument_1_ConditionField;

        private HearingInstrumentCondition_Type hearingInstrument_2_ConditionField;

        private string hearingInstrumentDescriptionField;

        private AuxiliaryParameter_Type stimulusAuxiliaryField;

        private AuxiliaryParameter_Type maskingAuxiliaryField;

        private string wordListNameField;

        private string auxiliaryParameterDescriptionField;

        private SpeechThreshold_Type speechThresholdTypeField;

        private decimal stimulusOnTimeField;
        
        private bool stimulusOnTimeFieldSpecified;
        
        private decimal maskingOnTimeField;
        
        private bool maskingOnTimeFieldSpecified;
        
        private decimal stimulusOffTimeField;
        
        private bool stimulusOffTimeFieldSpecified;
        
        private decimal maskingOffTimeField;

        private bool maskingOffTimeFieldSpecified;

        private decimal stimulusSiSiParameterField;
        
        private bool stimulusSiSiParameterFieldSpecified;
        
        private decimal maskingSiSiParameterField;
        
        private bool maskingSiSiParameterFieldSpecified;
        
        private string stimulusWarbleModulationField;
        
        private string maskingWarbleModulationField;
        
        private decimal stimulusWarbleModulationSizeField;

        private bool stimulusWarbleModulationSizeFieldSpecified;

        private decimal maskingWarbleModulationSizeField;

        private bool maskingWarbleModulationSizeFieldSpecified;

        private decimal stimulusFrequencyModulationField;

        private bool stimulusFrequencyModulationFieldSpecified;

        private decimal maskingFrequencyModulationField;

        private bool maskingFrequencyModulationFieldSpecified;

        private decimal stimulusAmplitudeModulationField;

        private bool stimulusAmplitudeModulationFieldSpecified;

        private decimal maskingAmplitudeModulationField;

        private bool maskingAmplitudeModulationFieldSpecified;

        private decimal stimulusPulseModulationField;

        private bool stimulusPulseModulationFieldSpecified;

        private decimal maskingPulseModulationField;

        private bool maskingPulseModulationFieldSpecified;

        private decimal stimulusPulseCycleField;

        private bool stimulusPulseCycleFieldSpecified;

        private decimal maskingPulseCycleField;

        private bool maskingPulseCycleFieldSpecified;
        
        public AudioMetricMeasurementConditions_Type() {
            this.stimulusSignalTypeField = AudioMetricMeasurementConditions_TypeStimulusSignalType.NoSignalApplied;
            this.maskingSignalTypeField = AudioMetricMeasurementConditions_TypeStimulusSignalType.NoSignalApplied;
            this.stimulusSignalOutputField = SignalOutput_Type.NoSignalOutput;
            this.maskingSignalOutputField = SignalOutput_Type.NoSignalOutput;
            this.stimulusdBWeightingField = dBweighting_Type.NodBWeighting;
            this.maskingdBWeightingField = dBweighting_Type.NodBWeighting;
            this.stimulusPresentationTypeField = AudioMetricMeasurementConditions_TypeStimulusPresentationType.NoPresentationType;
            this.maskingPresentationTypeField = AudioMetricMeasurementConditions_TypeStimulusPresentationType.NoPresentationType;
            this.stimulusTransducerTypeField = Transducer_Type.NoTransducerType;
            this.maskingTransducerTypeField = Transducer_Type.NoTransducerType;
            this.transducerDescriptionField = "";
            this.stimulusTransducerCalibrationStandardField = TransducerCalibrationStandard_Type.NoTransducerCalibrationStandard;
            this.maskingTransducerCalibrationStandardField = TransducerCalibrationStandard_Type.NoTransducerCalibrationStandard;
            this.hearingInstrument_1_ConditionField = HearingInstrumentCondition_Type.NoCondition;
            this.hearingInstrument_2_ConditionField = HearingInstrumentCondition_Type.NoCondition;
            this.hearingInstrumentDescriptionField = "";
            this.stimulusAuxiliaryField = AuxiliaryParameter_Type.NoAuxiliaryParameter;
            this.maskingAuxiliaryField = AuxiliaryParameter_Type.NoAuxiliaryParameter;
            this.speechThresholdTypeField = SpeechThreshold_Type.NotUsed;
        }
        
        public AudioMetricMeasurementConditions_TypeStimulusSignalType StimulusSignalType {
            get {
                return this.stimulusSignalTypeField;
            }
            set {
                this.stimulusSignalTypeField = value;
            }
        }
        
        public AudioMetricMeasurementConditions_TypeStimulusSignalType MaskingSignalType {
            get {
                return this.maskingSignalTypeField;
            }
            set {
                this.maskingSignalTypeField = value;
            }
        }
        
        public SignalOutput_Type StimulusSignalOutput {
            get {
                return this.stimulusSignalOutputField;
            }
            set {
                this.stimulusSignalOutputField = value;
            }
        }
        
        public SignalOutput_Type MaskingSignalOutput {
            get {
                return this.maskingSignalOutputField;
            }
            set {
                this.maskingSignalOutputField = value;
            }
        }
        
        public dBweighting_Type StimulusdBWeighting {
            get {
                return this.stimulusdBWeightingField;
            }
            set {
                this.stimulusdBWeightingField = value;
            }
        }
        
        public dBweighting_Type MaskingdBWeighting {
            get {
                return this.maskingdBWeightingField;
            }
            set {
                this.maskingdBWeightingField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(AudioMetricMeasurementConditions_TypeStimulusPresentationType.NoPresentationType)]
        public AudioMetricMeasurementConditions_TypeStimulusPresentationType StimulusPresentationType {
            get {
                return this.stimulusPresentationTypeField;
            }
            set {
                this.stimulusPresentationTypeField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(AudioMetricMeasurementConditions_TypeStimulusPresentationType.NoPresentationType)]
        public AudioMetricMeasurementConditions_TypeStimulusPresentationType MaskingPresentationType {
            get {
                return this.maskingPresentationTypeField;
            }
            set {
                this.maskingPresentationTypeField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(Transducer_Type.NoTransducerType)]
        public Transducer_Type StimulusTransducerType {
            get {
                return this.stimulusTransducerTypeField;
            }
            set {
                this.stimulusTransducerTypeField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(Transducer_Type.NoTransducerType)]
        public Transducer_Type MaskingTransducerType {
            get {
                return this.maskingTransducerTypeField;
            }
            set {
                this.maskingTransducerTypeField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute("")]
        public string TransducerDescription {
            get {
                return this.transducerDescriptionField;
            }
            set {
                this.transducerDescriptionField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(TransducerCalibrationStandard_Type.NoTransducerCalibrationStandard)]
        public TransducerCalibrationStandard_Type StimulusTransducerCalibrationStandard {
            get {
                return this.stimulusTransducerCalibrationStandardField;
            }
            set {
                this.stimulusTransducerCalibrationStandardField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(TransducerCalibrationStandard_Type.NoTransducerCalibrationStandard)]
        public TransducerCalibrationStandard_Type MaskingTransducerCalibrationStandard {
            get {
                return this.maskingTransducerCalibrationStandardField;
            }
            set {
                this.maskingTransducerCalibrationStandardField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(HearingInstrumentCondition_Type.NoCondition)]
        public HearingInstrumentCondition_Type HearingInstrument_1_Condition {
            get {
                return this.hearingInstrument_1_ConditionField;
            }
            set {
                this.hearingInstrument_1_ConditionField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(HearingInstrumentCondition_Type.NoCondition)]
        public HearingInstrumentCondition_Type HearingInstrument_2_Condition {
            get {
                return this.hearingInstrument_2_ConditionField;
            }
            set {
                this.hearingInstrument_2_ConditionField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute("")]
        public string HearingInstrumentDescription {
            get {
                return this.hearingInstrumentDescriptionField;
            }
            set {
                this.hearingInstrumentDescriptionField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(AuxiliaryParameter_Type.NoAuxiliaryParameter)]
        public AuxiliaryParameter_Type StimulusAuxiliary {
            get {
                return this.stimulusAuxiliaryField;
            }
            set {
                this.stimulusAuxiliaryField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(AuxiliaryParameter_Type.NoAuxiliaryParameter)]
        public AuxiliaryParameter_Type MaskingAuxiliary {
            get {
                return this.maskingAuxiliaryField;
            }
            set {
                this.maskingAuxiliaryField = value;
            }
        }
        
        public string WordListName {
            get {
                return this.wordListNameField;
            }
            set {
                this.wordListNameField = value;
            }
        }
        
        public string AuxiliaryParameterDescription {
            get {
                return this.auxiliaryParameterDescriptionField;
            }
            set {
                this.auxiliaryParameterDescriptionField = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(SpeechThreshold_Type.NotUsed)]
        public SpeechThreshold_Type SpeechThresholdType {
            get {
                return this.speechThresholdTypeField;
            }
            set {
                this.speechThresholdTypeField = value;
            }
        }
        
        public decimal StimulusOnTime {
            get {
                return this.stimulusOnTimeField;
            }
            set {
                this.stimulusOnTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StimulusOnTimeSpecified {
            get {
                return this.stimulusOnTimeFieldSpecified;
            }
            set {
                this.stimulusOnTimeFieldSpecified = value;
            }
        }
        
        public decimal MaskingOnTime {
            get {
                return this.maskingOnTimeField;
            }
            set {
                this.maskingOnTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaskingOnTimeSpecified {
            get {
                return this.maskingOnTimeFieldSpecified;
            }
            set {
                this.maskingOnTimeFieldSpecified = value;
            }
        }
        
        public decimal StimulusOffTime {
            get {
                return this.stimulusOffTimeField;
            }
            set {
                this.stimulusOffTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StimulusOffTimeSpecified {
            get {
                return this.stimulusOffTimeFieldSpecified;
            }
            set {
                this.stimulusOffTimeFieldSpecified = value;
            }
        }
        
        public decimal MaskingOffTime {
            get {
                return this.maskingOffTimeField;
            }
            set {
                this.maskingOffTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaskingOffTimeSpecified {
            get {
                return this.maskingOffTimeFieldSpecified;
            }
            set {
                this.maskingOffTimeFieldSpecified = value;
            }
        }
        
        public decimal StimulusSiSiParameter {
            get {
                return this.stimulusSiSiParameterField;
            }
            set {
                this.stimulusSiSiParameterField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StimulusSiSiParameterSpecified {
            get {
                return this.stimulusSiSiParameterFieldSpecified;
            }
            set {
                this.stimulusSiSiParameterFieldSpecified = value;
            }
        }
        
        public decimal MaskingSiSiParameter {
            get {
                return this.maskingSiSiParameterField;
            }
            set {
                this.maskingSiSiParameterField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaskingSiSiParameterSpecified {
            get {
                return this.maskingSiSiParameterFieldSpecified;
            }
            set {
                this.maskingSiSiParameterFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string StimulusWarbleModulation {
            get {
                return this.stimulusWarbleModulationField;
            }
            set {
                this.stimulusWarbleModulationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string MaskingWarbleModulation {
            get {
                return this.maskingWarbleModulationField;
            }
            set {
                this.maskingWarbleModulationField = value;
            }
        }
        
        public decimal StimulusWarbleModulationSize {
            get {
                return this.stimulusWarbleModulationSizeField;
            }
            set {
                this.stimulusWarbleModulationSizeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StimulusWarbleModulationSizeSpecified {
            get {
                return this.stimulusWarbleModulationSizeFieldSpecified;
            }
            set {
                this.stimulusWarbleModulationSizeFieldSpecified = value;
            }
        }
        
        public decimal MaskingWarbleModulationSize {
            get {
                return this.maskingWarbleModulationSizeField;
            }
            set {
                this.maskingWarbleModulationSizeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaskingWarbleModulationSizeSpecified {
            get {
                return this.maskingWarbleModulationSizeFieldSpecified;
            }
            set {
                this.maskingWarbleModulationSizeFieldSpecified = value;
            }
        }
        
        public decimal StimulusFrequencyModulation {
            get {
                return this.stimulusFrequencyModulationField;
            }
            set {
                this.stimulusFrequencyModulationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StimulusFrequencyModulationSpecified {
            get {
                return this.stimulusFrequencyModulationFieldSpecified;
            }
            set {
                this.stimulusFrequencyModulationFieldSpecified = value;
            }
        }
        
        public decimal MaskingFrequencyModulation {
            get {
                return this.maskingFrequencyModulationField;
            }
            set {
                this.maskingFrequencyModulationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaskingFrequencyModulationSpecified {
            get {
                return this.maskingFrequencyModulationFieldSpecified;
            }
            set {
                this.maskingFrequencyModulationFieldSpecified = value;
            }
        }
        
        public decimal StimulusAmplitudeModulation {
            get {
                return this.stimulusAmplitudeModulationField;
            }
            set {
                this.stimulusAmplitudeModulationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StimulusAmplitudeModulationSpecified {
            get {
                return this.stimulusAmplitudeModulationFieldSpecified;
            }
            set {
                this.stimulusAmplitudeModulationFieldSpecified = value;
            }
        }
        
        public decimal MaskingAmplitudeModulation {
            get {
                return this.maskingAmplitudeModulationField;
            }
            set {
                this.maskingAmplitudeModulationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaskingAmplitudeModulationSpecified {
            get {
                return this.maskingAmplitudeModulationFieldSpecified;
            }
            set {
                this.maskingAmplitudeModulationFieldSpecified = value;
            }
        }
        
        public decimal StimulusPulseModulation {
            get {
                return this.stimulusPulseModulationField;
            }
            set {
                this.stimulusPulseModulationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StimulusPulseModulationSpecified {
            get {
                return this.stimulusPulseModulationFieldSpecified;
            }
            set {
                this.stimulusPulseModulationFieldSpecified = value;
            }
        }
        
        public decimal MaskingPulseModulation {
            get {
                return this.maskingPulseModulationField;
            }
            set {
                this.maskingPulseModulationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaskingPulseModulationSpecified {
            get {
                return this.maskingPulseModulationFieldSpecified;
            }
            set {
                this.maskingPulseModulationFieldSpecified = value;
            }
        }
        
        public decimal StimulusPulseCycle {
            get {
                return this.stimulusPulseCycleField;
            }
            set {
                this.stimulusPulseCycleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StimulusPulseCycleSpecified {
            get {
                return this.stimulusPulseCycleFieldSpecified;
            }
            set {
                this.stimulusPulseCycleFieldSpecified = value;
            }
        }
        
        public decimal MaskingPulseCycle {
            get {
                return this.maskingPulseCycleField;
            }
            set {
                this.maskingPulseCycleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaskingPulseCycleSpecified {
            get {
                return this.maskingPulseCycleFieldSpecified;
            }
            set {
                this.maskingPulseCycleFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public partial class ShortIncrementSensitivityIndexPoint {
        
        private string stimulusFrequencyField;
        
        private decimal stimulusLevelField;
        
        private string maskingFrequencyField;
        
        private decimal maskingLevelField;

        private bool maskingLevelFieldSpecified;

        private decimal modulationSizeField;

        private string numberOfAnswersField;

        private string numberOfIncrementsField;

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string StimulusFrequency {
            get {
                return this.stimulusFrequencyField;
            }
            set {
                this.stimulusFrequencyField = value;
            }
        }
        
        public decimal StimulusLevel {
            get {
                return this.stimulusLevelField;
            }
            set {
                this.stimulusLevelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string MaskingFrequency {
            get {
                return this.maskingFrequencyField;
            }
            set {
                this.maskingFrequencyField = value;
            }
        }
        
        public decimal MaskingLevel {
            get {
                return this.maskingLevelField;
            }
            set {
                this.maskingLevelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaskingLevelSpecified {
            get {
                return this.maskingLevelFieldSpecified;
            }
            set {
                this.maskingLevelFieldSpecified = value;
            }
        }
        
        public decimal ModulationSize {
            get {
                return this.modulationSizeField;
            }
            set {
                this.modulationSizeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string NumberOfAnswers {
            get {
                return this.numberOfAnswersField;
            }
            set {
                this.numberOfAnswersField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string NumberOfIncrements {
            get {
                return this.numberOfIncrementsField;
            }
            set {
                this.numberOfIncrementsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.privevex.com/Measurement/Audiogram")]
    public partial class DifferenceLimenFrequencyPoint_Type {
        
        private string stimulusFrequencyField;
        
        private decimal stimulusLevelField;
        
        private string maskingFrequencyField;
        
        private decimal maskingLevelField;

        private bool maskingLevelFieldSpecified;

        private decimal modulationSizeField;

        private PointStatus_Type differenceLimenFrequencyPointStatusField;

        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string StimulusFrequency {
            get {
                return this.stimulusFrequencyField;
            }
            set {
                this.stimulusFrequencyField = value;
            }
        }
        
        public decimal StimulusLevel {
            get {
                return this.stimulusLevelField;
            }
            set {
                this.stimulusLevelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer")]
        public string MaskingFrequency {
            get {
                return this.maskingFrequencyField;
            }
            set {
                this.maskingFrequencyField = value;
            }
        }
        
        public decimal MaskingLevel {
            get {
                return this.maskingLevelField;
            }
            set {
                this.maskingLevelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaskingLevelSpecified {
            get {
                return this.maskingLevelFieldSpecified;
            }
            set {
                this.maskingLevelFieldSpecified = value;
            }
        }
        
        public decimal ModulationSize {
            get {
                return this.modulationSizeField;
            }
            set {
                this.modulationSizeField = value;
            }
        }
        
        public PointStatus_Type DifferenceLimenFrequencyPointStatus {
            get {
                return this.differenceLimenFrequencyPointStatusField;
            }
            set {
                this.differenceLimenFrequencyPointStatusField = value;
            }
        }
    }
}
