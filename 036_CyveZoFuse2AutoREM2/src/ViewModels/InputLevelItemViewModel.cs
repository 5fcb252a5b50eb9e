/*
 * Ties the generic value-title item view model to InputLevel, adding no members of its own.
 */
using CyveZo.Fuse2.Controls.Support;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.AutoREM2.ViewModels
{
    public class InputLevelItemViewModel : GenericValueTitleItemViewModel<InputLevel>
    {
    }
}
