/*
 * An Inline subclass whose only addition is a default style key of its own type, so themes can
 * style it separately.
 */
using System.Windows;
using System.Windows.Documents;

namespace CyveZo.Fuse3.Bindable.WPF;

public class BindableInline : Inline
{
    static BindableInline()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableInline), new FrameworkPropertyMetadata(typeof(BindableInline)));
    }

    public BindableInline()
    {
    }
}
