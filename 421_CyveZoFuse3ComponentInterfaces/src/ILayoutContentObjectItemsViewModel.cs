using System;

namespace CyveZo.Fuse3.Component.Interfaces
{
    public interface ILayoutContentObjectItemsViewModel : ILayoutContentViewModel<IItemsViewModel<object>>
    {
        void AddItem(object actionItem);
        T GetSingleActionItem<T>();
        T GetActionItemViewModel<T>(Func<object, bool> predicate);
    }
}
