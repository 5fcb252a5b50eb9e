/*
 * A filterable problem under a category, holding the solutions offered for it.
 */
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.TextBaseWizard
{
    public class TextWizardProblem:TextBaseWizardRunTimeFilter
    {
        public long ID { get; set; }
        public ObjectName Name { get; set; }
        public TextWizardSolutions Solutions { get; set; }
    }
}
