using System;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.XPlatform.FittingRules.Interfaces
{
    /// <summary>
    /// A real-ear measurement (RECD or REUG) handed to a third-party fitting rule.
    /// </summary>
    public class RealEarMeasurementData
    {
        public Acoustic_Transform_Procedures Transducer { get; set; }
        public bool UsingMeasured { get; set; }
        public DomainCurve Measured { get; set; }
        public DomainCurve Estimated { get; set; }
        public DateTime CreationDate { get; set; }
    }
}
