/*
 * Menu item contract: icon, command and parameter, checkable state with checked and unchecked
 * command pairs, and submenu open state with opened and closed command pairs. Each command has its
 * own untyped parameter property.
 */
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableMenuItemViewModel<T> : IBindableHeaderedItemsControlViewModel<T>
    {
        object Icon { get; set; }
        ICommand CheckedCommand { get; set; }
        object CheckedCommandParameter { get; set; }
        ICommand Command { get; set; }
        object CommandParameter { get; set; }
        bool IsChecked { get; set; }
        bool IsCheckable { get; set; }
        bool IsSubmenuOpen { get; set; }
        ICommand SubmenuOpenedCommand { get; set; }
        object SubmenuOpenedCommandParameter { get; set; }
        ICommand SubmenuClosedCommand { get; set; }
        object SubmenuClosedCommandParameter { get; set; }
        ICommand UncheckedCommand { get; set; }
        object UncheckedCommandParameter { get; set; }
    }
}
