using System.Collections.Generic;
using System.Windows;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// The laid-out pages of a print, in order (BrandPaginator serves them).
    /// </summary>
    public class PrintPages : List<UIElement>
    {
    }
}
