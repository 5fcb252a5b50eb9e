/*
 * Holds a correction's name, description, curve offsets, feature values and three short-typed
 * flags; the constructor starts both collections empty.
 */
using System;
using System.Collections.Generic;

using FuseCommon = CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DomainFeatures;


namespace CyveZo.Fuse.Domain
{
    public class Correction : CyveZo.Fuse.DomainSupport.DomainBase
    {
        public String Name { get; set; }

        public String Description { get; set; }

        public FuseCommon.CurveCollection Offsets { get; set; }

        public List<CyveZo.Fuse.DomainFeatures.FeatureValue> FeatureValues { get; set; }

        public short IsSatisfyRationale { get; set; }

        public short IsVisible { get; set; }

        public short IsEmpty { get; set; }

        //constructor
        public Correction()
        {
            // Starting both collections empty rather than null lets callers add to or enumerate
            // them right after construction.
            Offsets = new FuseCommon.CurveCollection();
            FeatureValues = new List<CyveZo.Fuse.DomainFeatures.FeatureValue>();
        }

    }    
}
