/*
 * A toggle button view model whose Content is a content-control view model that holds a T value.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Bindable;

public class BindableSimpleToggleButtonViewModel<T> : BindableToggleButtonViewModel<IBindableContentControlViewModel<T>>, IBindableSimpleToggleButtonViewModel<T>
{
    protected internal BindableSimpleToggleButtonViewModel()
    {
    }

    /// <summary>
    /// Changes the value inside the current wrapper when there is one, and builds a new wrapper
    /// only when Content is null.
    /// </summary>
    public void SetContent(T content)
    {
        if (Content is not null)
            Content.Content = content;
        else
            Content = new BindableContentControlViewModel<T>() { Content = content };
    }
}
