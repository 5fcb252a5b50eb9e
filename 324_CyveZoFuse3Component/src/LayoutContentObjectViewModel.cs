/*
 * A titled layout whose content can be any object; the constructor only passes the presentation
 * factory to the base.
 */
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Component
{
    public class LayoutContentObjectViewModel : LayoutContentViewModel<object>, ILayoutContentObjectViewModel
    {
        protected internal LayoutContentObjectViewModel(IPresentationFactory presentationFactory) :
            base(presentationFactory)
        {

        }
    }
}
