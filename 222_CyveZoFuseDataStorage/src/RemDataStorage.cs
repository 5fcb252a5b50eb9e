/*
 * Serializable real-ear measurement record with ear side, data type, creation date, transducer, a
 * measured curve and a UsingMeasured flag. Instances created with new start at NO_EARS, Undefined,
 * DateTime.MinValue and DEFAULT, with Measured null.
 */
using System;
using System.Runtime.Serialization;

namespace CyveZo.Fuse.DataStorage
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/CyveZo.Fuse.Domain")]
    public class RemDataStorage
    {
        [DataMember]
        public Common.EarSide Side = Common.EarSide.NO_EARS;
        [DataMember]
        public Common.RemDataType DataType = Common.RemDataType.Undefined;
        [DataMember]
        public DateTime CreationDate = DateTime.MinValue;
        [DataMember]
        public bool UsingMeasured;
        [DataMember]
        public Common.Acoustic_Transform_Procedures Transducer = Common.Acoustic_Transform_Procedures.DEFAULT;
        [DataMember]
        public SysCurveStorage Measured;
    }
}
