using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Class for containing a set of curve based offsets for an environment based upon session input level
    /// </summary>
    public class EnvironmentOffsetGroup : IEnvironmentOffsetGroup
    {
        /// <summary>
        /// The actual offsets associated with each session input level
        /// </summary>
        public CurveCollection Offsets { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public EnvironmentOffsetGroup()
        {
            // Null until it is set; callers must check before enumerating.
            Offsets = null;
        }
    }
}
