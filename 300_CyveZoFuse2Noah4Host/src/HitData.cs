using System.Runtime.InteropServices;

namespace CyveZo.Fuse2.Noah4Host;


// NOAH T200 Record Structure Definitions

// This is a minimal set of T200 definitions for the purpose of reading a HIT module from NOAH database

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct HitData
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
    public TFreqMeas[] SPL90;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
    public TFreqMeas[] FullOnGain;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
    public TFreqMeas[] FreqResp;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
    public TBatMeas[] Battery;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
    public TTHDDistMeas[] HarmDistortion;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
    public TTIMDistMeas[] InterDistortion;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
    public TFreqMeas[] EquivInputNoise;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
    public TIOMeas[] IOMeas;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
    public TARMeas[] AttackRecover;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
    public TFreqMeas[] InductionCoil;


}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.privevex.com/Measurement/RealEar")]
public enum MeasurementIdentification {
    
    /// <remarks/>
    Undefined,
    
    /// <remarks/>
    Audiometry,
    
    /// <remarks/>
    TargetCurve,
    
    /// <remarks/>
    UnaidedResponse,
    
    /// <remarks/>
    OccludedResponse,
    
    /// <remarks/>
    InsertionResponseCompensated,
    
    /// <remarks/>
    AidedResponse,
    
    /// <remarks/>
    InputOutput,
    
    /// <remarks/>
    HarmonicDistortion,
    
    /// <remarks/>
    OcclusionEffect,
    
    /// <remarks/>
    RealEarToCouplerDifference,
    
    /// <remarks/>
    XSPL90,
    
    /// <remarks/>
    FullOnGain,
    
    /// <remarks/>
    FrequencyResponse,
    
    /// <remarks/>
    BatteryCurrent,
    
    /// <remarks/>
    IntermodulationDistortion,
    
    /// <remarks/>
    EquivalentInputNoise,
    
    /// <remarks/>
    AttackRecovery,
    
    /// <remarks/>
    InductionCoil,
    
    /// <remarks/>
    User1,
    
    /// <remarks/>
    User2,
    
    /// <remarks/>
    User3,
    
    /// <remarks/>
    InsertionResponseUncompensated,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.privevex.com/Measurement/RealEar")]
public enum MeasurementMode {
    
    /// <remarks/>
    Undefined,
    
    /// <remarks/>
    Sweep,
    
    /// <remarks/>
    FastFourierTransform,
    
    /// <remarks/>
    TimeMeasurement,
    
    /// <remarks/>
    Battery,
    
    /// <remarks/>
    User1,
    
    /// <remarks/>
    User2,
    
    /// <remarks/>
    User3,
}
