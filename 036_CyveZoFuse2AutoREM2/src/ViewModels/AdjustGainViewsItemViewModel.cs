/*
 * Ties the generic value-title item view model to AdjustGainViews, adding no members of its own.
 */
using CyveZo.Fuse2.AutoREM2.Common;
using CyveZo.Fuse2.Controls.Support;

namespace CyveZo.Fuse2.AutoREM2.ViewModels
{
    public class AdjustGainViewsItemViewModel : GenericValueTitleItemViewModel<AdjustGainViews>
    {
    }
}
