using System.Collections.Generic;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Provides database-driven information about a specific program environment defined for use in a hearing instrument
    /// </summary>
    public class ProgramEnvironment : BaseEntity
    {
        /// <summary>
        /// These are plain data fields filled from storage; no validation is done here.
        /// </summary>
        public int EnvironmentId { get; set; }
        public long NameId { get; set; }
        public long DescriptionId { get; set; }
        public List<string> Features { get; set; }
        public List<Curve> EnvironmentOffsets { get; set; }
        public string EnvironmentType { get; set; }
    }
}
