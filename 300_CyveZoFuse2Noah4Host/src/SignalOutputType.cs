namespace CyveZo.Fuse2.Noah4Host {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.privevex.com/Measurement/RealEar")]
    public enum SignalOutputType {
        
        /// <remarks/>
        Undefined,
        
        /// <remarks/>
        InternalBox,
        
        /// <remarks/>
        ExternalBox,
        
        /// <remarks/>
        FreeField,
        
        /// <remarks/>
        InternalBoxCoil,
        
        /// <remarks/>
        ExternalBoxCoil,
        
        /// <remarks/>
        FreeFieldInductionCoil,
        
        /// <remarks/>
        AirConduction,
        
        /// <remarks/>
        User1,
        
        /// <remarks/>
        User2,
        
        /// <remarks/>
        User3,
    }
}
