/*
 * Extends the selector contract with sync and async hooks that decide on a proposed selected item,
 * and with command/parameter pairs for drop-down opening, closing and selection change.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableComboBoxViewModel<T> : IBindableSelectorViewModel<T>
    {
        /// <summary>
        /// Both hooks take object rather than T, so implementers must cast the proposed item.
        /// </summary>
        Func<object, bool> CoerceSelectedItemFunction { get; set; }
        Func<object, Task<bool>> CoerceSelectedItemFunctionAsync { get; set; }
        ICommand DropDownClosedCommand { get; set; }
        object DropDownClosedCommandParameter { get; set; }
        ICommand DropDownOpenedCommand { get; set; }
        object DropDownOpenedCommandParameter { get; set; }
        ICommand SelectionChangedCommand { get; set; }
        object SelectionChangedCommandParameter { get; set; }
    }
}
