using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse3.Bindable.WPF
{
    /// <summary>
    /// Text box of the bindable controls; views tell it apart from other text boxes by its type.
    /// </summary>
    public class BindableTextBox : TextBox
    {
        static BindableTextBox()
        {
            // Looks up a style keyed to BindableTextBox, as the other bindable controls do.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableTextBox), new FrameworkPropertyMetadata(typeof(BindableTextBox)));
        }
    }
}
