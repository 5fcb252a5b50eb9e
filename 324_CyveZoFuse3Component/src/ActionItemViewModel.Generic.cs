using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Component;

/// <summary>
/// An action item view model.
/// </summary>
public class ActionItemViewModel<T> : ActionItemViewModel, IActionItemViewModel<T>
{
    /// <summary>
    /// Starts as default(T) until assigned.
    /// </summary>
    private T _Content;
    /// <summary>
    /// Gets or sets the content.
    /// </summary>
    public T Content
    {
        get => _Content;
        // Notifies bindings only when the new value differs under default equality, so same-value
        // assignments stay silent.
        set => SetProperty(ref _Content, value);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ActionItemViewModel{T}"/> class.
    /// </summary>
    /// <param name="presentationFactory">The presentation factory.</param>
    protected internal ActionItemViewModel(IPresentationFactory presentationFactory)
        : base(presentationFactory, true)
    {
    }
}
