using System.Collections.Generic;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Fuse.TextBaseWizard
{
    /// <summary>
    /// Feature changes extensions for a solution
    /// </summary>
    public class TextWizardSolutionFeatureChanges : SortedList<string, FeatureChange>
    {
    }
}
