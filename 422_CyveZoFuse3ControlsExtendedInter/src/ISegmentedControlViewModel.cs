using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Controls.Extended.Interfaces;

public interface ISegmentedControlViewModel<T> : IBindableListBoxViewModel<T>
{
}
