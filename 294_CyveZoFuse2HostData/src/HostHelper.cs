namespace CyveZo.Fuse2.HostData
{
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.IO.Compression;
	using System.Linq;
	using System.Text;
	using System.Threading.Tasks;
	using System.Xml.Linq;

	using global::CyveZo.Fuse2.Hosts.Interfaces;
	using global::CyveZo.Fuse3.Domain.Interfaces;
	using global::CyveZo.Fuse3.Shared.Common;

	/// <summary>
	/// Class implementatation for IHostHelper.
	/// </summary>
	public class HostHelper : IHostHelper
	{
		/// <summary>
		/// Name of the FittingData element.
		/// </summary>
		public const string FittingDataName = "FittingData";
		/// <summary>
		/// Compresses the string data into byte array using GZip.
		/// </summary>
		/// <param name="text">Source string to compress.</param>
		/// <returns>Compressed byte array. Byte array with 0 length if no data is compressed.</returns>
		public async Task<byte[]> CompressToGZipBytes(string text)
		{
			// A null text yields an empty array rather than an exception, so callers can store the
			// result without a null check.
			if (text == null)
			{
				return new byte[] { };
			}

			try
			{
				using (var output = new MemoryStream())
				{
					// The writer must be disposed before ToArray so the GZip footer is flushed
					// into the stream; reading the array inside this inner block would return a
					// truncated archive.
					using (var gzip = new GZipStream(output, CompressionLevel.SmallestSize))
					using (var writer = new StreamWriter(gzip, Encoding.UTF8))
					{
						await writer.WriteAsync(text);
					}

					return output.ToArray();
				}
			}
			catch
			{
				// Any failure during compression is reported as an empty array, the same value
				// returned for null input, so callers cannot tell the two apart.
				return new byte[] { };
			}
		}

		/// <summary>
		/// Decompress the data bytes to string.
		/// </summary>
		/// <param name="data">GZip compressed data bytes.</param>
		/// <returns>String containing the data. Empty if no data is decompressed.</returns>
		public async Task<string> DecompressFromGZipBytes(byte[] data)
		{
			if (data == null)
			{
				return string.Empty;
			}

			if (data.Length == 0)
			{
				return string.Empty;
			}

			try
			{
				using (var input = new MemoryStream(data))
				using (var gzip = new GZipStream(input, CompressionMode.Decompress))
				using (var reader = new StreamReader(gzip, Encoding.UTF8))
				{
					// The stream is read as UTF-8, matching the encoding used by
					// CompressToGZipBytes.
					var xmlData = await reader.ReadToEndAsync();

					// return early if no need for extracting XML content
					if (xmlData.Length >= 2 && xmlData[0] == '<' && xmlData[xmlData.Length - 1] == '>')
					{
						return xmlData;
					}

					// Text that does not both start with '<' and end with '>' is trimmed to the
					// span from the first '<' to the last '>'. For example, "ab<x/>cd" becomes
					// "<x/>".
					return this.ExtractXmlPayload(xmlData);
				}
			}
			catch
			{
				// Corrupt or non-GZip input is reported as an empty string rather than an
				// exception.
				return string.Empty;
			}
		}

		private string ExtractXmlPayload(string text)
		{
			var firstTag = text.IndexOf('<');
			if (firstTag < 0)
			{
				return string.Empty;
			}

			var lastTag = text.LastIndexOf('>');
			// This also covers input containing '<' but no '>', since LastIndexOf then returns -1,
			// which is less than firstTag.
			if (lastTag < firstTag)
			{
				// Not valid xml data
				return string.Empty;
			}

			return text.Substring(firstTag, lastTag - firstTag + 1);
		}

		/// <summary>
		///   Persists the specified object.
		/// </summary>
		/// <param name="obj"> The object. </param>
		/// <returns> </returns>
		public string IPersistToString(IPersistableHostObject obj)
		{
			// Throws if obj or XMLData is null; only the empty-string case is handled here.
			if (obj.XMLData.Length == 0)
			{
				return string.Empty;
			}

			try
			{
				var ret = string.Empty;
				var domainType = (int)obj.DataType;

				// The record layout is a Version comment line, a DomainType comment line, the raw
				// XML, then an End Object line. StringToIPersist depends on each header ending in
				// exactly "-->\r\n", so this text must be kept in step with it.
				ret = "<!-- Version: " + obj.Version + " -->\r\n";
				ret = ret + "<!-- DomainType: " + domainType.ToString(CultureInfo.InvariantCulture) + " -->\r\n";
				ret += obj.XMLData;
				ret += "<!-- End Object -->\r\n";
				return ret;
			}
			catch (global::System.Exception)
			{
				return string.Empty;
			}
		}

		/// <summary>
		///   Converts the string to a list of IPersistableHostObjects.
		/// </summary>
		/// <param name="strObj"> The string obj. </param>
		/// <returns> List of IPersistableHostObjects </returns>
		public List<IPersistableHostObject> StringToIPersist(string strObj)
		{
			var retList = new List<IPersistableHostObject>();
			// Each pass consumes one record from the front of strObj, and the loop stops when
			// nothing is left. Null or empty input returns an empty list.
			while (strObj?.Length > 0)
			{
				IPersistableHostObject persistObject = new PersistableHostObject();

				// If a marker is missing, index is -1 and the 5-character offsets no longer line
				// up, so the Substring, Remove or int.Parse that follows throws; a malformed
				// record is never skipped.
				int index = strObj.IndexOf("-->\r\n", System.StringComparison.OrdinalIgnoreCase);
				var ver = strObj.Substring(0, index + 5);
				strObj = strObj.Remove(0, index + 5);
				index = strObj.IndexOf("-->\r\n", System.StringComparison.OrdinalIgnoreCase);
				var domainType = strObj.Substring(0, index + 5);
				strObj = strObj.Remove(0, index + 5);
				index = strObj.IndexOf("<!-- End Object -->", System.StringComparison.OrdinalIgnoreCase);

				// -- Load the XML body
				var xmlData = strObj.Substring(0, index);
				strObj = strObj.Remove(0, index);

				// Remove the "End Object" static text from above
				if (strObj.Length > "<!-- End Object -->\r\n".Length)
				{
					strObj = strObj.Remove(0, "<!-- End Object -->\r\n".Length);
				}
				else
				{
					strObj = string.Empty;
				}

				// This strips the trailing "-->\r\n" (5 characters) and the fixed prefix. For
				// example, "<!-- Version: 4.0 -->\r\n" becomes "4.0".
				ver = ver.Remove(ver.Length - 5).Substring("<!-- Version: ".Length).Trim();
				domainType = domainType.Remove(domainType.Length - 5).Substring("<!-- DomainType: ".Length).Trim();
				persistObject.Version = ver;
				persistObject.DataType = (HostObjectTypes)int.Parse(domainType, CultureInfo.InvariantCulture);
				persistObject.XMLData = xmlData;
				retList.Add(persistObject);
			}

			return retList;
		}

		/// <summary>
		///   Lists the combine.
		/// </summary>
		/// <param name="items"> The items. </param>
		/// <returns> </returns>
		public List<IPersistableHostObject> ListCombine(params List<IPersistableHostObject>[] items)
		{
			var ret = new List<IPersistableHostObject>();

			foreach (var item in items)
			{
				if (item != null)
				{
					// Objects with empty XMLData are dropped, matching IPersistToString, which
					// writes nothing for them. A null element inside a list would throw here.
					ret.AddRange(item.Where((i) => i.XMLData.Length > 0));
				}
			}

			return ret;
		}

		/// <summary>
		/// Creates the IFittingDataFactory.
		/// </summary>
		/// <param name="list">List of items.</param>
		/// <returns>Populated IFittingDataFactory.</returns>
		public IFittingDataFactory CreateFittingDataFactory(List<IPersistableHostObject> list)
		{
			string[] strFiles = new string[list.Count];

			foreach (IPersistableHostObject obj in list)
			{
				if (obj != null)
				{
					// IndexOf returns the first match, so when the same instance appears twice,
					// only the first slot is filled and the later one stays null. Null slots are
					// skipped by Deserialize.
					strFiles[list.IndexOf(obj)] = obj.XMLData;
				}
			}

			FittingDataFactory fittingData = new FittingDataFactory();
			fittingData.Deserialize(strFiles);
			return fittingData;
		}
		/// <summary>
		/// Create a IFittingDataFactory from XElement.
		/// </summary>
		/// <param name="fittingDataElement">Fitting Data XElement.</param>
		/// <returns>IFittingDataFactory.</returns>
		public IFittingDataFactory CreateFittingDataFactory(XElement fittingDataElement)
		{
			FittingDataFactory fittingData = new FittingDataFactory();
			fittingData.Deserialize(fittingDataElement);
			return fittingData;
		}

		/// <summary>
		/// Creates IPersistableHostObject.
		/// </summary>
		/// <returns>IPersistableHostObject.</returns>
		public IPersistableHostObject CreatePersistableObject()
		{
			return new PersistableHostObject();
		}

		/// <summary>
		/// Convert IFittingDataFactory to XElement.
		/// </summary>
		/// <param name="fittingDataFactory">Fitting data.</param>
		/// <returns>XElement containing fitting data.</returns>
		public XElement ConvertFittingDataToXElement(IFittingDataFactory fittingDataFactory)
		{
			XElement element = null;
			// Only the concrete FittingDataFactory exposes the parts needed here; any other
			// implementation yields null.
			if (fittingDataFactory is not FittingDataFactory fittingData)
			{
				return element;
			}

			if (fittingData.FittingData != null)
			{
				element = fittingData.FittingData.ToXElement();
			}
			else
			{
				// With no parsed model, the root is rebuilt from whatever raw elements were
				// supplied, in the order right, left, questions, others.
				element = new XElement(FittingDataName);
				if (fittingData.RightProductElement != null)
				{
					element.Add(fittingData.RightProductElement);
				}

				if (fittingData.LeftProductElement != null)
				{
					element.Add(fittingData.LeftProductElement);
				}

				if (fittingData.QuestionsElement != null)
				{
					element.Add(fittingData.QuestionsElement);
				}

				if (fittingData.OthersElement != null)
				{
					element.Add(fittingData.OthersElement);
				}
			}

			return element;
		}
	}
}
