/*
 * Generic footer button that adds no members to its bindable simple-button base; only this
 * assembly or subclasses can construct it.
 */
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Presentation
{
    public class FooterButtonViewModel<T> : BindableSimpleButtonViewModel<T>, IFooterButtonViewModel<T>
    {
        protected internal FooterButtonViewModel() { }
    }
}
