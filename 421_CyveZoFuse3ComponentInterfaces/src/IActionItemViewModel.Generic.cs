namespace CyveZo.Fuse3.Component.Interfaces
{
    public interface IActionItemViewModel<T> : IActionItemViewModel
    {
        T Content { get; set; }
    }
}
