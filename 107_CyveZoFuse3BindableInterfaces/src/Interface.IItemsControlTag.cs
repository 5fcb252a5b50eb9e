namespace CyveZo.Fuse3.Bindable.Interfaces;

/// <summary>
/// Template, panel and style values are typed object so the view supplies toolkit objects without
/// the view-model depending on them.
/// </summary>
public interface IItemsControlTag : IFrameworkElementTag
{
    /// <summary>
    /// Gets or sets the DataTemplate used to display each item in the ListBox.
    /// </summary>
    object ItemTemplate { get; set; }

    /// <summary>
    /// Gets or sets the panel template that lays out the items.
    /// </summary>
    object ItemsPanel { get; set; }

    /// <summary>
    /// Gets or sets the items listbox margin
    /// </summary>
    object ItemsPresenterMargin { get; set; }

    /// <summary>
    /// Gets or sets the ListBoxItem style to use.
    /// </summary>
    object ItemContainerStyle { get; set; }
}
