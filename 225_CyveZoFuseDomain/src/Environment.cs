using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Domain.DomainSupport.Interfaces;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// One listening environment of a product (the data loader reads them from the product data,
    /// numbered by their EV value): its names, its features, the offsets and corrections it
    /// brings, and whether a program slot may offer it.
    /// </summary>
    public class Environment : DomainBase, IEnvironment
    {
        [CloneIgnore]
        private Features _Features = new Features();

        public Environment(long number)
        {
            Number = number;
            Corrections = new List<Correction>();
            EnvironmentOffsetGroups = new List<EnvironmentOffsetGroup>();
            RequiredFeatureNames = new List<string>();
            IsAvailable = true;
            IsVisible = true;
        }

        public ObjectName Name { get; set; }
        public ObjectName Description { get; set; }
        public string ID { get; set; }
        public long Number { get; private set; }
        public short BinauralOnly { get; set; }
        public string AlternateEnviromentID { get; set; }
        public FactoryGainTypes FactoryGainType { get; set; }
        public string RemoteControlAppName { get; set; }
        public List<Correction> Corrections { get; private set; }
        public List<EnvironmentOffsetGroup> EnvironmentOffsetGroups { get; set; }
        public List<string> RequiredFeatureNames { get; set; }
        public string AutoProgramType { get; set; }
        public string Suffix { get; set; }
        public bool IsAvailable { get; set; }
        public bool IsVisible { get; set; }

        public Features Features
        {
            get { return _Features; }
            set
            {
                _Features = value;
                NotifyChange("Features");
            }
        }

        public bool ContainsFeatureWithId(string featureId)
        {
            return featureId != null && Features != null && Features.ContainsKey(featureId);
        }

        /// <summary>
        /// Whether the feature is here and set to the value of that id.
        /// </summary>
        public bool ContainsFeatureWithValueSet(string featureId, string featureValueId)
        {
            FeatureValue value = ContainsFeatureWithId(featureId) ? Features[featureId].Value as FeatureValue : null;
            return value != null && value.FeatureValueId == featureValueId;
        }

        /// <summary>
        /// Sets the feature's value where the environment has the feature; does nothing otherwise.
        /// </summary>
        public void SetFeatureValue(string featureId, object value)
        {
            if (ContainsFeatureWithId(featureId))
            {
                Features[featureId].Value = value;
            }
        }

        /// <summary>
        /// The same environment: the same id, number and set of features.
        /// </summary>
        public bool IsEquivalentTo(Environment target)
        {
            return target != null && target.ID == ID && target.Number == Number &&
                   target.Features.Keys.OrderBy(k => k).SequenceEqual(Features.Keys.OrderBy(k => k));
        }

        /// <summary>
        /// A deep copy whose features are copies bound to the same controller and program index.
        /// </summary>
        public override object Clone()
        {
            Environment clone = (Environment)base.Clone();
            clone._Features = Features.Clone();
            return clone;
        }

        public override void Dispose()
        {
            if (_Features != null)
            {
                _Features.Dispose();
            }
            base.Dispose();
        }

        public override string ToString()
        {
            return Name != null ? Name.ToString() : ID;
        }
    }
}
