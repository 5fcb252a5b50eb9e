/*
 * Gives the framework content element its own type and interface on top of the content element
 * view model, adding no members.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableFrameworkContentElementViewModel : BindableContentElementViewModel, IBindableFrameworkContentElementViewModel
    {
        #region Constructors

        protected internal BindableFrameworkContentElementViewModel() { }

        #endregion
    }
}
