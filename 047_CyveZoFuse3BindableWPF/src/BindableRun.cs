using System.Windows;
using System.Windows.Documents;

namespace CyveZo.Fuse3.Bindable.WPF;

/// <summary>
/// Represents the bindable run.
/// </summary>
/// <seealso cref="System.Windows.Documents.Run" />
public class BindableRun : Run
{
    /// <summary>
    /// Initializes static members of the <see cref="BindableRun"/> class.
    /// </summary>
    static BindableRun()
    {
        // Run is a text element, and the style key is overridden so theme styles keyed to
        // BindableRun apply.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableRun), new FrameworkPropertyMetadata(typeof(BindableRun)));
    }
}
