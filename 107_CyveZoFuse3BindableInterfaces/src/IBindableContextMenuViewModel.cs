/*
 * Context menu contract: opened and closed command/parameter pairs, placement offsets as doubles,
 * a drop-shadow flag and a flag for staying open.
 */
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableContextMenuViewModel<T> : IBindableMenuBaseViewModel<T>
    {
        ICommand OpenedCommand { get; set; }
        object OpenedCommandParameter { get; set; }
        ICommand ClosedCommand { get; set; }
        object ClosedCommandParameter { get; set; }
        double HorizontalOffset { get; set; }
        double VerticalOffset { get; set; }
        bool HasDropShadow { get; set; }
        bool StaysOpen { get; set; }
    }
}
