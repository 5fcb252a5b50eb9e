using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainSupport
{
    /// <summary>
    /// One choice of an enumerated preference.
    /// </summary>
    public class PreferenceValue
    {
        public PreferenceValue()
        {
        }

        public PreferenceValue(SourcePreference source)
        {
            Source = source;
            OriginalSource = source;
        }

        public string ID { get; set; }

        public ObjectName Name { get; set; }

        public ObjectName Description { get; set; }

        public SourcePreference Source { get; set; }

        /// <summary>
        /// Where the value first came from (Source can change afterwards).
        /// </summary>
        public SourcePreference OriginalSource { get; set; }
    }
}
