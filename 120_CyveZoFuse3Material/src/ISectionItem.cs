/*
 * Contract that SectionItem implements: a section's content, column and thickness settings,
 * display flags and a weight.
 */
using System.Windows;

namespace CyveZo.Fuse3.Material;

public interface ISectionItem
{
    #region Properties

    public object Content { get; set; }

    public bool IsPaddingBasedOfBreakpoint { get; set; }

    public MaterialColumn MaterialColumn { get; set; }

    public MaterialColumns MaterialColumns { get; set; }

    public bool  ShowShadow { get; set; }

    public bool IsVisible { get; set; }

    public bool IsVerticallyCentered { get; set; }

    public object Tag { get; set; }

    /// <summary>
    /// Get-only; SetWeight is the contract's one way to change it.
    /// </summary>
    public int Weight { get; }

    public MaterialThicknesses MaterialThicknesses { get; set; }
    #endregion

    #region Methods
    public void SetWeight(int weight);
    #endregion
}
