using System.Xml.Serialization;

namespace CyveZo.Fuse2.Noah4Host.Noah4Host501
{
    // The real-ear measurement standard in its format 501, with the members the host reads: the
    // unaided response and the RECD, each with how it was measured.

    [XmlType(AnonymousType = true, Namespace = "http://www.privevex.com/Measurement/RealEar")]
    [XmlRoot(Namespace = "http://www.privevex.com/Measurement/RealEar", IsNullable = false)]
    public class PRIVEVEXRemStandard
    {
        public RealEarData RealEarData { get; set; }
    }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/RealEar")]
    public class RealEarData
    {
        public UnaidedMeasurement Unaided { get; set; }

        public RECDMeasurement RECD { get; set; }
    }

    /// <summary>
    /// The real-ear unaided response: a percentile point per frequency.
    /// </summary>
    [XmlType(Namespace = "http://www.privevex.com/Measurement/RealEar")]
    public class UnaidedMeasurement
    {
        public MeasurementConditions MeasurementConditions { get; set; }

        [XmlElement("Point")]
        public MeasurementPointPercentile[] Points { get; set; }
    }

    /// <summary>
    /// The real-ear to coupler difference: an input/output point per frequency.
    /// </summary>
    [XmlType(Namespace = "http://www.privevex.com/Measurement/RealEar")]
    public class RECDMeasurement
    {
        public MeasurementConditions MeasurementConditions { get; set; }

        [XmlElement("Coupler")]
        public MeasurementPointIO[] Coupler { get; set; }
    }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/RealEar")]
    public class MeasurementConditions
    {
        public SignalOutputType SignalOutput { get; set; }

        public CouplerAdapter CouplerAdapter { get; set; }

        [XmlIgnore]
        public bool CouplerAdapterSpecified { get; set; }

        public EarPiece EarPiece { get; set; }
    }

    /// <summary>
    /// One point of a measured curve: frequency (Hz), input and output level in tenths of a dB.
    /// </summary>
    [XmlType(Namespace = "http://www.privevex.com/Measurement/RealEar")]
    public class MeasurementPointPercentile
    {
        [XmlAttribute(DataType = "integer")]
        public string Frequency { get; set; }

        public decimal Input { get; set; }

        public decimal Output { get; set; }
    }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/RealEar")]
    public class MeasurementPointIO
    {
        [XmlAttribute(DataType = "integer")]
        public string Frequency { get; set; }

        public decimal Input { get; set; }

        public decimal Output { get; set; }
    }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/RealEar")]
    public enum CouplerAdapter
    {
        HA1,
        HA2
    }

    [XmlType(Namespace = "http://www.privevex.com/Measurement/RealEar")]
    public enum EarPiece
    {
        CostumEarMould,
        OccludedEarMould
    }
}
