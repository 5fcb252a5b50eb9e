/*
 * Adds Padding as a plain auto-property that is not stored through SetProperty.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable;

public class TextBlockTag : FrameworkElementTag, ITextBlockTag
{
    public object Padding { get; set; }
}
