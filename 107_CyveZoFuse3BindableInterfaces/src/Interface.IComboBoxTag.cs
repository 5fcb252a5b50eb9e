namespace CyveZo.Fuse3.Bindable.Interfaces;

/// <summary>
/// Required only for BindingSourceType.ComboBoxTag
/// </summary>
public interface IComboBoxTag : IFrameworkElementTag
{
    /// <summary>
    /// Gets or sets the height of the dropdown listbox items.
    /// </summary>
    double ComboBoxItemHeight { get; set; }

    /// <summary>
    /// Gets or sets the margin of the DropDown ListBoxItem.
    /// </summary>
    object ComboBoxItemPadding { get; set; }

    /// <summary>
    /// Gets and sets the item template selector.
    /// </summary>
    object ItemTemplateSelector { get; set; }
}
