namespace CyveZo.Fuse2.Noah4Host {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.privevex.com/Measurement/RealEar")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.privevex.com/Measurement/RealEar", IsNullable=false)]
    public class PRIVEVEXRemStandard {
        
        private PRIVEVEXRemStandardRealEarData realEarDataField;
        
        private byte[] privateREMField;
        
        private string versionField;
        
        private bool validatedByNOAHField;
        
        private bool validatedByNOAHFieldSpecified;
        
        private string convertedFromDataStandardField;
        
        public PRIVEVEXRemStandard() {
            this.versionField = "500";
        }
        
        /// <remarks/>
        public PRIVEVEXRemStandardRealEarData RealEarData {
            get {
                return this.realEarDataField;
            }
            set {
                this.realEarDataField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] PrivateREM {
            get {
                return this.privateREMField;
            }
            set {
                this.privateREMField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ValidatedByNOAH {
            get {
                return this.validatedByNOAHField;
            }
            set {
                this.validatedByNOAHField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValidatedByNOAHSpecified {
            get {
                return this.validatedByNOAHFieldSpecified;
            }
            set {
                this.validatedByNOAHFieldSpecified = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.privevex.com/Measurement/RealEar")]
    public class PRIVEVEXRemStandardRealEarData {
        
        private FullTargetCurve[] targetsField;
        
        private FrequencyMeasurement realEarUnaidedResponseField;
        
        private FrequencyMeasurement realEarOccludedResponseField;
        
        private FrequencyMeasurement[] realEarInsertionResponseField;
        
        private FrequencyMeasurement[] realEarAidedResponseField;
        
        private InputOutputMeasurement[] inputOutputMeasurementField;
        
        private HarmonicDistortionMeasurementCurve[] totalHarmonicDistortionMeasurementField;
        
        private OcclusionEffects[] occlusionMeasurementField;
        
        private RealEarCouplerDifference realEarCouplerField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Targets")]
        public FullTargetCurve[] Targets {
            get {
                return this.targetsField;
            }
            set {
                this.targetsField = value;
            }
        }
        
        /// <remarks/>
        public FrequencyMeasurement RealEarUnaidedResponse {
            get {
                return this.realEarUnaidedResponseField;
            }
            set {
                this.realEarUnaidedResponseField = value;
            }
        }
        
        /// <remarks/>
        public FrequencyMeasurement RealEarOccludedResponse {
            get {
                return this.realEarOccludedResponseField;
            }
            set {
                this.realEarOccludedResponseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RealEarInsertionResponse")]
        public FrequencyMeasurement[] RealEarInsertionResponse {
            get {
                return this.realEarInsertionResponseField;
            }
            set {
                this.realEarInsertionResponseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RealEarAidedResponse")]
        public FrequencyMeasurement[] RealEarAidedResponse {
            get {
                return this.realEarAidedResponseField;
            }
            set {
                this.realEarAidedResponseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InputOutputMeasurement")]
        public InputOutputMeasurement[] InputOutputMeasurement {
            get {
                return this.inputOutputMeasurementField;
            }
            set {
                this.inputOutputMeasurementField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TotalHarmonicDistortionMeasurement")]
        public HarmonicDistortionMeasurementCurve[] TotalHarmonicDistortionMeasurement {
            get {
                return this.totalHarmonicDistortionMeasurementField;
            }
            set {
                this.totalHarmonicDistortionMeasurementField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OcclusionMeasurement")]
        public OcclusionEffects[] OcclusionMeasurement {
            get {
                return this.occlusionMeasurementField;
            }
            set {
                this.occlusionMeasurementField = value;
            }
        }
        
        /// <remarks/>
        public RealEarCouplerDifference RealEarCoupler {
            get {
                return this.realEarCouplerField;
            }
            set {
                this.realEarCouplerField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.privevex.com/Measurement/RealEar")]
    public class FullTargetCurve {
        
        private string manufacturersCodeField;
        
        private string deviceTypeCodeField;
        
        private FittingRule fittingRuleField;
        
        private HearingInstrumentType hearingInstrumentTypeField;
        
        private bool hearingInstrumentTypeFieldSpecified;
        
        private decimal ventCanalDiameterField;
        
        private bool ventCanalDiameterFieldSpecified;
        
        private decimal ventCanalLengthField;
        
        private bool ventCanalLengthFieldSpecified;
        
        private decimal reserveGainField;
        
        private bool reserveGainFieldSpecified;
        
        private CouplerType couplerTypeField;
        
        private decimal signalLevelField;
        
        private bool signalLevelFieldSpecified;
        
        private TargetPoint[] targetField;
        
        private string ruleNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string ManufacturersCode {
            get {
                return this.manufacturersCodeField;
            }
            set {
                this.manufacturersCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string DeviceTypeCode {
            get {
                return this.deviceTypeCodeField;
            }
            set {
                this.deviceTypeCodeField = value;
            }
        }
        
        /// <remarks/>
        public FittingRule FittingRule {
            get {
                return this.fittingRuleField;
            }
            set {
                this.fittingRuleField = value;
            }
        }
        
        /// <remarks/>
        public HearingInstrumentType HearingInstrumentType {
            get {
                return this.hearingInstrumentTypeField;
            }
            set {
                this.hearingInstrumentTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HearingInstrumentTypeSpecified {
            get {
                return this.hearingInstrumentTypeFieldSpecified;
            }
            set {
                this.hearingInstrumentTypeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal VentCanalDiameter {
            get {
                return this.ventCanalDiameterField;
            }
            set {
                this.ventCanalDiameterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VentCanalDiameterSpecified {
            get {
                return this.ventCanalDiameterFieldSpecified;
            }
            set {
                this.ventCanalDiameterFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal VentCanalLength {
            get {
                return this.ventCanalLengthField;
            }
            set {
                this.ventCanalLengthField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VentCanalLengthSpecified {
            get {
                return this.ventCanalLengthFieldSpecified;
            }
            set {
                this.ventCanalLengthFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal ReserveGain {
            get {
                return this.reserveGainField;
            }
            set {
                this.reserveGainField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReserveGainSpecified {
            get {
                return this.reserveGainFieldSpecified;
            }
            set {
                this.reserveGainFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public CouplerType CouplerType {
            get {
                return this.couplerTypeField;
            }
            set {
                this.couplerTypeField = value;
            }
        }
        
        /// <remarks/>
        public decimal SignalLevel {
            get {
                return this.signalLevelField;
            }
            set {
                this.signalLevelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SignalLevelSpecified {
            get {
                return this.signalLevelFieldSpecified;
            }
            set {
                this.signalLevelFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Target")]
        public TargetPoint[] Target {
            get {
                return this.targetField;
            }
            set {
                this.targetField = value;
            }
        }
        
        /// <remarks/>
        public string RuleName {
            get {
                return this.ruleNameField;
            }
            set {
                this.ruleNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.privevex.com/Measurement/RealEar")]
    public class MeasurementConditions {
        
        private string manufacturerCodeField;
        
        private string devTypeCodeField;
        
        private SignalType signalTypeField;
        
        private SignalOutputType signalOutputField;
        
        private decimal signalLevelField;
        
        private bool signalLevelFieldSpecified;
        
        private string signalFrequencyField;
        
        private BatteryType batteryTypeField;
        
        private bool batteryTypeFieldSpecified;
        
        private BatteryPillType batteryPillTypeField;
        
        private bool batteryPillTypeFieldSpecified;
        
        private decimal batteryVoltageField;
        
        private bool batteryVoltageFieldSpecified;
        
        private decimal batteryImpedanceField;
        
        private bool batteryImpedanceFieldSpecified;
        
        private bool useRealEarCouplerField;
        
        private MeasurementMode measurementModeField;
        
        private bool measurementModeFieldSpecified;
        
        private MeasurementIdentification measurementIdentificationField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string ManufacturerCode {
            get {
                return this.manufacturerCodeField;
            }
            set {
                this.manufacturerCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string DevTypeCode {
            get {
                return this.devTypeCodeField;
            }
            set {
                this.devTypeCodeField = value;
            }
        }
        
        /// <remarks/>
        public SignalType SignalType {
            get {
                return this.signalTypeField;
            }
            set {
                this.signalTypeField = value;
            }
        }
        
        /// <remarks/>
        public SignalOutputType SignalOutput {
            get {
                return this.signalOutputField;
            }
            set {
                this.signalOutputField = value;
            }
        }
        
        /// <remarks/>
        public decimal SignalLevel {
            get {
                return this.signalLevelField;
            }
            set {
                this.signalLevelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SignalLevelSpecified {
            get {
                return this.signalLevelFieldSpecified;
            }
            set {
                this.signalLevelFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string SignalFrequency {
            get {
                return this.signalFrequencyField;
            }
            set {
                this.signalFrequencyField = value;
            }
        }
        
        /// <remarks/>
        public BatteryType BatteryType {
            get {
                return this.batteryTypeField;
            }
            set {
                this.batteryTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BatteryTypeSpecified {
            get {
                return this.batteryTypeFieldSpecified;
            }
            set {
                this.batteryTypeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public BatteryPillType BatteryPillType {
            get {
                return this.batteryPillTypeField;
            }
            set {
                this.batteryPillTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BatteryPillTypeSpecified {
            get {
                return this.batteryPillTypeFieldSpecified;
            }
            set {
                this.batteryPillTypeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal BatteryVoltage {
            get {
                return this.batteryVoltageField;
            }
            set {
                this.batteryVoltageField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BatteryVoltageSpecified {
            get {
                return this.batteryVoltageFieldSpecified;
            }
            set {
                this.batteryVoltageFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal BatteryImpedance {
            get {
                return this.batteryImpedanceField;
            }
            set {
                this.batteryImpedanceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BatteryImpedanceSpecified {
            get {
                return this.batteryImpedanceFieldSpecified;
            }
            set {
                this.batteryImpedanceFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool UseRealEarCoupler {
            get {
                return this.useRealEarCouplerField;
            }
            set {
                this.useRealEarCouplerField = value;
            }
        }
        
        /// <remarks/>
        public MeasurementMode MeasurementMode {
            get {
                return this.measurementModeField;
            }
            set {
                this.measurementModeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MeasurementModeSpecified {
            get {
                return this.measurementModeFieldSpecified;
            }
            set {
                this.measurementModeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public MeasurementIdentification MeasurementIdentification {
            get {
                return this.measurementIdentificationField;
            }
            set {
                this.measurementIdentificationField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.privevex.com/Measurement/RealEar")]
    public class OcclusionEffects {
        
        private MeasurementConditions measurementConditionsField;
        
        private FrequencyMeasurementPoint[] rEURField;
        
        private FrequencyMeasurementPoint[] rEORField;
        
        /// <remarks/>
        public MeasurementConditions MeasurementConditions {
            get {
                return this.measurementConditionsField;
            }
            set {
                this.measurementConditionsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("REUR")]
        public FrequencyMeasurementPoint[] REUR {
            get {
                return this.rEURField;
            }
            set {
                this.rEURField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("REOR")]
        public FrequencyMeasurementPoint[] REOR {
            get {
                return this.rEORField;
            }
            set {
                this.rEORField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.privevex.com/Measurement/RealEar")]
    public class HarmonicDistortionPoint {
        
        private string frequencyField;
        
        private decimal inputField;
        
        private decimal fx1Field;
        
        private decimal fx2Field;
        
        private decimal fx3Field;
        
        private decimal thirdHDField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string Frequency {
            get {
                return this.frequencyField;
            }
            set {
                this.frequencyField = value;
            }
        }
        
        /// <remarks/>
        public decimal Input {
            get {
                return this.inputField;
            }
            set {
                this.inputField = value;
            }
        }
        
        /// <remarks/>
        public decimal Fx1 {
            get {
                return this.fx1Field;
            }
            set {
                this.fx1Field = value;
            }
        }
        
        /// <remarks/>
        public decimal Fx2 {
            get {
                return this.fx2Field;
            }
            set {
                this.fx2Field = value;
            }
        }
        
        /// <remarks/>
        public decimal Fx3 {
            get {
                return this.fx3Field;
            }
            set {
                this.fx3Field = value;
            }
        }
        
        /// <remarks/>
        public decimal ThirdHD {
            get {
                return this.thirdHDField;
            }
            set {
                this.thirdHDField = value;
            }
        }
    }
}
