using System.Windows.Controls;

namespace CyveZo.Fuse3.Bindable.WPF;

/// <summary>
/// Represents the bindable separator.
/// </summary>
/// <seealso cref="System.Windows.Controls.Separator" />
public class BindableSeparator : Separator
{
}
