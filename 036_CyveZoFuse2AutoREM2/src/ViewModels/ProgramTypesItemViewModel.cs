/*
 * Ties the generic value, double-title item view model to ProgramTypes, adding no members.
 */
using CyveZo.Fuse2.AutoREM2.Common;
using CyveZo.Fuse2.Controls.Support;

namespace CyveZo.Fuse2.AutoREM2.ViewModels
{
    public class ProgramTypesItemViewModel : GenericValueDoubleTitleItemViewModel<ProgramTypes>
    {
    }
}
