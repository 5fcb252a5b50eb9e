using System.Xml.Serialization;

namespace CyveZo.Fuse2.Noah4Host
{
    // The rest of the real-ear measurement standard (http://www.privevex.com/Measurement/RealEar)
    // that PRIVEVEXRemStandard names: the measured curves, their points and the code lists, with
    // the members the host reads.

    /// <summary>
    /// A response measured over frequency, with how it was measured.
    /// </summary>
    [XmlType(Namespace = "http://www.privevex.com/Measurement/RealEar")]
    public class FrequencyMeasurement
    {
        public MeasurementConditions MeasurementConditions { get; set; }

        [XmlElement("Point")]
        public FrequencyMeasurementPoint[] Point { get; set; }
    }

    /// <summary>
    /// One point of a measured curve: frequency (Hz), input and output level.
    /// </summary>
    [XmlType(Namespace = "http://www.privevex.com/Measurement/RealEar")]
    public class FrequencyMeasurementPoint
    {
        [XmlElement(DataType = "integer")]
        public string Frequency { get; set; }

        public decimal Input { get; set; }

        public decimal Output { get; set; }
    }

    /// <summary>
    /// The real-ear to coupler difference, with how it was measured.
    /// </summary>
    [XmlType(Namespace = "http://www.privevex.com/Measurement/RealEar")]
    public class RealEarCouplerDifference
    {
        public MeasurementConditions MeasurementConditions { get; set; }

        [XmlElement("RECD")]
        public FrequencyMeasurementPoint[] RECD { get; set; }
    }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/RealEar")]
    public class InputOutputMeasurement { }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/RealEar")]
    public class HarmonicDistortionMeasurementCurve { }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/RealEar")]
    public class TargetPoint { }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/RealEar")]
    public enum FittingRule
    {
        POGO,
        POGOII,
        NAL,
        NALProf,
        Berger,
        HalfGain,
        ThirdGain,
        DSL,
        LIBBY,
        Byrne,
        CoxMSU,
        User1,
        User2,
        User3,
        Undefined
    }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/RealEar")]
    public enum CouplerType
    {
        None,
        RealEar,
        Coupler711,
        Coupler2cc,
        User1,
        User2,
        User3,
        Undefined
    }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/RealEar")]
    public enum BatteryType
    {
        None,
        Mercury,
        ZincAir,
        OtherType,
        User1,
        User2,
        User3,
        Undefined
    }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/RealEar")]
    public enum BatteryPillType
    {
        None,
        Bat312,
        Bat13,
        Bat230,
        Bat675,
        User1,
        User2,
        User3,
        Undefined
    }
}
