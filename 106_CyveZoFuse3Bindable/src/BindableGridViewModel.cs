/*
 * Gives the grid its own type and interface over the panel view model, with no added members.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableGridViewModel : BindablePanelViewModel, IBindableGridViewModel
    {
        #region Constructors

        protected internal BindableGridViewModel() { }

        #endregion
    }
}
