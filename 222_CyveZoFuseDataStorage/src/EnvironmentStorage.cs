/*
 * Serializable environment, named Environment in its contract, holding a string ID and a list of
 * FeatureStorage entries. AddFeature ignores null and removes any feature whose ID equals the new
 * one's by ordinal comparison. It then appends the new feature at the end.
 * AgeGroupStorage.AddEnvironment applies the same rule to environments by ID.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyveZo.Fuse.DataStorage
{
    [DataContract(Name="Environment", Namespace = "http://schemas.datacontract.org/2004/07/CyveZo.Fuse.Domain")]
    public class EnvironmentStorage
    {
        [DataMember]
        public string ID;
        [DataMember]
        public List<FeatureStorage> Features = new List<FeatureStorage>();

        public EnvironmentStorage()
        {
            this.ID = string.Empty;
        }

        public EnvironmentStorage(string envID)
        {
            this.ID = envID;
        }

        public void AddFeature(FeatureStorage fs)
        {
            if (fs == null)
                return;

            FeatureStorage fsExisting = this.Features.Find(delegate(FeatureStorage fsPrev)
                                                            {
                                                                return fsPrev.ID == fs.ID;
                                                            });

            if (fsExisting != null)
            {
                this.Features.Remove(fsExisting);
            }

            this.Features.Add(fs);
        }
    }
}
