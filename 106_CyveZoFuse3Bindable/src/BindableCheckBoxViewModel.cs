/*
 * Check box view model that adds nothing of its own to the generic toggle-button view model.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableCheckBoxViewModel<T> : BindableToggleButtonViewModel<T>, IBindableCheckBoxViewModel<T>
    {
        // Constructors //

        protected internal BindableCheckBoxViewModel() { }

        // End Constructors //
    }
}
