namespace CyveZo.Fuse3.Component.Interfaces
{
    public interface ILayoutContentObjectViewModel : ILayoutContentViewModel<object>
    {
    }
}
