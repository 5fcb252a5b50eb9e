namespace CyveZo.Fuse2.HostData
{
	using System;
	using System.Globalization;
	using System.Linq;
	using System.Reflection;
	using System.Text;
	using System.Xml.Linq;

	using global::CyveZo.Fuse2.HostData.FittingDataSerialization;
	using global::CyveZo.Fuse3.Domain.Interfaces;
	using global::CyveZo.Fuse3.Exceptions;
	using global::CyveZo.Fuse3.Logging;
	using global::CyveZo.Fuse3.Shared.Common;
	using global::CyveZo.XPlatform.Common;
	using global::CyveZo.XPlatform.FittingRules.Interfaces;
	using global::CyveZo.XPlatform.Helpers;

	/// <summary>
	/// Class that defines a fitting data factory where the fitting data is
	/// encoded as actual XML in it's rawest form.
	/// </summary>
	public class FittingDataFactory : XDocument, IFittingDataFactory
	{
		/// <summary>
		/// Main Fitting Data Node.
		/// </summary>
		private const string ROOT_NODE = "FittingData";
		/// <summary>
		/// Represents the Legacy Product data
		/// </summary>
		private const string PRODUCT_NODE = "Product";

		/// <summary>
		/// Represents the Product data
		/// </summary>
		private const string PRODUCT_ELEMENT_NAME = "Product";

		private const string ACTIVE_PRODUCT_ELEMENT_NAME = "ActiveProduct";

		private const string AUDIOGRAM_LEFT = "AudiogramLeft";
		private const string AUDIOGRAM_RIGHT = "AudiogramRight";
		private const string AUDIOGRAMS = "Audiograms";
		private const string OTHERS = "Others";

		/// <summary>
		/// Represents the left ear product XElement.
		/// </summary>
		private XElement _LeftProductElement;
		/// <summary>
		/// Represents the right ear product XElement.
		/// </summary>
		private XElement _RightProductElement;
		/// <summary>
		/// Represents the question XElement.
		/// </summary>
		private XElement _QuestionsElement;
		/// <summary>
		/// Represents the others XElement.
		/// </summary>
		private XElement _OthersElement;

		/// <summary>
		/// Represents the left ear legacy product element.
		/// </summary>
		private XElement _LeftProductElementForLegacyTransfer;
		/// <summary>
		/// Represents the right ear legacy product element.
		/// </summary>
		private XElement _RightProductElementForLegacyTransfer;

		/// <summary>
		/// Gets the left ear product element.
		/// </summary>
		public XElement LeftProductElement => _LeftProductElement;

		/// <summary>
		/// Gets the right ear product element.
		/// </summary>
		public XElement RightProductElement => _RightProductElement;

		/// <summary>
		/// Gets the question element.
		/// </summary>
		public XElement QuestionsElement => _QuestionsElement;

		/// <summary>
		/// Gets the others element.
		/// </summary>
		public XElement OthersElement => _OthersElement;

		/// <summary>
		/// Gets the left ear product element.
		/// </summary>
		public XElement LeftProductElementForLegacyTransfer => _LeftProductElementForLegacyTransfer;

		/// <summary>
		/// Gets the right ear product element.
		/// </summary>
		public XElement RightProductElementForLegacyTransfer => _RightProductElementForLegacyTransfer;

		/// <summary>
		/// Gets Fitting Data.
		/// </summary>
		public FittingData FittingData { get; private set; }

		/// <summary>
		/// Gets or sets Data File Version.
		/// </summary>
		public System.Version DataFileVersion { get; private set; }

		/// <summary>
		/// Gets or sets Product Data Version.
		/// </summary>
		public System.Version ProductDataVersion { get; private set; }

		/// <summary>
		/// Gets or sets Question Data Version.
		/// </summary>
		public System.Version QuestionDataVersion { get; private set; }

		/// <summary>
		/// Gets or sets Others Data Version.
		/// </summary>
		public System.Version OthersDataVersion { get; private set; }

		/// <summary>
		/// Gets the left product ID.
		/// </summary>
		public string LeftProductID { get; private set; }

		/// <summary>
		/// Gets the right product ID.
		/// </summary>
		public string RightProductID { get; private set; }

		/// <summary>
		/// Gets the left product string.
		/// </summary>
		public string LeftProduct
		{
			get
			{
				if (_LeftProductElement != null)
				{
					return _LeftProductElement.ToString(SaveOptions.None);
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the right product string.
		/// </summary>
		public string RightProduct
		{
			get
			{
				if (_RightProductElement != null)
				{
					return _RightProductElement.ToString(SaveOptions.None);
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the questions string.
		/// </summary>
		public string Questions
		{
			get
			{
				if (_QuestionsElement != null)
				{
					return _QuestionsElement.ToString(SaveOptions.None);
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the others string.
		/// </summary>
		public string Others
		{
			get
			{
				if (_OthersElement != null)
				{
					return _OthersElement.ToString(SaveOptions.None);
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// Gets or sets the left product serial number.
		/// </summary>
		public string LeftProductSerialNumber { get; set; }

		/// <summary>
		/// Gets or sets the right product serial number.
		/// </summary>
		public string RightProductSerialNumber { get; set; }

		private void CreateFittingData()
		{
			this.FittingData = null;

			try
			{
				// A missing root element is raised as a fatal exception but then caught and logged
				// below, so the factory is left with FittingData null rather than the call
				// failing.
				var doc = this.Document.Element(ROOT_NODE);

				if (doc == null)
				{
					throw ExceptionFactory.DFuseException("Data has an invalid schema.", ExceptionSeverity.FATAL);
				}

				// Check to see how many Products are being loaded.
				if (doc.Elements(PRODUCT_NODE).Count() > 2)
				{
					// This is flawed data...we do not have more than 2 products, so
					// we'll barf at this point.
					throw ExceptionFactory.DFuseException(
						"Data being loaded has more than 2 products.",
						ExceptionSeverity.FATAL);
				}

				this.FittingData = doc.FromXElement<FittingData>();

				if (this.FittingData == null)
				{
					throw ExceptionFactory.DFuseException(
						"No Fitting data being loaded.",
						ExceptionSeverity.FATAL);
				}

				// This must run after the model is built but before Serialize, so that the
				// defaulted stimulus type is carried into the Others element.
				this.HandleStimulusType(doc);

				this.Serialize();

				// Determine the file version
				if (this.FittingData.ActiveProducts != null && this.FittingData.ActiveProducts.Count > 0)
				{
					// The file version is taken from the first product that has a non-empty ID.
					// The double version fields are truncated to int.
					var product = this.FittingData.ActiveProducts.FirstOrDefault(x => x != null && !string.IsNullOrEmpty(x.ID));
					if (product != null)
					{
						DataFileVersion = new System.Version((int)product.MajorVersion, (int)product.MinorVersion);
					}
				}
				else
				{
					// When the model holds no products, the raw ActiveProduct elements are
					// assigned by ear instead. ToString on the attribute yields the whole
					// name="value" text, and a missing EarSide attribute throws there and is
					// caught below.
					foreach (var thisProduct in doc.Elements().Where((e) => e.Name == ACTIVE_PRODUCT_ELEMENT_NAME))
					{
						var guid = thisProduct.Attribute("EarSide").ToString();

						if (!string.IsNullOrEmpty(guid))
						{
							if (guid.Contains("LEFT_EAR") || guid.Contains("\"Left\""))
							{
								_LeftProductElement = thisProduct;
							}
							else
							{
								_RightProductElement = thisProduct;
							}
						}
					}
				}
			}
			catch (global::System.Exception e)
			{
				CyveZoLogger.Instance.LogException(e);
			}
		}

		/// <summary>
		/// Initializes a new instance of the FittingDataFactory class.
		/// </summary>
		public FittingDataFactory()
		{
			// These defaults stay in place unless CreateFittingData finds a product version.
			DataFileVersion = new System.Version(4, 0);
			ProductDataVersion = new System.Version(4, 0);
			QuestionDataVersion = new System.Version(1, 0);
			OthersDataVersion = new System.Version(1, 0);
		}

		/// <summary>
		/// Serializes the FittingData with the elements that are loaded.
		/// </summary>
		public void Serialize()
		{
			_LeftProductElement = this.GetProductElement(EarSide.Left);
			_RightProductElement = this.GetProductElement(EarSide.Right);
			_OthersElement = this.GetOthersElement();
			_QuestionsElement = this.GetQuestionsElement();

			_LeftProductElementForLegacyTransfer = this.GetProductElementForLegacyTransfer(EarSide.Left);
			_RightProductElementForLegacyTransfer = this.GetProductElementForLegacyTransfer(EarSide.Right);
		}

		private XElement GetProductElementForLegacyTransfer(EarSide ear)
		{
			XElement element = null;

			if (this.FittingData != null)
			{
				// This throws if ActiveProducts was set to null by deserialization; the
				// FittingData constructor only guarantees a non-null collection by default.
				var activeProduct = FittingData.ActiveProducts.FirstOrDefault(ap => ap.EarSide == ear);

				if (activeProduct != null)
				{
					element = activeProduct.ToXElement(ACTIVE_PRODUCT_ELEMENT_NAME);
				}
			}

			return element;
		}

		/// <summary>
		/// Serializes the FittingData with the passed in XElements.
		/// </summary>
		/// <param name="leftProductElement">Left Product XElement.</param>
		/// <param name="rightProductElement">Right Product XElement.</param>
		/// <param name="othersElement">Others XElement.</param>
		/// <param name="questionaire">Questionaire XElement.</param>
		public void Serialize(XElement leftProductElement, XElement rightProductElement, XElement othersElement, XElement questionaire)
		{
			// The elements are stored as given and the FittingData model is not rebuilt; Refresh
			// re-parses them into the model.
			this._LeftProductElement = leftProductElement;
			this._RightProductElement = rightProductElement;
			this._OthersElement = othersElement;
			this._QuestionsElement = questionaire;
		}

		/// <summary>
		/// Deserializes the fragments into the FittingDataFactory.
		/// </summary>
		/// <param name="fragments">Fragments to be deserialized.</param>
		public void Deserialize(params string[] fragments)
		{
			if (fragments == null)
			{
				return;
			}

			StringBuilder sb = new StringBuilder();
			foreach (string frag in fragments)
			{
				if (frag != null)
				{
					// This normalises U+2212 MINUS SIGN to an ASCII hyphen before parsing.
					// Deserialize(XElement) repeats the replacement for callers that pass an
					// element directly.
					string xmlfrag = frag.Replace('−', '-');
					sb.Append(xmlfrag);
				}
			}

			string fragString = sb.ToString();

			string rootNode = string.Format(CultureInfo.InvariantCulture, "<{0}>", ROOT_NODE);
			// Fragments are concatenated and then wrapped in a single root only if they do not
			// already start with one, so several sibling fragments still parse as one document.
			if (!fragString.StartsWith(rootNode, System.StringComparison.OrdinalIgnoreCase))
			{
				// we need to do some xml wrapping
				fragString = string.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{0}>", ROOT_NODE, fragString);
			}

			try
			{
				var fittingDataElement = XElement.Parse(fragString);
				this.Deserialize(fittingDataElement);
			}
			catch (global::System.Exception e)
			{
				CyveZoLogger.Instance.LogException(e);
			}
		}

		/// <summary>
		/// Refreshes the Fitting data.
		/// </summary>
		public void Refresh()
		{
			// The order passed here does not matter, because every fragment is wrapped under the
			// same root and located by element name.
			this.Deserialize(this.LeftProduct, this.RightProduct, this.Questions, this.Others);
		}

		/// <summary>
		/// Deserializes the xml data into the FittingDataFactory.
		/// </summary>
		/// <param name="data">FittingData xml element.</param>
		public void Deserialize(XElement data)
		{
			if (data == null)
			{
				return;
			}

			// The document holds at most one root, so the old content is removed before the new
			// element is added; XDocument rejects a second root element.
			this.RemoveNodes();

			// the standard minus sign is sometimes encoded as a different unicode character, which cause
			// serialization to fail, so do a find'n'replace
			this.ReplaceStringInXElement(data, '−', '-');

			this.Add(data);
			this.CreateFittingData();
		}
		/// <summary>
		/// Retrieve the legacy audiogram for the desired side.
		/// </summary>
		/// <param name="side">EarSide.</param>
		/// <returns>Audiogram XElement.</returns>
		public XElement GetLegacyAudiogramForSide(EarSide side)
		{
			XElement audiogramElement = null;
			var rootNode = this.Document.Element(ROOT_NODE);
			var others = rootNode?.Elements().FirstOrDefault(e =>e.Name == OTHERS);
			if (others != null)
			{
				var audiogramsNode = others.Element(AUDIOGRAMS);
				if (audiogramsNode != null)
				{
					// Parse the Audiograms
					audiogramElement = audiogramsNode.Elements().FirstOrDefault(x => x.Attributes().Any(y => y.Value == side.ToString()));
				}
				else
				{
					string audiogramElementName = (side == EarSide.Left) ? AUDIOGRAM_LEFT : AUDIOGRAM_RIGHT;
					string audgiogramString = others.Elements().FirstOrDefault(x => x.Name == audiogramElementName)?.Value;
					if (!string.IsNullOrEmpty(audgiogramString))
					{
						// Legacy data may hold the audiogram as raw XML text or in the Serializer
						// format, so the string is sniffed first to choose the parser.
						audiogramElement = this.IsXmlElement(audgiogramString) ? XElement.Parse(audgiogramString) : Serializer.Deserialize<XElement>(audgiogramString);
					}
				}
			}

			return audiogramElement;
		}

		/// <summary>
		/// Check if string is Xml formatted string.
		/// </summary>
		/// <param name="audiogramString">Audiogram as string.</param>
		/// <returns>boolean True if Xml formatted string.</returns>
		private bool IsXmlElement(string audiogramString)
		{
			if (!string.IsNullOrEmpty(audiogramString) && audiogramString.Contains('<'))
			{
				var openBracket = audiogramString.Count(c => c == '<');
				// This is a heuristic check: the string counts as XML when it contains '<' and the
				// numbers of '<' and '>' are equal.
				return (openBracket.Equals(audiogramString.Count(c => c == '>')));
			}
			else
			{
				return false;
			}
		}

		private XElement GetProductElement(EarSide ear)
		{
			XElement element = null;
			if (this.FittingData != null)
			{
				var activeProduct = this.FittingData.ActiveProducts.FirstOrDefault(ap => ap.EarSide == ear);

				if (activeProduct != null)
				{
					element = activeProduct.ToXElement(PRODUCT_ELEMENT_NAME);
				}

				// The product ID is reset to empty when that ear has no product, so a stale ID
				// never survives a reload.
				if (ear == EarSide.Left)
				{
					this.LeftProductID = activeProduct != null ? activeProduct.ID : string.Empty;
				}
				else
				{
					this.RightProductID = activeProduct != null ? activeProduct.ID : string.Empty;
				}
			}

			return element;
		}

		private XElement GetQuestionsElement()
		{
			XElement element = null;

			if (this.FittingData != null && this.FittingData.Questions != null)
			{
				element = this.FittingData.Questions.ToXElement();
			}

			return element;
		}

		private XElement GetOthersElement()
		{
			XElement element = null;

			if (this.FittingData != null && this.FittingData.Others != null)
			{
				element = this.FittingData.Others.ToXElement();
			}

			return element;
		}

		private void HandleStimulusType(XElement root)
		{
			if (this.FittingData?.Others == null)
			{
				return;
			}

			var othersElement = root.Element(OTHERS);
			// The XML attribute name is looked up through reflection so that this check follows
			// any renaming in the XmlAttribute attribute on Others.
			var attributeName = GetAttributeName("StimulusType");
			var attr = othersElement?.Attribute(attributeName);

			// If the attribute is not present in the saved data, default to wide band
			if (attr is null)
			{
				this.FittingData.Others.StimulusType = XPlatform.Common.StimulusTypes.Speech;
			}
		}

		private string GetAttributeName(string propertyName)
		{
			var name = propertyName;
			PropertyInfo[] propertyInfos = typeof(Others).GetProperties();
			foreach (var pi in propertyInfos)
			{
				// If the property has no XmlAttribute attribute, the property name itself is
				// returned.
				if (pi.Name == propertyName)
				{
					var customAttributes = pi.GetCustomAttributes(true);
					foreach (var attr in customAttributes)
					{
						if (attr is System.Xml.Serialization.XmlAttributeAttribute attrObject)
						{
							name = attrObject.AttributeName;
							break;
						}
					}
					break;
				}
			}
			return name;
		}

		private void ReplaceStringInXElement(XElement xElement, char oldValue, char newValue)
		{
			// Values are edited in place while walking the tree. Changing a Value does not add or
			// remove nodes.
			var nodes = xElement.DescendantNodesAndSelf();
			foreach (var node in nodes)
			{
				if (node is null)
				{
					continue;
				}

				if (node is XText textNode)
				{
					if (textNode.Value.Contains(oldValue))
					{
						textNode.Value = textNode.Value.Replace(oldValue, newValue);
					}
				}

				if (node is XElement element)
				{
					if (element.HasAttributes)
					{
						var allAttributes = element.Attributes();
						if (allAttributes.Count() > 0)
						{
							foreach (var attr in allAttributes)
							{
								if (attr?.Value?.Contains(oldValue) == true)
								{
									attr.Value = attr.Value.Replace(oldValue, newValue);
								}
							}
						}
					}
				}
			}
		}
	}
}
