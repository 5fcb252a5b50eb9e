/*
 * Closes the bindable combo box view model over content-control items that wrap EarSide values,
 * with no added members.
 */
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.AutoREM2.ViewModels
{
    public class EarSideBindableComboBoxViewModel : BindableComboBoxViewModel<IBindableContentControlViewModel<EarSide>>
    {
    }
}
