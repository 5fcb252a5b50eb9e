/*
 * Reads communication-interface images and form-factor animations from an XML file that the
 * constructor loads once. Each element's attributes become a model object, and text IDs are
 * resolved through the string service. When the file is absent, the constructor only logs the full
 * path, and both readers then return empty lists.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using Category = CyveZo.XPlatform.Logging.Interfaces.Category;

namespace CyveZo.Fuse2.Connection.Models;

/// <summary>
///     Class for reading a ComAssistance.Xml file.
/// </summary>
public class ComAssistanceXMLReader
{
	#region Fields

	private XDocument _XDocument;

	private IStringServiceManager _StringService;

	private ICyveZoLogger _Logger;

	/// <summary>
	/// Set only after a successful load; while false, both readers return an empty list.
	/// </summary>
	private bool _IsXMLAvailable;

	#endregion Fields

	#region Constructors and Destructors

	/// <summary>
	///     Initializes a new instance of the <see cref="ComAssistanceXMLReader" /> class.
	/// </summary>
	/// <param name="stringService">The string service.</param>
	/// <param name="xmlPath">The XML path.</param>
	/// <param name="logger">The logger.</param>
	internal ComAssistanceXMLReader(IStringServiceManager stringService, string xmlPath, ICyveZoLogger logger)
	{
		_StringService = stringService;
		_Logger = logger;
		if (File.Exists(xmlPath))
		{
			// A malformed file makes XDocument.Load throw out of the constructor.
			_XDocument = XDocument.Load(xmlPath);
			_IsXMLAvailable = true;
		}
		else
		{
			_Logger.Log($"The file {Path.GetFullPath(xmlPath)} is not found", Category.Error);
		}
	}

	#endregion Constructors and Destructors

	#region Methods

	/// <summary>
	///     Gets the com interface images.
	/// </summary>
	/// <returns>Element list of <see cref="ComInterfaceImage" /></returns>
	internal List<ComInterfaceImage> GetComInterfaceImages()
	{
		List<ComInterfaceImage> comInterfaceImages = new List<ComInterfaceImage>();
		if (!_IsXMLAvailable)
		{
			return comInterfaceImages;
		}

		try
		{
			// Descendants matches CommunicationInterface elements at any depth, in document order.
			// A missing attribute makes .Value throw on null; the catch logs and rethrows, so no
			// partial list is returned.
			foreach (XElement comInterfaceImageElement in _XDocument.Descendants("CommunicationInterface"))
			{
				// Any Type other than exactly "Wired", including other casing, becomes Wireless.
				// NameID and InstructionalTextID are looked up in the string service, while ID and
				// ImageName are taken as written.
				ComInterfaceImage comInterfaceImage = new ComInterfaceImage
				{
					ID = comInterfaceImageElement.Attribute("ID").Value,
					ComInterfaceType =
						comInterfaceImageElement.Attribute("Type").Value == "Wired"
							? ComInterfaceType.Wired
							: ComInterfaceType.Wireless,
					Name = _StringService.GetString(comInterfaceImageElement.Attribute("NameID").Value),
					InstructionalText = _StringService.GetString(comInterfaceImageElement.Attribute("InstructionalTextID").Value),
					ImageName = comInterfaceImageElement.Attribute("ImageName").Value
				};
				comInterfaceImages.Add(comInterfaceImage);
			}

			return comInterfaceImages;
		}
		catch (System.Exception)
		{
			_Logger.Log("Error while reading xml file for interface images", Category.Error);
			throw;
		}
	}

	/// <summary>
	///     Gets the form factor animations.
	/// </summary>
	/// <returns></returns>
	internal List<FormFactorAnimation> GetFormFactorAnimations()
	{
		List<FormFactorAnimation> formFactorAnimations = new List<FormFactorAnimation>();
		if (!_IsXMLAvailable)
		{
			return formFactorAnimations;
		}

		try
		{
			// Works like GetComInterfaceImages but for Animation elements at any depth; a missing
			// attribute again aborts the whole read after logging.
			foreach (XElement comInterfaceImageElement in _XDocument.Descendants("Animation"))
			{
				// DeviceDisplayTextID and ToolTipID are resolved through the string service;
				// FileName and ThumbNail are taken as written.
				FormFactorAnimation formFactorAnimation = new FormFactorAnimation
				{
					ComInterfaceType = comInterfaceImageElement.Attribute("Type").Value == "Wired"
						? ComInterfaceType.Wired
						: ComInterfaceType.Wireless,
					DeviceDisplayText =
						_StringService.GetString(comInterfaceImageElement.Attribute("DeviceDisplayTextID").Value),
					FileName = comInterfaceImageElement.Attribute("FileName").Value,
					ThumbNail = comInterfaceImageElement.Attribute("ThumbNail").Value,
					ToolTip = _StringService.GetString(comInterfaceImageElement.Attribute("ToolTipID").Value)
				};
				formFactorAnimations.Add(formFactorAnimation);
			}

			return formFactorAnimations;
		}
		catch (System.Exception)
		{
			_Logger.Log("Error while reading xml file for form factor animations", Category.Error);
			throw;
		}
	}

	#endregion Methods
}
