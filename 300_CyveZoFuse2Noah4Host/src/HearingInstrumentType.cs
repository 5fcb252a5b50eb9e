namespace CyveZo.Fuse2.Noah4Host {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.privevex.com/Measurement/RealEar")]
    public enum HearingInstrumentType {
        
        /// <remarks/>
        Undefined,
        
        /// <remarks/>
        ITE,
        
        /// <remarks/>
        BTE,
        
        /// <remarks/>
        ITC,
        
        /// <remarks/>
        MITC,
        
        /// <remarks/>
        Body,
        
        /// <remarks/>
        User1,
        
        /// <remarks/>
        User2,
        
        /// <remarks/>
        User3,
        
        /// <remarks/>
        User4,
        
        /// <remarks/>
        User5,
    }
}
