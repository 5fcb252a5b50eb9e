/*
 * A list box view model whose items are content-control view models that wrap values of T.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable;

public class BindableSimpleListBoxViewModel<T> : BindableListBoxViewModel<IBindableContentControlViewModel<T>>, IBindableSimpleListBoxViewModel<T>
{
    protected internal BindableSimpleListBoxViewModel() 
    {

    }
}
