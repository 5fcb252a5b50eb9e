/*
 * Item view model for a Module value whose constructor does nothing beyond calling the base
 * constructor.
 */
using CyveZo.Fuse2.Controls.Support;
using SharedLib.Models;

namespace CyveZo.Fuse2.AutoREM2.ViewModels
{
    public class ModuleViewModel : GenericValueTitleItemViewModel<Module>
    {
        public ModuleViewModel() : base()
        {

        }
    }
}
