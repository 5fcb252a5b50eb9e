/*
 * List box contract: selector plus sync and async object-typed coercion hooks, a selection-changed
 * command with parameter, and an orientation.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableListBoxViewModel<T> : IBindableSelectorViewModel<T>
    {
        Func<object, bool> CoerceSelectedItemFunction { get; set; }
        Func<object, Task<bool>> CoerceSelectedItemFunctionAsync { get; set; }
        ICommand SelectionChangedCommand { get; set; }
        object SelectionChangedCommandParameter { get; set; }
        Orientation Orientation { get; set; }
    }
}
