/*
 * A panel view model adds no members to its framework element base.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindablePanelViewModel : BindableFrameworkElementViewModel, IBindablePanelViewModel
    {
        protected internal BindablePanelViewModel() { }
    }
}
