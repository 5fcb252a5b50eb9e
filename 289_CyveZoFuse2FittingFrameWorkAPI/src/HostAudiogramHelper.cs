/*
 * Converts a session's per-ear audiogram to and from an XML "Audiogram" element, and merges
 * audiogram XML that is read back in with the session's host audiograms. On write, each curve is
 * resampled onto a fixed frequency grid, and each grid point becomes a "Point" element with five
 * attributes. On read, the same element and attribute names are parsed back into a new Audiogram.
 * The two load methods parse, then reconcile by creation date against the session's
 * HostAudiograms, and only then store the result as the session's Left or Right audiogram. Writer
 * and reader share the element names, so a name changed on one side must change on the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.HostData;
using CyveZo.Fuse3.Exceptions;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
	/// <summary>
	/// Holds no state; each call works only on its arguments and the session passed in.
	/// </summary>
	internal class HostAudiogramHelper
	{		
		/// <summary>
		/// Returns null for a null session, a side that is not monaural, or a side with no
		/// audiogram. Otherwise it returns CreationDate followed by one child element per curve,
		/// each added even when it holds no points.
		/// </summary>
		public XElement CreateAudiogramElement(ISession session, EarSide side, bool isSwitchedFromLegacy)
		{
			if(session == null || !side.IsMonaural())
			{
				return null;
			}

			var audiogram = side.Equals(EarSide.Left) ? session.LeftAudiogram : session.RightAudiogram;
			// Binds the legacy flag once so every curve is resampled onto the same frequency grid.
			// A null point collection yields null, which the checks below skip, leaving that curve
			// element empty.
			Func<System.Collections.ObjectModel.ObservableCollection<IPoint>, IEnumerable<XElement>> pointcollapser = (points) => MakePointElements(points, isSwitchedFromLegacy);
			XElement returnValue = null;
			if(audiogram != null)
			{				
				returnValue = new XElement("Audiogram", new XAttribute("EarSide", audiogram.Side));
				XElement airElement = new XElement("AirConduction");
				XElement inSituAirElement = new XElement("InSituAirConduction");
				XElement boneElement = new XElement("BoneConduction");
				XElement ldlElement = new XElement("LoudnessDiscomfort");
				// The spelling "InSitueLoudnessDiscomfort" is matched by LoadAudiogramData, so it
				// must stay identical on both sides.
				XElement inSituLdlElement = new XElement("InSitueLoudnessDiscomfort");
				XElement mostComfyElement = new XElement("MostComfortable");
				XElement createDateElement = null;
				// A saved session timestamp takes precedence over the audiogram's own date, except
				// when switching from legacy, where the audiogram's date is kept.
				if(session.TimestampSave.HasValue && !isSwitchedFromLegacy)
				{
					createDateElement = new XElement("CreationDate", session.TimestampSave.Value);
				}
				else
				{
					createDateElement = new XElement("CreationDate", audiogram.CreationDate);
				}

				var conCurve = audiogram.GetConventionalACCurve();
				var conAirElements = pointcollapser(conCurve.CurvePoints);
				if(conAirElements != null)
				{
					airElement.Add(conAirElements);
				}

				var inSituACCurve = audiogram.GetInSituACCurve();
				var inSituAirElements = pointcollapser(inSituACCurve.CurvePoints);
				if(inSituAirElements != null)
				{
					inSituAirElement.Add(inSituAirElements);
				}

				var boneCurve = audiogram.BoneConduction;
				var boneElements = pointcollapser(boneCurve.CurvePoints);
				if(boneElements != null)
				{
					boneElement.Add(boneElements);
				}

				var convLdlCurve = audiogram.GetConventionalLDLCurve();
				var convLdlElements = pointcollapser(convLdlCurve.CurvePoints);
				if(convLdlElements != null)
				{
					ldlElement.Add(convLdlElements);
				}

				var inSituLdlCurve = audiogram.GetInSituLDLCurve();
				var inSituLdlElements = pointcollapser(inSituLdlCurve.CurvePoints);
				if(inSituLdlElements != null)
				{
					inSituLdlElement.Add(inSituLdlElements);
				}
				var comfyCurve = audiogram.MostComfortable;
				var comfyElements = pointcollapser(comfyCurve.CurvePoints);
				if(comfyElements != null)
				{
					mostComfyElement.Add(comfyElements);
				}
				returnValue.Add(createDateElement, airElement, inSituAirElement, boneElement, ldlElement, inSituLdlElement, mostComfyElement);				
			}
			return returnValue;
		}
		
		/// <summary>
		/// Returns true whenever reconciliation yields an audiogram, whatever curves it holds. A
		/// null element, one without an EarSide value, or a non-monaural side gives false and
		/// leaves the session untouched.
		/// </summary>
		public bool LoadOthersAudiogramsToSessionLegacy(ISession session, EarSide side, XElement audiogramXMLData, bool isInsituUsed = false)
		{
			bool returnValue = false;
			// LoadAudiogramData only ever returns an Audiogram or null, so the cast keeps the
			// value it got.
			var audioramData = LoadAudiogramData(audiogramXMLData) as Audiogram;
			var reconciledAudiogram = ReconcileToSessionAudiogram(session, side, audioramData, isInsituUsed);
			if(reconciledAudiogram != null)
			{
				if(side == EarSide.Right)
				{
					session.RightAudiogram = reconciledAudiogram;
				}
				else if(side == EarSide.Left)
				{
					session.LeftAudiogram = reconciledAudiogram;
				}
				returnValue = true;
			}
			return returnValue;
		}

		/// <summary>
		/// Same as the legacy load, except the result is stored only when it has conventional data
		/// or is flagged to use in-situ curves; otherwise it returns false and the session keeps
		/// its audiogram.
		/// </summary>
		public bool LoadOthersAudiogramsToSessionNew(ISession session, EarSide side, XElement audiogramXMLData, bool useInsitu = false)
		{
			bool returnValue = false;
			var audioramData = LoadAudiogramData(audiogramXMLData) as Audiogram;
			var reconciledAudiogram = ReconcileToSessionAudiogram(session, side, audioramData, useInsitu);
			if(reconciledAudiogram != null)
			{
				if(reconciledAudiogram.HasConventionalData() || reconciledAudiogram.UsingInSituCurves)
				{
					if(side == EarSide.Right)
					{
						session.RightAudiogram = reconciledAudiogram;
					}
					else if(side == EarSide.Left)
					{
						session.LeftAudiogram = reconciledAudiogram;
					}
					returnValue = true;
				}
			}
			return returnValue;
		}

		/// <summary>
		/// When there is no host audiogram, or the loaded one is strictly newer, that same loaded
		/// object is returned with its flags changed. Otherwise a copy of the host audiogram is
		/// returned, taking only the loaded in-situ curves, with in-situ use switched off and the
		/// host's date. Equal creation dates therefore keep the host data. A null loaded audiogram
		/// returns null.
		/// </summary>
		public Audiogram ReconcileToSessionAudiogram(ISession session, EarSide side, Audiogram otherAudiogram, bool isInsituUsed = false)
		{
			if(!side.IsMonaural())
			{
				return null;
			}
			var sessionAudiogram = (side == EarSide.Left)? session.HostAudiograms[EarSide.Left] : session.HostAudiograms[EarSide.Right];
			Audiogram newSessionAudiogram = null;			
			if(otherAudiogram != null)
			{
				if(sessionAudiogram == null || otherAudiogram.CreationDate > sessionAudiogram.CreationDate)
				{
					newSessionAudiogram =  otherAudiogram;
					newSessionAudiogram.UsingHostAudiogram = true;
					newSessionAudiogram.UsingInSituCurves = isInsituUsed;
				}
				// We use host audiogram if newer or equal
				else if(sessionAudiogram != null)
				{
					// A new instance receives the host values, so the curve, flag and date updates
					// below are made on it rather than on the session's host audiogram object.
					newSessionAudiogram = new Audiogram(side);
					newSessionAudiogram.CopyAudiogramValues(sessionAudiogram);					
					newSessionAudiogram.SetInSituACCurve(otherAudiogram.GetInSituACCurve());
					newSessionAudiogram.SetInSituLDLCurve(otherAudiogram.GetInSituLDLCurve());
					newSessionAudiogram.UsingInSituCurves = false;
					newSessionAudiogram.UsingHostAudiogram = true;
					newSessionAudiogram.CreationDate = sessionAudiogram.CreationDate;
				}
			}
			return newSessionAudiogram;
		}

		/// <summary>
		/// Builds an Audiogram from the element; a null element or a missing or empty EarSide gives
		/// null. Each curve child is optional, and an absent one leaves that part of the new
		/// Audiogram as its constructor set it.
		/// </summary>
		private IAudiogram LoadAudiogramData(XElement audiogramData)
		{
			if(audiogramData == null)
			{
				return null;
			}
			var sideData = audiogramData.Attribute("EarSide");
			if(sideData == null || string.IsNullOrEmpty(sideData.Value))
			{
				return null;
			}
			// Enum.Parse accepts a member name or a number and throws ArgumentException for any
			// other text, so a bad EarSide value throws rather than returning null.
			var side = (EarSide)Enum.Parse(typeof(EarSide), sideData.Value);
			Audiogram audiogram = new Audiogram(side);
			XElement createDateElement = audiogramData.Element("CreationDate");
			XElement airElement = audiogramData.Element("AirConduction");
			XElement inSituAirElement = audiogramData.Element("InSituAirConduction");
			XElement boneElement = audiogramData.Element("BoneConduction");
			XElement ldlElement = audiogramData.Element("LoudnessDiscomfort");
			XElement inSituLdlElement = audiogramData.Element("InSitueLoudnessDiscomfort");
			XElement mostComfyElement = audiogramData.Element("MostComfortable");							


			if(createDateElement != null)
			{

				// The DateTime property drops the offset, keeping the clock time as parsed or as
				// converted to local time.
				audiogram.CreationDate = this.GetAudiogramCreationDate(createDateElement).DateTime;
			}
			if(airElement != null)
			{
				IAudiogramCurve airCurve = new AudiogramCurve(AudiogramCurveType.AirConduction);
				LoadPoints(airCurve, airElement);
				audiogram.SetConventionalACCurve(airCurve);
			}
			if(inSituAirElement != null)
			{
				IAudiogramCurve inSituAirCurve = new AudiogramCurve(AudiogramCurveType.AC_insitu);
				LoadPoints(inSituAirCurve, inSituAirElement);
				audiogram.SetInSituACCurve(inSituAirCurve);
			}
			if(boneElement != null)
			{
				IAudiogramCurve boneCurve = new AudiogramCurve(AudiogramCurveType.BoneConduction);
				LoadPoints(boneCurve, boneElement);
				audiogram.BoneConduction = boneCurve;
			}
			if(ldlElement != null)
			{
				IAudiogramCurve ldlCurve = new AudiogramCurve(AudiogramCurveType.UCL);
				LoadPoints(ldlCurve, ldlElement);
				audiogram.SetConventionalLDLCurve(ldlCurve);
			}
			if(inSituLdlElement != null)
			{
				IAudiogramCurve inSituLdlCurve = new AudiogramCurve(AudiogramCurveType.UCL_insitu);
				LoadPoints(inSituLdlCurve, inSituLdlElement);
				audiogram.SetInSituLDLCurve(inSituLdlCurve);
			}
			if(mostComfyElement != null)
			{
				IAudiogramCurve mostComfyCurve = new AudiogramCurve(AudiogramCurveType.MostComfortable);
				LoadPoints(mostComfyCurve, mostComfyElement);
				audiogram.MostComfortable = mostComfyCurve;		
			}
			return audiogram;
		}

		/// <summary>
		/// Parses the CreationDate text with the UI culture first and falls back to the original
		/// current culture. Only a fallback success is converted to local time. If both parses
		/// fail, TryParse leaves DateTimeOffset.MinValue.
		/// </summary>
		private DateTimeOffset GetAudiogramCreationDate(XElement createDateElement)
		{
			DateTimeOffset createDate = DateTimeOffset.MinValue;
			var culture = System.Globalization.CultureInfo.CurrentCulture;
			var uiCulture = System.Globalization.CultureInfo.CurrentUICulture;
			// Both parses run while this thread's current culture is the UI culture; the original
			// culture is restored before returning.
			System.Globalization.CultureInfo.CurrentCulture = uiCulture;
			// The second TryParse runs only when the first fails, because of short-circuit
			// evaluation.
			if(!DateTimeOffset.TryParse(createDateElement.Value, uiCulture, System.Globalization.DateTimeStyles.None, out createDate) && DateTimeOffset.TryParse(createDateElement.Value, culture, System.Globalization.DateTimeStyles.None, out createDate))
			{
				 // The date was saved with a local time offset but in another culture.
				createDate = createDate.ToLocalTime();
			}
			System.Globalization.CultureInfo.CurrentCulture = culture;
			return createDate;
		}
				
		/// <summary>
		/// Appends one point per "Point" child that carries all five attributes; a point missing
		/// any of them is skipped without error. Does nothing for a null curve or element.
		/// </summary>
		private void LoadPoints(IAudiogramCurve curve, XElement element)
		{
			if(curve == null || element == null)
			{
				return;
			}
			foreach (var pointElement in element.Elements("Point"))
			{
				var pointElementFrequenceAttribute = pointElement.Attribute("Frequency");
				var pointElementIntensityAttribute = pointElement.Attribute("Intensity");
				var pointElementMaskingIntensityAttribute = pointElement.Attribute("MaskingIntensity");
				var pointElementIsMaskedAttribute = pointElement.Attribute("IsMasked");
				var pointElementIsNoResponseAttribute = pointElement.Attribute("IsNoResponse");
				if(pointElementFrequenceAttribute != null && pointElementIntensityAttribute != null  && pointElementMaskingIntensityAttribute != null && pointElementIsMaskedAttribute != null && pointElementIsNoResponseAttribute != null)
				{
					// Frequency must be a whole number within the short range. Empty or other text
					// makes XmlConvert throw, unlike the fields below, which fall back to defaults
					// when empty.
					var frequency = XmlConvert.ToInt16(pointElementFrequenceAttribute.Value);
					double intensity = double.NaN;
					// An empty Intensity or MaskingIntensity becomes NaN, and empty flags become
					// false. The writer formats values through XAttribute, which uses XmlConvert,
					// so a written NaN comes back as "NaN" text and parses to NaN.
					if(!string.IsNullOrEmpty(pointElementIntensityAttribute.Value))
					{
						intensity = XmlConvert.ToDouble(pointElementIntensityAttribute.Value);
					}
					double maskingIntensity = double.NaN;
					if(!string.IsNullOrEmpty(pointElementMaskingIntensityAttribute.Value))
					{
						maskingIntensity = XmlConvert.ToDouble(pointElementMaskingIntensityAttribute.Value);
					}
					bool isMasked = false;
					if(!string.IsNullOrEmpty(pointElementIsMaskedAttribute.Value))
					{
						isMasked = XmlConvert.ToBoolean(pointElementIsMaskedAttribute.Value);
					}
					bool isNoResponse = false;
					if(!string.IsNullOrEmpty(pointElementIsNoResponseAttribute.Value))
					{
						isNoResponse = XmlConvert.ToBoolean(pointElementIsNoResponseAttribute.Value);
					}
					IAudiogramPoint point = new AudiogramPoint(frequency, intensity) { MaskingIntensity = maskingIntensity, IsMasked = isMasked, IsNoResponse = isNoResponse };
					curve.CurvePoints.Add(point);
				}
			}
		}
		
		/// <summary>
		/// Resamples a curve onto a fixed frequency grid, so the output has exactly one point per
		/// grid frequency, in grid order. Input points at frequencies outside the grid are dropped,
		/// and only the first point at a repeated frequency is used. A null collection returns
		/// null.
		/// </summary>
		private System.Collections.ObjectModel.ObservableCollection<IAudiogramPoint> GetCurvePointsForStorage(System.Collections.ObjectModel.ObservableCollection<IPoint> points, bool isLegacy)
		{
			System.Collections.ObjectModel.ObservableCollection<IAudiogramPoint> returnValue = null;
			if(points != null)
			{
				returnValue = new System.Collections.ObjectModel.ObservableCollection<IAudiogramPoint>();
				// Legacy output uses the AudiogramFrequencies grid, otherwise
				// StorageAudiogramFrequencies, so the set of written points depends on the flag.
				short[] frequencies = isLegacy ? CurveConstants.AudiogramFrequencies : CurveConstants.StorageAudiogramFrequencies;
				foreach (var frequency in frequencies)
				{
					AudiogramPoint newpoint = new AudiogramPoint(frequency);
					// Example: input points at 500 and 1000 on a grid holding 250, 500 and 1000
					// give three outputs. The 250 point keeps whatever the
					// AudiogramPoint(frequency) constructor set, and the other two copy intensity,
					// masking and response flags.
					var pointAtFrequency = points.FirstOrDefault(p1 => p1.Frequency == frequency);
					if(pointAtFrequency != null)
					{
						newpoint.Intensity = pointAtFrequency.Intensity;
						newpoint.MaskingIntensity = (pointAtFrequency as IAudiogramPoint).MaskingIntensity;
						newpoint.IsMasked = (pointAtFrequency as IAudiogramPoint).IsMasked;
						newpoint.IsNoResponse = (pointAtFrequency as IAudiogramPoint).IsNoResponse;
					}
					returnValue.Add(newpoint);
				}
			}
			return returnValue;
		}
		
		/// <summary>
		/// Returns null only when the point collection is null; an empty collection still yields
		/// one Point element per grid frequency.
		/// </summary>
		private IEnumerable<XElement> MakePointElements(System.Collections.ObjectModel.ObservableCollection<IPoint> points, bool isLegacy)
		{
			IEnumerable<XElement> returnValue = null;
			var curvePoints = GetCurvePointsForStorage(points, isLegacy);
			if(curvePoints != null)
			{
				// The query is deferred: the Point elements are created when XElement.Add
				// enumerates it in CreateAudiogramElement.
				returnValue = from p in curvePoints
							  select new XElement("Point",
								   new XAttribute("Frequency", p.Frequency),
								   new XAttribute("Intensity", p.Intensity),
								   new XAttribute("MaskingIntensity", p.MaskingIntensity),
								   new XAttribute("IsMasked", p.IsMasked),
							   new XAttribute("IsNoResponse", p.IsNoResponse)
								   );							 
			}
			return returnValue;
		}
	}
}
