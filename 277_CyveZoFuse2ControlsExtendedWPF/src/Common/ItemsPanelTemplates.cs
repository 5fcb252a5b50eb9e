/*
 * Names eight panel layouts: a uniform grid, virtualizing stack panel, stack panel or wrap panel,
 * each in a vertical and a horizontal form.
 */
namespace CyveZo.Fuse2.Controls.Extended.WPF.Common
{
    public enum ItemsPanelTemplates
    {
        VerticalUniformGrid,
        HorizontalUniformGrid,
        VerticalVirtualizingStackPanel,
        HorizontalVirtualizingStackPanel,
        VerticalStackPanel,
        HorizontalStackPanel,
        VerticalWrapPanel,
        HorizontalWrapPanel,
    }
}
