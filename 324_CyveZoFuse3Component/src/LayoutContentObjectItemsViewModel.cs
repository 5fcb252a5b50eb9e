/*
 * Uses a list of arbitrary objects as the content of a titled layout. Adds and typed lookups are
 * forwarded to the items model built by the component factory.
 */
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using System;

namespace CyveZo.Fuse3.Component
{
    public class LayoutContentObjectItemsViewModel : LayoutContentViewModel<IItemsViewModel<object>>, ILayoutContentObjectItemsViewModel
    {
        protected internal LayoutContentObjectItemsViewModel(IPresentationFactory presentationFactory, IComponentFactory componentFactory) :
            base(presentationFactory)
        {
            // Content stays null without a component factory. Every method below then does nothing
            // or returns default.
            Content = componentFactory?.CreateObjectItemsViewModel();
        }

        public void AddItem(object actionItem)
        {
            Content?.AddContent(actionItem);
        }

        public T GetSingleActionItem<T>()
        {
            // Returns the first item that is a T, or default when there is no content or no such item.
            return Content?.GetSingleActionItem(item => item is T) is T actionItem ? actionItem : default;
        }

        /// <summary>
        /// Returns default when the item the lookup returns is not a T, even if the predicate
        /// matched it.
        /// </summary>
        public T GetActionItemViewModel<T>(Func<object, bool> predicate)
        {
            return Content?.GetSingleActionItem(predicate) is T actionItem ? actionItem : default;
        }
    }
}
