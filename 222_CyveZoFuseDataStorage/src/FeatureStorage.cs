/*
 * Serializable feature setting made of three strings: feature ID, value ID and value, serialized
 * under the member names FeatureID, FeatureValueID and FeatureValue. The parameterless constructor
 * sets all three to empty strings; the other stores its arguments as given, nulls included.
 */
using System;
using System.Runtime.Serialization;

namespace CyveZo.Fuse.DataStorage
{
    [DataContract(Name = "Feature", Namespace = "http://schemas.datacontract.org/2004/07/CyveZo.Fuse.Domain")]
    public class FeatureStorage
    {
        [DataMember(Name="FeatureID")]
        public string ID;
        [DataMember(Name = "FeatureValueID")]
        public string ValueID;
        [DataMember(Name = "FeatureValue")]
        public string Value;

        public FeatureStorage()
        {
            this.ID = String.Empty;
            this.ValueID = String.Empty;
            this.Value = String.Empty;
        }

        public FeatureStorage(string featureID, string valueID, string value)
        {
            this.ID = featureID;
            this.ValueID = valueID;
            this.Value = value;
        }
    }
}
