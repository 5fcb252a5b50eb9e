/*
 * Subclasses the WPF Button so it can take its own default style.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse3.Bindable.WPF
{
    public class BindableButton : System.Windows.Controls.Button
    {
        static BindableButton()
        {
            // Without this, WPF applies the base Button style instead of a theme style keyed by
            // BindableButton.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableButton), new FrameworkPropertyMetadata(typeof(BindableButton)));
        }
    }
}
