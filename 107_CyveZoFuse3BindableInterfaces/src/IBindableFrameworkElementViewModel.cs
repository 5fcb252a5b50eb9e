/*
 * Adds tag, tooltip, a tooltip-on-disabled flag and alignments; HorizontalAlignment is this
 * namespace's Left/Center/Right/Stretch enum.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableFrameworkElementViewModel : IBindableUIElementViewModel
    {
        object Tag { get; set; }
        object ToolTip { get; set; }
        bool ToolTipServiceShowOnDisabled { get; set; }
        HorizontalAlignment HorizontalAlignment { get; set; }
        VerticalAlignment VerticalAlignment { get; set; }
    }
}
