/*
 * Describes one navigation entry: its label, path or click action, icon, CSS classes and active or
 * indicator flags.
 */
namespace DRANOZA.Web.CommonComponents.Data;

public class NavigationItem
{
    public string? CssClass { get; set; }

    public string? Id { get; set; }

    public bool IsActive { get; set; }

    public string? Label { get; set; }

    public string? LabelCss { get; set; }

    public string? IconName { get; set; }
    
    public string? IconCss { get; set; } = "fs-4";

    public string? Path { get; set; }

    public Action? Action { get; set; }

    public bool? ShowIndicator { get; set; } = false;

    /// <summary>
    /// An active item with Label "Home" and Path "/home" gives "Home (/home)[active]".
    /// </summary>
    public override string ToString() => $"{Label} ({Path}){ (IsActive ? "[active]" : string.Empty) }";
}
