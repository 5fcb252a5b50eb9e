using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Controls.Extended.Interfaces;

public interface IToggleSwitchViewModel<T> : IBindableCheckBoxViewModel<T>
{
    new bool IsChecked { get; set; }
    bool IsThreeState { get; }
}
