/*
 * Toggle button with a group name for radio grouping.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableRadioButtonViewModel<T> : IBindableToggleButtonViewModel<T>
    {
        string GroupName { get; set; }
    }
}
