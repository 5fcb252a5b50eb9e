namespace CyveZo.Fuse3.Component.Interfaces
{
    public interface ILayoutContentItemsViewModel<T> : ILayoutContentViewModel<IItemsViewModel<T>>
    {
        void AddItem(T item);
    }
}
