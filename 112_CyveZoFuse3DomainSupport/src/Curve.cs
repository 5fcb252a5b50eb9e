using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System.Collections.Generic;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// A generic container class for containing a Curve.
    /// </summary>
    public class Curve : BaseEntity
    {
        /// <summary>
        /// The CurveType associated with this curve
        /// </summary>
        public CurveType CurveType { get; set; }
        /// <summary>
        /// The InputLevel associated with this curve
        /// </summary>
        public InputLevel InputLevel { get; set; }
        /// <summary>
        /// The list of points (at least 3) which describe the curve.
        /// </summary>
        public List<DomainPoint> CurvePoints { get; set; }
    }
}
