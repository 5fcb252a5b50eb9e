/*
 * Reads counseling audiograms from an XML file and sorts them into collections keyed by category.
 * The constructor loads the document and keeps a lazy query over the "Audiogram" children of the
 * "CounselingAudiograms" root. SetCounselingAudiograms then fills the caller's dictionary with
 * Normal, Age and Typical collections. For each category it filters elements by their Type
 * attribute, builds an air-conduction SysCurve from the Point children, and keys each entry by its
 * Subtype. Dispose drops the query, so SetCounselingAudiograms must be called before Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Models;

namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.DataAccess
{
	public class CounselingAudiogramsRepository : IDisposable
	{
		#region fields
		
		/// <summary>
		/// Static, so it is captured once when the class is first used; the default constructor
		/// reads the data path from it.
		/// </summary>
		private static ConfigMan _ConfigMan = ConfigMan.Instance;

		/// <summary>
		/// The Elements query is deferred: each enumeration walks the loaded document again, so the
		/// document stays referenced until Dispose.
		/// </summary>
		private IEnumerable<XElement> _CounselingAudiogramElements;
		#endregion

		#region constructor


        #region public

		/// <summary>
		/// Path is the "DataPath" preference, a backslash, then the audiograms path constant.
		/// </summary>
		public CounselingAudiogramsRepository()
			: this(_ConfigMan.GetAppPreference("DataPath") + "\\" + CounselingToolConstants.AUDIOGRAMS_PATH)
		{
		}

		public CounselingAudiogramsRepository(String dataPath)
		{
			var document = XDocument.Load(dataPath);

			if (document == null)
			{
				throw new ArgumentException("Couldn`t load the " + dataPath);
			}

			var audiograms = document.Element("CounselingAudiograms");

			if (audiograms == null)
			{
				throw new ArgumentException("Couldn`t find the audiograms tag in xml");
			}

			_CounselingAudiogramElements = audiograms.Elements("Audiogram");

			if (audiograms == null)
			{
				throw new ArgumentException("There is no audiogram tag in xml");
			}
		}

        /// <summary>
        /// Dictionary.Add throws on a key that already exists, so this fills the dictionary once; a
        /// second call on the same dictionary throws at Normal.
        /// </summary>
        public void SetCounselingAudiograms(Dictionary<CounselingAudiogramType, CounselingAudiogramsCollection> storage)
        {
			storage.Add(CounselingAudiogramType.Normal, GetCounselingAudiogramsCollection(CounselingAudiogramType.Normal));
			storage.Add(CounselingAudiogramType.Age, GetCounselingAudiogramsCollection(CounselingAudiogramType.Age));
			storage.Add(CounselingAudiogramType.Typical, GetCounselingAudiogramsCollection(CounselingAudiogramType.Typical));
        }
        #endregion
		#endregion
		#region private
		private CounselingAudiogramsCollection GetCounselingAudiogramsCollection(CounselingAudiogramType type)
		{

			var foundElements = _CounselingAudiogramElements.Where(elem => FindByCounselingAudiogramType(elem, type));
			CounselingAudiogramsCollection storage = new CounselingAudiogramsCollection();
			if (foundElements == null)
			{
				return storage;
			}

			foreach (var elem in foundElements)
			{
				var audiogram = CreateCounselingAudiogram(elem);

				if (audiogram == null)
				{
					continue;
				}

				// Normal entries all share the key Normal, so a file with two Normal audiograms
				// makes Add throw. Age and Typical entries are keyed by Subtype, so two with the
				// same Subtype also throw, and all entries without a Subtype share the key
				// Undefined.
				switch (type)
				{
					case CounselingAudiogramType.Normal: storage.Add(CounselingAudiogramType.Normal, audiogram); break;
					case CounselingAudiogramType.Age: storage.Add(GetCounselingAudiogramAgeType(elem), audiogram); break;
					case CounselingAudiogramType.Typical: storage.Add(GetCounselingAudiogramTypicalType(elem), audiogram); break;
				}
			}

			return storage;

		}

		private CounselingAudiogramAgeType GetCounselingAudiogramAgeType(XElement element)
		{
			if (element == null || element.Attribute("Subtype") == null)
			{
				return CounselingAudiogramAgeType.Undefined;
			}

			var value = element.Attribute("Subtype").Value;

			// Enum.Parse is case-sensitive and throws ArgumentException when the value names no
			// member; a numeric string is accepted as the underlying value.
			return (CounselingAudiogramAgeType)Enum.Parse(typeof(CounselingAudiogramAgeType), value);
		}

		private CounselingAudiogramTypicalType GetCounselingAudiogramTypicalType(XElement element)
		{
			if (element == null || element.Attribute("Subtype") == null)
			{
				return CounselingAudiogramTypicalType.Undefined;
			}

			var value = element.Attribute("Subtype").Value;
			return (CounselingAudiogramTypicalType)Enum.Parse(typeof(CounselingAudiogramTypicalType), value);
		}

		private CounselingAudiogram CreateCounselingAudiogram(XElement counselingAudiogramElement)
		{
			if (counselingAudiogramElement == null)
			{
				return null;
			}
			XElement points = counselingAudiogramElement.Element("Points");
			// DescriptionID must be present, or .Value is read on null; it becomes the string ID
			// for the audiogram's name.
			String description = counselingAudiogramElement.Attribute("DescriptionID").Value;

			// Points come sorted by frequency because SortedList keeps its keys ordered.
			SysCurve sysCurve = new SysCurve(ReadPairsFromXML(points));

			sysCurve.Type = CurveTypes.AirConduction;
			return new CounselingAudiogram(description, sysCurve, _ConfigMan.StrServiceManager);
		}

		// parse data from xml to create required pairs for sysCurve
		private SortedList<double, SysCurvePoint> ReadPairsFromXML(XElement pointsElement)
		{
			SortedList<double, SysCurvePoint> points = new SortedList<double, SysCurvePoint>();
			if (pointsElement == null)
			{
				// A missing Points element yields a single NaN point, which
				// CounselingAudiogram.HasValidSysCurve reports as invalid.
				points.Add(Double.NaN, new SysCurvePoint(Double.NaN, Double.NaN));
				return points;
			}

			foreach (XElement point in pointsElement.Elements("Point"))
			{
				double fqCy = Double.NaN, ltSPL = Double.NaN;
				// TryParse writes 0 on failure, overwriting the NaN start value, so an unparsable
				// frequency becomes key 0. AllowThousands lets "1,000" parse as 1000. Two points
				// with the same frequency make SortedList.Add throw.
				Double.TryParse(point.Attribute("frequency").Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fqCy);
				Double.TryParse(point.Attribute("intensity").Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out ltSPL);
				SysCurvePoint sysPoint = new SysCurvePoint(fqCy, ltSPL);

				points.Add(fqCy, sysPoint);
			}

			return points;
		}

		private bool FindByCounselingAudiogramType(XElement element, CounselingAudiogramType type)
		{
			bool foundByType = false;
			if (element == null || element.Attribute("Type") == null || string.IsNullOrEmpty(element.Attribute("Type").Value))
			{
				return foundByType;
			}

			// Exact, case-sensitive match against the enum member name; for example, Type="Age"
			// matches only CounselingAudiogramType.Age.
			return element.Attribute("Type").Value == type.ToString();
		}

		#endregion
		public void Dispose()
		{
			this._CounselingAudiogramElements = null;
		}
	}
}
