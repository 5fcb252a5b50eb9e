/*
 * Closes the bindable combo box view model over content-control items that wrap Module values,
 * adding nothing.
 */
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using SharedLib.Models;

namespace CyveZo.Fuse2.AutoREM2.ViewModels
{
    public class ModuleBindableComboBoxViewModel : BindableComboBoxViewModel<IBindableContentControlViewModel<Module>>
    {
    }
}
