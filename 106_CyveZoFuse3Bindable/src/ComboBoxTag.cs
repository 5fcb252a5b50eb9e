/*
 * Extends FrameworkElementTag with a combo box item height, an item padding and an item template
 * selector. The padding and the selector are typed as object. Each property is stored through
 * SetProperty.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable;

public class ComboBoxTag : FrameworkElementTag, IComboBoxTag
{
    private double _ComboBoxItemHeight;
    public double ComboBoxItemHeight { get => _ComboBoxItemHeight; set => SetProperty(ref _ComboBoxItemHeight, value); }

    private object _ComboBoxItemPadding;
    public object ComboBoxItemPadding { get => _ComboBoxItemPadding; set => SetProperty(ref _ComboBoxItemPadding, value); }

    private object _ItemTemplateSelector;
    public object ItemTemplateSelector { get => _ItemTemplateSelector; set => SetProperty(ref _ItemTemplateSelector, value); }
}
