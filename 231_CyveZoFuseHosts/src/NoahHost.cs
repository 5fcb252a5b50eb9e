/*
 * Connects the application to a host module through _NoahClass and its module server, moving data
 * between host actions and the shared Session singleton. Load reads the patient, audiograms, notes
 * and stored fitting actions. Save writes fitting, selection, note and REM curve data back as
 * actions that all carry one timestamp. Host audiograms are merged with audiograms embedded in the
 * fitting data's Others XML, and LoadAudiograms repeats that merge when the host reports an
 * updated action. The REM part launches an external module through an IMC client control, waits
 * for its ready event, then sends protocol, measurement and window commands; StopRemModule and
 * CloseHost tear that state down.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Hosts.Common;
using CyveZo.Fuse.Hosts.INoahModule;
using CyveZo.Fuse.Library.RealEarMeasurement.Common;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using ModuleServer;
using PrileNor;
using CyveZo.Fuse.Config;
using Action = ModuleServer.Action;

namespace CyveZo.Fuse.Hosts
{
    public partial class NoahHost : INoahHost, IHost, IRemHost
    {
        /// <summary>
        /// String-service ID for the selection action description; SaveSelectionData formats the
        /// looked-up text with three arguments: brand, product name and ear text.
        /// </summary>
        public const string NOAH_SELECTION_ACTION_DESC_STRING = "5703";
        /// <summary>
        /// String-service IDs for the ear names used in selection action descriptions; RightEar is
        /// on the next line.
        /// </summary>
        public const string LeftEar = "2245";
        public const string RightEar = "2244";
        /// <summary>
        /// String-service ID for the REM action description prefix, read with GetString rather than
        /// GetStringValueByID.
        /// </summary>
        public const string NOAH_REM_ACTION_DESC_STRING = "6163";
        /// <summary>
        /// Ear-name string IDs used only in REM action descriptions, separate from the selection
        /// ones above.
        /// </summary>
        public const string Right_Ear = "2913"; 
        public const string Left_Ear = "2914"; 

        /// <summary>
        /// Wrapper that opens the host module and performs all action reads and writes; nulled by
        /// CloseHost.
        /// </summary>
        private INoahModule.INoahModule _NoahClass;
        /// <summary>
        /// COM module server from OpenModule; a null value makes most read paths return early, and
        /// CloseHost releases it.
        /// </summary>
        private ModuleServer.ModuleServer _ModuleServer;

        /// <summary>
        /// Byte limit checked against both the gzipped private data in SaveAction and the RTF notes
        /// bytes in SaveNotes; going over it throws OverflowException.
        /// </summary>
        private const int _MaxPrivateDataSize = 8192;
        /// <summary>
        /// Timestamp shared by every action written during one Save; Save sets it before any helper
        /// reads it, so all actions in one save get the same ActionGroup and dates.
        /// </summary>
        private DateTime _TimeStampSave;
        /// <summary>
        /// Process-wide session singleton that this host fills on Load and reads on Save.
        /// </summary>
        private static readonly Session _Session = Session.Instance;
        /// <summary>
        /// Application product name, used as the first part of action descriptions.
        /// </summary>
        private readonly string _Brand = Application.ProductName;
        /// <summary>
        /// Carries a text message to HostClosing and AudiogramChanged subscribers, which receive it
        /// as a plain EventArgs.
        /// </summary>
        private class MyEventArgs : EventArgs
        {
            private string msg;
            public MyEventArgs(string messageData)
            {
                msg = messageData;
            }
            public string Message { get; set; }
        }

        private byte[] _PreviousREMData;
        /// <summary>
        /// REM curves queued per ear by the public SaveRemAction and written out at the next Save;
        /// holds at most one entry per ear.
        /// </summary>
        private readonly Dictionary<EarSide, CurveCollection> _REMCurveCollection = new Dictionary<EarSide, CurveCollection>();
        /// <summary>
        /// REM actions for each ear, fetched by ReadREMData and decoded by
        /// LoadRealEarMeasurementData.
        /// </summary>
        private Action _REMDataL;
        private Action _REMDataR;
        /// <summary>
        /// Module ID written with every queued REM curve set; one value for both ears, so the
        /// latest public SaveRemAction call sets it for both.
        /// </summary>
        private int _REMModuleId; 
        private readonly IStringServiceManager _StringServiceManager;
        /// <summary>
        /// Audiograms taken from fitting data during Load, kept so LoadAudiograms can merge them
        /// with fresh host audiograms later.
        /// </summary>
        private List<Audiogram> _OtherAudiograms;
        /// <summary>
        /// Creation date of the other-data action, stamped onto audiograms built from fitting data.
        /// </summary>
        private DateTime _LatestOtherActionDate = DateTime.MinValue;
        private IMCClientCtrl m_IMCClientCtrl;
        /// <summary>
        /// Set by the IMC ready event and polled by StartRemModule's wait loop; cleared by
        /// StopRemModule.
        /// </summary>
        private bool isIMCServerReady;
        /// <summary>
        /// Module IDs compared against a driver's integer value to choose extra start-up steps in
        /// StartRemModule; AURICAL is also GetRemDriver's fallback.
        /// </summary>
        private const int AURICAL_REM_MODULEID = 1312722;
        private const int OTOMETRICS_REM_MODULEID = 6301107;

        #region ctor
        /// <summary>
        /// Opens the host module and subscribes to its action and document events.
        /// </summary>
        public NoahHost()
        {
            _NoahClass = new INoahModule.INoahModule();
            // The as-cast gives null when OpenModule returns anything other than a ModuleServer,
            // which the next check treats as failure.
            _ModuleServer = _NoahClass.OpenModule() as ModuleServer.ModuleServer;

            // On failure the constructor stops here, so _StringServiceManager stays null and no
            // host events are hooked.
            if (null == _ModuleServer)
            {
                return;
            }

            // Initialize String Manager 
            _StringServiceManager = ConfigMan.Instance.StrServiceManager;
            // Updated actions raise AudiogramChanged, removed actions raise HostItemRemoved, and
            // document closing raises HostClosing.
            _NoahClass.ActionUpdated += m_NoahClass_ActionUpdated;
            _NoahClass.ActionRemoved += m_NoahClass_ActionRemoved;
            _NoahClass.DocumentClosing += m_NoahClass_DocumentClosing;
        }
        #endregion
        #region INoab

        /// <summary>
        /// Re-reads host audiograms and merges them with the fitting-data audiograms kept from
        /// Load; returns false when there is no audiogram action or any step throws.
        /// </summary>
        public bool LoadAudiograms()
        {
            try
            {
                var finalAudiograms = new List<Audiogram>();

                finalAudiograms = ReadAudiogram();
                // ReadAudiogram gives null both without a module server and without an audiogram
                // action, so either case fails the call.
                if (finalAudiograms == null) return false;

                // The unmerged host audiograms go into the session before the merge below.
                HostsCommon.SetNoahAudiogramsInSession(finalAudiograms);
                // if values have been loaded for Noah upon launch - reconsile the audiograms from other sources.
                if (_OtherAudiograms != null && _OtherAudiograms.Count > 0
                    && finalAudiograms != null && finalAudiograms.Count > 0)
                {
                    // The merge runs only when both lists are non-empty, e.g. two fitting
                    // audiograms plus three host ones; if either is empty, the host list is used
                    // as read.
                    finalAudiograms =
                         HostsCommon.ReconsileWithOthersAudiograms(_OtherAudiograms, finalAudiograms);

                    // Storing the merged list means the next update merges against it rather than
                    // against the original fitting audiograms.
                    _OtherAudiograms = finalAudiograms;
                }
                // Pushes the result to the domain even when it is empty, unlike
                // ReconsileAudiograms, which skips the refresh for an empty list.
                HostsCommon.RefreshDomainAudiogramsOnAudiogramChanged(finalAudiograms);

                HostsCommon.ReconcileHostDataTimestamp();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing; audiograms are not written by this host, and SaveAction(Action) also
        /// refuses the audiogram storage code.
        /// </summary>
        public void SaveAudiograms()
        {
        }

        /// <summary>
        /// Succeeds only when the constructor obtained a module server; it then records whether any
        /// REM driver module is installed.
        /// </summary>
        public bool OpenHost()
        {
            bool bval;
            try
            {
                if (null != _ModuleServer && IsNoahVersionOk())
                {
                    // Probes every RemDriverType so later REM calls can check the session state
                    // instead of scanning modules again.
                    _Session.RemState = IsRemAvailable() ? RemStates.Available : RemStates.NotAvailable;
                    bval = true;
                }
                else
                {
                    bval = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the REM probe makes opening fail.
                return false;
            }

            return bval;
        }

        /// <summary>
        /// Releases the COM module server, stops any active REM module, closes the host module and
        /// leaves REM marked unavailable.
        /// </summary>
        public void CloseHost()
        {
            if (null != _ModuleServer)
            {
                // The server is released before StopRemModule runs, so the IsRemAvailable call
                // inside it sees no server and sets NotAvailable.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(_ModuleServer);
                _ModuleServer = null;
            }
            try
            {
                // Exceptions from stopping REM or closing the module are swallowed so the finally
                // block still clears the fields.
                if (_Session.IsRemActive())
                {
                    StopRemModule();
                }

                _NoahClass.CloseModule();
            }

            catch { }
            finally
            {
                // Runs even on failure, so after CloseHost the session never reports REM as
                // available and both host fields are null.
                _Session.RemState = RemStates.NotAvailable;
                _ModuleServer = null;
                _NoahClass = null;
            }
        }

        /// <summary>
        /// Writes all session data as host actions in a fixed order: REM curves, left fitting, left
        /// selection, right fitting, right selection, questionnaire, other data, then notes.
        /// </summary>
        public bool Save()
        {
            // create an ActionGroup timestamp for all the fuse data.
            if (!Session.Instance.TimestampSave.HasValue)
            {
                // An existing session timestamp is reused, so repeated saves within a session
                // share one action group; only the first save creates it, in UTC.
                Session.Instance.TimestampSave = new DateTimeOffset(DateTime.UtcNow);
            }
            // Converted to local time because the action date fields take a DateTime.
            _TimeStampSave = Session.Instance.TimestampSave.Value.LocalDateTime;

            // REM curves are saved before _TimeStampSave is used elsewhere. Their failures are
            // logged and do not stop the save, but the save then reports failure.
            bool remSaved = SaveRemAction(_TimeStampSave);

            // Fitting data is split into four persistable objects, one per storage type, each with
            // its own version string.
            var fd = _Session.HostFittingData;

            IPersistableHostObject pdatL = new PersistableObject();
            IPersistableHostObject pdatR = new PersistableObject();
            IPersistableHostObject pdatQ = new PersistableObject();
            IPersistableHostObject pdatO = new PersistableObject();
            pdatL.DataType = HostObjectTypes.FittingData_Left;
            pdatR.DataType = HostObjectTypes.FittingData_Right;
            pdatQ.DataType = HostObjectTypes.QuestionaireData;
            pdatO.DataType = HostObjectTypes.OtherData;
            pdatL.Version = fd.ProductDataVersion.ToString();
            pdatR.Version = fd.ProductDataVersion.ToString();
            pdatQ.Version = fd.QuestionDataVersion.ToString();
            pdatO.Version = fd.OthersDataVersion.ToString();
            pdatL.XMLData = fd.LeftProduct;
            pdatR.XMLData = fd.RightProduct;
            pdatQ.XMLData = fd.Questions;
            pdatO.XMLData = fd.Others;

            // A failure returns at once, so the actions after it are not written; an oversize
            // payload throws OverflowException, which is not caught here and leaves Save.
            if (!SaveAction(HostsCommon.IPersistToString(pdatL), pdatL.DataType))
            {
                return false;
            }

            // The selection for each ear is written right after that ear's fitting data; an ear
            // without an active product counts as success.
            if (!SaveSelectionData(EarSide.LEFT_EAR))
            {
                return false;
            }

            if (!SaveAction(HostsCommon.IPersistToString(pdatR), pdatR.DataType))
            {
                return false;
            }

            if (!SaveSelectionData(EarSide.RIGHT_EAR))
            {
                return false;
            }

            if (!SaveAction(HostsCommon.IPersistToString(pdatQ), pdatQ.DataType))
            {
                return false;
            }

            if (!SaveAction(HostsCommon.IPersistToString(pdatO), HostObjectTypes.OtherData))
            {
                return false;
            }

            if (!SaveNotes())
            {
                return false;
            }

            // Reached only when every other step succeeded; the result then depends on the REM
            // save alone.
            return remSaved;
        }

        /// <summary>
        /// Rebuilds session data from the host: patient, host audiograms, notes, fitting actions,
        /// then merged audiograms. Returns false if the audiogram read fails or any step throws.
        /// </summary>
        public bool Load()
        {
            try
            {
                // reinitialize the other list of audiograms that are needed to 
                // reconsile the audiograms after they are loaded from Noah.
                _OtherAudiograms = null;
                // Clearing both audiogram stores first keeps the previous patient's audiograms out
                // of this load's merge.
                _Session.ReInitializeNoahAudiograms();
                Session.Instance.ShowNoahAudiograms = true;
                // Must run before the audiogram read, because ConvertActionToAudiograms reads and
                // sets word-recognition values on _Session.Patient, which ReadPatient creates when
                // missing.
                ReadPatient();

                var noahAudiograms = new List<Audiogram>();

                // A missing audiogram action is not a failure; the list then stays empty and only
                // fitting-data audiograms are used.
                if (!ProcessAudiogramAction(ref noahAudiograms))
                {
                    return false;
                }

                ReadNotes();

                // Runs before the fitting audiograms are built, because it sets
                // _LatestOtherActionDate, which becomes their creation date.
                ReadFittingActions();
                // create audiograms from the fittingdata and reconsile it with the 
                // noah audiograms.

                var latestActionDate = _LatestOtherActionDate != DateTime.MinValue
                    ? _LatestOtherActionDate : DateTime.MinValue;

                // At most one audiogram per ear is taken from the fitting data's Others XML.
                var fittingAudiograms = new List<Audiogram>();
                AddFittingDataAudiogram(EarSide.LEFT_EAR, ref fittingAudiograms, latestActionDate);
                AddFittingDataAudiogram(EarSide.RIGHT_EAR, ref fittingAudiograms, latestActionDate);

                // Merges, stores the fitting list for later LoadAudiograms calls, and refreshes
                // the domain.
                ReconsileAudiograms(fittingAudiograms, noahAudiograms);
            } 

            catch(Exception e) {
                ExceptionHandler.HandleException(e);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Chooses the audiogram set for the domain: fitting audiograms merged into host ones,
        /// fitting audiograms alone, or host audiograms alone.
        /// </summary>
        private void ReconsileAudiograms(List<Audiogram> fittingAudiograms, List<Audiogram> audiograms)
        {
            if (fittingAudiograms != null && fittingAudiograms.Count > 0)
            {
                // Kept only when non-empty, so a load without fitting audiograms leaves
                // _OtherAudiograms null from Load's reset.
                _OtherAudiograms = fittingAudiograms;
                if (audiograms != null && audiograms.Count > 0)
                {
                    audiograms = HostsCommon
                        .ReconsileWithOthersAudiograms(fittingAudiograms, audiograms);
                }
                else
                {
                    // No host audiograms, e.g. an empty host list with one fitting audiogram, so
                    // the fitting list is used directly.
                    audiograms = fittingAudiograms;
                }
            }

            // The domain is refreshed only when something was found; an empty result leaves domain
            // audiograms untouched.
            if (audiograms != null && audiograms.Count > 0)
            {
                HostsCommon.RefreshDomainAudiograms(audiograms);
            }
            // Runs on every load, even when nothing was refreshed.
            HostsCommon.ReconcileHostDataTimestamp();
        }

        /// <summary>
        /// Appends the fitting-data audiogram for one ear, if the XML has one and it parses, dated
        /// with the given creation date.
        /// </summary>
        private void AddFittingDataAudiogram(EarSide side,
            ref List<Audiogram> fittingAudiograms, DateTime createDate)
        {
            // Nothing is added to a null list; the caller passes an empty list, so this guard does
            // not trigger from Load.
            if (fittingAudiograms == null) return;

            var audiogramData = GetAudiogramsXMLDataFromFittingData(side);

            if (audiogramData != null)
            {

                var fitAudiogram = HostsCommon.LoadAudiogramData(audiogramData);
                if (fitAudiogram != null)
                {
                    // The action date replaces any date in the XML so the merge can compare it
                    // with host audiogram dates.
                    fitAudiogram.CreationDate = createDate;
                    fittingAudiograms.Add(fitAudiogram);
                }
            }
        }

        /// <summary>
        /// Finds the child of FittingData/Others/Audiograms whose EarSide attribute equals the enum
        /// name, e.g. EarSide="LEFT_EAR" for EarSide.LEFT_EAR; returns null when any level is
        /// missing.
        /// </summary>
        private XElement GetAudiogramsXMLDataFromFittingData(EarSide side)
        {
            // this should handle opening of Fuse(repeatedly) again 
            var fittingData = _Session.HostFittingData;

            XElement audiogramsElement = null;

            // The typed FittingData.Others check comes before the XML walk, so sessions without
            // fitting data return null without touching the XML.
            if (fittingData != null && fittingData.FittingData != null
                      && fittingData.FittingData.Others != null)
            {


                var xelm = fittingData.Element("FittingData");
                if (xelm != null)
                {
                    var othersElement = xelm.Element("Others");
                    if (othersElement != null)
                    {
                        var audiogramsElm = othersElement.Element("Audiograms");
                        if (audiogramsElm != null)
                        {
                            // Elements without an EarSide attribute are skipped; if several match,
                            // the first in document order wins.
                            audiogramsElement = audiogramsElm.Elements().FirstOrDefault(el => el != null &&
                                    el.Attribute("EarSide") != null &&
                                    el.Attribute("EarSide").Value == side.ToString());

                        }
                    }
                }
            }
            return audiogramsElement;
        }

        /// <summary>
        /// Replaces the referenced list with audiograms decoded from the host audiogram action and
        /// stores them in the session.
        /// </summary>
        private bool ProcessAudiogramAction(ref List<Audiogram> audiograms)
        {
            if (null == _ModuleServer || null == audiograms) return false;

            // The storage index cast to int selects which stored action the host returns; null
            // means none is stored.
            Action audiogramAction = _NoahClass.GetAction((int)NoahStorageIndex.NoahAudiogram); 

			if (null != audiogramAction)
            {
                if (!ReadAudiogramsFromAudiogramAction(audiogramAction, ref audiograms))
                {
                    return false;
                }

                if (audiograms != null)
                {
                    HostsCommon.SetNoahAudiogramsInSession(audiograms);
                }
            }
            // True both after a successful read and when there is no audiogram action at all.
            return true;
        }

        /// <summary>
        /// Decodes the four stored fitting actions and makes their combined objects the session's
        /// active product.
        /// </summary>
        private void ReadFittingActions()
        {
            List<IPersistableHostObject> pdatL = null;
            List<IPersistableHostObject> pdatQ = null;
            List<IPersistableHostObject> pdatR = null;
            List<IPersistableHostObject> pdatO = null;

            Action actionL = _NoahClass.GetAction((int)NoahStorageIndex.LeftProductData); 
            Action actionR = _NoahClass.GetAction((int)NoahStorageIndex.RightProductData);
            Action actionO = _NoahClass.GetAction((int)NoahStorageIndex.OtherData);
            Action actionQ = _NoahClass.GetAction((int)NoahStorageIndex.QuestionData);

            if (null != actionL)
            {
                pdatL = ActionToHostObjects(actionL);
            }
            if (null != actionR)
            {
                pdatR = ActionToHostObjects(actionR);
            }
            if (null != actionO)
            {
                // Recorded before decoding, so the date is kept even if the payload decodes to
                // nothing.
                _LatestOtherActionDate = actionO.CreateDate;
                pdatO = ActionToHostObjects(actionO);
            }
            if (null != actionQ)
            {
                pdatQ = ActionToHostObjects(actionQ);
            }

            // Missing actions pass null lists into ListCombine; the result is combined left,
            // right, questions, then other data.
            HostsCommon.SetActiveProduct(HostsCommon.ListCombine(
                                    HostsCommon.ListCombine(
                                        HostsCommon.ListCombine(pdatL, pdatR), pdatQ), pdatO), string.Empty, string.Empty);
        }

        /// <summary>
        /// Fails for a null input or when conversion yields null; otherwise the caller's list is
        /// replaced.
        /// </summary>
        private bool ReadAudiogramsFromAudiogramAction(Action audiogramAction, ref List<Audiogram> audiograms)
        {
            if (null == _ModuleServer || null == audiograms || null == audiogramAction) return false;

            // The result replaces the list the caller passed in, rather than being added to it.
            audiograms = ConvertActionToAudiograms(audiogramAction);

            return (null != audiograms);
        }

        /// <summary>
        /// Forwarded unchanged from the host module wrapper.
        /// </summary>
        public bool HasValidFittingSession()
        {
            return _NoahClass.HasValidFittingSession();
        }

        /// <summary>
        /// Builds one measured curve from a decoded REM struct: the REUG type reads the REUR curve,
        /// any other type reads the RECoupler RECD curve. Returns null when that part was not
        /// measured.
        /// </summary>
        private RealEarMeasurementData GetRealEarMeasurementData(EarSide side, RemDataType dataType, TRemData200 remdataStruct)
        {
            RealEarMeasurementData retData = null;
            // The value passed for REDD falls into the else branch, so REUG is the only type that
            // reads the REUR curve.
            if (dataType == RemDataType.REUG)
            {
                // A signal output of so_NU marks the REUR part as absent, and null is returned.
                if (remdataStruct.REUR.MeasCond.SignalOutput != TSignalOutput_REM.so_NU)
                {
                    retData = new RealEarMeasurementData(side, dataType);
                    SysCurve curve = new SysCurve(CurveTypes.REUR, InputLevels.Undefined);
                    foreach (var frequency in remdataStruct.REUR.FreqCrv)
                    {
                        // Points with frequency -32767 and points whose frequency is not in
                        // ExtendedTargetFrequencies are left out of the curve.
                        if (frequency.Freq != -32767 && FittingRuleConstants.ExtendedTargetFrequencies.Contains(frequency.Freq))
                        {
                            double value = frequency.Output / 10 - frequency.Input / 10;
                            SysCurvePoint pair = new SysCurvePoint(frequency.Freq, value);
                            curve.Pairs.Add(frequency.Freq, pair);
                        }
                    }
                    retData.Measured = curve;
                }
            }
            else
            {
                // The coupler curve is read when its signal output is set or when UseRECoupler is
                // positive.
                if ((remdataStruct.RECoupler.MeasCond.SignalOutput != TSignalOutput_REM.so_NU) || (remdataStruct.RECoupler.MeasCond.UseRECoupler > 0))
                {
                    retData = new RealEarMeasurementData(side, dataType);
                    SysCurve curve = new SysCurve(CurveTypes.RECD,InputLevels.Undefined);
                    foreach (var frequency in remdataStruct.RECoupler.RECDCrv)
                    {
                        if (frequency.Freq != -32767 && FittingRuleConstants.ExtendedTargetFrequencies.Contains(frequency.Freq))
                        {
                            double value = 0;

                            if (frequency.Input != -32767 || frequency.Input > 0)
                            {
                                value = frequency.Output / 10 - frequency.Input / 10;
                            }
                            else
                            {
                                value = frequency.Output / 10;
                            }

                            SysCurvePoint pair = new SysCurvePoint(frequency.Freq, value);
                            curve.Pairs.Add(frequency.Freq, pair);
                        }
                    }

                    retData.Measured = curve;
                }
            }
            return retData;
        }

        /// <summary>
        /// Decodes the stored REM action for one ear into up to two measurements, coupler first,
        /// then REUG, both dated with the action's creation date.
        /// </summary>
        private void LoadRealEarMeasurementData(ref List<RealEarMeasurementData> remData, EarSide side)
        {
            // Any side other than RIGHT_EAR, including BOTH_EARS, reads the left action.
            var remAction = side == EarSide.RIGHT_EAR ? _REMDataR : _REMDataL;

            if (null != remAction)
            {
                var data = remAction.PublicData as byte[];
                if (null != data)
                {
                    // The action's public bytes are read as a version-200 REM struct; a
                    // non-byte-array payload is skipped by the null check above.
                    var remdataStruct = data.ToTRemData200();
                    var recd = GetRealEarMeasurementData(side, RemDataType.REDD, remdataStruct);
                    var ucl = GetRealEarMeasurementData(side, RemDataType.REUG, remdataStruct);
                    // Unmeasured parts come back null and are not added, so one ear can contribute
                    // zero, one or two entries.
                    if (null != recd)
                    {
                        recd.CreationDate = remAction.CreateDate;
                        remData.Add(recd);
                    }

                    if (null != ucl)
                    {
                        ucl.CreationDate = remAction.CreateDate;
                        remData.Add(ucl);
                    }
                }
            }
        }

        /// <summary>
        /// Returns REM measurements for both ears, left entries before right; an empty list when
        /// nothing is stored.
        /// </summary>
        public List<RealEarMeasurementData> LoadRealEarMeasurementData()
        {
            var remData = new List<RealEarMeasurementData>();
            // Refreshes the cached REM actions first, so each call reflects the host's current
            // data.
            ReadREMData();
            LoadRealEarMeasurementData(ref remData, EarSide.LEFT_EAR);
            LoadRealEarMeasurementData(ref remData, EarSide.RIGHT_EAR);

            return remData;
        }
        #region event handlers

        /// <summary>
        /// Subscribers receive null event args for removals.
        /// </summary>
        private void m_NoahClass_ActionRemoved(HostsCommon.ModuleActionSessionEventArgs args)
        {
            if (HostItemRemoved != null) HostItemRemoved(this, null);
        }
        /// <summary>
        /// Every updated action is reported as an audiogram change, whatever its data type.
        /// </summary>
        private void m_NoahClass_ActionUpdated(HostsCommon.ModuleActionSessionEventArgs args)
        {
            OnAudiogramChanged();
        }

        /// <summary>
        /// Raises HostClosing with a text message when the host document closes.
        /// </summary>
        private void m_NoahClass_DocumentClosing()
        {
            var myData = new MyEventArgs("Noah Closing");
            HostClosing(this, myData);
        }
        #endregion
        #region events
        public event EventHandler HostClosing;

        public event EventHandler AudiogramChanged;

        public event EventHandler HostItemRemoved;
        #endregion

        /// <summary>
        /// Raised only when there are subscribers.
        /// </summary>
        private void OnAudiogramChanged()
        {
            if (null != AudiogramChanged)
            {
                var myData = new MyEventArgs("Audiogram Changed");
                AudiogramChanged(this, myData);
            }
        }

        /// <summary>
        /// Writes a device-selection action for one ear from the active product's serial number and
        /// product name.
        /// </summary>
        private bool SaveSelectionData(EarSide es)
        {
            try
            {
                // Returns true with nothing written when the session is null or the ear has no
                // active product; any exception returns false.
                if (null != _Session)
                {
                    var ap = _Session.GetActiveProduct(es);

                    if (null != ap)
                    {
                        THIDevDataFmt100 hid;

                        hid = new THIDevDataFmt100();
                        // An empty or null serial number leaves the struct's default serial in
                        // place.
                        if (null != ap.SerialNumber && ap.SerialNumber.Length > 0)
                        {
                            hid.SerialNumber = ap.SerialNumber;
                        }
                        hid.TypeName = ap.ProductStore.ProductName;

                        // Uses _TimeStampSave, so this must run inside Save after the timestamp is
                        // set.
                        Action action = new ActionClass();
                        byte[] arr = hid.ToByteArray();

                        action.ActionGroup = _TimeStampSave;
                        action.CreateDate = _TimeStampSave;
                        action.LastModifiedDate = _TimeStampSave;
                        // Left selects LeftSelection; any other side writes the right-selection
                        // code.
                        action.DataType.Code = es == EarSide.LEFT_EAR ? (short)NoahStorageIndex.LeftSelection : (short)NoahStorageIndex.RightSelection;
                        // Format 100 matches the THIDevDataFmt100 struct serialized into the
                        // public data.
                        action.DataType.Format = (short)100;

                        // Localized ear text for the description, from the string IDs at the top
                        // of the class.
                        var earSide = es == EarSide.LEFT_EAR ? _StringServiceManager.GetStringValueByID(LeftEar)
                            : _StringServiceManager.GetStringValueByID(RightEar);
                        action.Description = string.Format(_StringServiceManager.GetStringValueByID(NOAH_SELECTION_ACTION_DESC_STRING),
                            _Brand, ap.ProductStore.ProductName, earSide);
                        action.PublicData = arr;
                        action.UserInitials = _ModuleServer.CurrentUser.Initials;

                        // Goes through the guarded SaveAction, which only rejects the audiogram
                        // storage code.
                        return SaveAction(action);
                    }
                    else return true; // Since you're not saving
                }
            }
            catch (Exception)
            {
                // Exceptions, e.g. from a product without a ProductStore, turn into a failed save
                // instead of propagating.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores the session notes as RTF bytes in a Notes action; ReadNotes reverses this.
        /// </summary>
        private bool SaveNotes()
        {
            // Empty notes write nothing and count as success, so an existing note action is left
            // as it is.
            if (string.IsNullOrEmpty(_Session.NotesContent))
            {
                return true;
            }

            // A RichTextBox turns the plain text into RTF and is disposed by the using block.
            using (var rtfEncoder = new RichTextBox())
            {
                rtfEncoder.Text = _Session.NotesContent;

                //--construct the action
                byte[] ba = Encoding.UTF8.GetBytes(rtfEncoder.Rtf);

                // The UTF-8 RTF bytes must fit in 8192 bytes; larger notes throw OverflowException
                // out of Save.
                if (ba.Length > _MaxPrivateDataSize)
                {
                    throw new OverflowException();
                }


                // The description falls back to the brand followed by ": Session Notes" when no
                // subject is set.
                Action action = new ActionClass
                {
                    LastModifiedDate = _TimeStampSave,
                    ActionGroup = _TimeStampSave,
                    CreateDate = _TimeStampSave,
                    UserInitials = _ModuleServer.CurrentUser.Initials,
                    DataType =
                    {
                        Code = (int) NoahStorageIndex.Notes,
                        Format = 100
                    },
                    Description = string.IsNullOrEmpty(_Session.NotesSubject) ?
                    string.Format("{0}: Session Notes", _Brand)
                    : _Session.NotesSubject,
                    PublicData = ba
                };
                return SaveAction(action);


            }  //--end construct the action
        }

        /// <summary>
        /// Gzips a serialized host object and writes it as private data with the storage code and
        /// description for its type.
        /// </summary>
        private bool SaveAction(string xmlPrivateData, HostObjectTypes hosttype)
        {
            // An empty string means there is nothing to store, and success is returned without
            // writing.
            if (xmlPrivateData.Equals(string.Empty)) //nothing to Save
            {
                return true;
            }

            //--convert string to blob
            byte[] baPrivateData = HostsCommon.GZIPObjectToByteArray(xmlPrivateData);
            // The size limit applies after compression; going over it throws rather than returning
            // false.
            if (baPrivateData.Length > _MaxPrivateDataSize)
            {
                throw new OverflowException();
            }


            // Dates and group come from _TimeStampSave, which Save sets before calling here.
            var action = new ActionClass();
            {
                action.CreateDate = _TimeStampSave;
                action.LastModifiedDate = _TimeStampSave;
                action.ActionGroup = _TimeStampSave;
                action.PrivateData = baPrivateData;
                action.UserInitials = _ModuleServer.CurrentUser.Initials;

                // The four type checks are exclusive; each sets the storage code and a description
                // built from the brand, a localized label and, for fitting data, the ear's product
                // name.
                if (hosttype == HostObjectTypes.FittingData_Left)
                {
                    action.DataType.Code = (int)NoahStorageIndex.LeftProductData;
                    string pName = GetProductNameForFitting(EarSide.LEFT_EAR);
                    action.Description = string.Format("{0} {1} {2}", _Brand, _StringServiceManager.GetString("3410"), pName);
                }

                if (hosttype == HostObjectTypes.FittingData_Right)
                {
                    action.DataType.Code = (int)NoahStorageIndex.RightProductData;
                    string pName = GetProductNameForFitting(EarSide.RIGHT_EAR);
                    action.Description = string.Format("{0} {1} {2}", _Brand, _StringServiceManager.GetString("3411"), pName);
                }

                if (hosttype == HostObjectTypes.QuestionaireData)
                {
                    action.DataType.Code = (int)NoahStorageIndex.QuestionData;
                    action.Description = string.Format("{0} {1}", _Brand, _StringServiceManager.GetString("3412"));
                }

                if (hosttype == HostObjectTypes.OtherData)
                {
                    action.DataType.Code = (int)NoahStorageIndex.OtherData;
                    action.Description = string.Format("{0} {1}", _Brand, _StringServiceManager.GetString("3413"));
                    Logger.LogData(" **** 111. SaveAction -  saving HostObjectTypes.OtherData data", false);
                }
            }
            //-- end construct the action

            return SaveAction(action);
        }

        /// <summary>
        /// Final write path for all non-REM actions; returns the host's success flag.
        /// </summary>
        private bool SaveAction(Action action)
        {
            // Any action carrying the audiogram storage code is refused, so this host cannot
            // overwrite host audiograms.
            if (action.DataType.Code == (int)NoahStorageIndex.NoahAudiogram)
            {
                return false; // Since this code implies Audiogram data
            }

            return _NoahClass.SaveAction(ref action);
        }

        /// <summary>
        /// Active product name for an ear, or an empty string when there is none.
        /// </summary>
        private string GetProductNameForFitting(EarSide es)
        {
            try
            {
                // Any null along this chain throws and yields an empty string, so the fitting
                // description then ends without a product name.
                return _Session.GetActiveProduct(es).ProductStore.ProductName;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Copies the current client's details from the module server into the session patient,
        /// creating the patient if needed.
        /// </summary>
        private void ReadPatient()
        {
            if (null == _ModuleServer)
            {
                return;
            }

            // Created even when there is no current client, so later code can rely on
            // _Session.Patient when a module server exists.
            if (null == _Session.Patient)
            {
                _Session.Patient = new Patient();
            }

            if (_ModuleServer.CurrentClient != null)
            {
                // The OLE Automation date zero, 30 Dec 1899; a birth date equal to it is treated
                // as unset and passed as null.
                var nullHead = new DateTime(1899, 12, 30, 0, 0, 0, 0);

                DateTime? bdate = null;
                // Null string fields are passed as empty strings so the patient never gets null
                // text.
                if (_ModuleServer.CurrentClient.BirthDate.CompareTo(nullHead) != 0)
                {
                    bdate = _ModuleServer.CurrentClient.BirthDate;
                }

                _Session.Patient.InitializePatientData(
                    string.IsNullOrEmpty(_ModuleServer.CurrentClient.CreatedBy) ? string.Empty : _ModuleServer.CurrentClient.CreatedBy,
                    string.IsNullOrEmpty(_ModuleServer.CurrentClient.Number) ? string.Empty : _ModuleServer.CurrentClient.Number,
                    string.IsNullOrEmpty(_ModuleServer.CurrentClient.FirstName) ? string.Empty : _ModuleServer.CurrentClient.FirstName,
                    string.IsNullOrEmpty(_ModuleServer.CurrentClient.MiddleName) ? string.Empty : _ModuleServer.CurrentClient.MiddleName,
                    string.IsNullOrEmpty(_ModuleServer.CurrentClient.LastName) ? string.Empty : _ModuleServer.CurrentClient.LastName,
                    string.IsNullOrEmpty(_ModuleServer.CurrentClient.Address1) ? string.Empty : _ModuleServer.CurrentClient.Address1,
                    string.IsNullOrEmpty(_ModuleServer.CurrentClient.Address2) ? string.Empty : _ModuleServer.CurrentClient.Address2,
                    string.IsNullOrEmpty(_ModuleServer.CurrentClient.City) ? string.Empty : _ModuleServer.CurrentClient.City,
                    string.IsNullOrEmpty(_ModuleServer.CurrentClient.Province) ? string.Empty : _ModuleServer.CurrentClient.Province,
                    string.IsNullOrEmpty(_ModuleServer.CurrentClient.PostalCode) ? string.Empty : _ModuleServer.CurrentClient.PostalCode,
                    bdate,
                    _ModuleServer.CurrentClient.Gender);
                // The client number becomes the numeric patient ID when it parses, e.g. "00123"
                // gives 123 and "A12" gives -1.
                var snum = _ModuleServer.CurrentClient.Number;

                if (!string.IsNullOrEmpty(snum))
                {
                    var id = -1;
                    // An empty number leaves PatientID as it was.
                    _Session.Patient.PatientID = int.TryParse(snum, out id) ? id : -1;
                }
            }

        }

        /// <summary>
        /// Loads the note action's RTF back into plain text and its description into the subject.
        /// </summary>
        private void ReadNotes()
        {
            // Obtain the "Notes" Action
            Action noteAction = _NoahClass.GetAction((int)NoahStorageIndex.Notes);

            // Without a note action, both fields are cleared so a previous patient's notes do not
            // remain.
            if (null == noteAction)
            {
                _Session.NotesContent = string.Empty;
                _Session.NotesSubject = string.Empty;
                return;
            }

            try
            {
                // Decode errors are logged and leave the session notes as they were.
                using (var rtbDecoder = new RichTextBox())
                {
                    var bytearr = noteAction.PublicData as byte[];

                    rtbDecoder.Rtf = Encoding.UTF8.GetString(bytearr);

                    _Session.NotesContent = rtbDecoder.Text;
                    _Session.NotesSubject = noteAction.Description;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Decodes an audiogram action into audiograms and copies speech scores and
        /// word-recognition values into the session.
        /// </summary>
        private List<Audiogram> ConvertActionToAudiograms(Action audAction)
        {
            if (null == audAction) return null;

            // The cast assumes the public data is a byte array; any other type throws, which Load
            // catches.
            var ba = (byte[])audAction.PublicData;

            List<Audiogram> audiograms = null;
            short actWrLeft = -32767;
            short actWrRight = -32767;

            NoahAudiometricSession AS = null;
            
            // Format 100 uses the version-100 reader; every other format code uses the version-200
            // reader.
            if (audAction.DataType.Format == 100)
            {
                AS = new NoahAudiometricSessionType100();
            }
            else
            {
                AS = new NoahAudiometricSessionType200();
            }

            if (AS != null)
            {
                audiograms = AS.ReadAudiograms(ba);
                // Each speech score is copied only when it has assigned frequencies, so an empty
                // score does not replace a value already in the session.
                if (AS.SpeechScoreWRRight != null && AS.SpeechScoreWRRight.AssignedFrequencies.Count>0)
                {
                    _Session.WRRight = AS.SpeechScoreWRRight;
                }

                if (AS.SpeechScoreWRLeft != null && AS.SpeechScoreWRLeft.AssignedFrequencies.Count>0)
                {
                    _Session.WRLeft = AS.SpeechScoreWRLeft;
                }

                if (AS.SpeechScoreWRBinaural != null && AS.SpeechScoreWRBinaural.AssignedFrequencies.Count>0)
                {
                    _Session.WRBinaural = AS.SpeechScoreWRBinaural;
                }

                if (AS.SpeechScoreWRNRight != null && AS.SpeechScoreWRNRight.AssignedFrequencies.Count>0)
                {
                    _Session.WRNRight = AS.SpeechScoreWRNRight;
                }

                if (AS.SpeechScoreWRNLeft != null && AS.SpeechScoreWRNLeft.AssignedFrequencies.Count>0)
                {
                    _Session.WRNLeft = AS.SpeechScoreWRNLeft;
                }

                // -32767 marks a missing word-recognition value and keeps the sentinel.
                actWrLeft = (AS.WRLeft != -32767) ?
                    AS.WRLeft : actWrLeft;
                actWrRight = (AS.WRRight != -32767) ?
                    AS.WRRight : actWrRight;
            }

            // All audiograms get the action's creation date, which the later merge compares.
            foreach (var a in audiograms)
            {
                a.CreationDate = audAction.CreateDate;
            }
            // Set only when the patient value is still NaN and a value was read; e.g. a raw value
            // of 8500 is stored as 85.
            if ((double.IsNaN(_Session.Patient.WRNLeft)) && (actWrLeft != -32767))
            {
                _Session.Patient.WRNLeft = (actWrLeft / 100);
            }
            
            if ((double.IsNaN(_Session.Patient.WRNRight)) && ( actWrRight != -32767))
            {
                _Session.Patient.WRNRight = (actWrRight / 100);
            }
            
            return audiograms;
        }

        /// <summary>
        /// Caches the left and right REM actions for LoadRealEarMeasurementData; with no module
        /// server, both become null.
        /// </summary>
        private void ReadREMData()
        {
            if (null == _ModuleServer)
            {
                _REMDataL = null;
                _REMDataR = null;
                return;
            }

            // Left data is stored under RemData and right data under RemDataRight.
            _REMDataL = _NoahClass.GetAction((int)NoahStorageIndex.RemData);
            _REMDataR = _NoahClass.GetAction((int)NoahStorageIndex.RemDataRight);
        }

        /// <summary>
        /// Returns host audiograms, or null when there is no module server or audiogram action.
        /// </summary>
        private List<Audiogram> ReadAudiogram()
        {
            if (null == _ModuleServer)
            {
                return null;
            }

            Action audiogramAction = _NoahClass.GetAction((int)NoahStorageIndex.NoahAudiogram); 

            if (null != audiogramAction)
            {
                return ConvertActionToAudiograms(audiogramAction);
            }
            return null;
        }

        /// <summary>
        /// Decompresses an action's private data and parses it into persistable host objects;
        /// returns null for a missing action, code 0 or an empty result.
        /// </summary>
        private List<IPersistableHostObject> ActionToHostObjects(Action action)
        {
            if (null == action)
            {
                return null;
            }

            // A data-type code of 0 is treated as carrying no host object.
            if (action.DataType.Code == 0)
            {
                return null;
            }

            byte[] baPrivateData = (byte[])(action.PrivateData);
            
            // The gunzipped object is turned back into the XML string written by
            // SaveAction(string, HostObjectTypes).
            object obj = HostsCommon.GZipByteArrayToObject(baPrivateData);
            string stringdata = obj.ToString();

            var pdat = HostsCommon.StringToIPersist(stringdata);
            if (pdat.Count <= 0)
            {
                return null;
            }
            
            return pdat;
        }

        #region helper methods

        /// <summary>
        /// Maps a host object type to its storage code, giving 0 for unmapped types, the same code
        /// ActionToHostObjects treats as empty.
        /// </summary>
        private short GetNoahTypeCodeFromHostObjectType(HostObjectTypes hostType)
        {
            switch ((int)hostType)
            {
                case (int)HostObjectTypes.FittingData_Left: return (short)NoahStorageIndex.LeftProductData;
                case (int)HostObjectTypes.FittingData_Right: return (short)NoahStorageIndex.RightProductData;
                case (int)HostObjectTypes.OtherData: return (short)NoahStorageIndex.OtherData;
                case (int)HostObjectTypes.QuestionaireData: return (short)NoahStorageIndex.QuestionData;
                default: return 0;
            }
        }
        #endregion

        /// <summary>
        /// Returns true unconditionally, so callers' version checks come down to the module-server
        /// null check.
        /// </summary>
        private bool IsNoahVersionOk()
        {
            return true;
        }
        #endregion
        #region remmodule
        /// <summary>
        /// True when at least one RemDriverType value matches an installed module; values are
        /// checked in enum order and the check stops at the first match.
        /// </summary>
        public bool IsRemAvailable()
        {
            foreach (RemDriverType driver in Enum.GetValues(typeof(RemDriverType)))
            {
                if (IsRemAvailable(driver))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Scans the module server's modules for an ID equal to the driver's integer value; false
        /// without a server.
        /// </summary>
        public bool IsRemAvailable(RemDriverType driver)
        {
            if (null != _ModuleServer && IsNoahVersionOk())
            {
                Modules modules = _ModuleServer.Modules;

                if (null != modules)
                {
                    // The modules collection is indexed from 1 to Count inclusive.
                    for (int i = 1; i <= modules.Count; ++i)
                    {
                        if (modules[i].ModuleID == (int)driver)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves a driver name or number to an installed driver; falls back to the first
        /// installed driver, and throws when none is installed.
        /// </summary>
        public RemDriverType GetRemDriver(string driverId)
        {
            if (string.IsNullOrEmpty(driverId))
            {
                throw new DFuseException("NoahHost.GetRemDriver: driver id was null or empty",
                    ExceptionSeverity.Critical, 1);
            }

            RemDriverType driver;
            try
            {
                // Parsing ignores case and also accepts numeric strings.
                driver = (RemDriverType)Enum.Parse(typeof(RemDriverType), driverId, true);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
                // An unparsable ID, e.g. "xyz", falls back to the AURICAL module ID before the
                // availability check.
                driver = (RemDriverType)AURICAL_REM_MODULEID;
            }
            // If the requested driver is not installed, the first installed RemDriverType in enum
            // order replaces it.
            if (!IsRemAvailable(driver))
            {
                // Find available driver
                foreach (RemDriverType driverType in Enum.GetValues(typeof(RemDriverType)))
                {
                    if (IsRemAvailable(driverType))
                    {
                        driver = driverType;
                        break;
                    }
                }
            }
            // Still not installed means no RemDriverType module exists at all.
            if (!IsRemAvailable(driver))
            {
                throw new DFuseException("GetRemDriver: was not able to find an available driver.",
                    ExceptionSeverity.Critical, 1);
            }
            return driver;
        }

        /// <summary>
        /// Display name of the first module whose ID matches the driver; empty when none matches or
        /// there is no server.
        /// </summary>
        private string GetRemModuleName(RemDriverType driver)
        {
            string modname = "";

            if (null != _ModuleServer)
            {
                Modules modules = _ModuleServer.Modules;

                if (null != modules)
                {
                    // 1-based indexing, as in IsRemAvailable.
                    for (int i = 1; i <= modules.Count; ++i)
                    {
                        if (modules[i].ModuleID == (int)driver)
                        {
                            modname = modules[i].Name;
                            break;
                        }
                    }
                }
            }
            return modname;
        }

        /// <summary>
        /// Launches the REM module for one ear and positions its window; true only when the IMC
        /// server reports ready within ten seconds and the properties are sent.
        /// </summary>
        public bool StartRemModule(RemDriverType DriverId, EarSide side, int left, int top, int right, int bottom)
        {
            if (null == _ModuleServer)
            {
                return false;
            }
            try
            {
                // The IMC control must exist before StopRemModule or LaunchIMC use it.
                SetupImc();
                if (_Session.IsRemActive())
                {
                    StopRemModule();
                }

                // For this module ID, waits up to five seconds for the running process from
                // GetZalriVioProcess to exit; the result is ignored, so the launch goes ahead even
                // if it is still running.
                if ((int)DriverId == OTOMETRICS_REM_MODULEID)
                {
                    WaitForZalriVioModuleClose();
                }

                // For this module ID, target values are written to an INI file before launch.
                if ((int)DriverId == AURICAL_REM_MODULEID)
                {
                    SaveRemTargets();
                }

                string Iname = GetRemModuleName(DriverId);
                // The server is launched under the module's display name; an empty name is passed
                // when the driver has no matching module.
                m_IMCClientCtrl.LaunchIMC(_ModuleServer, Iname); // Launches the IMC Server
                // Busy-waits while pumping Windows messages via Application.DoEvents so the ready
                // event can be delivered to m_IMCClientCtrl_IMCServerReady.
                DateTime endWaitTime = DateTime.Now.AddSeconds(10);
                while(!isIMCServerReady )
                {
                    Application.DoEvents();
                    if( DateTime.Now.CompareTo(endWaitTime) > 0)
                    {
                        m_IMCClientCtrl.StopServer();
                        break;
                    }
                }

                // After a timeout the server has been stopped and the flag is still false, so
                // false is returned.
                if( isIMCServerReady )
                {
                    // The result code of the property commands is not checked; the module counts
                    // as started once the server is ready.
                    SetRemProperties(side, left, top, right, bottom);
                                      
                    // Any side other than LEFT_EAR, including BOTH_EARS, is recorded as
                    // RightSideActive.
                    _Session.RemState = side == EarSide.LEFT_EAR ? RemStates.LeftSideActive : RemStates.RightSideActive;

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return false;
        }

        /// <summary>
        /// True when no matching process runs, or when it exits, or cannot be awaited, within 5000
        /// ms; the Process object is disposed afterwards.
        /// </summary>
        private static bool WaitForZalriVioModuleClose()
        {
            using (var process = GetZalriVioProcess())
            {
                return process == null || 
                    TryProcessClose(process, 5000);
            }
        }

        /// <summary>
        /// Waits up to the given milliseconds for exit; any exception counts as exited so the
        /// caller continues.
        /// </summary>
        private static bool TryProcessClose(Process process, int millisecondsToWait)
        {
            try
            {
                return process.WaitForExit(millisecondsToWait);
            }
            catch
            {
                // Most cases the process is no longer running when user gets this far.
                // Hence, return true when errors, so we can continue execution.
                return true; 
            }
        }

        /// <summary>
        /// Returns the first process with the given name, or null when none runs or the lookup
        /// throws.
        /// </summary>
        private static Process GetZalriVioProcess()
        {
            try
            {
                return Process.GetProcessesByName("OTO4OMS").FirstOrDefault();
            }
            catch
            {
                // Continue without zalrivio process when this fails. 
                return null; 
            }
        }

        /// <summary>
        /// Stops the IMC server if one was created, clears the ready flag and resets the session
        /// REM state from the installed modules.
        /// </summary>
        public bool StopRemModule()
        {
            try
            {
                if (null != m_IMCClientCtrl)
                {
                    m_IMCClientCtrl.StopServer(); // Shuts the IMC Server down
                }
                isIMCServerReady = false;
                // Recomputes availability rather than assuming it, so after CloseHost nulls the
                // server this gives NotAvailable.
                _Session.RemState = IsRemAvailable() ? RemStates.Available : RemStates.NotAvailable;
                return true;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }            
            return false;
        }

        /// <summary>
        /// Sends three IMC commands in order: protocol number, measurement curve type for the ear,
        /// then show the module window at the given rectangle. Returns the last result code.
        /// </summary>
        private int SetRemProperties(EarSide side, int left, int top, int right, int bottom)
        {
            object dummy = null;
            int ocres = 0;
            // The fourth argument receives the result code, which the switch below interprets.
            m_IMCClientCtrl.IMCCmd(1, 1, ref dummy, ref ocres); //protocol no LibReg.W32INC.PROTFIT_FITCHECK.

            // Running, Other and unknown codes are logged and stop the sequence; NotSupport is
            // logged but carries on as OK.
            switch ((GNZalrivioConstants.ocerValues)ocres)
            {
                case GNZalrivioConstants.ocerValues.ocer_Running:
                    ExceptionHandler.HandleException(new Exception("REM oc_SetProtocolNo failed, module is already running"));
                    return ocres;
                case GNZalrivioConstants.ocerValues.ocer_NotSupport:
                    ExceptionHandler.HandleException(new Exception("REM oc_SetProtocolNo failed, PROTOCAL is not supported error"));
                    // Jumps into the OK case, so an unsupported protocol still sets the
                    // measurement and shows the module.
                    goto case GNZalrivioConstants.ocerValues.ocer_OK;
                case GNZalrivioConstants.ocerValues.ocer_Other:
                    ExceptionHandler.HandleException(new Exception("REM oc_SetProtocolNo failed, unspecified error"));
                    return ocres;
                default:
                    ExceptionHandler.HandleException(new Exception(string.Format("REM oc_SetProtocolNo failed, unknown result: {0}", ocres)));
                    return ocres;
                case GNZalrivioConstants.ocerValues.ocer_OK:
                case GNZalrivioConstants.ocerValues.ocer_OK_New:
                    GNZalrivioConstants.TIGCurveTypeCode EarType;
                    switch (side)
                    {
                        case EarSide.LEFT_EAR:
                            EarType = GNZalrivioConstants.TIGCurveTypeCode.itc_REUR_L;
                            break;
                        case EarSide.RIGHT_EAR:
                            EarType = GNZalrivioConstants.TIGCurveTypeCode.itc_REUR_R;
                            break;
                        case EarSide.BOTH_EARS:
                            EarType = GNZalrivioConstants.TIGCurveTypeCode.itc_REUR_B;
                            break;
                        default:
                            throw new Exception("Invalid Ear Side");
                    }
                    // Asks for the REUR curve type of the chosen ear; the result code is then read
                    // as a curve type, not as an ocerValues code.
                    m_IMCClientCtrl.IMCCmd(37, (int)EarType, ref dummy ,ref ocres); //SetMeasurement
                    GNZalrivioConstants.TIGCurveTypeCode curveTypeResult = (GNZalrivioConstants.TIGCurveTypeCode)ocres;
                    // Only the two REIR coupler types and the three REUR types count as accepted;
                    // any other code is logged and returned.
                    if(curveTypeResult != GNZalrivioConstants.TIGCurveTypeCode.itc_REIR_L_C &&
                        curveTypeResult != GNZalrivioConstants.TIGCurveTypeCode.itc_REIR_R_C &&
                        curveTypeResult != GNZalrivioConstants.TIGCurveTypeCode.itc_REUR_L && 
                        curveTypeResult != GNZalrivioConstants.TIGCurveTypeCode.itc_REUR_R &&
                            curveTypeResult != GNZalrivioConstants.TIGCurveTypeCode.itc_REUR_B)
                        {
                            ExceptionHandler.HandleException(new Exception(string.Format("REM ic_SetMeasurement failed, unknown result: {0}", ocres)));
                            return ocres;
                        }
                    // The rectangle header short is 8, or 1 when all four coordinates are zero;
                    // the OR is zero only when each value is zero.
                    short coords = 8;
                    if ( (left | top | right | bottom) == 0) coords = 1;
                    // Ten bytes as five little-endian 16-bit values: header, left, top, right,
                    // bottom; e.g. left = 300 gives bytes 44 and 1, and bits above 16 are dropped.
                    object rect =  new byte[] { this.LoByte(coords), this.HiByte(coords),
                        this.LoByte(left),this.HiByte(left), this.LoByte(top),this.HiByte(top),
                        this.LoByte(right),this.HiByte(right), this.LoByte(bottom),this.HiByte(bottom)};
                    // The rectangle goes by ref as an object because IMCCmd takes a variant
                    // argument.
                    m_IMCClientCtrl.IMCCmd(2, 0, ref rect, ref ocres); //ShowModule
                    GNZalrivioConstants.ocerValues result = (GNZalrivioConstants.ocerValues)ocres;
                    switch(result)
                    {
                        case GNZalrivioConstants.ocerValues.ocer_Running:
                            ExceptionHandler.HandleException(new Exception("REM oc_ShowModule failed, module is already running"));
                            break;
                        case GNZalrivioConstants.ocerValues.ocer_NotSupport:
                            ExceptionHandler.HandleException(new Exception("REM oc_ShowModule failed, PROTOCAL is not supported error"));
                            break;
                        default:
                            ExceptionHandler.HandleException(new Exception(string.Format("REM oc_ShowModule failed, unknown result: {0}", ocres)));
                            return ocres;
                        case GNZalrivioConstants.ocerValues.ocer_OK:
                        case GNZalrivioConstants.ocerValues.ocer_OK_New:
                            return ocres;
                    }
                    // Reached after Running or NotSupport from ShowModule, which were logged; the
                    // code is returned below.
                    break;
           }
           // Also returned after a Running or NotSupport result from the show command.
           return ocres; //IMC Error
        }

        /// <summary>
        /// Sends command 51 to a running IMC control; true whenever the control exists and the call
        /// does not throw, whatever result code comes back.
        /// </summary>
        public bool SaveRemData()
        {
            try
            {
                if (null != m_IMCClientCtrl)
                {
                    object dummy = null;
                    int result = 0;
                    // The result code is read but not checked.
                    m_IMCClientCtrl.IMCCmd(51, 0, ref dummy, ref result);
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            return false;
        }

        /// <summary>
        /// Handler for the IMC server's ready event, hooked once in SetupImc; the flag ends
        /// StartRemModule's wait loop.
        /// </summary>
        void m_IMCClientCtrl_IMCServerReady()
        {
            isIMCServerReady = true;
        }

        // The IMC client control (025's COM class) is made once, its server-ready event hooked.
        private void SetupImc()
        {
            // Because of this check, StartRemModule and GetClientControl<T> can both call SetupImc
            // without subscribing the handler twice.
            if (null == m_IMCClientCtrl)
            {
                m_IMCClientCtrl = new IMCClientCtrl();
                m_IMCClientCtrl.IMCServerReady += m_IMCClientCtrl_IMCServerReady;
            }
        }

        /// <summary>
        /// Writes the session's REM targets into Remtargt.ini in the folder named by the windir
        /// environment variable, replacing any existing file.
        /// </summary>
        private void SaveRemTargets()
        {
            try
            {
                string windir = System.Environment.GetEnvironmentVariable("windir");
                // A missing windir variable or a write failure throws here and is logged by the
                // catch.
                System.IO.StreamWriter writer = System.IO.File.CreateText(System.IO.Path.Combine(windir,"Remtargt.ini"));
                writer.Write(_Session.ExtractRemTargets());
                writer.Close();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc);
            }
        }
        /// <summary>
        /// Low 8 bits of a value, e.g. 300 (0x12C) gives 44 (0x2C).
        /// </summary>
        private byte LoByte(int i)
        {
            return (byte)(i & 0xFF);
        }

        /// <summary>
        /// Bits 8 to 15 of a value, e.g. 300 (0x12C) gives 1.
        /// </summary>
        private byte HiByte(int i)
        {
            return (byte)(i >> 8 & 0xFF);
        }

        /// <summary>
        /// Queues a copy of one ear's REM curves for the next Save; a null collection removes that
        /// ear's queued curves and returns false.
        /// </summary>
        public bool SaveRemAction(CurveCollection REMCurves, EarSide Side, int ModuleId)
        {
            if (Side == EarSide.LEFT_EAR || Side == EarSide.RIGHT_EAR)
            {
                _REMModuleId = ModuleId;
                if (null != REMCurves)
                {
                    // A clone is stored, so later changes to the caller's collection do not affect
                    // what Save writes.
                    _REMCurveCollection[Side] = (CurveCollection)REMCurves.Clone();
                    return true;
                }

                // BOTH_EARS and other sides skip this block and return false with nothing changed,
                // but the module ID is updated for left and right even when curves are null.
                _REMCurveCollection.Remove(Side);
            }
            return false;
        }
        
        /// <summary>
        /// Writes every queued ear with the shared module ID; true when the queue is empty or every
        /// write succeeded.
        /// </summary>
        private bool SaveRemAction(DateTime timestamp)
        {
            bool saved = true;
            foreach (var collection in _REMCurveCollection)
            {
                // The non-short-circuit &= still tries the remaining ears after a failed one.
                saved &= SaveRemAction(timestamp, collection.Value, collection.Key, _REMModuleId);
            }
            return saved;
        }

        /// <summary>
        /// Serializes one ear's curves with NoahREMWriter and stores them as a format-200 REM
        /// action with the given timestamp; false on null output, host failure or exception.
        /// </summary>
        private bool SaveRemAction(DateTime timestamp, CurveCollection REMCurves, EarSide Side, int ModuleId)
        {
            bool ret = false;
            try
            {
                using (var writer = new NoahREMWriter(REMCurves, Side, ModuleId))
                {
                    // The writer is disposed by the using block even when building the action
                    // fails.
                    byte[] ba = writer.Write();

                    if (null != ba)
                    {
                        Action action = new ActionClass();
                        action.ActionGroup = timestamp;
                        action.CreateDate = timestamp;
                        action.LastModifiedDate = timestamp;
                        // Left uses RemData and right uses RemDataRight, the same codes
                        // ReadREMData reads back.
                        action.DataType.Code = Side == EarSide.LEFT_EAR ? (short)NoahStorageIndex.RemData : (short)NoahStorageIndex.RemDataRight;
                        action.DataType.Format = (short)200;
                        
                        var sideString = Side == EarSide.LEFT_EAR ? _StringServiceManager.GetStringValueByID(Left_Ear) : _StringServiceManager.GetStringValueByID(Right_Ear);

                        action.Description = string.Format("{0} - {1}", _StringServiceManager.GetString(NOAH_REM_ACTION_DESC_STRING), sideString);
                        action.PublicData = ba;
                        action.UserInitials = _ModuleServer.CurrentUser.Initials;

                        // The queued curves stay queued after this write, so a later Save writes
                        // them again.
                        ret = _NoahClass.SaveAction(ref action);
                        if (ret)
                        {
                            _PreviousREMData = ba;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            return ret;
        }
        #endregion
        /// <summary>
        /// Returns the IMC control without creating it, so this is null before any REM start or
        /// generic call.
        /// </summary>
        public IMCClientCtrl GetClientControl()
        {
            return m_IMCClientCtrl;
        }

        /// <summary>
        /// Creates the control if needed, then casts it; an unrelated T gives null.
        /// </summary>
        public T GetClientControl<T>() where T : class
        {
            SetupImc();
            return m_IMCClientCtrl as T;
        }
    }
}
