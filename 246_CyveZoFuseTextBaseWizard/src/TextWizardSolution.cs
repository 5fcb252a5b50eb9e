using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Fuse.TextBaseWizard
{
    /// <summary>
    /// Linear and pediatric exclusion come from the inherited run time flags.
    /// </summary>
    public class TextWizardSolution:TextBaseWizardRunTimeFilter
    {
    }
}
