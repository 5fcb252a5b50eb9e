namespace CyveZo.Fuse3.Bindable.Interfaces;

/// <summary>
/// Keyboard keys, with the same values as WPF's System.Windows.Input.Key, which BindableKeyBoard
/// casts to.
/// </summary>
public enum Key
{
    None = 0,
    Enter = 6,
    I = 52,
    T = 63
}
