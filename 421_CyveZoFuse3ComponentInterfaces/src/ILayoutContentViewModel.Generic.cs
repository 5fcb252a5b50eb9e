namespace CyveZo.Fuse3.Component.Interfaces
{
    public interface ILayoutContentViewModel<T> : ILayoutContentViewModel
    {
        T Content { get; set; }
    }
}
