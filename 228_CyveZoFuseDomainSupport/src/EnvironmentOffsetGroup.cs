using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainSupport
{
    /// <summary>
    /// A group that shares the offsets for one environment over all inputlevels.
    /// </summary>
    public class EnvironmentOffsetGroup : DomainBase
    {
        public EnvironmentOffsetGroup()
        {
            // Null until assigned, so readers must handle a missing offset collection.
            Offsets = null;
        }

        public CurveCollection Offsets
        {
            get; set;
        }
    }
}
