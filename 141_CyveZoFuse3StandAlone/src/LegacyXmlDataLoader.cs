/*
 * Reads a previously saved XML host file, whose path comes from the "PreviousXMLHostFile"
 * preference, and turns its contents into audiograms, a patient, session-note text and a
 * fitting-data factory. Initialize must run first: it loads the file into the shared document, and
 * every loader checks or null-propagates that document, so before loading they return an empty
 * list, null or an empty string. Each public loader catches and logs its own exceptions instead of
 * passing them on. Audiogram loading works in steps: it reads each Audiogram element, fills its
 * curves point by point, and then sets flags from the fitting data.
 */
using CyveZo.Fuse2.Domain;
using System.IO;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace CyveZo.Fuse3.StandAlone;

public class LegacyXmlDataLoader
{
    /// <summary>
    /// Used only to build the fitting-data factory from the FittingData element.
    /// </summary>
    private IHostHelper _HostHelper;
    private ICyveZoLogger _Logger;
    /// <summary>
    /// Stays null until Initialize finds the file, and the loaders use null here to mean there is
    /// no data.
    /// </summary>
    private XDocument _MainDocument;
    /// <summary>
    /// Read once at construction, so a later change to the preference is not seen by this instance.
    /// </summary>
    private string _FileName;

    public LegacyXmlDataLoader(IHostHelper hostHelper, ICyveZoLogger logger, IConfigMan configMan)
    {
        this._HostHelper = hostHelper;
        this._Logger = logger;
        this._FileName = configMan.GetApplicationPreference("PreviousXMLHostFile");
    }

    /// <summary>
    /// Returns true only when a document is loaded and XmlHost holds a FittingData child. If the
    /// root is not XmlHost, the exception is logged and the result is false.
    /// </summary>
    public bool HasValidFittingSession()
    {
        var hasFittingSession = false;
        try
        {
            if (this._MainDocument != null)
            {
                var fittingSessionElem = this._MainDocument.Element("XmlHost").Element("FittingData");
                hasFittingSession = fittingSessionElem != null;
            }
        }
        catch (Exception ex)
        {
            CyveZoLogger.Instance.LogException(ex);
        }

        return hasFittingSession;
    }

    /// <summary>
    /// Does nothing when the file does not exist. Parse errors from XDocument.Load are not caught
    /// here and reach the caller.
    /// </summary>
    public void Initialize()
    {
        if (File.Exists(this._FileName))
        {
            this._MainDocument = XDocument.Load(this._FileName, LoadOptions.PreserveWhitespace);
        }
    }

    public IEnumerable<IAudiogram> LoadAudiograms()
    {
        var audiograms = new List<IAudiogram>();
        try
        {
            if (this._MainDocument != null)
            {
                this._Logger.Log(this.GetType().Name + " Loading audiograms", Category.Info);
                var audiogramXElems = this._MainDocument.Element("XmlHost")?.Element("Audiograms")?.Elements("Audiogram");

                // Null-propagation gives null when XmlHost or Audiograms is missing. Swapping in
                // an empty sequence lets the loop run zero times.
                if (audiogramXElems == null)
                {
                    audiogramXElems = [];
                }

                foreach (var element in audiogramXElems)
                {
                    // An EarSide value that Enum.Parse rejects throws from here and ends the loop.
                    // The catch below still returns the audiograms added before it.
                    var ret = this.LoadAudiogramData(element);
                    if (ret != null)
                    {
                        ret.UsingHostAudiogram = ret.HasConventionalData();
                        // Runs after LoadAudiogramData, so the side has already been parsed from
                        // the element's attribute.
                        ret.UsingInSituCurves = this.GetUsingInSitu(ret.Side);
                        audiograms.Add(ret);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            CyveZoLogger.Instance.LogException(ex);
        }

        this._Logger.Log(this.GetType().Name + " Loading audiograms completed: audiograms count = " + audiograms.Count, Category.Info);
        return audiograms;
    }

    /// <summary>
    /// Binaural or other non-monaural sides always get false. For one ear, it finds the
    /// InSituSettings entry whose EarSide is "RIGHT_EAR" or "LEFT_EAR" and reads its UsingInSituAC
    /// flag. If the entry is missing or the text is not a bool, the result is false.
    /// </summary>
    private bool GetUsingInSitu(EarSide side)
    {
        if (!side.IsMonaural())
        {
            return false;
        }

        var result = false;
        var inSituSettingsElements = this._MainDocument.Element("XmlHost")?.Element("FittingData")?.Element("Others")?.Elements("InSituSettings");
        if (inSituSettingsElements != null)
        {
            var sideAttribute = side == EarSide.Right ? "RIGHT_EAR" : "LEFT_EAR";
            var inSituSettings = inSituSettingsElements.FirstOrDefault((XElement x) => x.Attribute("EarSide").Value == sideAttribute);
            var boolAsText = inSituSettings?.Attribute("UsingInSituAC")?.Value;
            if (bool.TryParse(boolAsText, out var boolAsBool))
            {
                result = boolAsBool;
            }
        }

        return result;
    }

    public IFittingDataFactory LoadFittingDataFactory()
    {
        IFittingDataFactory ret = null;
        try
        {
            if (this._MainDocument != null)
            {
                ret = this._HostHelper.CreateFittingDataFactory(this._MainDocument.Element("XmlHost")?.Element("FittingData"));
            }
        }
        catch (Exception ex)
        {
            CyveZoLogger.Instance.LogException(ex);
        }

        return ret;
    }

    /// <summary>
    /// Gives the same result as the parameterless overload, whatever date is passed.
    /// </summary>
    public IFittingDataFactory LoadFittingDataFactory(DateTimeOffset sessionDate)
    {
        return this.LoadFittingDataFactory();
    }

    public string GetSessionNotesContent()
    {
        return this.GetSessionNoteItem("SessionNotes");
    }

    public string GetSessionNotesSubject()
    {
        return this.GetSessionNoteItem("SessionNotesSubject");
    }

    /// <summary>
    /// Reads an attribute of FittingData/Others. Any missing step in the path, or no document at
    /// all, yields an empty string, not null.
    /// </summary>
    private string GetSessionNoteItem(string noteItem)
    {
        return this._MainDocument
            ?.Element("XmlHost")
            ?.Element("FittingData")
            ?.Element("Others")
            ?.Attribute(noteItem)
            ?.Value ?? string.Empty;
    }

    public IPatient LoadPatient()
    {
        object ret = null;
        try
        {
            if (this._MainDocument != null)
            {
                ret = this.LoadPatientData(this._MainDocument.Element("XmlHost").Element("Patient"));
            }
        }
        catch (Exception ex)
        {
            CyveZoLogger.Instance.LogException(ex);
        }

        return ret as IPatient;
    }

    /// <summary>
    /// A missing BirthDate element throws here, and LoadPatient's catch turns that into a null
    /// patient. Text that will not parse gives DateTime.MinValue, and missing name parts become
    /// empty strings.
    /// </summary>
    private IPatient LoadPatientData(XElement patientdata)
    {
        if (!DateTime.TryParse(patientdata.Element("BirthDate").Value, out var birthDate))
        {
            birthDate = DateTime.MinValue;
        };

        var patient = new Patient
        {
            FirstName = patientdata.Element("FirstName")?.Value ?? string.Empty,
            MiddleName = patientdata.Element("MiddleName")?.Value ?? string.Empty,
            LastName = patientdata.Element("LastName")?.Value ?? string.Empty,
            BirthDate = birthDate,
            PatientType = XPlatform.Common.PatientType.Xml
        };

        return patient;
    }

    private IAudiogram LoadAudiogramData(XElement audiogramData)
    {
        if (audiogramData == null)
        {
            return null;
        }

        // The side is read from an attribute, while the curves come from child elements.
        var data = audiogramData.Attribute("EarSide");

        if (string.IsNullOrEmpty(data?.Value))
        {
           this._Logger.Log(this.GetType().Name + string.Format(" Audiogram XmlTokens.EarSide is null: {0}", "EarSide"), Category.Info);
            return null;
        }

        var earSide = (EarSide)Enum.Parse(typeof(EarSide), data.Value);
        var ret = new Audiogram(earSide);

        var ac = audiogramData.Element("AirConduction");
        var inSituAc = audiogramData.Element("InSituAirConduction");
        var bc = audiogramData.Element("BoneConduction");
        var ld = audiogramData.Element("LoudnessDiscomfort");
        var inSituLd = audiogramData.Element("InSitueLoudnessDiscomfort");
        var mc = audiogramData.Element("MostComfortable");

        // Each curve element is optional. A missing element leaves that curve unset, while a
        // present but empty element gives a curve with no points.
        if (ac != null)
        {
            var curve = new AudiogramCurve(AudiogramCurveType.AirConduction);
            this.LoadPoints(curve, ac);
            ret.SetConventionalACCurve(curve);
        }

        if (inSituAc != null)
        {
            var curve = new AudiogramCurve(AudiogramCurveType.AC_insitu);
            this.LoadPoints(curve, inSituAc);
            ret.SetInSituACCurve(curve);
        }

        if (bc != null)
        {
            var curve = new AudiogramCurve(AudiogramCurveType.BoneConduction);
            this.LoadPoints(curve, bc);
            ret.BoneConduction = curve;
        }

        if (ld != null)
        {
            var curve = new AudiogramCurve(AudiogramCurveType.UCL);
            this.LoadPoints(curve, ld);
            ret.SetConventionalLDLCurve(curve);
        }

        if (inSituLd != null)
        {
            var curve = new AudiogramCurve(AudiogramCurveType.UCL_insitu);
            this.LoadPoints(curve, inSituLd);
            ret.SetInSituLDLCurve(curve);
        }

        if (mc != null)
        {
            var curve = new AudiogramCurve(AudiogramCurveType.MostComfortable);
            this.LoadPoints(curve, mc);
            ret.MostComfortable = curve;
        }

        var createDateElem = audiogramData.Element("CreationDate");
        if (createDateElem != null)
        {
            this._Logger.Log(this.GetType().Name + " Audiogram CreateDate XElement = " + createDateElem, Category.Info);
            // Parsed with the invariant culture, so the saved format does not depend on the
            // machine's locale. Text that cannot be parsed becomes MinValue.
            if (!DateTimeOffset.TryParse(createDateElem.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var createDate))
            {
                createDate = DateTimeOffset.MinValue;
            }

            // Taking DateTime keeps the clock time as written and drops the offset.
            ret.CreationDate = createDate.DateTime;
        }

        return ret;
    }

    /// <summary>
    /// Appends to the curve's existing points in document order and does not clear them first.
    /// </summary>
    private void LoadPoints(IAudiogramCurve curve, XElement element)
    {
        if (curve == null || element == null)
        {
            return;
        }

        foreach (var item in element.Elements("Point"))
        {
            var xElemFrequency = item.Attribute("Frequency");
            var xElemIntensity = item.Attribute("Intensity");
            var xElemMaskingIntensity = item.Attribute("MaskingIntensity");
            var xElemIsMasked = item.Attribute("IsMasked");
            var xElemIsNoResponse = item.Attribute("IsNoResponse");

            // A Point is skipped silently unless all five attributes are present, even when some
            // of them are empty.
            if (xElemFrequency != null && xElemIntensity != null && xElemMaskingIntensity != null && xElemIsMasked != null && xElemIsNoResponse != null)
            {
                // XmlConvert uses XML Schema formats that do not depend on culture. An empty or
                // out-of-range frequency, beyond the Int16 range, throws.
                short frequency = XmlConvert.ToInt16(xElemFrequency.Value);
                double intensity = double.NaN;
                // Empty numeric text becomes NaN instead of 0. For example, Frequency="1000" with
                // Intensity="" adds a point at 1000 whose intensity is NaN.
                if (!string.IsNullOrEmpty(xElemIntensity.Value))
                {
                    intensity = XmlConvert.ToDouble(xElemIntensity.Value);
                }

                double maskingIntensity = double.NaN;
                if (!string.IsNullOrEmpty(xElemMaskingIntensity.Value))
                {
                    maskingIntensity = XmlConvert.ToDouble(xElemMaskingIntensity.Value);
                }

                var isMasked = false;
                // Empty flag text means false. Otherwise XmlConvert accepts "true", "false", "1"
                // or "0".
                if (!string.IsNullOrEmpty(xElemIsMasked.Value))
                {
                    isMasked = XmlConvert.ToBoolean(xElemIsMasked.Value);
                }

                var noResponse = false;
                if (!string.IsNullOrEmpty(xElemIsNoResponse.Value))
                {
                    noResponse = XmlConvert.ToBoolean(xElemIsNoResponse.Value);
                }

                var point = new AudiogramPoint(frequency, intensity)
                {
                    MaskingIntensity = maskingIntensity,
                    IsMasked = isMasked,
                    IsNoResponse = noResponse
                };

                curve.CurvePoints.Add(point);
            }
        }
    }
}
