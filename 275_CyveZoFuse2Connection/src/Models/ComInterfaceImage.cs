using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.Models;

/// <summary>
///     Container for a communication interface image.
/// </summary>
public class ComInterfaceImage
{
	/// <summary>
	/// Taken verbatim from the ID attribute, with no lookup through the string service.
	/// </summary>
	public string ID { get; set; }

	/// <summary>
	///     Gets or sets the type.
	/// </summary>
	/// <value>
	///     The type.
	/// </value>
	public ComInterfaceType ComInterfaceType { get; set; }

	/// <summary>
	///     Gets or sets the name.
	/// </summary>
	/// <value>
	///     The name.
	/// </value>
	public ObjectName Name { get; set; }
		
	/// <summary>
	///     Gets or sets the instructional text.
	/// </summary>
	/// <value>
	///     The instructional text.
	/// </value>
	public ObjectName InstructionalText { get; set; }

	/// <summary>
	///     Gets or sets the name of the image.
	/// </summary>
	/// <value>
	///     The name of the image.
	/// </value>
	public string ImageName { get; set; }
}
