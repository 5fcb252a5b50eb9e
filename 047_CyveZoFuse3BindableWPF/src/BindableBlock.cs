/*
 * Declares a Block subclass whose default style key is its own type, so theme styles keyed to it
 * apply.
 */
using System.Windows;
using System.Windows.Documents;

namespace CyveZo.Fuse3.Bindable.WPF
{
    public class BindableBlock : Block
    {
        static BindableBlock()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableBlock), new FrameworkPropertyMetadata(typeof(BindableBlock)));
        }
    }
}
