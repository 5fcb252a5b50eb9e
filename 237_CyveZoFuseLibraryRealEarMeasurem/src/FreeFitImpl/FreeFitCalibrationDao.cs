using System.Linq;
using System.Xml.Linq;
using CyveZo.Fuse.Library.RealEarMeasurement.Common;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer;

namespace CyveZo.Fuse.Library.RealEarMeasurement.FreeFitImpl
{
	/// <summary>
	/// Reports only whether a saved calibration exists; the returned Measurement carries no
	/// calibration values.
	/// </summary>
	internal class FreeFitCalibrationDao : ICalibrationDao
	{
		private const string CalibrationPointLocalNodeName = "int";
		private const string CalibrationPointDefaultValue = "0";

		private readonly XDocument _Document;
		private readonly XName _ElementName;

		/// <summary>
		/// Initializes a new instance of the <see cref="FreeFitCalibrationDao"/> class.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <param name="elementName">Name of the element.</param>
		public FreeFitCalibrationDao(XDocument document, XName elementName)
		{
			_Document = document;
			_ElementName = elementName;
		}

		/// <summary>
		/// Gets the measurement.
		/// </summary>
		/// <returns></returns>
		public Measurement GetMeasurement()
		{
			bool hasSavedResults = false;

			if (_Document != null)
			{
				// Only the first matching element is examined when the document holds several.
				var calibrationNode = _Document.Descendants(_ElementName).FirstOrDefault();
				if (calibrationNode != null)
				{
					var subSet = calibrationNode.Descendants();

					// A calibration counts as saved when any "int" descendant has text other than
					// "0", so a calibration of all zeros reads as absent.
					hasSavedResults = subSet.Any(
						x =>
							x.Name.LocalName == CalibrationPointLocalNodeName &&
							x.Value != CalibrationPointDefaultValue);
				}
			}

			return hasSavedResults ? new Measurement() : Measurement.Null;
		}

		/// <summary>
		/// Saves all.
		/// </summary>
		/// <param name="measurement">The measurement.</param>
		/// <param name="parameters">The parameters.</param>
		/// <param name="instrument">The instrument.</param>
		/// <param name="id">The identifier.</param>
		/// <returns></returns>
		public bool SaveAll(Measurement measurement, MeasurementParameters parameters, HearingInstrument instrument, int id)
		{
			return true;
		}

		/// <summary>
		/// Saves the measurement.
		/// </summary>
		/// <param name="measurement">The measurement.</param>
		/// <returns></returns>
		public bool SaveMeasurement(Measurement measurement)
		{
			return true;
		}
	}
}
