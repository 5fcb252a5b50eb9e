/*
 * Binds the fitting session to the host patient database through the module API. Connect opens the
 * module connection, resolves the launch action and selects a patient, and it must succeed before
 * any read or write, because many methods return early while _Connected is false. Load and
 * LoadAudiograms pull the patient record, audiograms, speech scores, notes and this module's
 * fitting actions into the shared session. Save writes fitting, selection, notes and stored REM
 * curves back as actions that share one ActionGroup taken from the session's save timestamp.
 * Lookups go through GetAction, which is scoped by the launch action when one is set and caches
 * the newest audiogram action for later saves and notifications. Host notifications become
 * debounced events raised on the main thread, and the REM members drive an external measurement
 * module through an IMC client that exists only on recent enough host builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.Win32;
using Privevex.Noah.Modules;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Hosts;
using CyveZo.Fuse.Hosts.Common;
using CyveZo.Fuse.Library.RealEarMeasurement.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Noah4Host;
using System.Windows.Forms;
using Action = Privevex.Noah.Modules.Action;
using Patient = Privevex.Noah.Modules.Patient;
using Session = Privevex.Noah.Modules.Session;
namespace Noah4Host
{
    /// <summary>
    /// Class which represents the abstraction for Noah 4.3 host implementation.
    /// </summary>
    public class Noah4Host : INoah4Host, INoahHost, IHost, ICallbackHandler, IRemHost
    {
        #region Constants & Local Strings

        /// <summary>
        /// Numeric codes used when talking to the module API. NoahNullValue is the marker compared
        /// against throughout: speech scores, frequencies, inputs and signal outputs equal to it
        /// are treated as absent. SelectionDataLeft and SelectionDataRight are the data-type codes
        /// written on per-ear selection actions. AuricalREMModuleID is compared with the driver id
        /// in StartRemModule.
        /// </summary>
        private static class Constants
        {
            public const Int32 AuricalREMModuleID = 0x001407D2;
            public const Int16 NoahNullValue = -32767;
            public const Int16 SelectionDataLeft = 129;
            public const Int16 SelectionDataRight = 130;
        }

        /// <summary>
        /// Identifiers passed to GetString, which resolves them through the string service. An id
        /// with no entry yields an empty string, so a description loses that part without failing.
        /// </summary>
        private static class LocalStrings
        {
            public const String SelectionActionDesc = "5703";
            public const String Left                = "2245";
            public const String Right               = "2244";

            public const String LeftFitting         = "3410";
            public const String RightFitting        = "3411";
            public const String QuestionaireData    = "3412";
            public const String RelatedData         = "3413";
            public const String SessionNotes        = "3691";
            public const String AudiogramMessage    = "5037";
        }

        #endregion

        /// <summary>
        /// These are also string-service ids, but _StringServiceManager resolves them directly when
        /// describing REM actions instead of going through GetString.
        /// </summary>
        private const string NOAH_REM_ACTION_DESC_STRING = "6163";
        private const string Right_Ear = "2913";
        private const string Left_Ear = "2914";
        #region Variables

        /// <summary>
        /// Module id handed to NoahREMWriter for every ear at save time. Each call to the public
        /// SaveRemAction overwrites it. If the left ear is stored with one id and the right ear
        /// with another, both ears are written with the second id.
        /// </summary>
        private int REMModuleId = 0;
        private IStringServiceManager _StringServiceManager;
        private readonly Int32 _ModuleID;
        /// <summary>
        /// Application session that all loaded data is written into and that Save reads from. The
        /// constructor rejects null.
        /// </summary>
        private readonly ISession _Session;
        private readonly IConfigMan _ConfigMan;
        /// <summary>
        /// Action the host launched this module with, or the one found through _LaunchActionID.
        /// While it is set, GetAction and GetWorkingSession restrict themselves to its session and
        /// action group. Save and Disconnect both clear it, after which lookups fall back to this
        /// module's newest group.
        /// </summary>
        private Action _LaunchAction;
        /// <summary>
        /// Refreshed on every GetAction call with the newest audiogram action from any session.
        /// ModuleAPINotify compares edits against it, and SaveAction references it from fitting
        /// actions.
        /// </summary>
        private Action _AudiogramAction;
        private Boolean _Connected;
        /// <summary>
        /// Last REM payload that was written successfully; it is only assigned in this class.
        /// </summary>
        private Byte[] _PreviousREMData = null;
        /// <summary>
        /// Local time of the session's save timestamp. Every action created during one Save uses it
        /// as ActionGroup, so the fitting, selection, questionnaire, other, notes and REM actions
        /// of that save form one group that GetAction can select together.
        /// </summary>
        private DateTime _TimeStampSave;
        /// <summary>
        /// Audiograms taken from the fitting data's Others section during Load. LoadAudiograms
        /// merges fresh host audiograms against this list and stores the merged list back. Load
        /// resets it to null before reading.
        /// </summary>
        private List<Audiogram> _OtherAudiograms;
        /// <summary>
        /// Created with the instance and used for every host call. Disconnect sets it to null.
        /// </summary>
        private ModuleAPI _ModuleAPI = new ModuleAPI();
        private Int32 _LaunchActionID;
        /// <summary>
        /// Exists only when the installed version passes IsPostIMCPatchBuild at construction. Every
        /// REM start, store and launch path checks it for null first.
        /// </summary>
        private readonly ImcClient _ImcClient; 
        private VersionInfo _NoahVersion;
        /// <summary>
        /// Product name of the running Windows Forms application, placed at the start of action
        /// descriptions.
        /// </summary>
        readonly string _Brand = Application.ProductName;
        /// <summary>
        /// Time the last event actually fired, shared by all four notify methods. Starting at
        /// MinValue lets the first event through.
        /// </summary>
        private DateTime _LastEventTime = DateTime.MinValue;
        /// <summary>
        /// Per-ear REM curves held between measurement and Save. The only keys are LEFT_EAR and
        /// RIGHT_EAR, because the public SaveRemAction ignores other sides.
        /// </summary>
        private Dictionary<EarSide, CurveCollection> _REMCurveCollection = new Dictionary<EarSide, CurveCollection>();
        #endregion

        #region Events

        #region AudiogramChanged Event

        public event EventHandler AudiogramChanged;

        /// <summary>
        /// Each notify method checks the shared debounce window first. It then raises its event
        /// with BeginInvoke on the main thread, so handlers run later on that thread and the module
        /// API's callback does not wait for them.
        /// </summary>
        private void NotifyAudiogramChanged(EventArgs e)
        {
            if (!CanFireEvent())
                return;
            if (AudiogramChanged != null)
                ThreadManager.MainThread.BeginInvoke(AudiogramChanged, this, e);
        }

        #endregion

        #region HostItemRemoved Event

        public event EventHandler HostItemRemoved;

        /// <summary>
        /// Raises HostItemRemoved. ModuleAPINotify calls it for edits, additions and modifications
        /// of this module's own actions, not only for removals.
        /// </summary>
        private void NotifyHostChanged(EventArgs e)
        {
            if (!CanFireEvent())
                return;
            if (HostItemRemoved != null)
                ThreadManager.MainThread.BeginInvoke(HostItemRemoved, this, e);
        }

        #endregion

        #region HostClosing Event

        /// <summary>
        /// Raised through ModuleAPINotify when the host reports that the module is closing.
        /// </summary>
        public event EventHandler HostClosing;

        private void NotifyHostClosing(EventArgs e)
        {
            if (!CanFireEvent())
                return;
            if (HostClosing != null)
                ThreadManager.MainThread.BeginInvoke(HostClosing, this, e);
        }

        #endregion

        #region PatientChanged Event

        /// <summary>
        /// Raised through ModuleAPINotify when the host's current patient changes.
        /// </summary>
        public event EventHandler PatientChanged;

        private void NotifyPatientChanged(EventArgs e)
        {
            if (!CanFireEvent())
                return;
            if (PatientChanged != null)
                ThreadManager.MainThread.BeginInvoke(PatientChanged, this, e);
        }

        #endregion

        #endregion

        #region Ctor

        /// <summary>
        /// Stores the dependencies and reads the installed version once. The IMC client is created
        /// only for builds past the patch threshold. A major version above 4 makes
        /// IsPostIMCPatchBuild throw, and that exception propagates out of the constructor.
        /// launchActionID is consulted only in Connect, and only when the host supplies no launch
        /// action.
        /// </summary>
        public Noah4Host(Int32 moduleID, ISession session, IConfigMan configMan, Int32 launchActionID)
        {
            if (session == null)
                throw new ArgumentNullException("session", "You must provide a session to use this class.");

            if (configMan == null)
                throw new ArgumentNullException("configMan", "You must provide a ConfigMan to use this class.");

            _ModuleID = moduleID;
            _Session = session;
            _ConfigMan = configMan;
            _StringServiceManager = _ConfigMan.StrServiceManager;
            _LaunchActionID = launchActionID;
            GetNoahVersion();
            if (IsPostIMCPatchBuild())
                _ImcClient = new ImcClient(null);
        }

        #endregion

        #region Properties

        #region INoah4Host Members

        /// <summary>
        /// Callbacks set by the caller. AcceptToDisconnect and CanSwitchPatient invoke them on the
        /// main thread and answer false when they are unset. Disconnect clears both.
        /// </summary>
        public Func<bool> AcceptDisconnectCallback { get; set; }
        public Func<bool> CanSwitchPatientCallback { get; set; }

        #endregion

        #endregion

        #region IHost Members

        /// <summary>
        /// Transparent mode skips the early acceptance of the host's current patient in
        /// IsPatientAvailable and always goes through SetPatientByInfo.
        /// </summary>
        public bool OpenHost(bool transparentMode)
        {
            return Connect(transparentMode);
        }

        #endregion

        #region INoahHost Members

        /// <summary>
        /// Full-UI variant, equivalent to OpenHost(false).
        /// </summary>
        public bool OpenHost()
        {
            return Connect(false);
        }

        public void CloseHost()
        {
            Disconnect();
        }

        #region Save

        /// <summary>
        /// Writes session state back as actions that share one ActionGroup. The order is: REM
        /// curves for each stored ear, left fitting, left selection, right fitting, right
        /// selection, questionnaire, other data, then notes. Any step returning false stops the
        /// rest. An exception, including OverflowException from an oversized section, is logged and
        /// yields false. When all later steps succeed, the result is still the REM outcome, so a
        /// failed REM write yields false even though the other actions were added.
        /// </summary>
        public bool Save()
        {
            bool remSaved;
            try
            {
                // The timestamp is created once per session, and later saves reuse it, so they
                // write into the same action group.
                if (!_Session.TimestampSave.HasValue)
                    _Session.TimestampSave = DateTimeOffset.UtcNow;

                // The UTC timestamp is converted to local time; that local value is the
                // ActionGroup of every action this save creates.
                _TimeStampSave = _Session.TimestampSave.Value.LocalDateTime;
                remSaved = SaveRemAction(_TimeStampSave);
                var fittingData = _Session.HostFittingData;
                // Four persistable wrappers, one per stored section. Each gets its type, the
                // matching version from the fitting data and the section's XML. IPersistToString
                // then serializes it before SaveAction compresses it.
                IPersistableHostObject product = new PersistableObject();
                IPersistableHostObject productR = new PersistableObject();
                IPersistableHostObject question = new PersistableObject();
                IPersistableHostObject other = new PersistableObject();

                product.DataType = HostObjectTypes.FittingData_Left;
                productR.DataType = HostObjectTypes.FittingData_Right;
                question.DataType = HostObjectTypes.QuestionaireData;
                other.DataType = HostObjectTypes.OtherData;

                product.Version = fittingData.ProductDataVersion.ToString();
                productR.Version = fittingData.ProductDataVersion.ToString();
                question.Version = fittingData.QuestionDataVersion.ToString();
                other.Version = fittingData.OthersDataVersion.ToString();

                product.XMLData = fittingData.LeftProduct;
                productR.XMLData = fittingData.RightProduct;
                question.XMLData = fittingData.Questions;
                other.XMLData = fittingData.Others;

                if (!SaveAction(HostsCommon.IPersistToString(product), HostObjectTypes.FittingData_Left))
                    return false;
                if (!SaveSelectionData(EarSide.LEFT_EAR))
                    return false;
                if (!SaveAction(HostsCommon.IPersistToString(productR), HostObjectTypes.FittingData_Right))
                    return false;
                if (!SaveSelectionData(EarSide.RIGHT_EAR))
                    return false;
                if (!SaveAction(HostsCommon.IPersistToString(question), HostObjectTypes.QuestionaireData))
                    return false;
                if (!SaveAction(HostsCommon.IPersistToString(other), HostObjectTypes.OtherData))
                    return false;
                if (!SaveAction(_Session.NotesContent, HostObjectTypes.JournalData))
                    return false;

                // Clearing the launch action means later GetAction and GetWorkingSession calls are
                // no longer tied to the launch action's session and group.
                _LaunchAction = null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return false;
            }
            return remSaved;
        }

        #endregion

        #region Load

        /// <summary>
        /// Reads everything for the current patient into the session. Audiogram state is reset
        /// before the connection check, so a disconnected host leaves the session with no host
        /// audiograms. Notes and fitting actions are read with audiogram verification off, so they
        /// load even when the patient has no audiogram. Fitting-data audiograms receive the
        /// creation date of this module's other-data action, or DateTime.MinValue when none exists,
        /// and are then reconciled with the host audiograms.
        /// </summary>
        public bool Load()
        {
            try
            {
                _OtherAudiograms = null;
                _Session.ReInitializeNoahAudiograms();
                if (!_Connected)
                    return false;

                _Session.ShowNoahAudiograms = true;
                ReadPatient();

                var audiograms = new List<Audiogram>();
                // Fails only when an audiogram action exists but cannot be converted. With no
                // audiogram action the list stays empty and Load continues.
                if (!ProcessAudiogramAction(ref audiograms))
                    return false;

                ReadNotes(false);
                ReadFittingActions(false);
                var otherAction = GetAction((Int16)NoahStorageIndex.OtherData, false);
                var otherDataActionCreateDate = otherAction != null ? otherAction.CreateDate : DateTime.MinValue;
                var fittingDataAudiograms = new List<Audiogram>();
                AddFittingDataAudiogram(EarSide.LEFT_EAR, ref fittingDataAudiograms, otherDataActionCreateDate);
                AddFittingDataAudiogram(EarSide.RIGHT_EAR, ref fittingDataAudiograms, otherDataActionCreateDate);
                ReconsileAudiograms(fittingDataAudiograms, audiograms);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// When the fitting data holds audiograms, they are remembered in _OtherAudiograms and
        /// either merged with the host audiograms or used alone. The domain is refreshed only when
        /// the resulting list is non-empty, but the host data timestamp is reconciled in every
        /// case. Reassigning audiograms changes only the local reference; the caller's list stays
        /// as it was.
        /// </summary>
        private void ReconsileAudiograms(List<Audiogram> fittingAudiograms, List<Audiogram> audiograms)
        {
            if (fittingAudiograms != null && fittingAudiograms.Count > 0)
            {
                _OtherAudiograms = fittingAudiograms;
                if (audiograms != null && audiograms.Count > 0)
                {
                    audiograms = HostsCommon.ReconsileWithOthersAudiograms(fittingAudiograms, audiograms);
                }
                else
                {
                    audiograms = fittingAudiograms;
                }
            }
            if (audiograms != null && audiograms.Count > 0)
            {
                HostsCommon.RefreshDomainAudiograms(audiograms);
            }
            HostsCommon.ReconcileHostDataTimestamp();
        }

        /// <summary>
        /// Appends at most one audiogram for the side. A missing XML element, or one that
        /// LoadAudiogramData cannot turn into an audiogram, adds nothing. The list is passed by ref
        /// but never replaced.
        /// </summary>
        private void AddFittingDataAudiogram(EarSide side, ref List<Audiogram> fittingAudiograms, DateTime createDate)
        {
            if (fittingAudiograms == null)
                return;

            var xe = GetAudiogramsXMLDataFromFittingData(side);
            if (xe != null)
            {
                Audiogram audiogram = HostsCommon.LoadAudiogramData(xe);
                if (audiogram != null)
                {
                    audiogram.CreationDate = createDate;
                    fittingAudiograms.Add(audiogram);
                }
            }
        }

        /// <summary>
        /// Walks the FittingData, Others and Audiograms elements of the session's fitting data. It
        /// returns the first child whose EarSide attribute equals the enum name, for example
        /// "LEFT_EAR" for EarSide.LEFT_EAR. Any missing level yields null.
        /// </summary>
        private XElement GetAudiogramsXMLDataFromFittingData(EarSide side)
        {
            var xFit = _Session.HostFittingData;
            XElement xeResult = null;
            if (xFit != null && xFit.FittingData != null && xFit.FittingData.Others != null)
            {
                var fitData = xFit.Element("FittingData");
                if (fitData != null)
                {
                    var others = fitData.Element("Others");
                    if (others != null)
                    {
                        var audiograms = others.Element("Audiograms");
                        if (audiograms != null)
                        {
                            xeResult = audiograms.Elements().FirstOrDefault(el => el != null && el.Attribute("EarSide") != null && el.Attribute("EarSide").Value == side.ToString());
                        }
                    }
                }
            }
            return xeResult;
        }

        /// <summary>
        /// The audiogram lookup returns the newest audiogram action from any session and any
        /// module. When one is found, its audiograms also go into the session as the host
        /// audiograms.
        /// </summary>
        private bool ProcessAudiogramAction(ref List<Audiogram> audiograms)
        {
            var action = GetAction((Int16)NoahStorageIndex.NoahAudiogram);

            if (action != null)
            {
                if (!ReadAudiogramsFromAudiogramAction(action, ref audiograms))
                    return false;

                if (audiograms != null)
                    HostsCommon.SetNoahAudiogramsInSession(audiograms);
            }
            return true;
        }

        /// <summary>
        /// Reads the audiograms from audiogram action.
        /// </summary>
        /// <param name="audiogramAction">The audiogram action.</param>
        /// <param name="audiograms">The audiograms.</param>
        /// <returns></returns>
        private Boolean ReadAudiogramsFromAudiogramAction(Action audiogramAction, ref List<Audiogram> audiograms)
        {
            // A disconnected host, a null list or a null action all count as failure, and the
            // caller's list is left untouched.
            if (!_Connected || audiograms == null || audiogramAction == null)
                return false;
            Int16 wrsRight = Constants.NoahNullValue;
            Int16 wrsLeft = Constants.NoahNullValue;

            var audiobioAction = audiogramAction;

            // Convert type 500 and later to type 200
            if (audiogramAction.DataType.Format >= 500)
            {
                // A failed conversion is logged and aborts the read before the list is replaced.
                try
                {
                    audiobioAction = audiogramAction.ConvertData((Int16)DataTypeFormat.Format200);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                    return false;
                }
            }

            Byte[] audioData = audiobioAction.GetPublicData();

            NoahAudiometricSession noahAG = null;
            // Only format-100 data uses the type-100 reader. Everything else, including data
            // converted from format 500 or later, is parsed as type 200.
            if (audiobioAction.DataType.Format == ((Int16)DataTypeFormat.Format100))
            {
                noahAG = new NoahAudiometricSessionType100();
            }
            else
            {
                noahAG = new NoahAudiometricSessionType200();
            }
            if (noahAG != null)
            {
                // ReadAudiograms replaces the caller's list with a new one. Speech scores are
                // copied to the session before the word-recognition values are checked against the
                // marker.
                audiograms = noahAG.ReadAudiograms(audioData);
                SetSessionSpeechScores(noahAG);

                if (noahAG.WRLeft != Constants.NoahNullValue)
                {
                    wrsLeft = noahAG.WRLeft;
                }

                if (noahAG.WRRight != Constants.NoahNullValue)
                {
                    wrsRight = noahAG.WRRight;
                }
            }
            // Every audiogram gets the create date of the original action, not of the converted
            // copy.
            foreach (Audiogram ag in audiograms)
            {
                ag.CreationDate = audiogramAction.CreateDate;
            }
            // A side whose word-recognition value was absent still carries the marker here, and
            // PopulateSpeechTestResults turns that into NaN.
            PopulateSpeechTestResults(noahAG, wrsLeft, wrsRight);
            return true;
        }

        /// <summary>
        /// Each speech score is copied only when it is present and has at least one assigned
        /// frequency. Otherwise the session keeps its previous value for that score, so scores from
        /// an earlier read are not cleared.
        /// </summary>
        private void SetSessionSpeechScores(NoahAudiometricSession noahAG)
        {
            if (noahAG == null)
                return;

            if ((noahAG.SpeechScoreWRRight != null) && (noahAG.SpeechScoreWRRight.AssignedFrequencies.Count > 0))
                _Session.WRRight = noahAG.SpeechScoreWRRight;

            if ((noahAG.SpeechScoreWRLeft != null) && (noahAG.SpeechScoreWRLeft.AssignedFrequencies.Count > 0))
                _Session.WRLeft = noahAG.SpeechScoreWRLeft;

            if ((noahAG.SpeechScoreWRBinaural != null) && (noahAG.SpeechScoreWRBinaural.AssignedFrequencies.Count > 0))
                _Session.WRBinaural = noahAG.SpeechScoreWRBinaural;

            if ((noahAG.SpeechScoreWRNRight != null) && (noahAG.SpeechScoreWRNRight.AssignedFrequencies.Count > 0))
                _Session.WRNRight = noahAG.SpeechScoreWRNRight;

            if ((noahAG.SpeechScoreWRNLeft != null) && (noahAG.SpeechScoreWRNLeft.AssignedFrequencies.Count > 0))
                _Session.WRNLeft = noahAG.SpeechScoreWRNLeft;
        }
        #endregion

        #region LoadAudiograms

        /// <summary>
        /// Re-reads the host audiograms after Load. It returns false when disconnected or when
        /// there is no audiogram action. If Load found fitting-data audiograms, the fresh host
        /// audiograms are merged with them and the merged list replaces _OtherAudiograms, so
        /// repeated calls merge against the previous result. The domain is refreshed through the
        /// audiogram-changed path even when the list is empty.
        /// </summary>
        public bool LoadAudiograms()
        {
            try
            {
                List<Audiogram> audiograms = new List<Audiogram>();

                if (!ReadAudiograms(ref audiograms))
                    return false;

                HostsCommon.SetNoahAudiogramsInSession(audiograms);
                if (_OtherAudiograms != null &&
                    _OtherAudiograms.Count > 0 &&
                    audiograms != null && audiograms.Count > 0)
                {
                    audiograms = HostsCommon.ReconsileWithOthersAudiograms(_OtherAudiograms, audiograms);
                    _OtherAudiograms = audiograms;
                }
                HostsCommon.RefreshDomainAudiogramsOnAudiogramChanged(audiograms);
                HostsCommon.ReconcileHostDataTimestamp();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return false;
            }
            return true;
        }

        #endregion

        public void SaveAudiograms()
        {
        }

        /// <summary>
        /// Method to determine if there's an available valid fitting session.
        /// </summary>
        /// <returns>True if a fitting action for either ear is found.</returns>
        public bool HasValidFittingSession()
        {
            if (!_Connected)
                return false;

            // With a launch action, validity means its own type code can be found again through
            // GetAction. Because verification is on by default, that also requires an audiogram
            // action to exist. Without a launch action, right product data is tried before left.
            if (_LaunchAction != null)
                return GetAction(_LaunchAction.DataType.Code) != null;

            var productRightAction = GetAction((Int16)NoahStorageIndex.RightProductData);
            if (productRightAction != null)
                return true;

            if (GetAction((Int16)NoahStorageIndex.LeftProductData) != null)
                return true;
            return false;
        }

        /// <summary>
        /// Runs the callback synchronously on the main thread, and its answer also sets the
        /// connection flag. Accepting marks the host disconnected without calling Disconnect, so
        /// later reads and saves return early. With no callback the answer is false and the flag is
        /// untouched.
        /// </summary>
        public bool AcceptToDisconnect()
        {
            if (AcceptDisconnectCallback != null)
            {
                var result = (Boolean)ThreadManager.MainThread.Invoke(AcceptDisconnectCallback);
                _Connected = !result;
                return result == true;
            }
            return false;
        }

        /// <summary>
        /// Runs the callback synchronously on the main thread; without a callback, switching is
        /// refused.
        /// </summary>
        public bool CanSwitchPatient()
        {
            if (CanSwitchPatientCallback != null)
                return (Boolean)ThreadManager.MainThread.Invoke(CanSwitchPatientCallback);
            return false;
        }

        #endregion

        /// <summary>
        /// Builds one measured curve from the parsed REM record. REUG reads the REUR curve and
        /// produces data only when its signal output is not the marker. Any other type reads the
        /// coupler curve and produces data when that signal output is set or UseRECoupler is
        /// positive. Points whose frequency is the marker, or is not in ExtendedTargetFrequencies,
        /// are dropped. Returns null when the condition for the type fails.
        /// </summary>
        private RealEarMeasurementData GetRealEarMeasurementData(EarSide side, RemDataType dataType, TRemData200 remdataStruct)
        {
            RealEarMeasurementData remData = null;
           
            if (dataType == RemDataType.REUG)
            {
                if ((Int16)remdataStruct.REUR.MeasCond.SignalOutput != Constants.NoahNullValue)
                {
                    
                    remData = new RealEarMeasurementData(side, dataType);
                    SysCurve curve = new SysCurve(CurveTypes.REUR, InputLevels.Undefined);

                    foreach (var ar in remdataStruct.REUR.FreqCrv)
                    {
                        if ((ar.Freq != Constants.NoahNullValue)&&( FittingRuleConstants.ExtendedTargetFrequencies.Contains(ar.Freq)))
                        {
                            // Each level is divided by ten before subtracting, so output 650 and
                            // input 500 give 15.
                            double diffFI = (ar.Output / 10 - ar.Input / 10);
                            SysCurvePoint cp = new SysCurvePoint(ar.Freq, diffFI);
                            curve.Pairs.Add(ar.Freq, cp);
                        }

                    }
                    remData.Measured = curve;

                }
            }
            else
            {
                if ((Int16)remdataStruct.RECoupler.MeasCond.SignalOutput != Constants.NoahNullValue || remdataStruct.RECoupler.MeasCond.UseRECoupler > 0)
                {

                    remData = new RealEarMeasurementData(side, dataType);
                    SysCurve curve = new SysCurve(CurveTypes.RECD, InputLevels.Undefined);

                    foreach (var ar in remdataStruct.RECoupler.RECDCrv)
                    {
                        if ((ar.Freq != Constants.NoahNullValue) && (FittingRuleConstants.ExtendedTargetFrequencies.Contains(ar.Freq)))
                        {
                            double diffFI = 0;
                            // When the input equals the marker, the point keeps only output
                            // divided by ten, so output 300 gives 30. Any other input gives the
                            // difference, as in the REUG branch.
                            if (ar.Input != Constants.NoahNullValue || ar.Input > 0)
                            {
                                diffFI = (ar.Output / 10 - ar.Input / 10);
                            }
                            else
                            {
                                diffFI = ar.Output / 10;
                            }

                            SysCurvePoint cp = new SysCurvePoint(ar.Freq, diffFI);
                            curve.Pairs.Add(ar.Freq, cp);
                        }

                    }
                    remData.Measured = curve;

                }
            }
            return remData;
        }

        /// <summary>
        /// Adds up to two entries for one ear: the coupler-based one first, then the real-ear one,
        /// both dated with the action's create date. BOTH_EARS, NO_EARS or a null list add nothing.
        /// </summary>
        private void LoadRealEarMeasurementData(EarSide side, ref List<RealEarMeasurementData> remData)
        {
            switch (side)
            {
                case EarSide.BOTH_EARS:
                case EarSide.NO_EARS:
                    break;

                default:
                    if (remData != null)
                    {
                        Action remAction = null;
                        Action latest = null;
                        Byte[] privdata = null;
                        try
                        {
                            // The ear is chosen by passing 4 or 3 to GetRemAction. That method
                            // returns null unless the value equals the RemDataRight or RemData
                            // code, and otherwise returns the newest such action from any session.
                            remAction = side == EarSide.RIGHT_EAR ? GetRemAction(4) : GetRemAction(3);
                            DateTime creationDate = DateTime.MinValue;
                            if (remAction != null)
                            {
                                // Only format 500 is converted. A failed conversion is logged and
                                // leaves privdata null, so the ear is skipped. Other formats are
                                // read directly.
                                if (remAction.DataType.Format == 500)
                                {
                                    try
                                    {
                                        latest = remAction.ConvertData(200);
                                        if (latest != null)
                                        {
                                            privdata = latest.GetPublicData();
                                            creationDate = latest.CreateDate;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ExceptionHandler.HandleException(ex);
                                    }
                                }
                                else
                                {
                                    privdata = remAction.GetPublicData();
                                    creationDate = remAction.CreateDate;
                                }

                                // This check also skips the ear when the conversion returned null.
                                if (privdata != null && creationDate != DateTime.MinValue)
                                {
                                    var remdataStruct = privdata.ToTRemData200();

                                    var recpl = GetRealEarMeasurementData(side, RemDataType.REDD, remdataStruct);
                                    var realEar = GetRealEarMeasurementData(side, RemDataType.REUG, remdataStruct);
                                    if (recpl != null)
                                    {
                                        recpl.CreationDate = creationDate;
                                        remData.Add(recpl);
                                    }
                                    if (realEar != null)
                                    {

                                        realEar.CreationDate = creationDate;
                                        remData.Add(realEar);
                                    }

                                }
                            }
                        }
                        finally
                        {
                            privdata = null;
                            latest = null;
                            remAction = null;
                        }
                    }
                    break;
            }

        }

        /// <summary>
        /// Left-ear entries come before right-ear entries. An ear without a usable action
        /// contributes nothing, so the list may be empty but is never null.
        /// </summary>
        public List<RealEarMeasurementData> LoadRealEarMeasurementData()
        {
            List<RealEarMeasurementData> remData = new List<RealEarMeasurementData>();

            LoadRealEarMeasurementData(EarSide.LEFT_EAR, ref remData);
            LoadRealEarMeasurementData(EarSide.RIGHT_EAR, ref remData);

            return remData;
        }

        #region Private Methods

        #region Noah Version check for patches

        private void GetNoahVersion()
        {
            string version32 = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\PRIVEVEX\\Installationinfo\\Noah\\v4", "Version", "");
            // The 64-bit lookup reads the same key under WOW6432Node.
            string version64 = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PRIVEVEX\\Installationinfo\\Noah\\v4", "Version", "");
            string verionString = !String.IsNullOrEmpty(version32) ? version32 : version64;
            _NoahVersion = new VersionInfo();
            if (!String.IsNullOrEmpty(verionString))
            {
                var verParts = verionString.Split(new char[] { '.' });
                if (verParts.Length > 3)
                {
                    int ver = 0;
                    Int32.TryParse(verParts[0], out ver);
                    _NoahVersion.MajorVersion = ver;
                    Int32.TryParse(verParts[1], out ver);
                    _NoahVersion.MinorVersion = ver;
                    Int32.TryParse(verParts[2], out ver);
                    _NoahVersion.RevisionNumber = ver;
                    Int32.TryParse(verParts[3], out ver);
                    _NoahVersion.BuildNumber = ver;
                }
            }
        }
        /// <summary>
        /// Decides whether REM through the IMC client is offered. Major version 4 qualifies when
        /// the minor is above 3, when 4.3 has a revision above 0, or when 4.3.0 has build 1937 or
        /// higher. 4.3.0.1936 and anything below major 4 do not qualify. A major above 4 throws
        /// instead of answering.
        /// </summary>
        private bool IsPostIMCPatchBuild()
        {
            if (_NoahVersion == null)
                return false;
            if (_NoahVersion.MajorVersion > 4)
                throw new NotImplementedException("IMC Support should be reevaluated if the Major Version has changed.");
            if (_NoahVersion.MajorVersion == 4 && _NoahVersion.MinorVersion == 3 && _NoahVersion.RevisionNumber == 0 && _NoahVersion.BuildNumber >= 1937)
                return true;
            return (_NoahVersion.MajorVersion == 4 && _NoahVersion.MinorVersion > 3) ||
                (_NoahVersion.MajorVersion == 4 && _NoahVersion.MinorVersion == 3 && _NoahVersion.RevisionNumber > 0);
        }
        #endregion

        #region Connect, Disconnect

        /// <summary>
        /// Connects to Noah database.
        /// </summary>
        /// <param name="transparentMode">True for minimum Noah UI, false for full</param>
        /// <returns>Indication of whether connection to Noah successful.</returns>
        private bool Connect(bool transparentMode)
        {
            // Shows a dialog whose action performs the module API connect, and stops here when the
            // dialog reports false. The launch action comes from the launch info, or from looking
            // up _LaunchActionID when the launch info carries none and the id is positive. The
            // connected flag must be set before IsPatientAvailable and GetAction, because both
            // return early without it. Notifications are subscribed only after a patient is
            // selected, and any exception is logged and yields false.
            Boolean result = false;
            try
            {
                Logger.LogData("Launching Noah4. Transparent mode: " + transparentMode.ToString());
                Logger.LogData("_ModuleID:" + _ModuleID.ToString());
                if (!new Noah4ConnectionDialog { Connect = () => _ModuleAPI.Connect(_ModuleID, this) }.ShowDialog() == true)
                    return false;

                var launchInfo = _ModuleAPI.GetLaunchInfo();
                if (launchInfo == null)
                {
                    Logger.LogData("launchInfo is null");
                }
                else
                {
                    if (launchInfo.Action != null)
                        _LaunchAction = launchInfo.Action;
                    else
                    {
                        if (_LaunchActionID > 0)
                            _LaunchAction = GetAction(_LaunchActionID);
                    }
                }
                _Connected = true;
                if (!IsPatientAvailable(transparentMode))
                {
                    Logger.LogData("Patient not Available. Disconnecting...");
                    Disconnect();
                    return false;
                }

                _ModuleAPI.EventPublisher.Notify += ModuleAPINotify;
                // The REM state is decided here from the installed version and the registered
                // driver modules; StopRemModule recomputes it the same way.
                _Session.RemState = IsRemAvailable() ? RemStates.Available : RemStates.NotAvailable;
                result = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }

        /// <summary>
        /// Unsubscribing first stops notifications from arriving while the connection is torn down.
        /// Whatever fails, the finally block resets the connection flag, launch action and
        /// callbacks and drops the module API reference. Members that check _ModuleAPI for null
        /// then return null or false.
        /// </summary>
        private void Disconnect()
        {
            try
            {
                _ModuleAPI.EventPublisher.Notify -= ModuleAPINotify;
                _ModuleAPI.Disconnect();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                _Connected = false;
                _LaunchAction = null;
                AcceptDisconnectCallback = null;
                CanSwitchPatientCallback = null;
                _ModuleAPI = null;
            }
        }

        #region Noah Event Handling Methods

        /// <summary>
        /// Determines if event should be fired. Sometimes multiple events are received when
        /// attributes change, but there is no need to fire them multiple times until
        /// a period of at least 2 seconds has passed.
        /// </summary>
        /// <returns>True if can fire</returns>
        private Boolean CanFireEvent()
        {
            var timePassed = new TimeSpan(DateTime.Now.Ticks - _LastEventTime.Ticks);
            // TotalSeconds is the whole elapsed time, so only gaps under 2 s are suppressed.
            if (timePassed.TotalSeconds < 2)
                return false;
            // Only a fired event moves the window, and all four events share it. Events at 0 s,
            // 1.5 s and 2.1 s fire, are dropped, and fire, because the dropped one leaves
            // _LastEventTime at 0 s. A patient change 1 s after an audiogram change is therefore
            // dropped too.
            _LastEventTime = DateTime.Now;
            return true;
        }

        #endregion

        #endregion

        /// <summary>
        /// Retrieve the patient information from Noah and create a session (if necessary);
        /// </summary>
        /// <returns>True if a patient was set, false if not</returns>
        private bool IsPatientAvailable(bool transparentMode)
        {
            // In full-UI mode, an already selected host patient is accepted as it is. Otherwise,
            // if the session has no patient, SetPatientByInfo is called with null. If the session
            // has a patient, selection by the session's patient id is tried first and the null
            // call second. Exceptions are logged and count as no patient.
            Logger.LogData("IsPatientAvailable, transparentMode=" + transparentMode.ToString());
            if (!_Connected)
                return false;
            if (!transparentMode)
            {
                Patient currentPatient = _ModuleAPI.CurrentPatient;

                if (currentPatient != null)
                {
                    Logger.LogData("CurrentPatient found. Id=" + currentPatient.Id.ToString());
                    return true;
                }
                Logger.LogData("================================CurrentPatient not set========================================");
            }

            bool isPatientAvailable = false;
            try
            {
                int patientID = -1;
                if ((_Session == null) || (_Session.Patient == null))
                {
                    // retrieve the current patient from Noah if no session is available.
                    Logger.LogData("No Session or Patient set");
                    isPatientAvailable = _ModuleAPI.SetPatientByInfo(null, out patientID);
                }
                else
                {
                    Logger.LogData("PatientID=" + _Session.Patient.PatientID.ToString());
                    Logger.LogData("ClientNumber=" + _Session.Patient.ClientNumber);
                    if (_ModuleAPI.CurrentPatient != null)
                    {
                        Logger.LogData("ModuleAPI.CurrentPatient.Id=" + _ModuleAPI.CurrentPatient.Id.ToString());
                        Logger.LogData("ModuleAPI.CurrentPatient.Number=" + _ModuleAPI.CurrentPatient.Number);
                    }
                    else
                        Logger.LogData("ModuleAPI.CurrentPatient is null");

                    // Set the patient to our current patient if a session is available.  
                    int[] pnt = { _Session.Patient.PatientID };
                    if (_ModuleAPI.SetPatientByInfo(pnt, out patientID))
                    {
                        Logger.LogData("SetPatientByInfo returned true with PatientID: " + patientID.ToString());
                        return true;
                    }
                    else
                    {
                        Logger.LogData("SetPatientByInfo returned false with PatientID: " + patientID.ToString());
                    }

                    if (_ModuleAPI.SetPatientByInfo(null, out patientID))
                    {
                        Logger.LogData("SetPatientByInfo null returned true with PatientID: " + patientID.ToString());
                        return true;
                    }
                    else { Logger.LogData("SetPatientByInfo null returned false"); }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return isPatientAvailable;
        }

        #region Action Retrieval

        /// <summary>
        /// Gets the latest real ear measurement action of the given type.
        /// </summary>
        private Action GetRemAction(Int16 actionType)
        {
            // Any type code other than the two REM codes yields null without querying the host.
            Action remAction = null;
            if (actionType == (Int16)NoahStorageIndex.RemData || actionType == (Int16)NoahStorageIndex.RemDataRight)
                remAction = GetLatestMeasurementActionOfType(actionType);
            return remAction;
        }

        /// <summary>
        /// Gets the action of the given type belonging to the current fitting of this module.
        /// </summary>
        private Action GetAction(Int16 actionType, bool verifyAudiogramAction = true)
        {
            // Every call refreshes _AudiogramAction, even when the requested type is not an
            // audiogram. With verification on, a patient without any audiogram action gets null
            // for every type. Audiogram requests ignore the working session and the module. Other
            // types are looked up only among this module's actions in the working session: inside
            // the launch action's group when one is set, otherwise inside the newest ActionGroup
            // among this module's non-audiogram actions. The newest action of the type in that
            // group wins.
            if (!_Connected)
                return null;

            _AudiogramAction = GetLatestAudiogramAction();
            if (_AudiogramAction == null && verifyAudiogramAction)
                return null;

            if (actionType == (Int16)NoahStorageIndex.NoahAudiogram)
                return _AudiogramAction;

            var session = GetWorkingSession();
            if (session == null)
                return null;

            Action result = null;
            if (_LaunchAction != null)
            {
                if (_LaunchAction.DataType.Code == actionType)
                {
                    result = _LaunchAction;
                }
                else
                {
                    result = session.Actions
                        .Where(n => n.ActionGroup == _LaunchAction.ActionGroup)
                        .Where(n => n.DataType.Code == actionType)
                        .Where(n => n.ModuleId == _ModuleID)
                        .OrderByDescending(n => n.CreateDate)
                        .FirstOrDefault();
                }
            }
            else
            {
                // Example: this module has groups T1 and T2 with T2 newer, and only T1 holds a
                // notes action. A notes request without a launch action returns null, because only
                // T2 is searched.
                var actionGroups = session.Actions
                    .Where(n => n.DataType.Code != (Int16)NoahStorageIndex.NoahAudiogram)
                    .Where(n => n.ModuleId == _ModuleID)
                    .OrderByDescending(n => n.ActionGroup)
                    .Select(n => n.ActionGroup);
                if (actionGroups.Any())
                {
                    DateTime actionGroup = actionGroups.First();
                    result = session.Actions
                        .Where(n => n.ActionGroup == actionGroup)
                        .Where(n => n.DataType.Code == actionType)
                        .Where(n => n.ModuleId == _ModuleID)
                        .OrderByDescending(n => n.CreateDate)
                        .FirstOrDefault();
                }
            }

            // Only accept actions which belong to a group holding a fitting for either ear
            if (result != null && actionType != (Int16)NoahStorageIndex.LeftProductData && actionType != (Int16)NoahStorageIndex.RightProductData)
            {
                if (!session.Actions
                        .Where(n => n.ActionGroup == result.ActionGroup)
                        .Any(a => a.DataType.Code == (Int16)NoahStorageIndex.LeftProductData || a.DataType.Code == (Int16)NoahStorageIndex.RightProductData))
                    result = null;
            }
            return result;
        }

        /// <summary>
        /// Searches the current patient's sessions for an action matching both ids. Unlike the
        /// Int16 overload, it ignores the module and the group.
        /// </summary>
        private Action GetAction(Int32 sessionId, Int32 actionId)
        {
            return (from s in _ModuleAPI.CurrentPatient.Sessions
                    from a in s.Actions
                    where s.Id == sessionId
                    where a.Id == actionId
                    select a).FirstOrDefault();
        }

        /// <summary>
        /// Finds an action by id in any of the current patient's sessions; the first match wins.
        /// </summary>
        private Action GetAction(Int32 actionId)
        {
            return (from s in _ModuleAPI.CurrentPatient.Sessions
                    from a in s.Actions
                    where a.Id == actionId
                    select a).FirstOrDefault();
        }

        /// <summary>
        /// Gets the session holding the launch action, or the latest session holding a fitting of this module.
        /// </summary>
        private Session GetWorkingSession()
        {
            if (!_Connected)
                return null;

            if (_ModuleAPI.CurrentPatient == null)
                return null;

            var sessions = _ModuleAPI.CurrentPatient.Sessions;
            // With a launch action there is no fallback. If no session contains that action, the
            // result is null even when other sessions hold fittings.
            if (_LaunchAction != null)
                return sessions.FirstOrDefault(s => s.Actions.Any(x => x.Id == _LaunchAction.Id));

            foreach (var session in sessions.OrderByDescending(s => s.CreateDate))
            {
                if (session.Actions.Any(a => a.ModuleId == _ModuleID &&
                                             (a.DataType.Code == (Int16)NoahStorageIndex.RightProductData || a.DataType.Code == (Int16)NoahStorageIndex.LeftProductData)))
                    return session;
            }
            return null;
        }

        private bool IsValidMeasurementActionType(Int16 actionType)
        {
            return actionType == (Int16)NoahStorageIndex.NoahAudiogram ||
                   actionType == (Int16)NoahStorageIndex.RemData ||
                   actionType == (Int16)NoahStorageIndex.RemDataRight;
        }

        /// <summary>
        /// Gets the latest measurement action of the given type, searching the sessions from newest to oldest.
        /// </summary>
        private Action GetLatestMeasurementActionOfType(Int16 actionType)
        {
            // Actions from any module count here. Sessions are taken newest first, and the first
            // session holding the type wins, so session order decides before action dates are
            // compared. Only the audiogram code and the two REM codes are searched.
            if (!_Connected || _ModuleAPI == null || _ModuleAPI.CurrentPatient == null)
                return null;

            Action latestAction = null;
            if (IsValidMeasurementActionType(actionType))
            {
                var sessions = _ModuleAPI.CurrentPatient.Sessions;
                if (sessions != null)
                {
                    var orderedSessions = sessions.OrderByDescending(s => s.CreateDate);
                    if (orderedSessions.Any())
                    {
                        foreach (var session in orderedSessions)
                        {
                            latestAction = session.Actions
                                .Where(n => n.DataType.Code == actionType)
                                .OrderByDescending(n => n.CreateDate)
                                .FirstOrDefault();
                            if (latestAction != null)
                                break;
                        }
                    }
                }
            }
            return latestAction;
        }

        private Action GetLatestAudiogramAction()
        {
            return GetLatestMeasurementActionOfType((Int16)NoahStorageIndex.NoahAudiogram);
        }

        #endregion

        #region ReadPatient

        /// <summary>
        /// Read patient information.
        /// </summary>
        private void ReadPatient()
        {
            if (!_Connected)
                return;

            Patient patient = _ModuleAPI.CurrentPatient;
            // If our session wasn't previously available, we need one now.
            // You should have one: if this is a fitting session, you want the patient
            // set correctly and if not then Property Tester will have thrown an
            // exception. This is just a safety measure in case anything changes.
            if (_Session.Patient == null)
            {
                _Session.Patient = new CyveZo.Fuse.Domain.Patient();
            }
            if (patient != null)
            {
                // A host birth date equal to 1/1/0001 is treated as unknown and stored as null.
                DateTime defaultNoahBirthDate = new DateTime(1, 1, 1, 0, 0, 0, 0);
                DateTime? dob = null;
                if (patient.BirthDate.CompareTo(defaultNoahBirthDate) != 0)
                    dob = patient.BirthDate;
                // Null text fields become empty strings before they are passed to
                // InitializePatientData.
                string dataSource = string.IsNullOrEmpty(patient.CreatedBy) ? string.Empty : patient.CreatedBy;
                string clientNumber = string.IsNullOrEmpty(patient.Number) ? string.Empty : patient.Number;
                string firstname = string.IsNullOrEmpty(patient.FirstName) ? string.Empty : patient.FirstName;
                string middlename = string.IsNullOrEmpty(patient.MiddleName) ? string.Empty : patient.MiddleName;
                string lastname = string.IsNullOrEmpty(patient.LastName) ? string.Empty : patient.LastName;
                string address1 = string.IsNullOrEmpty(patient.Address1) ? string.Empty : patient.Address1;
                string address2 = string.IsNullOrEmpty(patient.Address2) ? string.Empty : patient.Address2;
                string city = string.IsNullOrEmpty(patient.City) ? string.Empty : patient.City;
                string province = string.IsNullOrEmpty(patient.Province) ? string.Empty : patient.Province;
                string postalCode = string.IsNullOrEmpty(patient.PostalCode) ? string.Empty : patient.PostalCode;
                short gender = patient.Gender;
                _Session.Patient.InitializePatientData(dataSource, clientNumber, firstname, middlename, lastname, address1, address2, city,
                                           province, postalCode, dob, gender);
                // A numeric client number also becomes the patient id: "00123" gives 123 and "A12"
                // gives -1. An empty number leaves the id unchanged.
                if (clientNumber.Length>0)
                {
                    Int32 patientIdentifier ;
                        _Session.Patient.PatientID = Int32.TryParse(clientNumber, out patientIdentifier) ? patientIdentifier : -1;
                   
                }
            }
        }

        #endregion

        #region ReadAudiograms
        /// <summary>
        /// Read(collect) audiograms from Noah.
        /// </summary>
        /// <returns> A list of audiograms that were generated </returns>
        private Boolean ReadAudiograms(ref List<Audiogram> audiograms)
        {
            // Follows the same steps as ReadAudiogramsFromAudiogramAction but finds the action
            // itself through GetAction with verification on. A disconnected host or a missing
            // audiogram action gives false, and a null list throws.
            if (!_Connected)
                return false;

            if (audiograms == null)
                throw new ArgumentNullException("audiograms", "You must provide a valid list of audiograms to use this method.");

            Action noahAG = GetAction((Int16)NoahStorageIndex.NoahAudiogram);
            if (noahAG == null)
                return false;

            Int16 wrsRight = Constants.NoahNullValue;
            Int16 wrsLeft = Constants.NoahNullValue;

            var audiobioAction = noahAG;

            // Convert type 500 and later to type 200
            if (noahAG.DataType.Format >= 500)
            {
                try
                {
                    audiobioAction = noahAG.ConvertData((Int16)DataTypeFormat.Format200);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                    return false;
                }
            }

            Byte[] audioData = audiobioAction.GetPublicData();

            NoahAudiometricSession noahAudiometricSession = null;
            if (audiobioAction.DataType.Format == ((Int16)DataTypeFormat.Format100))
            {
                noahAudiometricSession = new NoahAudiometricSessionType100();
            }
            else
            {
                noahAudiometricSession = new NoahAudiometricSessionType200();
            }
            if (noahAudiometricSession != null)
            {
                audiograms = noahAudiometricSession.ReadAudiograms(audioData);
                SetSessionSpeechScores(noahAudiometricSession);

                if (noahAudiometricSession.WRLeft != Constants.NoahNullValue)
                {
                    wrsLeft = noahAudiometricSession.WRLeft;
                }

                if (noahAudiometricSession.WRRight != Constants.NoahNullValue)
                {
                    wrsRight = noahAudiometricSession.WRRight;
                }
            }
            foreach (Audiogram ag in audiograms)
            {
                ag.CreationDate = noahAG.CreateDate;

            }
            PopulateSpeechTestResults(noahAudiometricSession, wrsLeft, wrsRight);
            return true;
        }

        /// <summary>
        /// Populate the Speech score result in the session.
        /// </summary>
        private void PopulateSpeechTestResults(NoahAudiometricSession noahAG, Int16 wrsLeft, Int16 wrsRight)
        {
            // Fills the patient's WRN values only while they are still NaN, so values set by an
            // earlier read are kept. A side that carries the marker stores NaN.
            if (noahAG == null)
                return;

            if (Double.IsNaN(_Session.Patient.WRNLeft))
                _Session.Patient.WRNLeft = wrsLeft != Constants.NoahNullValue ? wrsLeft / 100 : Double.NaN;

            if (Double.IsNaN(_Session.Patient.WRNRight))
                _Session.Patient.WRNRight = wrsRight != Constants.NoahNullValue ? wrsRight / 100 : Double.NaN;
        }

        #endregion

        #region ReadNotes

        /// <summary>
        /// Read notes stored in Noah and store them in session,
        /// </summary>
        private void ReadNotes(bool verifyAudiogramAction = true)
        {
            // Notes are cleared first, so a missing notes action or unreadable data leaves both
            // fields empty. The stored bytes are UTF-8 RTF; the RichTextBox turns them into plain
            // text, and the action's description becomes the subject. The lookup always runs
            // without audiogram verification.
            if (!_Connected)
                return;

            _Session.NotesContent = String.Empty;
            _Session.NotesSubject = String.Empty;
            Action sessionNotes = GetAction((Int16)NoahStorageIndex.Notes, false);
            if (sessionNotes == null)
                return;

            try
            {
                using (var rtfNote = new RichTextBox())
                {
                    Byte[] data = sessionNotes.GetPublicData();
                    if (data != null)
                    {
                        rtfNote.Rtf = Encoding.UTF8.GetString(data);
                        _Session.NotesContent = rtfNote.Text;
                        _Session.NotesSubject = sessionNotes.Description;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion

        #region ReadFittingActions

        /// <summary>
        /// Read the fitting action for each ear (selection data) and one for 'other data'.
        /// </summary>
        private void ReadFittingActions(bool verifyAudiogramAction = true)
        {
            // Loads the left, right, other and questionnaire actions of this module's group. Their
            // host objects are combined in the order left, right, questionnaire, other before the
            // product is activated. A missing action contributes null, which is handed to
            // ListCombine as it is.
            if (!_Connected)
                return;
            Action fitLeftAction = GetAction((Int16)NoahStorageIndex.LeftProductData, verifyAudiogramAction);
            Action fitRightAction = GetAction((Int16)NoahStorageIndex.RightProductData, verifyAudiogramAction);
            Action otherAction = GetAction((Int16)NoahStorageIndex.OtherData, verifyAudiogramAction);
            Action customAction = GetAction((Int16)NoahStorageIndex.QuestionData, verifyAudiogramAction);
            if (otherAction!=null)
            Logger.LogData(" **** otherAction CREATE DATE: " + otherAction.CreateDate.Date);
            List<IPersistableHostObject> leftData = fitLeftAction != null ? ActionToHostObjects(fitLeftAction) : null;
            List<IPersistableHostObject> rightData = fitRightAction != null ? ActionToHostObjects(fitRightAction) : null;
            List<IPersistableHostObject> otherdata = otherAction != null ? ActionToHostObjects(otherAction) : null;
            List<IPersistableHostObject> customdata = customAction != null ? ActionToHostObjects(customAction) : null;

            HostsCommon.SetActiveProduct(HostsCommon.ListCombine(HostsCommon.ListCombine(HostsCommon.ListCombine(leftData, rightData),customdata ),otherdata), String.Empty, String.Empty);
        }

        /// <summary>
        /// Convert an action to a list of persistable host objects.
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        private List<IPersistableHostObject> ActionToHostObjects(Action action)
        {
            // The private data is gunzipped, turned back into text and parsed into host objects. A
            // type code of 0 or an empty result gives null.
            if (action == null || action.DataType.Code == 0)
                return null;

            List<IPersistableHostObject> hostData = HostsCommon.StringToIPersist(HostsCommon.GZipByteArrayToObject(action.GetPrivateData()).ToString());
            if (hostData.Count > 0)
                return hostData;
            return null;
        }
        #endregion

        #region SaveSelectionData

        /// <summary>
        /// Writes the selection data.
        /// </summary>
        /// <param name="side">The ear to save.</param>
        /// <returns></returns>
        private Boolean SaveSelectionData(EarSide side)
        {
            // No active product for the ear counts as success and writes nothing. Otherwise, a
            // format-100 device record holding the product name, plus the serial number when
            // present, becomes the public data of a selection action in the save group. Any
            // exception returns false without logging, which makes Save stop.
            try
            {
                ActiveProduct hifitSelection = _Session.GetActiveProduct(side);
                if (hifitSelection != null)
                {
                    THIDevDataFmt100 hifitDevData = new THIDevDataFmt100();
                    if (!string.IsNullOrEmpty(hifitSelection.SerialNumber) && hifitSelection.SerialNumber.Length > 0)
                        hifitDevData.SerialNumber = hifitSelection.SerialNumber;
                    hifitDevData.TypeName = hifitSelection.ProductStore.ProductName;
                   
                    Byte[] data = hifitDevData.ToByteArray();
                    // Get the generic description and insert the brand and product names
                    String strActionDesc = GetString(LocalStrings.SelectionActionDesc);
                    String strEar = side == EarSide.LEFT_EAR ? GetString(LocalStrings.Left) : GetString(LocalStrings.Right);
                    // The template's placeholders receive the brand as {0}, the product name as
                    // {1} and the localized ear string as {2}.
                    String description = string.Format(strActionDesc, _Brand, hifitSelection.ProductStore.ProductName, strEar);

                    Int16 format = (Int16)DataTypeFormat.Format100;
                    Int16 code = (side == EarSide.LEFT_EAR) ? Constants.SelectionDataLeft : Constants.SelectionDataRight;

                    Action selectionAction = new Action()
                    {
                        ActionGroup = _TimeStampSave,
                        DataType = new DataType()
                        {
                            Format = format,
                            Code = code
                        },
                        Description = description
                    };

                    selectionAction.SetPublicData(data);
                    return SaveAction(selectionAction);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region SaveAction

        /// <summary>
        /// Empty text counts as success, so absent sections do not stop Save. Data larger than the
        /// host's MaxSmallBlobSize throws OverflowException, which Save catches. Journal text goes
        /// into public data and the other sections into private data; all use format 100 and the
        /// save timestamp as the group.
        /// </summary>
        private Boolean SaveAction(string data, HostObjectTypes hostType)
        {
            if (!_Connected) return false;

            if (String.IsNullOrEmpty(data))
                return true;

            Byte[] byteData = FormatActionData(data, hostType);

            // Check to make sure we're not exceeding the maximum size allowed by Noah.
            var noahProps = ModuleAPI.GetNoahProperties();
            Int32 byteDataLength = byteData.Length;
            if (byteDataLength > noahProps.MaxSmallBlobSize)
                throw new OverflowException
                    (String.Format("The private data for the {0} action exceeds the maximum size limit for this version of NOAH.", hostType));

            Action action = new Action { ActionGroup = _TimeStampSave };

            switch (hostType)
            {
                    // Set-up the Hi-Fit left data
                case HostObjectTypes.FittingData_Left:
                    action.SetPrivateData(byteData);

                    action.DataType = new DataType()
                    {
                        Format = (Int16)DataTypeFormat.Format100,
                        Code = (Int16)NoahStorageIndex.LeftProductData
                    };

                    action.Description = string.Format("{0} {1} {2}", _Brand, GetString(LocalStrings.LeftFitting), GetProductNameForFitting(EarSide.LEFT_EAR));
                    break;

                    // Set-up the Hi-Fit right data
                case HostObjectTypes.FittingData_Right:
                    action.SetPrivateData(byteData);

                    action.DataType = new DataType()
                    {
                        Format = (Int16)DataTypeFormat.Format100,
                        Code = (Int16)NoahStorageIndex.RightProductData
                    };

                    action.Description = string.Format("{0} {1} {2}", _Brand, GetString(LocalStrings.RightFitting), GetProductNameForFitting(EarSide.RIGHT_EAR));
                    break;

                    // Set-up the Hi-Fit questions
                case HostObjectTypes.QuestionaireData:
                    action.SetPrivateData(byteData);

                    action.DataType = new DataType()
                    {
                        Format = (Int16)DataTypeFormat.Format100,
                        Code = (Int16)NoahStorageIndex.QuestionData
                    };

                    action.Description = string.Format("{0} {1}", _Brand, GetString(LocalStrings.QuestionaireData));
                    break;

                case HostObjectTypes.OtherData:
                    action.SetPrivateData(byteData);

                    action.DataType = new DataType
                    {
                        Format = (Int16)DataTypeFormat.Format100,
                        Code = (Int16)NoahStorageIndex.OtherData
                    };

                    action.Description = String.Format("{0} {1}", _Brand, GetString(LocalStrings.RelatedData));
                    break;

                case HostObjectTypes.JournalData:
                    action.SetPublicData(byteData);

                    action.DataType = new DataType()
                    {
                        Format = (Int16)DataTypeFormat.Format100,
                        Code = (Int16)NoahStorageIndex.Notes
                    };

                    action.Description = string.IsNullOrEmpty(_Session.NotesSubject) ? String.Format("{0} {1}", _Brand, GetString(LocalStrings.SessionNotes)) : _Session.NotesSubject;
                    break;
            }

            return SaveAction(action);
        }

        /// <summary>
        /// Save an action (for the current module) to the Noah session.
        /// </summary>
        /// <param name="action">Action instance to save.</param>
        /// <returns>True if successful, otherwise false.</returns>
        private Boolean SaveAction(Action action)
        {
            // Audiogram actions are refused, and a disconnected host writes nothing. The format is
            // overwritten from the code: REM codes get format 200 and all others format 100,
            // whatever the caller set. Fitting actions reference the cached or newest audiogram
            // when IsNewerThanSession accepts its date. The action is added to the host's current
            // session, not to the working session used for reading.
            if (!_Connected || action.DataType.Code == (Int16)NoahStorageIndex.NoahAudiogram)
                return false;

            if (action == null)
                throw new ArgumentNullException("action", "You must provide a valid Action instance to use this method.");

            Int16 code = action.DataType.Code;

            Int16 format = ((code == (Int16)NoahStorageIndex.RemDataRight) ||
                            (code == (Int16)NoahStorageIndex.RemData)) ?
                            (Int16)DataTypeFormat.Format200 : (Int16)DataTypeFormat.Format100;

            action.DataType.Format = format;
            if (code == (Int16)NoahStorageIndex.LeftProductData || code == (Int16)NoahStorageIndex.RightProductData)
            {
                // Reference the latest audiogram we have available
                var ag = _AudiogramAction ?? GetLatestAudiogramAction();
                if (ag != null && HostsCommon.IsNewerThanSession(ag.CreateDate))
                    action.ReferencedActions = new Int32[] { ag.Id };
            }
            _ModuleAPI.CurrentSession.Actions.Add(action);
            
            return true;
        }

        /// <summary>
        /// Journal text is wrapped as RTF through a RichTextBox and encoded as UTF-8, the reverse
        /// of ReadNotes. Every other section is GZIP-compressed.
        /// </summary>
        private Byte[] FormatActionData(String data, HostObjectTypes hostType)
        {
            Byte[] byteData;
            if (hostType == HostObjectTypes.JournalData)
            {
                using (var rtfNote = new RichTextBox())
                {
                    rtfNote.Text = data;
                    byteData = Encoding.UTF8.GetBytes(rtfNote.Rtf);
                }
            }
            else
            {
                byteData = HostsCommon.GZIPObjectToByteArray(data);
            }

            return byteData;
        }

        #endregion

        /// <summary>
        /// Any failure, including having no active product for the ear, yields an empty name so the
        /// description is still written.
        /// </summary>
        private String GetProductNameForFitting(EarSide es)
        {
            try
            {
                return _Session.GetActiveProduct(es).ProductStore.ProductName;
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Empty ids and ids with no entry give an empty string.
        /// </summary>
        private String GetString(String stringId)
        {
            if (String.IsNullOrEmpty(stringId))
                return String.Empty;

            ObjectName objName = _ConfigMan.StrServiceManager.GetString(stringId);
            if (objName != null)
                return objName.StringValue;

            return String.Empty;
        }

        #region ModuleAPINotify

        /// <summary>
        /// Maps host notifications to events, each subject to the debounce. An edit to the cached
        /// audiogram action in the working session raises AudiogramChanged, and an edit to any
        /// other action of this module raises HostItemRemoved. Added or modified actions are looked
        /// up first: unknown ones are ignored, audiograms from any module raise AudiogramChanged,
        /// and this module's own actions raise HostItemRemoved. Module closing maps to HostClosing
        /// and patient change to PatientChanged; other notifications are ignored.
        /// </summary>
        private void ModuleAPINotify(object sender, EventArgs e)
        {
            NotifyEventArgs arg = e as NotifyEventArgs;
            if (arg == null)
                return;            

            switch (arg.Notification)
            {
                case NotificationType.ActionEdit:
                    {
                        // Edits are matched against the cached audiogram action, which reflects
                        // the newest audiogram as of the last GetAction call.
                        var session = GetWorkingSession();
                        if (session != null && 
                            session.Id == arg.SessionId && 
                            _AudiogramAction != null && 
                            _AudiogramAction.Id == arg.ActionId)
                        {
                            NotifyAudiogramChanged(e);
                        }
                        else if (arg.ModuleId == _ModuleID)
                            NotifyHostChanged(e);
                    }
                    break;

                case NotificationType.ActionAdd:
                case NotificationType.ActionModify:
                    {
                        var data = GetAction(arg.SessionId, arg.ActionId);
                        if (data == null)
                            break;

                        if (data.DataType.Code == (Int16)NoahStorageIndex.NoahAudiogram)
                        {
                            NotifyAudiogramChanged(e);
                            break;
                        }

                        if (arg.ModuleId == _ModuleID)
                            NotifyHostChanged(e);
                    }
                    break;

                case NotificationType.ModuleClosing:
                    NotifyHostClosing(e);
                    break;

                case NotificationType.CurrentPatientChanged:
                    NotifyPatientChanged(e);
                    break;
            }
        }
        #endregion

        #region REM ~ Real Ear Measurement

        /// <summary>
        /// A driver is available only on a post-patch build and only when the host lists a module
        /// whose id equals the enum value. A null module API or module list gives false.
        /// </summary>
        public bool IsRemAvailable(RemDriverType driver)
        {
            if (!IsPostIMCPatchBuild())
                return false;
            return (_ModuleAPI != null && _ModuleAPI.Modules != null && _ModuleAPI.Modules.FirstOrDefault(mod => mod.ModuleId == (Int32)driver) != null);
        }

        /// <summary>
        /// Tries every RemDriverType value in enum order and stops at the first available one.
        /// </summary>
        public bool IsRemAvailable()
        {
            if (!IsPostIMCPatchBuild())
                return false;
            foreach (RemDriverType driver in Enum.GetValues(typeof(RemDriverType)))
            {
                if (IsRemAvailable(driver))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Needs both a module API and an IMC client. A still-active REM session is stopped first.
        /// For the driver whose value equals AuricalREMModuleID, the targets file is written before
        /// launch. The method then waits up to 10 seconds for the server, pumping Windows messages
        /// so the UI stays responsive, and on timeout stops the server and returns false. On
        /// success it configures and starts the measurement and records which ear is active.
        /// </summary>
        public bool StartRemModule(RemDriverType DriverId, EarSide side, Int32 left, Int32 top, Int32 right, Int32 bottom)
        {
            if (_ModuleAPI == null || _ImcClient == null)
                return false;

            try
            {
                // If the module was not properly closed, it keeps its protocol number
                // and starting it again fails, so stop the module before setting the protocol.
                if (_Session.IsRemActive())
                {
                    StopRemModule();
                }

                if (DriverId == (RemDriverType)(Constants.AuricalREMModuleID))
                    SaveRemTargets();
                LaunchImc(DriverId);
                // Initialize the target frequencies
                DateTime stopTime = DateTime.Now.AddSeconds(10);
                while (!_ImcClient.IsServerReady)
                {
                    // Each pass of the wait loop processes pending messages and then compares the
                    // clock against the deadline.
                    System.Windows.Forms.Application.DoEvents();
                    if (DateTime.Now.CompareTo(stopTime) > 0)
                    {
                        _ImcClient.StopServer();
                        break;
                    }
                }
                if (_ImcClient.IsServerReady)
                {
                   
                    SetRemProperties(side, left, top, right, bottom);
                    // Start either REUR Left (2) or REUR Right (3)
                    _Session.RemState = (side == EarSide.LEFT_EAR) ? RemStates.LeftSideActive : RemStates.RightSideActive;
                    return true;
                }
                else
                    return false;

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Stops the server if a client exists and resets the REM state from current availability.
        /// Errors are logged and give false.
        /// </summary>
        public bool StopRemModule()
        {
            try
            {
                if (_ImcClient != null)
                    _ImcClient.StopServer();
                if (_Session != null)
                {
                    _Session.RemState = IsRemAvailable() ? RemStates.Available : RemStates.NotAvailable;
                }
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Stores a clone of the curves for the next Save. Null curves remove that ear and give
        /// false, while sides other than left or right give false and change nothing. The module id
        /// given here replaces the one used for all ears.
        /// </summary>
        public bool SaveRemAction(CurveCollection REMCurves, EarSide Side, Int32 ModuleId)
        {
            if (Side == EarSide.LEFT_EAR || Side == EarSide.RIGHT_EAR)
            {
                REMModuleId = ModuleId;
                if (REMCurves != null)
                {
                    _REMCurveCollection[Side] = (CurveCollection)REMCurves.Clone();
                    return true;
                }
                else
                {
                    _REMCurveCollection.Remove(Side);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes one REM action per ear held in _REMCurveCollection, all sharing the save
        /// timestamp as their action group. False when any ear's curves were not stored.
        /// </summary>
        private bool SaveRemAction(DateTime timeStamp)
        {
            // An empty collection returns true. The &= keeps looping after a failure, so every
            // stored ear is attempted.
            bool saved = true;
            foreach (KeyValuePair<EarSide, CurveCollection> remcurve in _REMCurveCollection)
            {
                saved &= SaveRemAction(timeStamp, remcurve.Value, remcurve.Key, REMModuleId);
            }
            return saved;
        }

        /// <summary>
        /// Writes one ear's curves as format-200 public data in the given group, coded RemData for
        /// the left ear and RemDataRight for the right. A null payload or an exception gives false.
        /// The payload is kept in _PreviousREMData only after SaveAction succeeds.
        /// </summary>
        private bool SaveRemAction(DateTime timestamp, CurveCollection REMCurves, EarSide Side, Int32 ModuleId)
        {
            bool result = false;
            try
            {
                using (NoahREMWriter writer = new NoahREMWriter(REMCurves, Side, ModuleId))
                {
                    Byte[] data = writer.Write();

                    if (data != null)
                    {
                        var noahAction = new Action
                            {
                                ActionGroup = timestamp,
                                DataType = new DataType()
                                    {
                                        Code = Side == EarSide.LEFT_EAR ? (Int16)NoahStorageIndex.RemData : (Int16)NoahStorageIndex.RemDataRight,
                                        Format = (Int16)DataTypeFormat.Format200
                                    },
                                Description = String.Format("{0} - {1}", _StringServiceManager.GetString(NOAH_REM_ACTION_DESC_STRING), Side == EarSide.LEFT_EAR ? _StringServiceManager.GetStringValueByID(Left_Ear) : _StringServiceManager.GetStringValueByID(Right_Ear))
                            };
                        noahAction.SetPublicData(data);
                        result = SaveAction(noahAction);
                        if (result)
                        {
                            _PreviousREMData = data;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }

        /// <summary>
        /// Sends the store-data command to the IMC server and answers true whenever the command
        /// returns without an exception. Without a client the answer is false.
        /// </summary>
        public bool SaveRemData()
        {
            if (_ImcClient != null)
            {
                try
                {

                    object saveArg = null;
                    int saveReturn = 0;
                    _ImcClient.IMCCmd((int)GNZalrivioConstants.IMCCommands.ic_StoreData, 0, ref saveArg, ref saveReturn);
                    return true;
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the IMC client as T when it is one. Otherwise, or when there is no client, it
        /// returns null.
        /// </summary>
        public T GetClientControl<T>() where T : class
        {
            T result = default(T);
            if (_ImcClient != null)
            {
                result = _ImcClient as T;
            }
            return result;
        }        

        /// <summary>
        /// An empty id throws. The id is parsed case-insensitively as a RemDriverType; a parse
        /// failure is logged and AuricalPlus is tried instead. If the chosen driver is not
        /// available, the first available value in enum order replaces it. If none is available, a
        /// critical exception is thrown.
        /// </summary>
        public RemDriverType GetRemDriver(string driverId)
        {
            if (String.IsNullOrEmpty(driverId))
            {
                throw new DFuseException("NoahHost.GetRemDriver: driver id was null or empty", ExceptionSeverity.Critical, 1);
            }
            RemDriverType result;
            try
            {
                result = (RemDriverType)Enum.Parse(typeof(RemDriverType), driverId, true);

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = RemDriverType.AuricalPlus;
            }
            // check to see if driver exists
            if (!IsRemAvailable(result))
            {
                foreach (RemDriverType driver in Enum.GetValues(typeof(RemDriverType)))
                {
                    if (IsRemAvailable(driver))
                    {
                        result = driver;
                        break;
                    }
                }
            }
            // if there are no drivers in noah throw an exception
            if (!IsRemAvailable(result))
            {
                throw new DFuseException("GetRemDriver: was not able to find an available driver.", ExceptionSeverity.Critical, 1);
            }

            return result;

        }

        /// <summary>
        /// The target is the host module whose id equals the driver value, or null when the host
        /// lists no such module.
        /// </summary>
        private void LaunchImc(RemDriverType driverId)
        {
            if (_ImcClient != null)
            {
                Module nextModule = _ModuleAPI.Modules.FirstOrDefault(mod => mod.ModuleId == (Int32)driverId);
                _ImcClient.TargetModule = nextModule;
                _ImcClient.LaunchIMC(null, null);
            }
        }

        /// <summary>
        /// Overwrites Remtargt.ini in the Windows directory with the session's REM targets.
        /// Failures are logged and StartRemModule continues.
        /// </summary>
        private void SaveRemTargets()
        {
            try
            {
                String remtarget = System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("windir"), "Remtargt.ini");
                System.IO.StreamWriter fileWriter = System.IO.File.CreateText(remtarget);
                fileWriter.Write(_Session.ExtractRemTargets());
                fileWriter.Close();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Sends three IMC commands in order: set the protocol, start the measurement for the
        /// chosen ear's REUR curve, then show the module with the analysis window. The first two
        /// can stop the sequence, in which case the returned code is logged and returned. Reaching
        /// the end, or having no client, returns 0.
        /// </summary>
        private Int32 SetRemProperties(EarSide side, Int32 left, Int32 top, Int32 right, Int32 bottom)
        {
            if (_ImcClient != null)
            {
                object saveVal = new object();
                int saveReturn = 0;

                // Set the ear
                _ImcClient.IMCCmd((int)GNZalrivioConstants.IMCCommands.oc_SetProtocolNo, (int)GNZalrivioConstants.oc_SetProtocolNo_ParamValues.OnlyProtocol, ref saveVal, ref saveReturn);
                // ocer_OK_New and ocer_OK continue, and ocer_NotSupport is logged but also
                // continues. ocer_Running, ocer_Other and any unknown code are logged and
                // returned.
                switch ((GNZalrivioConstants.ocerValues)saveReturn)
                {
                    case GNZalrivioConstants.ocerValues.ocer_Running: //3: REM oc_SetProtocolNo failed, module is already running
                        {
                            ExceptionHandler.HandleException(new Exception("REM oc_SetProtocolNo failed, module is already running"));
                            return saveReturn;
                        }
                    case GNZalrivioConstants.ocerValues.ocer_NotSupport: //4: REM oc_SetProtocolNo failed, PROTOCAL is not supported error
                        {
                            ExceptionHandler.HandleException(new Exception("REM oc_SetProtocolNo failed, PROTOCAL is not supported error"));
                            break;
                        }
                    case GNZalrivioConstants.ocerValues.ocer_Other: // 6: unspecified error
                        {
                            ExceptionHandler.HandleException(new Exception("REM oc_SetProtocolNo failed, unspecified error"));
                            return saveReturn;
                        }
                    default:
                        {
                            ExceptionHandler.HandleException(new Exception(String.Format("REM oc_SetProtocolNo failed, unknown result: {0}", saveReturn)));
                            return saveReturn;
                        }
                    case GNZalrivioConstants.ocerValues.ocer_OK_New: //0 SUCCESS
                        {
                            break;
                        }
                    case GNZalrivioConstants.ocerValues.ocer_OK: // 1 SUCCESS
                        {
                            break;
                        }
                }
                // Start measurement
                _ImcClient.IMCCmd((int)GNZalrivioConstants.IMCCommands.ic_StartMeas, side == EarSide.LEFT_EAR ? (int)GNZalrivioConstants.TIGCurveTypeCode.itc_REUR_L : (int)GNZalrivioConstants.TIGCurveTypeCode.itc_REUR_R, ref saveVal, ref saveReturn);
                // Only the listed curve-type codes count as success for the start command. Any
                // other return value is logged and returned.
                switch ((GNZalrivioConstants.TIGCurveTypeCode)saveReturn)
                {
                    case GNZalrivioConstants.TIGCurveTypeCode.TIGCurveType_CouplerPeak_Left:
                    case GNZalrivioConstants.TIGCurveTypeCode.TIGCurveType_RealearPeak_Left:
                    case GNZalrivioConstants.TIGCurveTypeCode.TIGCurveType_RECDUForUP_Left:
                    case GNZalrivioConstants.TIGCurveTypeCode.TIGCurveType_MCLGain_RightEar:
                    case GNZalrivioConstants.TIGCurveTypeCode.TIGCurveType_MCLGain_LeftEar:
                        // SUCCESS
                        break;
                    default:
                        ExceptionHandler.HandleException(new Exception(String.Format("REM ic_SetMeasurement failed, unknown result: {0}", saveReturn)));
                        return saveReturn;
                }
                // Analyzing parameters setting
                // Values go in as 2 bytes little endian 

                Int16 datalen = 8;
                // The payload is ten bytes: the length, then left, top, right and bottom, each as
                // a 16-bit little-endian value. The length is 8 for a rectangle and 1 when all
                // four coordinates are zero. For left = 300 the pair is 0x2C, 0x01.
                if (left == 0 && top == 0 && right == 0 && bottom == 0)
                {
                    datalen = 1;
                }
                Object saveArg = new byte[] {
                    LoByte(datalen), HiByte(datalen), // length 
                    LoByte(left), HiByte(left), // left
                    LoByte(top), HiByte(top), // top
                    LoByte(right), HiByte(right), // right
                    LoByte(bottom), HiByte(bottom) }; // bottom;

                _ImcClient.IMCCmd((int)GNZalrivioConstants.IMCCommands.oc_ShowModule, 0, ref saveArg, ref saveReturn);
            }
            return 0;
        }

        /// <summary>
        /// Keeps the low 8 bits, so 300 (0x12C) gives 0x2C. Values wider than 16 bits lose their
        /// upper bits across LoByte and HiByte: 70000 (0x11170) sends 0x70 then 0x11.
        /// </summary>
        private Byte LoByte(Int32 i)
        {
            return unchecked((Byte)(i & 0xFF));
        }

        /// <summary>
        /// Takes bits 8 to 15, so 300 gives 0x01. For -1 the shift keeps the sign bits and the mask
        /// leaves 0xFF.
        /// </summary>
        private Byte HiByte(Int32 i)
        {
            return unchecked((Byte)((i >> 8) & 0xFF));
        }

        #endregion

        #endregion
    }
}
