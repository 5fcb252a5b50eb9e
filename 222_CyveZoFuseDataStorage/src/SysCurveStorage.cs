/*
 * Serializable curve as a list of points; Points has no initializer and can be null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyveZo.Fuse.DataStorage
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/CyveZo.Fuse.Domain")]
    public class SysCurveStorage
    {
        [DataMember]
        public List<SysCurvePointStorage> Points;
    }
}
