namespace CyveZo.Fuse3.Bindable.Interfaces;

/// <summary>
/// Required only for BindingSourceType.ListBoxTag
/// </summary>
public interface IListBoxTag : IFrameworkElementTag
{
    /// <summary>
    /// Gets or sets the height of the listbox items.
    /// </summary>
    double ListBoxItemHeight { get; set; }

    /// <summary>
    /// Gets or sets the margin of the ListBoxItem.
    /// </summary>
    object ListBoxItemPadding { get; set; }

    /// <summary>
    /// Gets and sets the item template selector.
    /// </summary>
    object ItemTemplateSelector { get; set; }
}
