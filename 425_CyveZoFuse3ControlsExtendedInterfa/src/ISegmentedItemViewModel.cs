using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Controls.Extended.Interfaces;

/// <summary>
/// Single segment of a segmented control.
/// </summary>
public interface ISegmentedItemViewModel<T> : IBindableContentControlSelectionViewModel<T>
{
}

/// <summary>
/// Non-generic version that pairs with IObjectSegmentedControlViewModel.
/// </summary>
public interface IObjectSegmentedItemViewModel : ISegmentedItemViewModel<object>
{
}
