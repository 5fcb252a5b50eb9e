/*
 * Feature with integer Min, Max and StepSize settings that are serialized as data contract
 * members. The copy constructor chains to Feature's copy and then copies these three values. Clone
 * builds its copy through that constructor, and OnOffRangeFeature's copy constructor chains to it
 * as well.
 */
using CyveZo.Fuse.Common;

using System.Runtime.Serialization;

namespace CyveZo.Fuse.DomainFeatures
{
    [DataContract]
    public class RangeValueFeature : Feature
    {
        [DataMember(Name = "Min")]
        public int Min
        {
            get { return min; }
            set { min = value; }
        }
        int min;

        [DataMember(Name = "Max")]
        public int Max
        {
            get { return max; }
            set { max = value; }
        }
        int max;

        [DataMember(Name = "StepSize")]
        public int StepSize
        {
            get { return stepSize; }
            set { stepSize = value; }
        }
        int stepSize;

        public RangeValueFeature()
        {
        }

        /// <summary>
        /// Subclass copy constructors rely on this constructor to carry over the range fields
        /// before adding their own.
        /// </summary>
        public RangeValueFeature(RangeValueFeature feature)
            : base(feature)
        {
            this.Min = feature.Min;
            this.Max = feature.Max;
            this.StepSize = feature.StepSize;
        }
        
        public override object Clone()
        {
            return new RangeValueFeature(this);
        }
    }
}
