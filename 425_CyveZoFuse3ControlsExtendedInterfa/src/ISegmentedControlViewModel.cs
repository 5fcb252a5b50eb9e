using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Controls.Extended.Interfaces;

/// <summary>
/// List box whose items are laid out side by side as segments.
/// </summary>
public interface ISegmentedControlViewModel<T> : IBindableListBoxViewModel<T>
{
}

/// <summary>
/// Non-generic version for binding items of mixed types.
/// </summary>
public interface IObjectSegmentedControlViewModel : ISegmentedControlViewModel<object>
{
}
