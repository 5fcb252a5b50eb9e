using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.TextBasedWizard.Models.Support
{
    /// <summary>
    /// This class describes a feature change of one feature (e.g. Earmold, Telecoil etc) that is categorized with a type category and value description string.
    /// </summary>
    public class FeatureChange
    {
        public string ID {
            get;
            set;
        }

        /// <summary>
        /// Only the type is typed; Value, Limit and Indexes are kept as raw strings, and nothing in
        /// this class parses or validates them.
        /// </summary>
        public FeatureChangeType Type
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }

        /// <summary>
        /// Kept apart from ID, so the record's own identifier and the feature it changes can
        /// differ.
        /// </summary>
        public string FeatureID
        {
            get;
            set;
        }

        public string Limit
        {
            get;
            set;
        }

        public string Indexes
        {
            get;
            set;
        }
    }
}
