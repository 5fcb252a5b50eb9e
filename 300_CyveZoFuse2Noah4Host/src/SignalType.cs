namespace CyveZo.Fuse2.Noah4Host {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.privevex.com/Measurement/RealEar")]
    public enum SignalType {
        
        /// <remarks/>
        Undefined,
        
        /// <remarks/>
        Tone,
        
        /// <remarks/>
        Warble,
        
        /// <remarks/>
        NarrNoise,
        
        /// <remarks/>
        TwoTone,
        
        /// <remarks/>
        WhiteNoise,
        
        /// <remarks/>
        PinkNoise,
        
        /// <remarks/>
        SpeechNoise,
        
        /// <remarks/>
        Patient,
        
        /// <remarks/>
        User1,
        
        /// <remarks/>
        User2,
        
        /// <remarks/>
        User3,
    }
}
