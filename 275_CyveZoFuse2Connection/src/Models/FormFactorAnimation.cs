using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.Models;

/// <summary>
///     Container for a form factor animation.
/// </summary>
public class FormFactorAnimation
{
	/// <summary>
	///     Gets or sets the type.
	/// </summary>
	/// <value>The type.</value>
	public ComInterfaceType ComInterfaceType { get; set; }

	/// <summary>
	///     Gets or sets the thumb nail.
	/// </summary>
	/// <value>The thumb nail.</value>
	public string ThumbNail { get; set; }

	/// <summary>
	///     Gets or sets the help information.
	/// </summary>
	/// <value>The help information.</value>
	public ObjectName ToolTip { get; set; }

	/// <summary>
	///     Gets or sets the name of the file.
	/// </summary>
	/// <value>The name of the file.</value>
	public string FileName { get; set; }

	/// <summary>
	///     Gets or sets the device display text.
	/// </summary>
	/// <value>The device display text.</value>
	public ObjectName DeviceDisplayText { get; set; }
}
