namespace CyveZo.Fuse3.Component;

using Bindable.Interfaces;
using Interfaces;

/// <summary>
/// Defines the <see cref="ObjectItemsViewModel"/> class.
/// </summary>
public class ObjectItemsViewModel : ItemsViewModel<object>, IObjectItemsViewModel
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectItemsViewModel"/> class.
    /// </summary>
    /// <param name="bindableFactory">The bindableFactory<see cref="IBindableFactory"/></param>
    protected internal ObjectItemsViewModel(IBindableFactory bindableFactory)
        : base(bindableFactory)
    {
    }
}
