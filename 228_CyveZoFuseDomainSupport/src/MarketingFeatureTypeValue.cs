/*
 * Display data for a marketing feature that prints and sorts by its name. ToString returns Name
 * when it is present, and CompareTo orders instances by comparing those strings.
 */
using System;
using CyveZo.Fuse.Common;
namespace CyveZo.Fuse.DomainSupport
{
    public class MarketingFeatureTypeValue : IComparable
    {
        public ObjectName Name { get; set; }
        public string IconName { get; set; }
        public string NavigationId { get; set; }
        public string ProgramFeatureFilter { get; set; }
        public ObjectName BenefitDescription { get; set; }

        public override string ToString()
        {
            if (Name != null) return Name.ToString();
            return base.ToString();
        }
        
        #region IComparable Members

        public int CompareTo(object obj)
        {
            // A null argument sorts before this instance, and any argument of another type throws.
            if (obj == null) return 1;
            
            MarketingFeatureTypeValue otherObj = obj as MarketingFeatureTypeValue;
            if (otherObj != null)
                return this.ToString().CompareTo(otherObj.ToString());
            else
                throw new ArgumentException("Object is not of type MarketingFeatureTypeValue");
        }

        #endregion
    }
}
