/*
 * Holds one feature change: its ID, change type, value, feature ID, limit and indexes, all strings
 * except the FeatureChangeType.
 */
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainSupport
{
    public class FeatureChange : DomainBase
    {
        public string ID { get; set; }
        public FeatureChangeType Type { get; set; }
        public string Value { get; set; }
        public string FeatureID { get; set; }
        public string Limit { get; set; }
        public string Indexes { get; set; }

        public FeatureChange()
        {
        }
    }
}
