namespace CyveZo.Fuse3.Component.Interfaces
{
    public interface IObjectItemsViewModel : IItemsViewModel<object>
    {
    }
}
