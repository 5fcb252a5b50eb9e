/*
 * Serializable audiogram record for one ear side, holding a creation date and several curves.
 * These are the air and bone conduction curves, in-situ air conduction and in-situ LDL curves with
 * a flag for using in-situ curves, and MCL and LDL curves. Each curve is a SysCurveStorage and may
 * be null.
 */
using System;
using System.Runtime.Serialization;

using Rs = CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DataStorage
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/CyveZo.Fuse.Domain")]
    public class AudiogramStorage
    {
        [DataMember]
        public DateTime CreationDate;
        [DataMember]
        public Rs.EarSide Side;
        [DataMember]
        public SysCurveStorage AirConduction;
        [DataMember]
        public SysCurveStorage BoneConduction;
        [DataMember]
        public bool UsingInSituCurves;
        [DataMember]
        public SysCurveStorage InSituAirConduction;
        [DataMember]
        public SysCurveStorage MCL;
        [DataMember]
        public SysCurveStorage LDL;
        [DataMember]
        public SysCurveStorage InSituLDL;
    }
}
