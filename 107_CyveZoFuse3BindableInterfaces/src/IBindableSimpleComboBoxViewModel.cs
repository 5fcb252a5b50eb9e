namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableSimpleComboBoxViewModel<T> : IBindableComboBoxViewModel<IBindableContentControlViewModel<T>>
    {
    }
}
