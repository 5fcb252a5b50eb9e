/*
 * An action item whose item type is object; the constructor only forwards the presentation factory
 * to the base class.
 */
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Component
{
    public class ObjectActionItemViewModel : ActionItemViewModel<object>, IObjectActionItemViewModel
    {
        protected internal ObjectActionItemViewModel(IPresentationFactory presentationFactory) :
            base(presentationFactory)
        {

        }
    }
}
