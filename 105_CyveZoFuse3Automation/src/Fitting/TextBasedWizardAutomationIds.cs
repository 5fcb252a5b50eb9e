/*
 * Supplies the ids for the text-based wizard. They cover the search, clear, apply, right, left,
 * both and close actions, the problem, solution and category lists, their labels, and the search
 * input field. Each is its field name under the root TextBasedWizardAutomationIds, with no parent.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Fitting;

public static class TextBasedWizardAutomationIds
{
    internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds)
    {
        return Automation.ConstructAutomationId(nameof(TextBasedWizardAutomationIds), id, parentIds);
    }

    public static readonly string SearchAction = ConstructAutomationId();
    public static readonly string ClearAction = ConstructAutomationId();
    public static readonly string ApplyAction = ConstructAutomationId();
    public static readonly string RightAction = ConstructAutomationId();
    public static readonly string LeftAction = ConstructAutomationId();
    public static readonly string BothAction = ConstructAutomationId();
    public static readonly string CloseAction = ConstructAutomationId();
    /// <summary>
    /// The list ids name a whole list. No method here adds entry names to them.
    /// </summary>
    public static readonly string ProblemsList = ConstructAutomationId();
    public static readonly string SolutionsList = ConstructAutomationId();
    public static readonly string CategoriesList = ConstructAutomationId();
    public static readonly string SelectProblemLabel = ConstructAutomationId();
    public static readonly string ApplySolutionLabel = ConstructAutomationId();
    public static readonly string SelectCategoryLabel = ConstructAutomationId();
    public static readonly string SearchInputField = ConstructAutomationId();
}
