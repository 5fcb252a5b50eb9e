/*
 * Keeps a fitting-host record in an in-memory XDocument and writes it to the file named by
 * FileName. The document has an XmlHost root holding an Audiograms list, a Patient element and a
 * FittingData element. Subclasses supply the file name and InitializeHost. The load methods read
 * from MainDocument, and Save rebuilds the whole document from its arguments before writing it
 * out. Most public members catch exceptions, log them through the static logger, and return a
 * default (false, null or an empty list). TerminateHost raises HostClosing and drops the document,
 * so later loads return nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using Category = CyveZo.XPlatform.Logging.Interfaces.Category;

namespace CyveZo.Fuse2.XML.Host
{
    public abstract class XMLHostBase : IHost
    {
        /// <summary>
        /// Turns the FittingData element into a fitting-data factory when loading, and turns a
        /// factory back into an element when saving.
        /// </summary>
        private readonly IHostHelper _HostHelper;
        /// <summary>
        /// Used for informational trace messages; exceptions go to the static CyveZoLogger.Instance
        /// instead.
        /// </summary>
        private readonly ICyveZoLogger _Logger;
        private readonly IPreferenceService _PreferenceService;
        /// <summary>
        /// Written as attributes on the root element by Save; the load methods do not read them
        /// back.
        /// </summary>
        private readonly string _MajorVersion;
        private readonly string _MinorVersion;

        /// <summary>
        /// Element and attribute names shared by the read and write paths. Renaming any of them
        /// would stop files written earlier from loading that part of the data.
        /// </summary>
        private static class XmlTokens
        {
            public const string XmlHost = "XmlHost";
            public const string Audiograms = "Audiograms";
            public const string Audiogram = "Audiogram";
            public const string MajorVersion = "MajorVersion";
            public const string MinorVersion = "MinorVersion";
            public const string Patient = "Patient";
            public const string FittingData = "FittingData";
            public const string EarSide = "EarSide";
            public const string AirConduction = "AirConduction";
            public const string InSituAirConduction = "InSituAirConduction";
            public const string BoneConduction = "BoneConduction";
            public const string LoudnessDiscomfort = "LoudnessDiscomfort";
            public const string InSituLoudnessDiscomfort = "InSitueLoudnessDiscomfort";
            public const string MostComfortable = "MostComfortable";
            public const string Point = "Point";
            public const string Frequency = "Frequency";
            public const string Intensity = "Intensity";
            public const string MaskingIntensity = "MaskingIntensity";
            public const string IsMasked = "IsMasked";
            public const string IsNoResponse = "IsNoResponse";
            public const string FirstName = "FirstName";
            public const string MiddleName = "MiddleName";
            public const string LastName = "LastName";
            public const string BirthDate = "BirthDate";
            public const string ProductElementName = "Product";
            public const string CreationDate = "CreationDate";
            public const string Others = "Others";
            public const string InSituSettings = "InSituSettings";
            public const string UsingInSituAC = "UsingInSituAC";
            public const string SessionNotes = "SessionNotes";
            public const string SessionNotesSubject = "SessionNotesSubject";
            public const string PatientNumber = "PatientNumber";

        }

        /// <summary>
        /// Path that Save writes MainDocument to.
        /// </summary>
        protected abstract string FileName { get; set; }

        protected XMLHostBase(IHostHelper hostHelper, ICyveZoLogger logger, IPreferenceService preferenceService)
        {
            _HostHelper = hostHelper;
            _Logger = logger;
            _MajorVersion = "1";
            _MinorVersion = "0";
            _PreferenceService = preferenceService;
        }

        public string SessionNotesContent => GetSessionNoteItem(XmlTokens.SessionNotes);
        public string SessionNotesSubject => GetSessionNoteItem(XmlTokens.SessionNotesSubject);

        /// <summary>
        /// Reports true only when the document has an XmlHost root with a FittingData child. A
        /// document without XmlHost throws inside the try, and that is logged and reported as
        /// false.
        /// </summary>
        public Task<bool> HasValidFittingSession()
        {
            var result = false;
            try
            {
                if (MainDocument != null)
                {
                    var sessionData = MainDocument.Element("XmlHost").Element("FittingData");
                    result = sessionData != null;
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }

            return Task.FromResult(result);
        }
        public event EventHandler HostClosing;
        public event EventHandler AudiogramChanged;
        public event EventHandler HostItemRemoved;

        protected XDocument MainDocument { get; set; }

        public abstract Task<bool> InitializeHost();

        /// <summary>
        /// The event is raised only when there are subscribers, but the document is cleared in
        /// either case. After this, the load methods find MainDocument null and return empty
        /// results.
        /// </summary>
        public Task TerminateHost()
        {
            try
            {
                if (HostClosing != null)
                {
                    _Logger.Log($"{GetType().Name} Host Closing", Category.Info);
                    var e = new HostEventArgs("XML Host Closing");
                    HostClosing(this, e);
                }
                MainDocument = null;
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Ignores all of its arguments and always reports success.
        /// </summary>
        public Task<bool> SelectTransparently(long patientId, long sessionId, Guid? guid, DateTimeOffset? dateTimeOffset)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Audiograms that LoadAudiogramData rejects (for example, one with no EarSide) are
        /// skipped. An exception part way through, such as an unknown ear-side name, ends the loop,
        /// but the audiograms already added are still returned.
        /// </summary>
        public Task<IList<IAudiogram>> LoadAudiograms(IPatient patient = null)
        {
            IList<IAudiogram> audiogramCollection = new List<IAudiogram>();
            try
            {
                if (MainDocument != null)
                {
                    _Logger.Log($"{GetType().Name} Loading audiograms", Category.Info);
                    var audioGramElementCollection = MainDocument.Element(XmlTokens.XmlHost)?.Element(XmlTokens.Audiograms)
                        ?.Elements(XmlTokens.Audiogram);
                    foreach (var element in audioGramElementCollection ?? Array.Empty<XElement>())
                    {
                        var audiogram = LoadAudiogramData(element);
                        if (audiogram != null)
                        {
                            // Each audiogram is flagged as using host data when it has
                            // conventional data, and its in-situ flag is looked up in the
                            // FittingData settings for its ear.
                            audiogram.UsingHostAudiogram = audiogram.HasConventionalData();
                            audiogram.UsingInSituCurves = GetUsingInSitu(audiogram.Side);
                            audiogramCollection.Add(audiogram);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.LogException(e);
            }
            _Logger.Log($"{GetType().Name} Loading audiograms completed: audiograms count = {audiogramCollection.Count}", Category.Info);
            return Task.FromResult(audiogramCollection);
        }

        /// <summary>
        /// Binaural or other non-monaural sides always yield false. For monaural sides, Right looks
        /// for the InSituSettings element whose EarSide is "RIGHT_EAR", and every other monaural
        /// side looks for "LEFT_EAR". Each InSituSettings element must carry an EarSide attribute,
        /// because its value is read directly.
        /// </summary>
        private bool GetUsingInSitu(EarSide side)
        {
            if (!side.IsMonaural())
            {
                return false;
            }

            var insituACFlag = false;
            var insituSettingsList = MainDocument.Element(XmlTokens.XmlHost)?.Element(XmlTokens.FittingData)
                ?.Element(XmlTokens.Others)?.Elements(XmlTokens.InSituSettings);

            if (insituSettingsList != null)
            {
                var sideAttribute = side == EarSide.Right ? "RIGHT_EAR" : "LEFT_EAR";
                var insituSetting = insituSettingsList
                    .FirstOrDefault(x => x.Attribute(XmlTokens.EarSide).Value == sideAttribute);

                var insituACStr = insituSetting?.Attribute(XmlTokens.UsingInSituAC)?.Value;
                // bool.TryParse accepts "true" or "false" in any letter case. A missing attribute,
                // a missing matching setting, or any other text leaves the flag false.
                if (bool.TryParse(insituACStr, out var i))
                {
                    insituACFlag = i;
                }
            }

            return insituACFlag;

        }

        public Task<IFittingDataFactory> LoadFittingDataFactory()
        {
            IFittingDataFactory retVal = null;
            try
            {
                if (MainDocument != null)
                {
                    // The FittingData element may be null here when the document lacks it; what
                    // the factory is then built from is up to the helper.
                    retVal = _HostHelper.CreateFittingDataFactory(MainDocument.Element(XmlTokens.XmlHost)
                        ?.Element(XmlTokens.FittingData));
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }

            return Task.FromResult(retVal);
        }

        /// <summary>
        /// The session date is ignored because the file holds only one session.
        /// </summary>
        public Task<IFittingDataFactory> LoadFittingDataFactory(DateTimeOffset sessionDate)
        {
            return LoadFittingDataFactory();
        }

        /// <summary>
        /// Returns null when there is no document or when reading throws. For example, the empty
        /// Patient element that Save writes for a null patient has no BirthDate, so LoadPatientData
        /// throws, and the result is null.
        /// </summary>
        public Task<IPatient> LoadPatient()
        {
            object patient = null;
            try
            {
                if (MainDocument != null)
                {
                    patient = LoadPatientData(MainDocument.Element(XmlTokens.XmlHost).Element(XmlTokens.Patient));
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }

            return Task.FromResult(patient as IPatient);
        }

        public Task<bool> Save(IPatient patient = null, IFittingDataFactory dataFactory = null,
            IAudiogram leftAudiogram = null, IAudiogram rightAudiogram = null,
            string leftProductName = null, string rightProductName = null,
            HostSaveType leftHostSaveType = HostSaveType.InOffice, HostSaveType rightHostSaveType = HostSaveType.InOffice,
            string noteSubject = null, string notes = null, string patientNotes = null,
            DateTimeOffset modificationDate = default(DateTimeOffset), string clinicianReportFile = null)
        {
            // Any failure leaves the result false. MainDocument may still have been replaced in
            // memory even if writing the file failed.
            var retVal = false;
            if (modificationDate == default(DateTimeOffset))
            {
                modificationDate = DateTimeOffset.Now;
            }
            try
            {
                if (MainDocument == null)
                {
                    MainDocument = new XDocument();
                }
                //save file
                MainDocument.RemoveNodes();
                // A null audiogram produces a null element, which XElement ignores, so the
                // Audiograms list holds zero, one or two entries.
                MainDocument.Add(new XElement(XmlTokens.XmlHost, new XAttribute(XmlTokens.MajorVersion, _MajorVersion),
                    new XAttribute(XmlTokens.MinorVersion, _MinorVersion),
                    new XElement(XmlTokens.Audiograms, CreateAudiogramElement(leftAudiogram),
                        CreateAudiogramElement(rightAudiogram)),
                    CreatePatientElement(patient), _HostHelper.ConvertFittingDataToXElement(dataFactory)));

                MainDocument.Save(FileName);
                retVal = true;
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }

            return Task.FromResult(retVal);
        }

        /// <summary>
        /// This host has no patient identifiers, so this operation and the next two throw. Callers
        /// must not invoke them.
        /// </summary>
        public Task<long> GetCurrentPatientId()
        {
            throw new NotSupportedException();
        }

        public void UseLatestSession()
        {
            throw new NotSupportedException();
        }

        public Task SetPatientExtendedInfo(IPatientExtendedInfo extendedInfo)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Always returns an empty list.
        /// </summary>
        public Task<List<Audiograms>> LoadHostAudiograms(IPatient patient)
        {
            return Task.FromResult(new List<Audiograms>());
        }

        #region Private Methods

        /// <summary>
        /// BirthDate must be present, because its Value is read without a null check. Text that
        /// DateTime.TryParse (current culture) cannot read becomes DateTime.MinValue. The name
        /// elements are optional and default to empty strings.
        /// </summary>
        private IPatient LoadPatientData(XElement patientdata)
        {
            if (!DateTime.TryParse(patientdata.Element(XmlTokens.BirthDate).Value, out var birthDate))
            {
                birthDate = DateTime.MinValue;
            }

            IPatient patient = new Patient();
            patient.FirstName = patientdata.Element(XmlTokens.FirstName)?.Value ?? string.Empty;
            patient.MiddleName = patientdata.Element(XmlTokens.MiddleName)?.Value ?? string.Empty;
            patient.LastName = patientdata.Element(XmlTokens.LastName)?.Value ?? string.Empty;
            patient.BirthDate = birthDate;
            // Patients read from the file are always marked as XML patients. PatientNumber is written on
            // save but not read back.
            patient.PatientType = PatientType.Xml;
            return patient;
        }

        /// <summary>
        /// Returns null for a null element or a missing or empty EarSide, so the caller can skip
        /// that audiogram.
        /// </summary>
        private IAudiogram LoadAudiogramData(XElement audiogramData)
        {
            if (audiogramData == null)
            {
                return null;
            }

            var earSideText = audiogramData.Attribute(XmlTokens.EarSide);
            if (string.IsNullOrEmpty(earSideText?.Value))
            {
                _Logger.Log($"{GetType().Name}" + $" Audiogram XmlTokens.EarSide is null: {XmlTokens.EarSide}",
                    Category.Info);
                return null;
            }

            // Enum.Parse is case-sensitive and throws on a name it does not know. Save writes the
            // side's enum name, so files this class writes parse back.
            var side = (EarSide)Enum.Parse(typeof(EarSide), earSideText.Value);
            var daudiogram = new Audiogram(side);

            var acCurveElement = audiogramData.Element(XmlTokens.AirConduction);
            var insituAcCurveElement = audiogramData.Element(XmlTokens.InSituAirConduction);
            var bcCurveElement = audiogramData.Element(XmlTokens.BoneConduction);
            var ldlCurveElement = audiogramData.Element(XmlTokens.LoudnessDiscomfort);
            var insituLdlCurveElement = audiogramData.Element(XmlTokens.InSituLoudnessDiscomfort);
            var mctCurveElement = audiogramData.Element(XmlTokens.MostComfortable);

            // Each curve is built only when its element exists; an absent element leaves that
            // curve as the Audiogram constructor set it. Save always writes all six elements, so a
            // reloaded audiogram gets all six curves, some of them possibly empty.
            if (acCurveElement != null)
            {
                var acCurve = new AudiogramCurve(AudiogramCurveType.AirConduction);
                LoadPoints(acCurve, acCurveElement);
                daudiogram.SetConventionalACCurve(acCurve);
            }

            if (insituAcCurveElement != null)
            {
                var insituAcCurve = new AudiogramCurve(AudiogramCurveType.AC_insitu);
                LoadPoints(insituAcCurve, insituAcCurveElement);
                daudiogram.SetInSituACCurve(insituAcCurve);
            }

            if (bcCurveElement != null)
            {
                var boneConduction = new AudiogramCurve(AudiogramCurveType.BoneConduction);
                LoadPoints(boneConduction, bcCurveElement);
                daudiogram.BoneConduction = boneConduction;
            }

            if (ldlCurveElement != null)
            {
                var ldlCurve = new AudiogramCurve(AudiogramCurveType.UCL);
                LoadPoints(ldlCurve, ldlCurveElement);
                daudiogram.SetConventionalLDLCurve(ldlCurve);
            }

            if (insituLdlCurveElement != null)
            {
                var insituLdlCurve = new AudiogramCurve(AudiogramCurveType.UCL_insitu);
                LoadPoints(insituLdlCurve, insituLdlCurveElement);
                daudiogram.SetInSituLDLCurve(insituLdlCurve);
            }

            if (mctCurveElement != null)
            {
                var mctCurve = new AudiogramCurve(AudiogramCurveType.MostComfortable);
                LoadPoints(mctCurve, mctCurveElement);
                daudiogram.MostComfortable = mctCurve;
            }

            // The date is parsed with the invariant culture, and unreadable text becomes
            // DateTimeOffset.MinValue. Taking .DateTime keeps the clock time and discards the
            // offset.
            var creationDateElement = audiogramData.Element("CreationDate");
            if (creationDateElement != null)
            {
                _Logger.Log($"{GetType().Name}" + $" Audiogram CreateDate XElement = {creationDateElement}",
                    Category.Info);

                if (!DateTimeOffset.TryParse(creationDateElement.Value, System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.None, out var creationDate))
                {
                    creationDate = DateTimeOffset.MinValue;
                }

                daudiogram.CreationDate = creationDate.DateTime;
            }

            return daudiogram;
        }

        /// <summary>
        /// A point missing any one of its five attributes is skipped without a message. Attributes
        /// that are present but empty fall back to NaN or false. For example, Frequency="1000"
        /// Intensity="" MaskingIntensity="NaN" IsMasked="1" IsNoResponse="false" yields frequency
        /// 1000, both intensities NaN, masked true and no-response false.
        /// </summary>
        private void LoadPoints(IAudiogramCurve curve, XElement element)
        {
            if (curve == null || element == null)
            {
                return;
            }

            foreach (var pointElement in element.Elements(XmlTokens.Point))
            {
                var frequencyAttribute = pointElement.Attribute(XmlTokens.Frequency);
                var intensityAttribute = pointElement.Attribute(XmlTokens.Intensity);
                var maskingIntensityAttribute = pointElement.Attribute(XmlTokens.MaskingIntensity);
                var isMaskedAttribute = pointElement.Attribute(XmlTokens.IsMasked);
                var IsNoResponseAttribute = pointElement.Attribute(XmlTokens.IsNoResponse);

                if (frequencyAttribute != null && intensityAttribute != null && maskingIntensityAttribute != null &&
                    isMaskedAttribute != null && IsNoResponseAttribute != null)
                {
                    // Frequency must be a whole number within the Int16 range. An empty value, a
                    // fraction or anything above 32767 throws, and the exception propagates to the
                    // caller of LoadAudiograms.
                    var frequency = XmlConvert.ToInt16(frequencyAttribute.Value);
                    var intensity = double.NaN;
                    if (!string.IsNullOrEmpty(intensityAttribute.Value))
                    {
                        // XmlConvert reads invariant-format numbers and also accepts "NaN" and
                        // "INF", which is how Save writes non-finite doubles.
                        intensity = XmlConvert.ToDouble(intensityAttribute.Value);
                    }

                    var maskIntensity = double.NaN;
                    if (!string.IsNullOrEmpty(maskingIntensityAttribute.Value))
                    {
                        maskIntensity = XmlConvert.ToDouble(maskingIntensityAttribute.Value);
                    }

                    var isMasked = false;
                    if (!string.IsNullOrEmpty(isMaskedAttribute.Value))
                    {
                        isMasked = XmlConvert.ToBoolean(isMaskedAttribute.Value);
                    }

                    var isNoResponse = false;
                    if (!string.IsNullOrEmpty(IsNoResponseAttribute.Value))
                    {
                        isNoResponse = XmlConvert.ToBoolean(IsNoResponseAttribute.Value);
                    }

                    var dpoint = new AudiogramPoint(frequency, intensity)
                    {
                        MaskingIntensity = maskIntensity,
                        IsMasked = isMasked,
                        IsNoResponse = isNoResponse
                    };

                    curve.CurvePoints.Add(dpoint);
                }
            }
        }

        /// <summary>
        /// Reads an attribute (not a child element) of FittingData/Others. It returns an empty
        /// string when the document or any element along that path is missing.
        /// </summary>
        private string GetSessionNoteItem(string noteItem)
        {
            return MainDocument?.Element(XmlTokens.XmlHost)?.Element(XmlTokens.FittingData)
                ?.Element(XmlTokens.Others)?.Attribute(noteItem)?.Value ?? string.Empty;
        }

        #region Create XMLFile

        /// <summary>
        /// A null patient still produces an empty Patient element, so the document keeps the same
        /// shape.
        /// </summary>
        private XElement CreatePatientElement(IPatient patient)
        {
            if (patient == null)
            {
                return new XElement(XmlTokens.Patient);
            }
                
            var ret = new XElement(XmlTokens.Patient,
                new XElement(XmlTokens.FirstName, patient.FirstName),
                new XElement(XmlTokens.MiddleName, patient.MiddleName),
                new XElement(XmlTokens.LastName, patient.LastName),
                new XElement(XmlTokens.BirthDate, patient.BirthDate),
                new XElement(XmlTokens.PatientNumber, patient.PatientNumber)
            );
            return ret;
        }

        /// <summary>
        /// The audiogram's six curve getters must all return non-null curves, since CurvePoints is
        /// read from each without a check. Empty curves are still written as empty elements.
        /// </summary>
        private XElement CreateAudiogramElement(IAudiogram audiogram)
        {
            XElement retVal = null;
            if (audiogram != null)
            {
                // The side is written by its enum name, the form that Enum.Parse expects on load.
                retVal = new XElement(XmlTokens.Audiogram, new XAttribute(XmlTokens.EarSide, audiogram.Side));

                var acElement = new XElement(XmlTokens.AirConduction);
                var insituAcElement = new XElement(XmlTokens.InSituAirConduction);
                var bcElement = new XElement(XmlTokens.BoneConduction);
                var ldlElement = new XElement(XmlTokens.LoudnessDiscomfort);
                var insituLdlElement = new XElement(XmlTokens.InSituLoudnessDiscomfort);
                var mctElement = new XElement(XmlTokens.MostComfortable);

                var conventionalACCurve = audiogram.GetConventionalACCurve();
                var pointCollection = MakePointElements(conventionalACCurve.CurvePoints);
                if (pointCollection != null)
                {
                    acElement.Add(pointCollection);
                }

                var insituACCurve = audiogram.GetInSituACCurve();
                pointCollection = MakePointElements(insituACCurve.CurvePoints);
                if (pointCollection != null)
                {
                    insituAcElement.Add(pointCollection);
                }

                var boneConduction = audiogram.BoneConduction;
                pointCollection = MakePointElements(boneConduction.CurvePoints);
                if (pointCollection != null)
                {
                    bcElement.Add(pointCollection);
                }

                var conventionalLDLCurve = audiogram.GetConventionalLDLCurve();
                pointCollection = MakePointElements(conventionalLDLCurve.CurvePoints);
                if (pointCollection != null)
                {
                    ldlElement.Add(pointCollection);
                }

                var insituLDLCurve = audiogram.GetInSituLDLCurve();
                pointCollection = MakePointElements(insituLDLCurve.CurvePoints);
                if (pointCollection != null)
                {
                    insituLdlElement.Add(pointCollection);
                }

                var mostComfortable = audiogram.MostComfortable;
                pointCollection = MakePointElements(mostComfortable.CurvePoints);
                if (pointCollection != null)
                {
                    mctElement.Add(pointCollection);
                }

                // A DateTime written as element content is stored in XML date-time form, which the
                // invariant-culture parse in LoadAudiogramData reads back.
                var creationDateElement = new XElement(XmlTokens.CreationDate, audiogram.CreationDate);

                retVal.Add(acElement, insituAcElement, bcElement, ldlElement, insituLdlElement, mctElement, creationDateElement);
            }

            return retVal;
        }

        /// <summary>
        /// Returns null only for a null collection. The query is deferred and runs when
        /// XElement.Add enumerates it, so the points are captured at that moment. Every point must
        /// implement IAudiogramPoint, because the masking and response values are read through that
        /// cast.
        /// </summary>
        private IEnumerable<XElement> MakePointElements(System.Collections.ObjectModel.ObservableCollection<IPoint> points)
        {
            IEnumerable<XElement> collection = null;
            if (points != null)
            {
                collection = from p in points
                    select new XElement(XmlTokens.Point,
                        new XAttribute(XmlTokens.Frequency, p.Frequency),
                        new XAttribute(XmlTokens.Intensity, p.Intensity),
                        new XAttribute(XmlTokens.MaskingIntensity, (p as IAudiogramPoint).MaskingIntensity),
                        new XAttribute(XmlTokens.IsMasked, (p as IAudiogramPoint).IsMasked),
                        new XAttribute(XmlTokens.IsNoResponse, (p as IAudiogramPoint).IsNoResponse));
            }

            return collection;
        }

        #endregion

        #endregion

    }
}
