namespace CyveZo.Fuse2.Noah4Host.FiveHundredTwo {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.7.3062.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.privevex.com/Measurement/Audiogram/502")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.privevex.com/Measurement/Audiogram/502", IsNullable=false)]
    public class PRIVEVEXAudiometricStandard {
        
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
        
        private PRIVEVEXAudiometricStandardWeberPoint[] weberPointsField;
        
        private PRIVEVEXAudiometricStandardSupplementaryData supplementaryDataField;
        
        private string versionField;
        
        private bool validatedByNOAHField;
        
        private bool validatedByNOAHFieldSpecified;
        
        private string convertedFromDataStandardField;
        
        public PRIVEVEXAudiometricStandard() {
            this.versionField = "502";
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
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] PrivateAudiogramData {
            get {
                return this.privateAudiogramDataField;
            }
            set {
                this.privateAudiogramDataField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("WeberPoint", IsNullable=false)]
        public PRIVEVEXAudiometricStandardWeberPoint[] WeberPoints {
            get {
                return this.weberPointsField;
            }
            set {
                this.weberPointsField = value;
            }
        }
        
        public PRIVEVEXAudiometricStandardSupplementaryData SupplementaryData {
            get {
                return this.supplementaryDataField;
            }
            set {
                this.supplementaryDataField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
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
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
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
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.privevex.com/Measurement/Audiogram/502")]
    public class PRIVEVEXAudiometricStandardToneThresholdAudiogram {
        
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
}
