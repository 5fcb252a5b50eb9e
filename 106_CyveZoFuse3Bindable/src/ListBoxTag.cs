/*
 * Extends FrameworkElementTag with a list box item height, an untyped item padding and an untyped
 * item template selector. Each is stored through SetProperty.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable;

public class ListBoxTag : FrameworkElementTag, IListBoxTag
{
    private double _ListBoxItemHeight;
    public double ListBoxItemHeight { get => _ListBoxItemHeight; set => SetProperty(ref _ListBoxItemHeight, value); }

    private object _ListBoxItemPadding;
    public object ListBoxItemPadding { get => _ListBoxItemPadding; set => SetProperty(ref _ListBoxItemPadding, value); }

    private object _ItemTemplateSelector;
    public object ItemTemplateSelector { get => _ItemTemplateSelector; set => SetProperty(ref _ItemTemplateSelector, value); }
}
