/*
 * Serializable program entry, named Program in its contract, linking a preset index to an
 * environment ID. The parameterless constructor sets PresetIndex to -1 and EnvironmentID to an
 * empty string; the other constructor stores the given index and ID.
 */
using System;
using System.Runtime.Serialization;

namespace CyveZo.Fuse.DataStorage
{
    [DataContract(Name = "Program", Namespace = "http://schemas.datacontract.org/2004/07/CyveZo.Fuse.Domain")]
    public class ProgramStorage
    {
        [DataMember]
        public short PresetIndex;
        [DataMember]
        public string EnvironmentID; 

        public ProgramStorage()
        {
            this.PresetIndex = -1;
            this.EnvironmentID = String.Empty;
        }

        public ProgramStorage(short presetIndex, string envID, long envExcludes)
        {
            this.PresetIndex = presetIndex;
            this.EnvironmentID = envID;
        }
    }
}
