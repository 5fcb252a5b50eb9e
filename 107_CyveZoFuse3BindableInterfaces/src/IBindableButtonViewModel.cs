/*
 * Adds a bindable command and its parameter to a typed content control.
 */
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableButtonViewModel<T> : IBindableContentControlViewModel<T>
    {
        ICommand Command { get; set; }
        object CommandParameter { get; set; }
    }
}
