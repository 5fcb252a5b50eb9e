namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableSeparatorViewModel : IBindableControlViewModel
    {
    }
}
