/*
 * Content-element view model that adds nothing of its own to the base view model.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableContentElementViewModel : BindableBaseViewModel, IBindableContentElementViewModel // System.Windows.ContentElement
    {
        // Constructors //

        protected internal BindableContentElementViewModel() { }

        // End Constructors //
    }
}
