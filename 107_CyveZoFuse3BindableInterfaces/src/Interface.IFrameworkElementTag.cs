namespace CyveZo.Fuse3.Bindable.Interfaces;

/// <summary>
/// Base for the styling tag contracts; Margin and Tag are object so view-models avoid toolkit types
/// like Thickness.
/// </summary>
public interface IFrameworkElementTag : IBindableBaseViewModel
{
    /// <summary>
    /// Gets or sets the outer margin of the element.
    /// </summary>
    object Margin { get; set; }

    /// <summary>
    /// Gets or sets an arbitrary object value that can be used to store custom information about this object.
    /// </summary>
    object Tag { get; set; }
}
