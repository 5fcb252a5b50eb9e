/*
 * A filterable solution at the bottom of the tree, carrying string-keyed feature changes and a
 * CurveCollection of offsets.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Fuse.TextBaseWizard
{
    public class TextWizardSolution:TextBaseWizardRunTimeFilter
    {
        public long ID { get; set; }
        public ObjectName Name { get; set; }
        public TextWizardSolutionFeatureChanges FeatureChanges { get; set; }
        public CurveCollection Offsets { get; set; }
    }
}
