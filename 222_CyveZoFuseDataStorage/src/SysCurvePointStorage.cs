/*
 * Serializable form of one curve point; CurveStorageHelper copies each field to and from
 * SysCurvePoint, with NoResponse matching IsNoResponse.
 */
using System.Runtime.Serialization;

namespace CyveZo.Fuse.DataStorage
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/CyveZo.Fuse.Domain")]
    public class SysCurvePointStorage
    {
        [DataMember]
        public double Frequency;
        [DataMember]
        public double Intensity;
        [DataMember]
        public double MaskingIntensity;
        [DataMember]
        public bool IsMasked;
        [DataMember]
        public bool NoResponse;
    }
}
