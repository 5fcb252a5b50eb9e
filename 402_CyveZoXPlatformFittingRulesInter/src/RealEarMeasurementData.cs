using System;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.XPlatform.FittingRules.Interfaces
{
    /// <summary>
    /// A real-ear measurement (RECD or REUG) handed to a third-party fitting rule.
    /// </summary>
    public class RealEarMeasurementData : IDisposable
    {
        public RealEarMeasurementData()
        {
        }

        /// <summary>
        /// A measurement of the ear and type with empty measured and estimated curves.
        /// </summary>
        public RealEarMeasurementData(EarSide side, RemDataType dataType)
        {
            EarSide = side;
            DataType = dataType;
            Measured = new DomainCurve();
            Estimated = new DomainCurve();
        }

        public EarSide EarSide { get; set; }
        public RemDataType DataType { get; set; }
        public Acoustic_Transform_Procedures Transducer { get; set; }
        public bool UsingMeasured { get; set; }
        public DomainCurve Measured { get; set; }
        public DomainCurve Estimated { get; set; }
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Takes the other measurement's date, transducer, measured flag and a copy of its measured curve; the
        /// estimated curve and the data type stay.
        /// </summary>
        public void CopyFrom(RealEarMeasurementData data)
        {
            CreationDate = data.CreationDate;
            Transducer = data.Transducer;
            UsingMeasured = data.UsingMeasured;
            Measured = data.Measured?.Clone() as DomainCurve;
        }

        public void Dispose()
        {
            Measured = null;
            Estimated = null;
        }
    }
}
