/*
 * Menu contract adding a flag marking the main menu.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableMenuViewModel<T> : IBindableMenuBaseViewModel<T>
    {
        bool IsMainMenu { get; set; }
    }
}
