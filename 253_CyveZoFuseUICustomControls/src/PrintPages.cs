using System.Collections.Generic;
using System.Windows;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// The laid-out pages of a print, in order (no file held it; written from BrandPaginator's calls, which serves them).
    /// </summary>
    public class PrintPages : List<UIElement>
    {
    }
}
