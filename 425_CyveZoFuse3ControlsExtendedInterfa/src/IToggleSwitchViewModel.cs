using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Controls.Extended.Interfaces;

/// <summary>
/// Check box shown as a two-state switch.
/// </summary>
public interface IToggleSwitchViewModel<T> : IBindableCheckBoxViewModel<T>
{
    new bool IsChecked { get; set; }

    bool IsThreeState { get; }
}

/// <summary>
/// Non-generic version for binding items of mixed types.
/// </summary>
public interface IObjectToggleSwitchViewModel : IToggleSwitchViewModel<object>
{
}
