/*
 * Non-generic content-presenter view model that derives directly from the control view model, so
 * it has no DisplayContent.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableContentPresenterViewModel : BindableControlViewModel, IBindableContentPresenterViewModel
    {
        // Constructors //

        protected internal BindableContentPresenterViewModel() { }

        // End Constructors //
    }
}
