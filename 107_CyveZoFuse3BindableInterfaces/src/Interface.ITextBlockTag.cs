namespace CyveZo.Fuse3.Bindable.Interfaces;

/// <summary>
/// Padding is object rather than a toolkit thickness type to keep this contract toolkit-free.
/// </summary>
public interface ITextBlockTag : IFrameworkElementTag
{
	/// <summary>
	/// Gets or sets the padding inside the textblock border
	/// </summary>
	object Padding { get; set; }
}
