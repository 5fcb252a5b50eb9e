/*
 * Adapts a stand-alone patient store, held in a PatientsHostService, to the IHost contract that
 * the fitting framework calls. Selection launches a patient and session in the host service. The
 * load methods then read that service's current patient, session, audiogram and fitting storages
 * and turn them into domain objects. Save works the other way: it writes each block of fitting
 * data as a GZip-compressed FittingStorage on the current session, then persists everything
 * through the service. Most members catch and log exceptions and return false, null or -1 rather
 * than throwing. SaveLegayData feeds data read by LegacyXmlDataLoader through the same Save path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.IStandAloneDataProvider;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.HostData;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;
using PatientDomain = CyveZo.Fuse2.Domain.Patient;

// ReSharper disable ConvertIfToVar

namespace CyveZo.Fuse3.StandAlone
{
    public class PatientsHost : IHost
    {
        #region Constants
        private static class LocalConstants
        {
            // ReSharper disable once IdentifierTypo
            public const int NAN = -2147483648;
            /// <summary>
            /// Holds the same value as the size limit that SaveFittingStorage checks on compressed
            /// data.
            /// </summary>
            public const int MAX_PRIVATE_DATA_SIZE = 1073741823; // 0x3FFFFFFF
        }
        #endregion

        #region Fields
        private PatientsHostService _HostService;
        private IHostHelper _HostHelper;
        private IStringServiceManager _StringServiceManager;
        private IConfigMan _ConfigMan;
        private LegacyXmlDataLoader _LegacyXmlDataLoader;

        /// <summary>
        /// Read once in the constructor and used as the first word of every fitting-storage display
        /// string that Save builds.
        /// </summary>
        private string _Brand;
        #endregion

        #region Events
        public event EventHandler AudiogramChanged;
        public event EventHandler HostClosing;
        public event EventHandler HostItemRemoved;
        #endregion

        #region Properties
        public string SessionNotesContent
        {
            // Yields null when either the host service or its current session is null.
            get { return _HostService?.Session?.Notes; }
        }

        public string SessionNotesSubject
        {
            get { return _HostService?.Session?.NotesSubject; }
        }
        #endregion

        #region Constructor
        public PatientsHost(IHostHelper hostHelper, PatientsHostService hostService, IStringServiceManager stringServiceManager, IConfigMan configMan, LegacyXmlDataLoader legacyXmlDataLoader)
        {
            _HostHelper = hostHelper;
            _HostService = hostService;
            _StringServiceManager = stringServiceManager;
            _ConfigMan = configMan;

            _LegacyXmlDataLoader = legacyXmlDataLoader;

            // The "DisplayName" application preference is used when it is present; if it is null,
            // or there is no config manager, the assembly's Product name is used instead.
            _Brand = _ConfigMan?.GetApplicationPreference("DisplayName")
                ?? new AssemblyInfo().Product;
        }
        #endregion

        #region IHost implementation
        public Task<bool> InitializeHost()
        {
            return Task.FromResult(true);
        }

        public Task TerminateHost()
        {
            // A failure while disposing the host service is logged and not rethrown, so the
            // returned task always completes successfully.
            try
            {
                _HostService.Dispose();
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.LogException(e);
            }

            return Task.CompletedTask;
        }

        public Task<bool> SelectTransparently(long patientId, long sessionId, Guid? guid, DateTimeOffset? sessionDateTime)
        {
            DateTime? sessionDateTimeLocal = null;
            // The offset is converted to the machine's local time and its offset is dropped, so
            // Launch receives a plain local DateTime; a null offset passes null through.
            if (sessionDateTime.HasValue)
            {
                sessionDateTimeLocal = sessionDateTime.Value.ToLocalTime().DateTime;
            }

            // When there is no host service, the method returns a completed task holding false
            // instead of throwing.
            return _HostService?.Launch(patientId, guid, sessionId, sessionDateTimeLocal, false, true)
                   ?? Task.FromResult(false);
        }

        public Task<bool> SelectTransparently(long patientId, Guid? guid)
        {
            return _HostService?.Launch(patientId, guid, null, null, false, true)
                   ?? Task.FromResult(false);
        }

        public async Task<bool> Save(
            IPatient patient,
            IFittingDataFactory dataFactory,
            IAudiogram leftAudiogram,
            IAudiogram rightAudiogram,
            string leftProductName,
            string rightProductName,
            HostSaveType leftHostSaveType,
            HostSaveType rightHostSaveType,
            string noteSubject,
            string notes,
            string patientNotes,
            DateTimeOffset modificationDate,
            string clinicianReportFile)
        {
            // Stays false unless every step below completes, so any exception ends in a false
            // result after it is logged.
            var saved = false;
            try
            {
                var leftProduct = _HostHelper.CreatePersistableObject();
                var rightProduct = _HostHelper.CreatePersistableObject();
                var questions = _HostHelper.CreatePersistableObject();
                var others = _HostHelper.CreatePersistableObject();

                leftProduct.XMLData = dataFactory.LeftProduct;
                leftProduct.DataType = HostObjectTypes.FittingData_Left;
                leftProduct.Version = dataFactory.ProductDataVersion.ToString();

                rightProduct.XMLData = dataFactory.RightProduct;
                rightProduct.DataType = HostObjectTypes.FittingData_Right;
                rightProduct.Version = dataFactory.ProductDataVersion.ToString();

                questions.XMLData = dataFactory.Questions;
                questions.DataType = HostObjectTypes.QuestionaireData;
                questions.Version = dataFactory.QuestionDataVersion.ToString();

                others.XMLData = dataFactory.Others;
                others.DataType = HostObjectTypes.OtherData;
                others.Version = dataFactory.OthersDataVersion.ToString();

                // A session is created on demand because SaveFittingStorage reads Session.ID and
                // adds to Session.FittingStorages.
                if (_HostService.Session == null)
                {
                    _HostService.Session = new Session();
                }
                _HostService.Session.NotesSubject = noteSubject;
                _HostService.Session.Notes = notes;

                _HostService.Patient.NextVisitDate = patient.NextVisitDate;
                _HostService.Patient.Notes = patientNotes;

                // Storages are added in this order: left, right, questionnaire, others.
                // SaveFittingStorage throws when the host service has no audiogram, so in that
                // case nothing is added and Save returns false.
                await SaveFittingStorage(
                    _HostHelper.IPersistToString(leftProduct), leftProduct.DataType,
                    string.IsNullOrWhiteSpace(leftProductName) ? null :
                        $"{_Brand} {_StringServiceManager.GetString("3410")} {leftProductName} {GetHostSaveTypeObjectName(leftHostSaveType)}");

                await SaveFittingStorage(
                    _HostHelper.IPersistToString(rightProduct), rightProduct.DataType,
                    string.IsNullOrWhiteSpace(rightProductName) ? null :
                        $"{_Brand} {_StringServiceManager.GetString("3411")} {rightProductName} {GetHostSaveTypeObjectName(rightHostSaveType)}");

                await SaveFittingStorage(
                    _HostHelper.IPersistToString(questions), questions.DataType,
                    $"{_Brand} {_StringServiceManager.GetString("3412")}");

                await SaveFittingStorage(
                    _HostHelper.IPersistToString(others), others.DataType,
                    $"{_Brand} {_StringServiceManager.GetString("3413")}");

                // Persistence happens only after all four storages are attached, using the
                // modification date converted to local time.
                await _HostService.Save(modificationDate.LocalDateTime, true);
                saved = true;
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.LogException(e);
            }
            return saved;
        }

        public Task<bool> HasValidFittingSession()
        {
            var hasSession = false;
            try
            {
                // The comparison with true turns a null service or null storage collection into
                // false, so only a non-empty collection counts as a valid session.
                hasSession = _HostService?.FittingStorages?.Any() == true;
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.LogException(e);
            }
            return Task.FromResult(hasSession);
        }

        public async Task<IFittingDataFactory> LoadFittingDataFactory()
        {
            IFittingDataFactory iFittingDataFactory = null;
            try
            {
                // A factory is built only when a patient, a session and at least one storage are
                // all present; otherwise null is returned.
                if (_HostService.Patient != null && _HostService.Session != null && _HostService.FittingStorages?.Any() == true)
                {
                    // Only the first storage of each type is used; any later duplicates of the
                    // same type are ignored.
                    var leftItem = _HostService.FittingStorages?.FirstOrDefault(s => s.StorageType == (int)HostObjectTypes.FittingData_Left);
                    var rightItem = _HostService.FittingStorages?.FirstOrDefault(s => s.StorageType == (int)HostObjectTypes.FittingData_Right);
                    var questionItem = _HostService.FittingStorages?.FirstOrDefault(s => s.StorageType == (int)HostObjectTypes.QuestionaireData);
                    var otherItem = _HostService.FittingStorages?.FirstOrDefault(s => s.StorageType == (int)HostObjectTypes.OtherData);

                    // The four conversions are awaited one after another, in argument order. A
                    // missing or undecodable storage comes back as null from
                    // ConvertFittingStorageToHostObject.
                    iFittingDataFactory = _HostHelper.CreateFittingDataFactory(
                        _HostHelper.ListCombine(
                            await ConvertFittingStorageToHostObject(leftItem),
                            await ConvertFittingStorageToHostObject(rightItem),
                            await ConvertFittingStorageToHostObject(questionItem),
                            await ConvertFittingStorageToHostObject(otherItem)
                        )
                    );
                }
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.LogException(e);
            }
            return iFittingDataFactory;
        }

        public async Task<IFittingDataFactory> LoadFittingDataFactory(DateTimeOffset sessionDate)
        {
            IFittingDataFactory iFittingDataFactory = null;

            // The host service first switches its state to the session for this date. The
            // parameterless overload then builds the factory from that state. This overload has no
            // try/catch, so exceptions thrown by LoadFittingDataByDate reach the caller.
            var result = await _HostService.LoadFittingDataByDate(sessionDate);
            if (result)
            {
                iFittingDataFactory = await (LoadFittingDataFactory() ?? Task.FromResult<IFittingDataFactory>(null));
            }

            return iFittingDataFactory;
        }

        public Task<IPatient> LoadPatient()
        {
            IPatient iPatient = null;
            try
            {
                if (_HostService.Patient != null)
                {
                    // Empty strings become null here so that the ?? chain below skips them.
                    var cellPhone = string.IsNullOrEmpty(_HostService.Patient.PhoneCell) ? null : _HostService.Patient.PhoneCell;
                    var workPhone = string.IsNullOrEmpty(_HostService.Patient.PhoneWork) ? null : _HostService.Patient.PhoneWork;
                    var homePhone = string.IsNullOrEmpty(_HostService.Patient.PhoneHome) ? null : _HostService.Patient.PhoneHome;

                    iPatient = new PatientDomain(PatientType.StandAlone,
                                        _HostService.Patient.PatientNumber,
                                        _HostService.Patient.Audiologist,
                                        _HostService.Patient.ID,
                                        _HostService.Patient.Guid,
                                        _HostService.Patient.FirstName,
                                        _HostService.Patient.MiddleName,
                                        _HostService.Patient.LastName,
                                        _HostService.Patient.Address1,
                                        _HostService.Patient.Address2,
                                        _HostService.Patient.Address3,
                                        _HostService.Patient.City,
                                        _HostService.Patient.Province,
                                        _HostService.Patient.PostalCode,
                                        _HostService.Patient.BirthDate,
                                        _HostService.Patient.Gender ?? 0,
                                        _HostService.Patient.Picture,
                                        _HostService.Patient.Email,
                                        cellPhone ?? homePhone ?? workPhone,
                                        _HostService.Patient.Notes,
                                        _HostService.Patient.ExtendedInfo);
                    iPatient.NextVisitDate = _HostService.Patient.NextVisitDate;
                }
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.LogException(e);
            }
            return Task.FromResult(iPatient);
        }

        public Task<IList<IAudiogram>> LoadAudiograms(IPatient patient = null)
        {
            IList<IAudiogram> iList = null;
            try
            {
                // Yields null when there is no host service, no audiogram, or the conversion
                // throws.
                iList = ConvertAudiogramToDomainAudiograms(_HostService?.Audiogram);
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.LogException(e);
            }
            return Task.FromResult(iList);
        }

        public Task<long> GetCurrentPatientId()
        {
            // Returns -1 when no host service or no patient is loaded.
            return _HostService == null || _HostService.Patient == null ? Task.FromResult(-1L) : Task.FromResult(_HostService.Patient.ID);
        }

        public void UseLatestSession()
        {
            // This host always throws NotSupportedException here.
            throw new NotSupportedException();
        }

        public Task SetPatientExtendedInfo(IPatientExtendedInfo extendedInfo)
        {
            // A null extendedInfo is passed on as a null JSON string.
            return _HostService.SetPatientExtendedInfo(extendedInfo?.ToJsonString());
        }

        public Task SaveLegayData()
        {
            // All of the legacy loading and saving runs on a thread-pool task. Exceptions thrown
            // by the loader fault the returned task, while those raised inside Save are logged
            // there and turn into a false result.
            return Task.Run(async () =>
            {
                _LegacyXmlDataLoader.Initialize();

                var patient = _LegacyXmlDataLoader.LoadPatient();
                var audiograms = _LegacyXmlDataLoader.LoadAudiograms();

                var leftAudiogram = audiograms.FirstOrDefault(x => x.Side == EarSide.Left);
                var rightAudiogram = audiograms.FirstOrDefault(x => x.Side == EarSide.Right);

                var fittingData = _LegacyXmlDataLoader.LoadFittingDataFactory() as FittingDataFactory;

                // Rewrites the gain-clamping flag from its boolean text form to a numeric one. For
                // example, "True" parses to true, Convert.ToByte(true) gives 1, and the stored
                // text becomes "1".
                if (fittingData.FittingData != null)
                {
                    var useGainClamping = Convert.ToBoolean(fittingData.FittingData.Others.UseGainClamping);
                    fittingData.FittingData.Others.UseGainClamping = Convert.ToByte(useGainClamping).ToString();
                }

                // The product ID of the first active product on each ear is used as that ear's
                // product name. An ear without one gives null, so Save stores no display string
                // for it.
                var leftProductName = fittingData.FittingData?.ActiveProducts?.FirstOrDefault(x => x.EarSide == EarSide.Left)?.ID;
                var rightProductName = fittingData.FittingData?.ActiveProducts?.FirstOrDefault(x => x.EarSide == EarSide.Right)?.ID;

                var noteSubject = _LegacyXmlDataLoader.GetSessionNotesSubject();
                var notes = _LegacyXmlDataLoader.GetSessionNotesContent();

                // Both ears use InOffice, so their display strings carry no save-type suffix.
                // Patient notes and the report file are passed as empty strings.
                await Save(patient, fittingData, leftAudiogram, rightAudiogram, leftProductName, rightProductName,
                            HostSaveType.InOffice, HostSaveType.InOffice, noteSubject, notes, string.Empty,
                            DateTimeOffset.Now, string.Empty);
            });
        }
        #endregion

        #region Overarching Methods
        private async Task SaveFittingStorage(string xmlPrivateData, HostObjectTypes hosttype, string displayString)
        {
            // Storages may only be written once the host service holds an audiogram.
            if (_HostService.Audiogram == null)
            {
                throw new Exception("An audiogram needs to be saved first");
            }
            var data = await _HostHelper.CompressToGZipBytes(xmlPrivateData);
            // The limit applies to the compressed byte count, not to the XML text length.
            if (data.Length > 1073741823)
            {
                throw new OverflowException();
            }
            var fittingStorage = new FittingStorage
            {
                SessionID = _HostService.Session.ID,
                StorageType = (int)hosttype,
                DisplayString = displayString,
                FittingStorageValue = data
            };
            // The storage is added only to the in-memory session; it is written out when Save
            // later calls _HostService.Save.
            _HostService.Session.FittingStorages.Add(fittingStorage);
        }

        private async Task<List<IPersistableHostObject>> ConvertFittingStorageToHostObject(FittingStorage storage)
        {
            List<IPersistableHostObject> list = null;
            try
            {
                List<IPersistableHostObject> values = null;

                // A null storage or a failure while decompressing or parsing lands in the catch
                // below, which makes the result null.
                var text = await _HostHelper.DecompressFromGZipBytes(storage?.FittingStorageValue.ToArray());
                values = _HostHelper.StringToIPersist(text);

                // An empty parse result is reported as null rather than as an empty list.
                list = values.Any() ? values : null;
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.LogException(e);
            }

            return list;
        }

        private IList<IAudiogram> ConvertAudiogramToDomainAudiograms(CyveZo.Fuse2.IStandAloneDataProvider.Audiogram audiogram)
        {
            if (audiogram == null)
            {
                return null;
            }
            var list = new List<IAudiogram>();

            // Curves with EarSide 1 go to the left ear and those with EarSide 2 to the right ear;
            // curves with any other value are dropped.
            var leftDomainAudiogram = CreateDomainAudiogram(audiogram.CreateDate, EarSide.Left, audiogram.Curves.Where(c => c.EarSide == 1));
            var rightDomainAudiogram = CreateDomainAudiogram(audiogram.CreateDate, EarSide.Right, audiogram.Curves.Where(c => c.EarSide == 2));
            // Each ear is flagged as using the host audiogram only when it ended up with
            // conventional data.
            leftDomainAudiogram.UsingHostAudiogram = leftDomainAudiogram.HasConventionalData();
            rightDomainAudiogram.UsingHostAudiogram = rightDomainAudiogram.HasConventionalData();

            // Whenever the input audiogram is not null, the list holds exactly two entries, left
            // first and then right, even if an ear has no curves.
            list.Add(leftDomainAudiogram);
            list.Add(rightDomainAudiogram);

            return list;
        }

        private IAudiogram CreateDomainAudiogram(DateTime? createDate, EarSide side, IEnumerable<CyveZo.Fuse2.IStandAloneDataProvider.Curve> curves)
        {
            IAudiogram ret = new CyveZo.XPlatform.Curves.Audiogram(side)
            {
                CreationDate = createDate.Value
            };

            foreach (var curve in curves)
            {
                // Each recognised CurveType code fills one slot of the audiogram, and codes not
                // listed are ignored. If two curves share a code, the one that comes later in the
                // sequence is the one left in place.
                switch (curve.CurveType)
                {
                    case 1:
                        ret.SetConventionalACCurve(curve.ToAudiogramCurve());
                        break;
                    case 16:
                        ret.SetInSituACCurve(curve.ToAudiogramCurve());
                        break;
                    case 3:
                        ret.BoneConduction = curve.ToAudiogramCurve();
                        break;
                    case 5:
                        ret.SetConventionalLDLCurve(curve.ToAudiogramCurve());
                        break;
                    case 25:
                        ret.SetInSituLDLCurve(curve.ToAudiogramCurve());
                        break;
                    case 6:
                        ret.MostComfortable = curve.ToAudiogramCurve();
                        break;
                }
            }

            return ret;
        }

        private ObjectName GetHostSaveTypeObjectName(HostSaveType hostSaveType)
        {
            // InOffice, and any other value, keeps the empty name with ID -1.
            var returnValue = new ObjectName(-1, string.Empty);
            switch (hostSaveType)
            {
                case HostSaveType.TimeModified:
                    // Assigning the looked-up string to ObjectName relies on a conversion defined
                    // outside this class. The result ends up as the trailing word of the product
                    // display string.
                    returnValue = _StringServiceManager.GetString("10918");
                    break;
                case HostSaveType.TimeCreated:
                    returnValue = _StringServiceManager.GetString("10919");
                    break;
            }

            return returnValue;
        }

        public async Task<List<Audiograms>> LoadHostAudiograms(IPatient patient)
        {
            List<Audiograms> standAloneAudiograms = null;

            try
            {
                // Audiograms are sorted newest first by CreateDate before they are converted.
                var audiograms = _HostService?.HostAudiograms?.OrderByDescending(x => x.CreateDate).ToList();

                // The list is created before the null check, so having no host audiograms gives an
                // empty list. Null is returned only if an exception occurs before this line.
                standAloneAudiograms = new List<Audiograms>();

                if (audiograms != null)
                {
                    await audiograms.ForEachAsync(async a =>
                    {
                        // A failure converting one audiogram is logged and that audiogram is
                        // skipped; the others are still added.
                        try
                        {
                            var domainAudiograms = ConvertAudiogramToDomainAudiograms(a);
                            var leftA = domainAudiograms?.FirstOrDefault(ag => ag.Side == EarSide.Left);
                            var rightA = domainAudiograms?.FirstOrDefault(ag => ag.Side == EarSide.Right);

                            var standAloneAudiogram = new Audiograms();

                            // Each Audiograms entry pairs the left and right ear results converted
                            // from one host audiogram.
                            standAloneAudiogram.AddSessionAudiograms(leftA, rightA);
                            standAloneAudiograms.Add(standAloneAudiogram);
                        }
                        catch (Exception e)
                        {
                            CyveZoLogger.Instance.LogException(e);
                        }
                        await Task.Yield();
                    });
                }

            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.LogException(e);
            }

            return standAloneAudiograms;
        }
        #endregion
    }
}
