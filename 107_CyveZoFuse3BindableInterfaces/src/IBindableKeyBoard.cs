/*
 * Reads key states and current modifiers, with property-change and data-error notification.
 */
using System.ComponentModel;

namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableKeyBoard : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        ModifierKeys Modifiers { get; }
        bool IsKeyDown(Key key);
        bool IsKeyToggled(Key key);
        bool IsKeyUp(Key key);
    }
}
