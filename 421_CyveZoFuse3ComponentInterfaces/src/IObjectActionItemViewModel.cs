namespace CyveZo.Fuse3.Component.Interfaces
{
    public interface IObjectActionItemViewModel : IActionItemViewModel<object>
    {
    }
}
