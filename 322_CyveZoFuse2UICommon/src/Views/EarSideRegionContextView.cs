using System.Windows.Controls;

namespace CyveZo.Fuse2.UICommon.Views;

/// <summary>
/// The base of a view that shows one ear side's content inside a region (the pediatric RECD/REUG chart).
/// </summary>
public class EarSideRegionContextView : UserControl
{
}
