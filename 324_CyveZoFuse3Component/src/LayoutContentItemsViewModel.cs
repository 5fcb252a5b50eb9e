namespace CyveZo.Fuse3.Component;

using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;

/// <summary>
/// Defines the <see cref="LayoutContentItemsViewModel{T}" />
/// </summary>
public class LayoutContentItemsViewModel<T> : LayoutContentViewModel<IItemsViewModel<T>>, ILayoutContentItemsViewModel<T>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LayoutContentItemsViewModel{T}"/> class.
    /// </summary>
    /// <param name="presentationFactory">The presentationFactory<see cref="IPresentationFactory"/></param>
    /// <param name="componentFactory">The componentFactory<see cref="IComponentFactory"/></param>
    protected internal LayoutContentItemsViewModel(IPresentationFactory presentationFactory, IComponentFactory componentFactory)
        : base(presentationFactory)
    {
        // Content is null when no component factory is given, and AddItem then does nothing.
        Content = componentFactory?.CreateItemsViewModel<T>();
    }

    /// <summary>
    /// The AddItem
    /// </summary>
    /// <param name="item">The item<see cref="T"/></param>
    public void AddItem(T item)
    {
        Content?.AddContent(item);
    }
}
