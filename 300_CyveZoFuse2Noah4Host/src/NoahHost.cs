/*
 * Connects to a patient-record host through ModuleApiWrapper and exposes it through the INoahHost
 * and IRemHost contracts. It selects a patient and reads patient details, journal notes,
 * audiograms, real-ear measurement curves and saved fitting data, and it writes fitting,
 * selection, questionnaire, journal and real-ear actions back to the host. Connect must succeed
 * first, because nearly every read and write returns null, false or nothing while _Connected is
 * false. Lookups share instance state: the launch action, the cached newest audiogram session and
 * action, and the working session they resolve to. Host notifications arrive in NoahNotification,
 * which raises this class's events and answers the host's callback requests. Auto real-ear modules
 * are found by matching process names and started through ImcWrapper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using Microsoft.Win32;
using SharedLib.Models;
using CyveZo.Fuse3.DomainSupport;
using System.Linq;
using ModuleApiProxyLib;
using SharedLib;
using DRANOZA.Steganography.Common;
using DRANOZA.Steganography.Extensions;
using DRANOZA.Steganography.Interfaces;
using Module = SharedLib.Models.Module;

namespace CyveZo.Fuse2.Noah4Host;

/// <summary>
/// One instance holds one connection. The connected flag, the launch action and the audiogram cache
/// are shared by every public method, so the result of a call depends on which calls came before it
/// on the same instance.
/// </summary>
public class NoahHost : INoahHost, IRemHost
{
    /// <summary>
    /// Sexes which do not match CyveZo specs
    /// </summary>
    private const short NoahMalePatient = 1;
    private const short NoahFemalePatient = 2;
    /// <summary>
    /// CyvezoUnknownPatient is what LoadPatient produces for any host gender value other than the
    /// two mapped ones.
    /// </summary>
    private const short CyvezoUnknownPatient = -1;
    private const short CyvezoMalePatient = 0;
    //noahMale = 1; noahFemale = 2
    //cyvezoMale = 0; cyvezoFemale = 1
    private const short CyvezoFemalePatient = 1;
    /// <summary>
    /// Module id from the latest SaveRemAction(CurveCollection, ...) call. Every cached ear is
    /// written with this one id, so the last caller's id applies to both ears.
    /// </summary>
    private int _REMModuleId;

    /// <summary>
    /// DataType.Code values that identify action kinds in the host's sessions. Lookups filter on
    /// them, and SaveAction(NewAction, ...) chooses the stored format from them.
    /// </summary>
    private const short noahActionMeasurement = 1;
    private const short noahActionRemLeftEar = 3;
    private const short noahActionRemRightEar = 4;
    private const short noahActionHearingInstrumentLeft = 129;
    private const short noahActionHearingInstrumentRight = 130;
    private const short noahActionSelectionLeft = 131;
    private const short noahActionSelectionRight = 132;
    private const short noahActionJournal = 256;
    private const short noahActionOtherData = 257;
    private const short noahActionQuestionaire = 259;

    /// <summary>
    /// DataType.Format values. ReadAudiograms and LoadRealEarMeasurementData pick a parser by
    /// these, and they ask ConvertAction to turn newer formats into the ones they can read.
    /// </summary>
    private const short FormatType100 = 100;
    private const short FormatType200 = 200;
    private const short FormatType500 = 500;
    private const short FormatType501 = 501;
    private const short FormatType502 = 502;

    /// <summary>
    /// Seconds that must pass between accepted host-item, patient and closing events in
    /// CanFireEvent.
    /// </summary>
    private const int EventCooldown = 2;
    /// <summary>
    /// Module name for which StartAutoREMModuleAsync returns the launched wrapper without waiting
    /// for the server-ready notification.
    /// </summary>
    private const string IMC_Client_Tester = "IMC Client Compliance Tester Module";

    private ModuleApiWrapper _ModuleAPI;
    private ImcWrapper _ImcWrapper;
    /// <summary>
    /// The wrapper is created on first read with the logger, so any member using this property gets
    /// a wrapper even before Connect. Members that use the _ModuleAPI field directly depend on an
    /// earlier property read having created it.
    /// </summary>
    private ModuleApiWrapper ModuleAPI
    {
        get
        {
            if (_ModuleAPI == null)
            {
                _ModuleAPI = new ModuleApiWrapper(_Logger);
            }

            return _ModuleAPI;
        }

        set
        {
            _ModuleAPI = value;
        }
    }

    private readonly IConfigMan _ConfigMan;
    /// <summary>
    /// Action the host launched this module for, read from launch info in Connect. While it is set,
    /// GetAction and GetWorkingSession search within its session and action group. Save,
    /// UseLatestSession and Disconnect clear it.
    /// </summary>
    private SharedLib.Models.Action _LaunchAction;
    /// <summary>
    /// The newest measurement action and its session. CacheLatestAudiogramInfo refreshes them, and
    /// SaveAction(NewAction, ...) replaces them after storing a measurement.
    /// </summary>
    private SharedLib.Models.Action _AudiogramAction;
    private SharedLib.Models.Session _AudiogramSession;

    /// <summary>
    /// Only ConnectToNoah sets this to true, on an Ok result. AcceptToDisconnect and Disconnect
    /// clear it, and most reads and writes return early while it is false.
    /// </summary>
    private bool _Connected;

    /// <summary>
    /// Bytes last produced by BackupLoadedAudiogram and by a successful per-ear SaveRemAction.
    /// </summary>
    private byte[] _PreviousAudiogramData;
    private byte[] _PreviousREMData;
    /// <summary>
    /// Display name placed at the front of saved action descriptions and passed into the selection
    /// description format.
    /// </summary>
    private readonly string _Brand;
    private readonly IHostHelper _HostHelper;

    /// <summary>
    /// Read and written through ProcessingAudiogram and set by NotifyAudiogramChanged. While it is
    /// true, further audiogram-changed notifications are dropped.
    /// </summary>
    private volatile bool _ProcessingAudiogram;
    /// <summary>
    /// Longest action description stored. Longer text is cut to its first 64 characters.
    /// </summary>
    private const int MaxDescriptionLength = 64;

    /// <summary>
    /// Set by ImcServerReadyAsync. StartAutoREMModuleAsync polls it while waiting for the IMC
    /// server.
    /// </summary>
    private bool _IsImcServerInitialized;
    private bool _IsImcServerStopped;

    /// <summary>
    /// Same ticks as DateTime.MinValue. LoadPatient treats a birth date equal to it as no birth
    /// date.
    /// </summary>
    private static readonly DateTime NoahEmptyBirthDate = new(1, 1, 1, 0, 0, 0, 0);

    private readonly ICyveZoLogger _Logger;
    private readonly ISteganographyService _SteganographyService;
    /// <summary>
    /// Last connect result and last ModuleAPI failure type. The two Get accessors below return
    /// these values and then clear them.
    /// </summary>
    private ConnectRes? _LastModuleApiConnectRes;
    private NoahExceptionType? _LastModuleApiExceptionType;

    /// <summary>
    /// Set when ConnectToNoah has forced a dispose and retried. Nothing here resets it, so that
    /// retry happens at most once per instance.
    /// </summary>
    private bool _HasDisposedIllegally;

    /// <summary>
    /// HostClosing, HostItemRemoved and PatientChanged share CanFireEvent's cooldown.
    /// AudiogramChanged is gated by ProcessingAudiogram instead.
    /// </summary>
    public event EventHandler HostClosing;

    public event EventHandler AudiogramChanged;

    public event EventHandler HostItemRemoved;

    public event EventHandler PatientChanged;

    /// <summary>
    /// Speech curves from ReadAudiograms. Each is replaced only when the parsed session has that
    /// curve with assigned frequencies; otherwise the earlier value stays.
    /// </summary>
    public AudiogramCurve WRRight { get; private set; }

    public AudiogramCurve WRLeft { get; private set; }

    public AudiogramCurve WRBinaural { get; private set; }

    public AudiogramCurve WRNRight { get; private set; }

    public AudiogramCurve WRNLeft { get; private set; }

    /// <summary>
    /// Per-ear real-ear curves cached by SaveRemAction(CurveCollection, ...) and written on each
    /// Save. It holds at most a Left and a Right entry.
    /// </summary>
    private readonly Dictionary<EarSide, CurveCollection> _REMCurveCollection =
        new();

    /// <summary>
    /// Asked when the host requests consent to disconnect or to switch patient. Disconnect sets
    /// both callbacks to null, so they must be assigned again after reconnecting.
    /// </summary>
    public Func<Task<bool>> AcceptDisconnectCallback { get; set; }

    public Func<Task<bool>> CanSwitchPatientCallback { get; set; }

    /// <summary>
    /// Filled by ReadNotes from the journal action's public data as UTF-8 text. It keeps its
    /// previous value when the journal is hidden or has no public data.
    /// </summary>
    public string SessionNotesContent { get; set; } = null;

    public string SessionNotesSubject { get; set; } = null;

    public bool ProcessingAudiogram
    {
        get => _ProcessingAudiogram;
        set => _ProcessingAudiogram = value;
    }

    /// <summary>
    /// Action id from the launch info read in Connect. UseLatestSession resets it to zero.
    /// </summary>
    public int LaunchActionID { get; private set; }

    /// <summary>
    /// Zero when no audiogram session is cached.
    /// </summary>
    public int AudiogramSessionId => _AudiogramSession?.Id ?? 0;

    /// <summary>
    /// Optional converters. Journal text goes through PlainTextToRtfAction in FormatActionData, and
    /// plain-text patient notes go through RtfToPlainTextAction. When a converter is unset, the
    /// text is used as it is.
    /// </summary>
    public Func<string, string> PlainTextToRtfAction { get; set; }
    public Func<string, string> RtfToPlainTextAction { get; set; }

    /// <summary>
    /// One identifier per instance. It registers and unregisters both the ModuleAPI notification
    /// callback and the ImcWrapper ready callback.
    /// </summary>
    private readonly Guid _EventIdentifier = Guid.NewGuid();

    /// <summary>
    /// Starts at MinValue so the first event always passes CanFireEvent.
    /// </summary>
    private DateTime _LastEventTime = DateTime.MinValue;

    /// <summary>
    /// Decrypted private journal notes read by ReadNotes. LoadPatient passes them into the patient
    /// it builds.
    /// </summary>
    private string _PatientNotes = string.Empty;

    public NoahHost(IConfigMan configMan,
                    IHostHelper hostHelper,
                    ICyveZoLogger logger,
                    ISteganographyService steganographyService)
    {
        _ConfigMan = configMan;
        // With no config manager or no DisplayName preference, the assembly's product name is
        // used.
        _Brand = configMan?.GetApplicationPreference("DisplayName") ?? new AssemblyInfo().Product;
        _HostHelper = hostHelper;
        _Logger = logger;
        _SteganographyService = steganographyService;
    }

    public Task<bool> OpenHost(bool transparentMode)
    {
        return Connect(transparentMode);
    }

    /// <summary>
    /// Same as OpenHost(false) and InitializeHost.
    /// </summary>
    public Task<bool> OpenHost()
    {
        return Connect(false);
    }

    /// <summary>
    /// Connects in transparent mode, which switches the host to patientId and checks guid in
    /// IsPatientAvailable. Any exception is logged and reported as false.
    /// </summary>
    public async Task<bool> SelectTransparently(long patientId, long sessionId, Guid? guid,
        DateTimeOffset? sessionDateTime)
    {
        bool success;
        try
        {
            success = await Connect(true, patientId, guid);
        }
        catch (Exception exc)
        {
            success = false;
            _Logger.LogException(exc);
        }
        return success;
    }

    /// <summary>
    /// Reads the audiogram action picked by GetAction for the measurement code. On success it also
    /// keeps a serialized copy through BackupLoadedAudiogram. On failure the empty list created
    /// here is returned.
    /// </summary>
    public async Task<IList<IAudiogram>> LoadAudiograms(IPatient patient)
    {
        IList<IAudiogram> audiograms = null;
        audiograms = new List<IAudiogram>();
        var result = await ReadAudiograms(audiograms, patient);
        audiograms = result.Item2;
        if (result.Item1)
        {
            BackupLoadedAudiogram(audiograms);
        }

        return audiograms;
    }

    /// <summary>
    /// Builds one Audiograms entry per measurement action, newest action first. An action with no
    /// readable audiograms still adds an empty entry, so the count equals the number of non-null
    /// measurement actions.
    /// </summary>
    public async Task<List<Audiograms>> LoadHostAudiograms(IPatient patient)
    {
        var audiograms = new List<Audiograms>();
        // Null when disconnected or no patient is current; the loop then runs over an empty
        // sequence.
        var measurements = await GetMeasurementActionsOfType(noahActionMeasurement);

        foreach (var session in measurements ?? Enumerable.Empty<SharedLib.Models.Action>())
        {
            if (session is not null)
            {
                IList<IAudiogram> audiogramsOfSession = new List<IAudiogram>();
                var sessionAudiograms = new Audiograms();
                var result = await ReadAudiograms(audiogramsOfSession, patient, session);
                audiogramsOfSession = result?.Item2;
                if (audiogramsOfSession?.Any() == true)
                {
                    // Only the first left and the first right audiogram of each action are kept.
                    sessionAudiograms.AddSessionAudiograms(audiogramsOfSession.FirstOrDefault(a => a.Side is EarSide.Left), audiogramsOfSession.FirstOrDefault(a => a.Side is EarSide.Right));
                }

                audiograms.Add(sessionAudiograms);
            }
        }

        return audiograms;
    }

    /// <summary>
    /// Flattens the actions of every session. Sorting sessions by creation date first only settles
    /// ties: OrderByDescending is a stable sort, so actions with equal CreateDate keep the older
    /// session first. Returns null when disconnected, when no patient is current, or for a code
    /// other than a measurement or real-ear code.
    /// </summary>
    private async Task<IEnumerable<SharedLib.Models.Action>> GetMeasurementActionsOfType(short actionType)
    {
        var patient = await ModuleAPI.CurrentPatient(false);
        if (!_Connected || patient is null)
        {
            return null;
        }

        IEnumerable<SharedLib.Models.Action> measurements = null;
        if (IsValidMeasurementActionType(actionType))
        {
            var sessions = await ModuleAPI.GetSessions(false, false);
            if (sessions is not null)
            {
                measurements = sessions.OrderBy(s => s.CreateDate).SelectMany(sessions => sessions.Actions)
                                            .Where(action => action.DataType.Code == actionType)
                                            .OrderByDescending(action => action.CreateDate).ToList();
            }
        }

        return measurements;
    }

    /// <summary>
    /// With a launch action, it looks up that action's own code through GetAction. A launched
    /// non-selection action therefore also needs a selection action in its group. Without a launch
    /// action, a right or left selection action in the working session is enough.
    /// </summary>
    public async Task<bool> HasValidFittingSession()
    {
        if (!_Connected)
        {
            return false;
        }

        if (_LaunchAction is not null)
        {
            var action = await GetAction(_LaunchAction.DataType.Code);
            return action is not null;
        }

        var rightAction = await GetAction(noahActionSelectionRight);
        if (rightAction is not null)
        {
            return true;
        }

        var leftAction = await GetAction(noahActionSelectionLeft);
        if (leftAction is not null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns null when disconnected or when the host returns no modules. Otherwise it returns the
    /// modules with an IMC server that have a protocol number selected by the flags. Protocol
    /// numbers other than 0, 1 and 2 never match. Example: flags Zero|Two and protocols [1, 2] add
    /// the module once, when the loop reaches protocol 2.
    /// </summary>
    public async Task<IList<Module>> GetImcModules(ModuleProtocols moduleProtocols)
    {
        IList<Module> imcModules = null;
        if (_Connected)
        {
            var modules = await ModuleAPI.Modules();
            if (modules != null)
            {
                // An empty list, not null, means connected but no module matched.
                imcModules = new List<Module>();

                foreach (var module in modules)
                {
                    if (module?.IMCServer is not null && module.Protocols is not null)
                    {
                        foreach (var protocol in module.Protocols)
                        {
                            if (protocol is not null)
                            {
                                bool add = false;
                                switch (protocol.Number)
                                {
                                    case 0:
                                        if (moduleProtocols.HasFlag(ModuleProtocols.Zero))
                                        {
                                            add = true;
                                        }
                                        break;
                                    case 1:
                                        if (moduleProtocols.HasFlag(ModuleProtocols.One))
                                        {
                                            add = true;
                                        }
                                        break;
                                    case 2:
                                        if (moduleProtocols.HasFlag(ModuleProtocols.Two))
                                        {
                                            add = true;
                                        }
                                        break;
                                }
                                if (add)
                                {
                                    imcModules.Add(module);
                                    break; //Break from checking protocols since we know we need the module.
                                }
                            }
                        }
                    }
                }
            }
        }
        return imcModules;
    }

    public Task<IList<Module>> GetImc2Modules()
    {
        return GetImcModules(ModuleProtocols.Two);
    }

    /// <summary>
    /// Returns an empty list, not null, when the host version is unknown or below the auto-REM
    /// minimum. Otherwise it returns the ids of IMC modules whose process name appears among the
    /// running processes.
    /// </summary>
    public async Task<IList<int>> GetRunningModules()
    {
        IList<int> runningModules = new List<int>();
        if (NoahConstants.NoahVersion is not null && NoahConstants.NoahVersion.Version.CompareTo(NoahConstants.MinimumNoahAutoREMVersion) >= 0)
        {
            var imcModules = await GetImcModules(ModuleProtocols.Zero | ModuleProtocols.One | ModuleProtocols.Two);
            if (imcModules is not null)
            {
                //Holds a list of binary names that we check for while enumerating through processes.
                //Holds the associated module so we can later fetch the moduleId.
                //Include both the logo dll name and the imc server. Sometimes they don't match. Searching for both had better odds.
                IList<KeyValuePair<string, Module>> searchKeys = new List<KeyValuePair<string, Module>>();
                foreach (var item in imcModules)
                {
                    if (item != null)
                    {
                        // Reflection finds LogoDllPath on the runtime type, public or not. A
                        // missing property or a non-string value gives null, and then no key is
                        // added.
                        var logoDllPath = item.GetType()?.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)?.FirstOrDefault(p => p?.Name == "LogoDllPath")?.GetValue(item) as string;
                        if (!string.IsNullOrWhiteSpace(logoDllPath))
                        {
                            // Process names carry no extension, so both keys drop it:
                            // "dir/Tool.exe" becomes "Tool".
                            var logoModuleName = Path.GetFileNameWithoutExtension(logoDllPath);
                            searchKeys.Add(new KeyValuePair<string, Module>(logoModuleName, item));
                        }

                        if (!string.IsNullOrWhiteSpace(item.IMCServer))
                        {
                            var imcProcessName = Path.GetFileNameWithoutExtension(item.IMCServer);
                            searchKeys.Add(new KeyValuePair<string, Module>(imcProcessName, item));
                        }
                    }
                }

                if (searchKeys.Count > 0)
                {
                    // foundCount counts matches, not distinct keys, and scanning stops once it
                    // reaches the key count. Comparison is exact and case-sensitive. A module
                    // whose two names both match adds its id twice.
                    int foundCount = 0;
                    var processes = Process.GetProcesses();
                    foreach (var process in processes)
                    {
                        if (process is not null)
                        {
                            foreach (var key in searchKeys)
                            {
                                if (key.Key == process.ProcessName)
                                {
                                    runningModules.Add(key.Value.ModuleId);
                                    foundCount++;
                                }
                            }
                        }
                        if (foundCount >= searchKeys.Count)
                        {
                            break;
                        }
                    }
                }
            }
        }
        return runningModules;
    }

    /// <summary>
    /// True when any running module id belongs to a module whose category name is Measurement.
    /// </summary>
    public async Task<bool> IsMeasurmentModuleOpen()
    {
        bool isOpen = false;
        var runningModules = await GetRunningModules();
        if (runningModules is not null)
        {
            var modules = await ModuleAPI.Modules();
            if (modules is not null)
            {
                foreach (var item in modules)
                {
                    if (item?.Category is not null)
                    {
                        if (item.Category.Name == ModuleCategoryNames.Measurement.ToString() && runningModules.Contains(item.ModuleId))
                        {
                            isOpen = true;
                            break;
                        }
                    }
                }
            }
        }
        return isOpen;
    }

    /// <summary>
    /// False for a null module or a module whose id is not among the running ones.
    /// </summary>
    public async Task<bool> IsModuleOpen(Module module)
    {
        bool isOpen = false;
        if (module is not null)
        {
            var runningModules = await GetRunningModules();
            if (runningModules is not null && runningModules.Contains(module.ModuleId))
            {
                isOpen = true;
            }
        }
        return isOpen;
    }

    /// <summary>
    /// Requires the version check in IsImc2Noah and at least one module that speaks protocol 2.
    /// </summary>
    public async Task<bool> IsRemAvailable()
    {
        bool rem = false;
        if (IsImc2Noah())
        {
            var imm = await GetImcModules(ModuleProtocols.Two);
            rem = imm is not null && imm.Count > 0;
        }
        return rem;
    }

    /// <summary>
    /// Launches the module's IMC server. Unless the module is the compliance tester, it waits for
    /// the ConnectedToModule notification by polling every 250 ms for up to 30 seconds. On timeout
    /// or a failed launch, the ready callback is unregistered, the wrapper is dropped and null is
    /// returned. Exceptions are logged and also give null.
    /// </summary>
    public async Task<IImcWrapper> StartAutoREMModuleAsync(Module module)
    {
        ImcWrapper result = null;
        try
        {
            _Logger.Log("Launching IMC", Category.Info);
            _ImcWrapper = new ImcWrapper(_Logger);
            var isStarted = await _ImcWrapper.LaunchIMC(module);
            if (isStarted)
            {
                _Logger.Log("IMC Launched. Checking if the server ready.", Category.Info);
                result = _ImcWrapper;

                if(module.Name != IMC_Client_Tester){
                    // Cleared before registering, so a ready flag left from an earlier launch
                    // cannot end this wait.
                    _IsImcServerInitialized = false;
                    await _ImcWrapper.RegisterAction(_EventIdentifier, ImcServerReadyAsync, NotificationType.ConnectedToModule);

                    var stopwatch = Stopwatch.StartNew();
                    while (!_IsImcServerInitialized)
                    {
                        // About 120 polls of 250 ms fit before the 30000 ms limit ends the wait.
                        await Task.Delay(250);

                        if (stopwatch.ElapsedMilliseconds >= 30000)
                        {
                            _Logger.Log($"More than {stopwatch.Elapsed} ms elapsed. Stopping to try to start auto rem module", Category.Warning);
                            isStarted = false;
                            break;
                        }
                    }
                }
            }

            if (!isStarted)
            {
                _Logger.Log($"Couldn`t Launch IMC.", Category.Warning);
                await (_ImcWrapper?.UnregisterAction(_EventIdentifier, NotificationType.ConnectedToModule) ?? Task.CompletedTask);
                _ImcWrapper = null;
                result = null;
            }
        }
        catch (Exception exception)
        {
            _Logger.LogException(exception);
        }

        return result;
    }

    /// <summary>
    /// Runs once per launch: it unregisters itself before setting the flag that ends the wait in
    /// StartAutoREMModuleAsync.
    /// </summary>
    private async Task ImcServerReadyAsync(NotifyEventArgs args)
    {
        await (_ImcWrapper?.UnregisterAction(_EventIdentifier, NotificationType.ConnectedToModule) ?? Task.CompletedTask);

        _IsImcServerInitialized = true;
    }

    /// <summary>
    /// Also reports true when no IMC wrapper exists, because the null case awaits a completed task.
    /// </summary>
    public async Task<bool> StopRemModuleAsync()
    {
        bool isSuccess = false;
        try
        {
            _Logger.Log("Stopping rem module.", Category.Info);
            await (_ImcWrapper?.StopIMCServer() ?? Task.CompletedTask);
            isSuccess = true;
        }
        catch (Exception exception)
        {
            _Logger.LogException(exception);
        }
        return isSuccess;
    }

    /// <summary>
    /// Only Left and Right are cached; any other side returns false and changes nothing. A clone is
    /// stored, and null removes that ear's entry. The module id is stored even when the curves are
    /// null.
    /// </summary>
    public bool SaveRemAction(CurveCollection REMCurves,
                              EarSide Side,
                              int ModuleId)
    {
        if (Side == EarSide.Left || Side == EarSide.Right)
        {
            _REMModuleId = ModuleId;
            if (REMCurves != null)
            {
                _REMCurveCollection[Side] = (CurveCollection)REMCurves.Clone();
                return true;
            }

            _REMCurveCollection.Remove(Side);
            return false;
        }

        return false;
    }

    public bool SaveRemData()
    {
        return true;
    }

    /// <summary>
    /// With no callback the answer is false and the connection flag is untouched. When the callback
    /// accepts, _Connected becomes false without calling Disconnect, and later reads return early
    /// until Connect runs again.
    /// </summary>
    public async Task<bool> AcceptToDisconnect()
    {
        if (AcceptDisconnectCallback != null)
        {
            var accept = await AcceptDisconnectCallback.Invoke();
            _Connected = !accept;
            return !_Connected;
        }

        return false;
    }

    /// <summary>
    /// False when no callback is set.
    /// </summary>
    public async Task<bool> CanSwitchPatient()
    {
        if (CanSwitchPatientCallback != null)
        {
            var canSwitch = await CanSwitchPatientCallback.Invoke();

            return canSwitch;
        }

        return false;
    }

    /// <summary>
    /// Left entries come before right ones. Each ear adds up to one RECD and one REUG entry, so the
    /// list holds zero to four items.
    /// </summary>
    public async Task<List<RealEarMeasurementData>> LoadRealEarMeasurementData()
    {
        var remData = new List<RealEarMeasurementData>();
        await LoadRealEarMeasurementData(EarSide.Left, remData);
        await LoadRealEarMeasurementData(EarSide.Right, remData);

        return remData;
    }

    public Task<bool> InitializeHost()
    {
        return Connect(false);
    }

    public Task TerminateHost()
    {
        return Disconnect();
    }

    /// <summary>
    /// Writes in a fixed order: cached real-ear curves, left fitting, left selection, right
    /// fitting, right selection, questionnaire, other data, then journal. Each step runs even if an
    /// earlier one failed, and the result is false when any step failed or an exception was thrown.
    /// All actions share modificationDate as their action group. Clearing _LaunchAction at the end
    /// makes later lookups use the newest group.
    /// </summary>
    public async Task<bool> Save(IPatient patient,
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
                                 string fastViewReportFile)
    {
        bool success = true;
        try
        {
            if (!await SaveRemAction(modificationDate.LocalDateTime)) { success = false; }

            // Each persistable object gets a type, a data version from the factory and its XML.
            // IPersistToString turns it into the text that SaveAction compresses.
            IPersistableHostObject left = _HostHelper.CreatePersistableObject();
            IPersistableHostObject right = _HostHelper.CreatePersistableObject();
            IPersistableHostObject questions = _HostHelper.CreatePersistableObject();
            IPersistableHostObject others = _HostHelper.CreatePersistableObject();

            left.DataType = HostObjectTypes.FittingData_Left;
            right.DataType = HostObjectTypes.FittingData_Right;
            questions.DataType = HostObjectTypes.QuestionaireData;
            others.DataType = HostObjectTypes.OtherData;

            left.Version = dataFactory.ProductDataVersion.ToString();
            right.Version = dataFactory.ProductDataVersion.ToString();
            questions.Version = dataFactory.QuestionDataVersion.ToString();
            others.Version = dataFactory.OthersDataVersion.ToString();

            left.XMLData = dataFactory.LeftProduct;
            right.XMLData = dataFactory.RightProduct;
            questions.XMLData = dataFactory.Questions;
            others.XMLData = dataFactory.Others;

            // The report file is offered with the left fitting first. This call's Item2 says
            // whether it took the report.
            var saveResult = await SaveAction(_HostHelper.IPersistToString(left), HostObjectTypes.FittingData_Left, modificationDate.LocalDateTime, leftProductName, leftHostSaveType, null, fastViewReportFile);
            if (!saveResult.Item1) { success = false; }

            var leftSelectionDataSaved = await SaveSelectionData(EarSide.Left, dataFactory.LeftProductSerialNumber, leftProductName, modificationDate.LocalDateTime);
            if (!leftSelectionDataSaved) { success = false; }

            // The last argument is the negation of the previous fast-view result. If left had data
            // and a report path, Item2 is true and right is saved without the report. Had left
            // been empty, Item2 would be false and right would carry the report.
            saveResult = await SaveAction(_HostHelper.IPersistToString(right), HostObjectTypes.FittingData_Right, modificationDate.LocalDateTime, rightProductName, rightHostSaveType, null, fastViewReportFile, !saveResult.Item2);
            if (!saveResult.Item1) { success = false; }

            var rightSelectionDataSaved = await SaveSelectionData(EarSide.Right, dataFactory.RightProductSerialNumber, rightProductName, modificationDate.LocalDateTime);
            if (!rightSelectionDataSaved) { success = false; }

            // No report path is passed from here on, so these steps never attach a fast view.
            saveResult = await SaveAction(_HostHelper.IPersistToString(questions), HostObjectTypes.QuestionaireData, modificationDate.LocalDateTime, null, HostSaveType.InOffice, null, null, !saveResult.Item2);
            if (!saveResult.Item1) { success = false; }

            saveResult = await SaveAction(_HostHelper.IPersistToString(others), HostObjectTypes.OtherData, modificationDate.LocalDateTime, null, HostSaveType.InOffice, null, null, !saveResult.Item2);
            if (!saveResult.Item1) { success = false; }

            // The journal step stores notes as public data and patientNotes as encrypted private
            // data.
            saveResult = await SaveAction(notes, HostObjectTypes.JournalData, modificationDate.LocalDateTime, null, HostSaveType.InOffice, patientNotes, null, !saveResult.Item2);
            if (!saveResult.Item1) { success = false; }

            _LaunchAction = null;
        }
        catch (Exception exception)
        {
            _Logger.LogException(exception);
            success = false;
        }
        return success;
    }

    /// <summary>
    /// Null when disconnected. Each found action's private data becomes a list of host objects. The
    /// lists are combined in the order left, right, questionnaire, other before the factory is
    /// built, and actions that were not found contribute null lists.
    /// </summary>
    public async Task<IFittingDataFactory> LoadFittingDataFactory()
    {
        IFittingDataFactory fdf = null;
        if (_Connected)
        {
            var leftAction = await GetAction(noahActionSelectionLeft);
            var rightAction = await GetAction(noahActionSelectionRight);
            var otherAction = await GetAction(noahActionOtherData);
            var questionaireAction = await GetAction(noahActionQuestionaire);

            var left = leftAction is not null ? await ActionToHostObjects(leftAction) : null;
            var right = rightAction is not null ? await ActionToHostObjects(rightAction) : null;
            var other = otherAction is not null ? await ActionToHostObjects(otherAction) : null;
            var questions = questionaireAction is not null ? await ActionToHostObjects(questionaireAction) : null;

            var plist = _HostHelper.ListCombine(new List<IPersistableHostObject>[] { left, right });
            plist = _HostHelper.ListCombine(new List<IPersistableHostObject>[] { plist, questions });
            plist = _HostHelper.ListCombine(new List<IPersistableHostObject>[] { plist, other });

            fdf = _HostHelper.CreateFittingDataFactory(plist);
        }
        return fdf;
    }

    /// <summary>
    /// Picks the first session created on sessionDate's calendar date that holds a selection action
    /// of this module. From it, it takes the actions whose action group equals sessionDate. Returns
    /// null unless a left or right selection action matches.
    /// </summary>
    public async Task<IFittingDataFactory> LoadFittingDataFactory(DateTimeOffset sessionDate)
    {
        IFittingDataFactory result = null;
        if (_Connected)
        {
            var session = await GetSession(sessionDate);
            if (session is not null)
            {
                var leftAction = GetAction(noahActionSelectionLeft, session, sessionDate);
                var rightAction = GetAction(noahActionSelectionRight, session, sessionDate);
                var otherAction = GetAction(noahActionOtherData, session, sessionDate);
                var questionaireAction = GetAction(noahActionQuestionaire, session, sessionDate);

                if (leftAction != null || rightAction != null)
                {
                    // Refreshes the cached audiogram session and action. SaveAction reads them to
                    // reference the audiogram from selection actions, and NoahNotification reads
                    // them to detect audiogram edits.
                    await CacheLatestAudiogramInfo();

                    var left = leftAction != null ? await ActionToHostObjects(leftAction) : null;
                    var right = rightAction != null ? await ActionToHostObjects(rightAction) : null;
                    var other = otherAction != null ? await ActionToHostObjects(otherAction) : null;
                    var questions = questionaireAction != null ? await ActionToHostObjects(questionaireAction) : null;

                    result = _HostHelper.CreateFittingDataFactory(_HostHelper.ListCombine(new List<IPersistableHostObject>[] { left, right, questions, other }));
                }
            }
        }
        return result;
    }

    private async Task LogAllSessionsAndActionsAsync()
    {
        try
        {
            var sessions = await ModuleAPI.GetSessions(true, false);
            if (sessions == null || sessions.Count == 0)
            {
                _Logger.Log("NOAH:: No sessions returned from ModuleAPI.GetSessions()", Category.Debug);
                return;
            }

            _Logger.Log($"NOAH:: Sessions count = {sessions.Count}", Category.Debug);

            foreach (var s in sessions.OrderByDescending(s => s.CreateDate))
            {
                _Logger.Log($"NOAH:: Session ID: {s.Id}, CreateDate: {s.CreateDate}", Category.Debug);

                var actionsInSession = s.Actions ?? new List<SharedLib.Models.Action>();
                if (actionsInSession.Count == 0)
                {
                    _Logger.Log("NOAH::   (no actions)", Category.Debug);
                    continue;
                }

                foreach (var a in actionsInSession.OrderByDescending(a => a.CreateDate))
                {
                    _Logger.Log($"NOAH::   Action: '{a?.Description}', CreateDate: {a?.CreateDate}, LastModifiedDate: {a?.LastModifiedDate}", Category.Debug);
                }
            }
        }
        catch (Exception ex)
        {
            _Logger.LogException(ex);
        }
    }

    /// <summary>
    /// Null when disconnected or no patient is current. Before building the patient, it re-reads
    /// the patient and sessions and runs ReadNotes, which fills SessionNotesContent and the private
    /// notes passed in below.
    /// </summary>
    public async Task<IPatient> LoadPatient()
    {
        IPatient patient = null;
        if (_Connected)
        {
            var noahPatient = await ModuleAPI.CurrentPatient(true);

            _Logger.Log($"Load Patient, CurrentPatientId = {noahPatient?.Id}", Category.Debug);

            await ModuleAPI.GetSessions(true, false);
            await ReadNotes();

            if (noahPatient is not null)
            {
                DateTime? birthDate = null;
                // A birth date equal to the empty marker becomes null rather than year 1.
                if (noahPatient.BirthDate.CompareTo(NoahEmptyBirthDate) != 0)
                {
                    birthDate = noahPatient.BirthDate;
                }

                string createdBy = noahPatient.CreatedBy ?? string.Empty;
                string identifier = noahPatient.Number ?? string.Empty;
                string firstName = noahPatient.FirstName ?? string.Empty;
                string middle = noahPatient.MiddleName ?? string.Empty;
                string lastName = noahPatient.LastName ?? string.Empty;
                string address = noahPatient.Address1 ?? string.Empty;
                string address2 = noahPatient.Address2 ?? string.Empty;
                string address3 = noahPatient.Address3 ?? string.Empty;
                string city = noahPatient.City ?? string.Empty;
                string state = noahPatient.Province ?? string.Empty;
                string zip = noahPatient.PostalCode ?? string.Empty;

                //phone in order of preference
                string mobilePhone = string.IsNullOrEmpty(noahPatient.MobileTelephone) ? null : noahPatient.MobileTelephone;
                string workPhone = string.IsNullOrEmpty(noahPatient.WorkTelephone) ? null : noahPatient.WorkTelephone;
                string homePhone = string.IsNullOrEmpty(noahPatient.HomeTelephone) ? null : noahPatient.HomeTelephone;
                // Empty numbers became null above, so ?? skips them. Example: mobile empty, home
                // "123", work "456" gives "123".
                string phone = mobilePhone ?? homePhone ?? workPhone;

                string email = noahPatient.Email ?? string.Empty;

                // Setup data as UTF-8 text, or null.
                string patientExtendedInfo = await GetPatientExtendedInfo();

                string notes = _PatientNotes;

                // Host values 1 and 2 map to 0 and 1. Any other value, including 0, maps to -1.
                short cyvezoGender = noahPatient.Gender switch
                {
                    NoahMalePatient => CyvezoMalePatient,
                    NoahFemalePatient => CyvezoFemalePatient,
                    _ => CyvezoUnknownPatient,
                };

                PatientType label = PatientType.Noah;
                string accNumber = identifier,
                       auxIDString1 = createdBy;
                // The host's numeric patient id and guid are carried into the domain patient.
                long auxIDLong1 = noahPatient.Id;
                Guid guid = noahPatient.Guid;
                string name = firstName;
                string secondName = middle;
                string familyName = lastName;
                string ad1 = address;
                string ad2 = address2;
                string ad3 = address3;
                string ad4 = city;
                string ad5 = state;
                string ad6 = zip;

                DateTime? dob = birthDate;
                short gen = cyvezoGender;
                string ema = email;
                string eph = phone;

                patient = new CyveZo.Fuse2.Domain.Patient(label,
                    accNumber,
                    auxIDString1,
                    auxIDLong1,
                    guid,
                    name,
                    secondName,
                    familyName,
                    ad1,
                    ad2,
                    ad3,
                    ad4,
                    ad5,
                    ad6,
                    dob,
                    gen,
                    null,
                    ema,
                    eph,
                    notes,
                    patientExtendedInfo);
            }
        }

        return patient;
    }

    /// <summary>
    /// -1 when the host has no current patient. No connection check is made first.
    /// </summary>
    public async Task<long> GetCurrentPatientId()
    {
        var patient = await ModuleAPI.CurrentPatient(refresh: false);
        return patient?.Id ?? -1;
    }

    /// <summary>
    /// With no launch action, GetAction and GetWorkingSession use the newest session and action
    /// group that hold a selection action, instead of the launched one.
    /// </summary>
    public void UseLatestSession()
    {
        _LaunchAction = null;
        LaunchActionID = 0;
    }

    /// <summary>
    /// Null when no patient is current or the setup data is empty.
    /// </summary>
    private async Task<string> GetPatientExtendedInfo()
    {
        var patient = await ModuleAPI.CurrentPatient(false);
        string infoString = null;
        if (patient != null)
        {
            byte[] jsonStringInBytes = await ModuleAPI.ModuleAPI.GetSetupData();
            if (jsonStringInBytes?.Length > 0)
            {
                infoString = Encoding.UTF8.GetString(jsonStringInBytes);
            }
        }

        return infoString;
    }

    /// <summary>
    /// Writes nothing when extendedInfo is null or no patient is current.
    /// </summary>
    public async Task SetPatientExtendedInfo(IPatientExtendedInfo extendedInfo)
    {
        if (extendedInfo != null)
        {
            var patient = await ModuleAPI.CurrentPatient(false);
            if (patient != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(extendedInfo.ToJsonString());
                await ModuleAPI.ModuleAPI.SetSetupData(data);
            }
        }
    }

    /// <summary>
    /// Read and clear: a second call without a new connect attempt returns null.
    /// </summary>
    public ConnectRes? GetLastModuleApiConnectRes()
    {
        ConnectRes? result = _LastModuleApiConnectRes;
        _LastModuleApiConnectRes = null;
        return result;
    }

    public NoahExceptionType? GetLastModuleApiExceptionType()
    {
        NoahExceptionType? result = _LastModuleApiExceptionType;
        _LastModuleApiExceptionType = null;
        return result;
    }

    /// <summary>
    /// Format 200 struct. REUG is built from REUR only when its signal output is not so_NU. RECD is
    /// also built when UseRECoupler is positive. Returns null when the condition fails.
    /// </summary>
    private RealEarMeasurementData GetRealEarMeasurementData(EarSide side, RemDataType dataType, TRemData200 remdataStruct)
    {
        RealEarMeasurementData remData = null;
        if (dataType == RemDataType.REUG)
        {
            if (remdataStruct.REUR.MeasCond.SignalOutput != TSignalOutput_REM.so_NU)
            {
                remData = new RealEarMeasurementData(side, dataType);
                remData.Measured = TFreqMeasPointsToDomainCurve(CurveType.REUG, remdataStruct.REUR.FreqCrv);
            }
        }
        else
        {
            if (remdataStruct.RECoupler.MeasCond.SignalOutput != TSignalOutput_REM.so_NU ||
                remdataStruct.RECoupler.MeasCond.UseRECoupler > 0)
            {
                remData = new RealEarMeasurementData(side, dataType);
                remData.Measured = TFreqMeasPointsToDomainCurve(CurveType.RECD, remdataStruct.RECoupler.RECDCrv);
            }
        }

        return remData;
    }

    /// <summary>
    /// Format 500 document. Same rules as the 200 overload, with 0 as the unset signal output and
    /// UseRealEarCoupler as a bool. Null parts of the document give null instead of an exception.
    /// </summary>
    private RealEarMeasurementData GetRealEarMeasurementData(EarSide side, RemDataType dataType, PRIVEVEXRemStandard remdataStruct)
    {
        RealEarMeasurementData remData = null;
        if (dataType == RemDataType.REUG)
        {
            if (remdataStruct?.RealEarData?.RealEarUnaidedResponse?.MeasurementConditions != null && remdataStruct.RealEarData.RealEarUnaidedResponse.MeasurementConditions.SignalOutput != 0)
            {
                remData = new RealEarMeasurementData(side, dataType);
                remData.Measured = FrequencyMeasurementPointsToDomainCurve(CurveType.REUG, remdataStruct.RealEarData.RealEarUnaidedResponse.Point);
            }
        }
        else
        {
            if (remdataStruct?.RealEarData?.RealEarCoupler?.MeasurementConditions != null &&
                (remdataStruct.RealEarData.RealEarCoupler.MeasurementConditions.SignalOutput != 0 ||
                 remdataStruct.RealEarData.RealEarCoupler.MeasurementConditions.UseRealEarCoupler))
            {
                remData = new RealEarMeasurementData(side, dataType);
                remData.Measured = FrequencyMeasurementPointsToDomainCurve(CurveType.RECD, remdataStruct.RealEarData.RealEarCoupler.RECD);
            }
        }

        return remData;
    }

    /// <summary>
    /// Format 501 document. REUG comes from percentile points and RECD from input/output points. A
    /// transducer is set only when the adapter and ear-piece mapping is not None.
    /// </summary>
    private RealEarMeasurementData GetRealEarMeasurementData(EarSide side, RemDataType dataType, Noah4Host501.PRIVEVEXRemStandard remdataStruct)
    {
        RealEarMeasurementData remData = null;
        if (dataType == RemDataType.REUG)
        {
            if (remdataStruct?.RealEarData?.Unaided?.MeasurementConditions != null && remdataStruct.RealEarData.Unaided.MeasurementConditions.SignalOutput != 0)
            {
                remData = new RealEarMeasurementData(side, dataType);
                remData.Measured = MeasurementPointPercentilesToDomainCurve(CurveType.REUG, remdataStruct.RealEarData.Unaided.Points);
                // The ear piece comes from the RECD conditions even for the unaided curve; without
                // RECD conditions no transducer is set.
                var procedures = remdataStruct.RealEarData.RECD?.MeasurementConditions != null ? CouplerAdapterToAcousticTransformProcedures(remdataStruct.RealEarData.Unaided.MeasurementConditions.CouplerAdapter, remdataStruct.RealEarData.RECD.MeasurementConditions.EarPiece) : Acoustic_Transform_Procedures.None;
                if (procedures != Acoustic_Transform_Procedures.None)
                {
                    remData.Transducer = procedures;
                }
            }
        }
        else
        {
            // RECD is built when a signal output is set or a coupler adapter is specified.
            if (remdataStruct?.RealEarData?.RECD?.MeasurementConditions != null &&
                (remdataStruct.RealEarData.RECD.MeasurementConditions.SignalOutput != 0 ||
                 remdataStruct.RealEarData.RECD.MeasurementConditions.CouplerAdapterSpecified))
            {
                remData = new RealEarMeasurementData(side, dataType);
                remData.Measured = MeasurementPointIOsToDomainCurve(CurveType.RECD, remdataStruct.RealEarData.RECD.Coupler);
                var procedures = CouplerAdapterToAcousticTransformProcedures(remdataStruct.RealEarData.RECD.MeasurementConditions.CouplerAdapter, remdataStruct.RealEarData.RECD.MeasurementConditions.EarPiece);
                if (procedures != Acoustic_Transform_Procedures.None)
                {
                    remData.Transducer = procedures;
                }
            }
        }

        return remData;
    }

    /// <summary>
    /// Format 502 document. Same as 501, except the RECD conditions are named
    /// RECDMeasurementConditions and RECD points carry a single level.
    /// </summary>
    private RealEarMeasurementData GetRealEarMeasurementData(EarSide side, RemDataType dataType, Noah4Host502.PRIVEVEXRemStandard remdataStruct)
    {
        RealEarMeasurementData remData = null;
        if (dataType == RemDataType.REUG)
        {
            if (remdataStruct?.RealEarData?.Unaided?.MeasurementConditions != null && remdataStruct.RealEarData.Unaided.MeasurementConditions.SignalOutput != 0)
            {
                remData = new RealEarMeasurementData(side, dataType);
                remData.Measured = MeasurementPointPercentilesToDomainCurve(CurveType.REUG, remdataStruct.RealEarData.Unaided.Points);
                var procedures = remdataStruct.RealEarData.RECD?.RECDMeasurementConditions != null ? CouplerAdapterToAcousticTransformProcedures(remdataStruct.RealEarData.Unaided.MeasurementConditions.CouplerAdapter, remdataStruct.RealEarData.RECD.RECDMeasurementConditions.EarPiece) : Acoustic_Transform_Procedures.None;
                if (procedures != Acoustic_Transform_Procedures.None)
                {
                    remData.Transducer = procedures;
                }
            }
        }
        else
        {
            if (remdataStruct?.RealEarData?.RECD?.RECDMeasurementConditions != null &&
                (remdataStruct.RealEarData.RECD.RECDMeasurementConditions.SignalOutput != 0 ||
                 remdataStruct.RealEarData.RECD.RECDMeasurementConditions.CouplerAdapterSpecified))
            {
                remData = new RealEarMeasurementData(side, dataType);
                remData.Measured = MeasurementPointToDomainCurve(CurveType.RECD, remdataStruct.RealEarData.RECD.Coupler);
                var procedures = CouplerAdapterToAcousticTransformProcedures(remdataStruct.RealEarData.RECD.RECDMeasurementConditions.CouplerAdapter, remdataStruct.RealEarData.RECD.RECDMeasurementConditions.EarPiece);
                if (procedures != Acoustic_Transform_Procedures.None)
                {
                    remData.Transducer = procedures;
                }
            }
        }

        return remData;
    }

    /// <summary>
    /// Samples freqCurve at each frequency of RealEarMeasurementFrequencies, walking it once with
    /// startIndex; -32767 marks an absent value. An exact match wins. Otherwise the last lower
    /// point is compared with the first higher one: the nearer wins, and a tie goes to the lower.
    /// Example: points 500, 800, 1200 and target 1000 put 800 and 1200 both 200 away, so 800 is
    /// used.
    /// </summary>
    private DomainCurve TFreqMeasPointsToDomainCurve(CurveType curveType, TFreqMeasPoint[] freqCurve)
    {
        var curve = new DomainCurve(curveType);
        int startIndex = 0;
        for (int j = 0; j < CurveConstants.RealEarMeasurementFrequencies.Length; j++)
        {
            short freq = CurveConstants.RealEarMeasurementFrequencies[j];

            // Placeholder with every field -32767, meaning no point found yet.
            var freqPoint = new TFreqMeasPoint() { Freq = -32767, Input = -32767, Output = -32767 };
            for (int k = startIndex; k < freqCurve.Length; k++)
            {
                TFreqMeasPoint point = freqCurve[k];
                // Absent frequencies are skipped without moving startIndex.
                if (point.Freq == -32767) { continue; }

                if (point.Freq == freq)
                {
                    freqPoint = point;
                    // The next target frequency starts searching after the matched point.
                    startIndex = k + 1;
                    break;
                }
                else if (point.Freq < freq)
                {
                    freqPoint = point;
                }
                else if (point.Freq > freq)
                {
                    // With no lower point seen, the placeholder is more than 32767 away, so the
                    // higher point wins.
                    if (Math.Abs(point.Freq - freq) < Math.Abs(freqPoint.Freq - freq))
                    {
                        freqPoint = point;
                    }
                    // Moves past the higher point even when the lower one was chosen, so the next
                    // target starts after it.
                    startIndex = k + 1;
                    break;
                }
            }

            // Values are stored in tenths: output 850 and input 600 give 85.0 - 60.0 = 25.0. A
            // missing output leaves 0 before the input is subtracted.
            double level = 0.0;
            // No point is added for a target with no usable neighbor, so this curve can have fewer
            // points than the frequency table.
            if (freqPoint.Freq != -32767)
            {
                if (freqPoint.Output != -32767)
                {
                    level = freqPoint.Output / 10.0;
                }
                if (freqPoint.Input != -32767 || freqPoint.Input > 0)
                {
                    level = level - (freqPoint.Input / 10.0);
                }
                var point = new DomainPoint(freq, level);
                curve.CurvePoints.Add(point);
            }
        }

        curve.ConvertToIntegers();
        return curve;
    }

    /// <summary>
    /// Same walk as TFreqMeasPointsToDomainCurve, but frequencies are strings. Entries that do not
    /// parse as short, or that equal -32767, are skipped. The placeholder's frequency parses to
    /// -32767, so any first higher point beats it.
    /// </summary>
    private DomainCurve FrequencyMeasurementPointsToDomainCurve(CurveType curveType, FrequencyMeasurementPoint[] freqCurve)
    {
        var curve = new DomainCurve(curveType);
        int startIndex = 0;
        for (int j = 0; j < CurveConstants.RealEarMeasurementFrequencies.Length; j++)
        {
            short freq = CurveConstants.RealEarMeasurementFrequencies[j];

            var freqPoint = new FrequencyMeasurementPoint() { Frequency = (-32767).ToString(), Input = -32767, Output = -32767 };
            for (int k = startIndex; k < freqCurve.Length; k++)
            {
                FrequencyMeasurementPoint point = freqCurve[k];
                short pointFrequency = -32768;
                if (!short.TryParse(point.Frequency, out pointFrequency) ||
                    pointFrequency == -32767)
                {
                    continue;
                }

                if (pointFrequency == freq)
                {
                    freqPoint = point;
                    startIndex = k + 1;
                    break;
                }
                else if (pointFrequency < freq)
                {
                    freqPoint = point;
                }
                else if (pointFrequency > freq)
                {
                    if (Math.Abs(pointFrequency - freq) < Math.Abs(short.Parse(freqPoint.Frequency) - freq))
                    {
                        freqPoint = point;
                    }
                    startIndex = k + 1;
                    break;
                }
            }

            // freqPoint is always set here, so every target adds a point. When nothing was found,
            // the placeholder's -32767 values leave the level at 0.
            double level = 0.0;
            if (freqPoint is not null &&
                freq != -32767)
            {
                if (freqPoint.Output != -32767)
                {
                    // Dividing by 10m scales in decimal before the conversion to double: 853 gives
                    // 85.3.
                    level = (double)(freqPoint.Output / 10m);
                }
                if (freqPoint.Input != -32767 || freqPoint.Input > 0)
                {
                    level = level - (double)(freqPoint.Input / 10m);
                }
                var point = new DomainPoint(freq, level);
                curve.CurvePoints.Add(point);
            }
        }

        curve.ConvertToIntegers();
        return curve;
    }

    /// <summary>
    /// Same walk, skipping and scaling as FrequencyMeasurementPointsToDomainCurve, applied to
    /// format 501 percentile points.
    /// </summary>
    private DomainCurve MeasurementPointPercentilesToDomainCurve(CurveType curveType, Noah4Host501.MeasurementPointPercentile[] freqCurve)
    {
        var curve = new DomainCurve(curveType);
        int startIndex = 0;
        for (int j = 0; j < CurveConstants.RealEarMeasurementFrequencies.Length; j++)
        {
            short freq = CurveConstants.RealEarMeasurementFrequencies[j];

            var freqPoint = new Noah4Host501.MeasurementPointPercentile() { Frequency = (-32767).ToString(), Input = -32767, Output = -32767 };
            for (int k = startIndex; k < freqCurve.Length; k++)
            {
                Noah4Host501.MeasurementPointPercentile point = freqCurve[k];
                short pointFrequency = -32768;
                if (!short.TryParse(point.Frequency, out pointFrequency) ||
                    pointFrequency == -32767)
                {
                    continue;
                }

                if (pointFrequency == freq)
                {
                    freqPoint = point;
                    startIndex = k + 1;
                    break;
                }
                else if (pointFrequency < freq)
                {
                    freqPoint = point;
                }
                else if (pointFrequency > freq)
                {
                    if (Math.Abs(pointFrequency - freq) < Math.Abs(short.Parse(freqPoint.Frequency) - freq))
                    {
                        freqPoint = point;
                    }
                    startIndex = k + 1;
                    break;
                }
            }

            double level = 0.0;
            if (freqPoint is not null &&
                freq != -32767)
            {
                if (freqPoint.Output != -32767)
                {
                    level = (double)(freqPoint.Output / 10m);
                }
                if (freqPoint.Input != -32767 || freqPoint.Input > 0)
                {
                    level = level - (double)(freqPoint.Input / 10m);
                }
                var point = new DomainPoint(freq, level);
                curve.CurvePoints.Add(point);
            }
        }

        curve.ConvertToIntegers();
        return curve;
    }

    /// <summary>
    /// The same for format 502 percentile points.
    /// </summary>
    private DomainCurve MeasurementPointPercentilesToDomainCurve(CurveType curveType, Noah4Host502.MeasurementPointPercentile[] freqCurve)
    {
        var curve = new DomainCurve(curveType);
        int startIndex = 0;
        for (int j = 0; j < CurveConstants.RealEarMeasurementFrequencies.Length; j++)
        {
            short freq = CurveConstants.RealEarMeasurementFrequencies[j];

            var freqPoint = new Noah4Host502.MeasurementPointPercentile() { Frequency = (-32767).ToString(), Input = -32767, Output = -32767 };
            for (int k = startIndex; k < freqCurve.Length; k++)
            {
                Noah4Host502.MeasurementPointPercentile point = freqCurve[k];
                short pointFrequency = -32768;
                if (!short.TryParse(point.Frequency, out pointFrequency) ||
                    pointFrequency == -32767)
                {
                    continue;
                }

                if (pointFrequency == freq)
                {
                    freqPoint = point;
                    startIndex = k + 1;
                    break;
                }
                else if (pointFrequency < freq)
                {
                    freqPoint = point;
                }
                else if (pointFrequency > freq)
                {
                    if (Math.Abs(pointFrequency - freq) < Math.Abs(short.Parse(freqPoint.Frequency) - freq))
                    {
                        freqPoint = point;
                    }
                    startIndex = k + 1;
                    break;
                }
            }

            double level = 0.0;
            if (freqPoint is not null &&
                freq != -32767)
            {
                if (freqPoint.Output != -32767)
                {
                    level = (double)(freqPoint.Output / 10m);
                }
                if (freqPoint.Input != -32767 || freqPoint.Input > 0)
                {
                    level = level - (double)(freqPoint.Input / 10m);
                }
                var point = new DomainPoint(freq, level);
                curve.CurvePoints.Add(point);
            }
        }

        curve.ConvertToIntegers();
        return curve;
    }

    /// <summary>
    /// Format 501 input/output points. The walk starts with no candidate, so the first higher point
    /// is taken when no lower one was seen. A target with no point still gets a 0 entry, so the
    /// curve has one point per table frequency.
    /// </summary>
    private DomainCurve MeasurementPointIOsToDomainCurve(CurveType curveType, Noah4Host501.MeasurementPointIO[] freqCurve)
    {
        var curve = new DomainCurve(curveType);
        int startIndex = 0;
        for (int j = 0; j < CurveConstants.RealEarMeasurementFrequencies.Length; j++)
        {
            short freq = CurveConstants.RealEarMeasurementFrequencies[j];

            Noah4Host501.MeasurementPointIO freqPoint = null;
            for (int k = startIndex; k < freqCurve.Length; k++)
            {
                Noah4Host501.MeasurementPointIO point = freqCurve[k];
                short pointFrequency = -32768;
                if (!short.TryParse(point.Frequency, out pointFrequency) ||
                    pointFrequency == -32767)
                {
                    continue;
                }

                if (pointFrequency == freq)
                {
                    freqPoint = point;
                    startIndex = k + 1;
                    break;
                }
                else if (pointFrequency < freq)
                {
                    freqPoint = point;
                }
                else if (pointFrequency > freq)
                {
                    // With no lower point yet, the higher one is taken directly.
                    if (freqPoint is null || Math.Abs(pointFrequency - freq) < Math.Abs(short.Parse(freqPoint.Frequency) - freq))
                    {
                        freqPoint = point;
                    }
                    startIndex = k + 1;
                    break;
                }
            }

            double level = 0.0;
            if (freqPoint is not null &&
                freq != -32767)
            {
                if (freqPoint.Output != -32767)
                {
                    level = (double)(freqPoint.Output / 10m);
                }
                if (freqPoint.Input != -32767 || freqPoint.Input > 0)
                {
                    level = level - (double)(freqPoint.Input / 10m);
                }
            }
            var point_out = new DomainPoint(freq, level);
            curve.CurvePoints.Add(point_out);
        }

        curve.ConvertToIntegers();
        return curve;
    }

    /// <summary>
    /// Format 502 RECD points carry one Level instead of input and output. The walk matches the 501
    /// input/output version, and one point per table frequency is always added.
    /// </summary>
    private DomainCurve MeasurementPointToDomainCurve(CurveType curveType, Noah4Host502.MeasurementPoint[] freqCurve)
    {
        var curve = new DomainCurve(curveType);
        int startIndex = 0;
        for (int j = 0; j < CurveConstants.RealEarMeasurementFrequencies.Length; j++)
        {
            short freq = CurveConstants.RealEarMeasurementFrequencies[j];

            Noah4Host502.MeasurementPoint freqPoint = null;
            for (int k = startIndex; k < freqCurve.Length; k++)
            {
                Noah4Host502.MeasurementPoint point = freqCurve[k];
                short pointFrequency = -32768;
                if (!short.TryParse(point.Frequency, out pointFrequency) ||
                    pointFrequency == -32767)
                {
                    continue;
                }

                if (pointFrequency == freq)
                {
                    freqPoint = point;
                    startIndex = k + 1;
                    break;
                }
                else if (pointFrequency < freq)
                {
                    freqPoint = point;
                }
                else if (pointFrequency > freq)
                {
                    if (freqPoint is null || Math.Abs(pointFrequency - freq) < Math.Abs(short.Parse(freqPoint.Frequency) - freq))
                    {
                        freqPoint = point;
                    }
                    startIndex = k + 1;
                    break;
                }
            }

            double level = 0.0;
            if (freqPoint is not null &&
                freq != -32767 &&
                freqPoint.Level != -32767)
            {
                // Example: Level 123 becomes 12.3. A Level of -32767 leaves 0.
                level = (double)(freqPoint.Level / 10m);
            }
            var point_out = new DomainPoint(freq, level);
            curve.CurvePoints.Add(point_out);
        }

        curve.ConvertToIntegers();
        return curve;
    }

    /// <summary>
    /// HA1 and HA2 each map to a MOLD procedure for custom or occluded ear moulds and to a TIP
    /// procedure for any other ear piece. Other adapters give None, which callers treat as no
    /// transducer.
    /// </summary>
    private Acoustic_Transform_Procedures CouplerAdapterToAcousticTransformProcedures(Noah4Host501.CouplerAdapter adapter, Noah4Host501.EarPiece earPiece)
    {
        var procedures = Acoustic_Transform_Procedures.None;

        switch (adapter)
        {
            case Noah4Host501.CouplerAdapter.HA1:
                if (earPiece == Noah4Host501.EarPiece.CostumEarMould ||
                    earPiece == Noah4Host501.EarPiece.OccludedEarMould)
                {
                    procedures = Acoustic_Transform_Procedures.HA1_MOLD;
                }
                else
                {
                    procedures = Acoustic_Transform_Procedures.HA1_TIP;
                }
                break;
            case Noah4Host501.CouplerAdapter.HA2:
                if (earPiece == Noah4Host501.EarPiece.CostumEarMould ||
                    earPiece == Noah4Host501.EarPiece.OccludedEarMould)
                {
                    procedures = Acoustic_Transform_Procedures.HA2_MOLD;
                }
                else
                {
                    procedures = Acoustic_Transform_Procedures.HA2_TIP;
                }
                break;
        }

        return procedures;
    }

    /// <summary>
    /// Format 502 counterpart with the same mapping.
    /// </summary>
    private Acoustic_Transform_Procedures CouplerAdapterToAcousticTransformProcedures(Noah4Host502.CouplerAdapter adapter, Noah4Host502.EarPiece earPiece)
    {
        var procedures = Acoustic_Transform_Procedures.None;

        switch (adapter)
        {
            case Noah4Host502.CouplerAdapter.HA1:
                if (earPiece == Noah4Host502.EarPiece.CostumEarMould ||
                    earPiece == Noah4Host502.EarPiece.OccludedEarMould)
                {
                    procedures = Acoustic_Transform_Procedures.HA1_MOLD;
                }
                else
                {
                    procedures = Acoustic_Transform_Procedures.HA1_TIP;
                }
                break;
            case Noah4Host502.CouplerAdapter.HA2:
                if (earPiece == Noah4Host502.EarPiece.CostumEarMould ||
                    earPiece == Noah4Host502.EarPiece.OccludedEarMould)
                {
                    procedures = Acoustic_Transform_Procedures.HA2_MOLD;
                }
                else
                {
                    procedures = Acoustic_Transform_Procedures.HA2_TIP;
                }
                break;
        }

        return procedures;
    }

    /// <summary>
    /// Adds up to one RECD and one REUG entry for one ear, taken from the newest real-ear action of
    /// that ear. It reads the newest format first and steps down: 502 is parsed and converted to
    /// 500, 501 is parsed and converted to 500, 500 is parsed and converted to 200, 100 is
    /// converted to 200, and 200 is parsed. Each step fills only curves still missing. Both, None
    /// or a null list return at once.
    /// </summary>
    private async Task LoadRealEarMeasurementData(EarSide side, List<RealEarMeasurementData> remData)
    {
        if (side == EarSide.Both || side == EarSide.None || remData == null)
        {
            return;
        }

        SharedLib.Models.Action noahRemAction = null;
        try
        {
            noahRemAction = side == EarSide.Right
                ? await GetRemAction(noahActionRemRightEar)
                : await GetRemAction(noahActionRemLeftEar);

            RealEarMeasurementData remDataRecd = null;
            RealEarMeasurementData remDataReug = null;
            if (noahRemAction is not null &&
                noahRemAction.CreateDate != DateTime.MinValue &&
                noahRemAction.DataType.Format == FormatType502)
            {
                var pubData502 = await noahRemAction.GetPublicData();
                // The public bytes are parsed into this format's document type before the curves
                // are extracted.
                var remstandard502 = pubData502.ToPRIVEVEXXmlStandard<Noah4Host502.PRIVEVEXRemStandard>();
                if (remDataRecd == null)
                {
                    remDataRecd = GetRealEarMeasurementData(side, RemDataType.RECD, remstandard502);
                }
                if (remDataReug == null)
                {
                    remDataReug = GetRealEarMeasurementData(side, RemDataType.REUG, remstandard502);
                }

                // If conversion returns a format 500 action, the 500 block below runs next, but
                // only for curves still missing. If it returns null, the 502 action is kept and no
                // later block matches its format.
                var convertedAction = await ModuleAPI.ConvertAction(noahRemAction.Id, FormatType500);
                if (convertedAction is not null)
                {
                    noahRemAction = convertedAction;
                }
            }

            if (noahRemAction is not null &&
                noahRemAction.CreateDate != DateTime.MinValue &&
                noahRemAction.DataType.Format == FormatType501)
            {
                if (remDataRecd == null || remDataReug == null)
                {
                    var pubData501 = await noahRemAction.GetPublicData();
                    var remstandard501 = pubData501.ToPRIVEVEXXmlStandard<Noah4Host501.PRIVEVEXRemStandard>();
                    if (remDataRecd == null)
                    {
                        remDataRecd = GetRealEarMeasurementData(side, RemDataType.RECD, remstandard501);
                    }
                    if (remDataReug == null)
                    {
                        remDataReug = GetRealEarMeasurementData(side, RemDataType.REUG, remstandard501);
                    }

                    var convertedAction = await ModuleAPI.ConvertAction(noahRemAction.Id, FormatType500);
                    if (convertedAction is not null)
                    {
                        noahRemAction = convertedAction;
                    }
                }
            }
            if (noahRemAction is not null &&
                noahRemAction.CreateDate != DateTime.MinValue &&
                noahRemAction.DataType.Format == FormatType500)
            {
                if (remDataRecd == null || remDataReug == null)
                {
                    var pubData = await noahRemAction.GetPublicData();
                    var remStandard = pubData.ToPRIVEVEXXmlStandard<PRIVEVEXRemStandard>();
                    if (remDataRecd == null)
                    {
                        remDataRecd = GetRealEarMeasurementData(side, RemDataType.RECD, remStandard);
                    }
                    if (remDataReug == null)
                    {
                        remDataReug = GetRealEarMeasurementData(side, RemDataType.REUG, remStandard);
                    }

                    // Conversion to 200 lets the 200 block fill any curve the 500 document lacked.
                    var convertedAction = await ModuleAPI.ConvertAction(noahRemAction.Id, FormatType200);
                    if (convertedAction is not null)
                    {
                        noahRemAction = convertedAction;
                    }
                }
            }

            if (noahRemAction is not null &&
                noahRemAction.CreateDate != DateTime.MinValue &&
                noahRemAction.DataType.Format == FormatType100)
            {
                //call back end to convert all measurement actions to format 200
                var convertedAction = await ModuleAPI.ConvertAction(noahRemAction.Id, FormatType200);
                if (convertedAction is not null)
                {
                    noahRemAction = convertedAction;
                }
            }

            // Format 200 is the oldest readable layout. Actions that started as 100 reach this
            // block through the conversion above.
            if (noahRemAction is not null &&
                noahRemAction.CreateDate != DateTime.MinValue &&
                noahRemAction.DataType.Format == FormatType200)
            {
                if (remDataRecd == null || remDataReug == null)
                {
                    var pubData200 = await noahRemAction.GetPublicData();
                    var remdataStruct = pubData200.ToTRemData200();
                    if (remDataRecd == null)
                    {
                        remDataRecd = GetRealEarMeasurementData(side, RemDataType.RECD, remdataStruct);
                    }
                    if (remDataReug == null)
                    {
                        remDataReug = GetRealEarMeasurementData(side, RemDataType.REUG, remdataStruct);
                    }
                }
            }

            // The creation date comes from the action held at this point, which is the converted
            // action when a conversion succeeded.
            if (remDataRecd != null)
            {
                remDataRecd.CreationDate = noahRemAction.CreateDate;
                remData.Add(remDataRecd);
            }
            if (remDataReug != null)
            {
                remDataReug.CreationDate = noahRemAction.CreateDate;
                remData.Add(remDataReug);
            }
        }
        catch (Exception exception)
        {
            // Exceptions are logged, and entries added before the failure stay in the list.
            _Logger.LogException(exception);
        }
        finally
        {
            noahRemAction = null;
        }
    }

    private byte LoByte(int i)
    {
        return (byte)(i & 0xFF);
    }

    private byte HiByte(int i)
    {
        byte HiByte = (byte)((i >> 8) & 0xFF);
        return (HiByte);
    }

    /// <summary>
    /// Every cached ear is written on each Save. The cache is not cleared here, so a second Save
    /// writes the same curves again. False when any ear's curves were not stored.
    /// </summary>
    private async Task<bool> SaveRemAction(DateTime timeStamp)
    {
        bool success = true;
        foreach (var remCurve in _REMCurveCollection)
        {
            if (!await SaveRemAction(timeStamp, remCurve.Value, remCurve.Key, _REMModuleId)) { success = false; }
        }
        return success;
    }

    /// <summary>
    /// Serializes one ear's curves and stores them as a format 200 real-ear action for that ear.
    /// The description is the localized real-ear text, a dash and the ear name. Nothing is stored
    /// when the writer returns null, and failures are logged and return false.
    /// </summary>
    private async Task<bool> SaveRemAction(DateTime timestamp,
                                           CurveCollection remCurves,
                                           EarSide side,
                                           int moduleId)
    {
        bool success = false;
        try
        {
            using (var rem = new NoahREMWriter(remCurves, side, moduleId, unchecked((PowerBands)(-1))))
            {
                var remAuditoryData = rem.Write();
                if (remAuditoryData != null)
                {
                    var action = new NewAction
                    {
                        ActionGroup = timestamp,
                        DataType = new SharedLib.Models.DataType
                        {
                            Code = (side == EarSide.Left) ? noahActionRemLeftEar : noahActionRemRightEar,
                            Format = FormatType200
                        },
                        Description = $"{GetString(LocalStrings.NOAH_REM_ACTION_DESC_STRING)} - {GetString((side == EarSide.Left) ? LocalStrings.Left_Ear : LocalStrings.Right_Ear)}",
                        PublicData = remAuditoryData
                    };
                    // SaveAction forces format 200 for real-ear codes as well, matching the format
                    // set here.
                    success = await SaveAction(action, timestamp);
                    if (success)
                    {
                        _PreviousREMData = remAuditoryData;
                    }
                }
            }
        }
        catch (Exception exception)
        {
            _Logger.LogException(exception);
        }
        return success;
    }

    private async void ModuleAPINotify(object sender, EventArgs e)
    {
        await NoahNotification(e as NotifyEventArgs);
    }

    /// <summary>
    /// An edit to the cached audiogram action in the working session raises AudiogramChanged; other
    /// edits from this module raise HostItemRemoved. An added or closed measurement action raises
    /// AudiogramChanged, and other added or closed actions from this module raise HostItemRemoved.
    /// Afterwards, any callback request named in the arguments is answered.
    /// </summary>
    private async Task NoahNotification(NotifyEventArgs args)
    {
        if (args is not null)
        {
            switch (args.Notification)
            {
                case NotificationType.ActionModified:
                    // A session match plus the cached audiogram id is enough here; the module
                    // check applies only to the other branch.
                    var leftSession = await GetWorkingSession();
                    if (leftSession != null &&
                        leftSession.Id == args.SessionId &&
                        _AudiogramAction is not null && _AudiogramAction.Id == args.ActionId)
                    {
                        NotifyAudiogramChanged(args);
                    }
                    else
                    {
                        if (args.ModuleId == _ConfigMan.NoahModuleId)
                        {
                            NotifyHostChanged(args);
                        }
                    }
                    break;
                case NotificationType.ActionAdded:
                case NotificationType.ActionClosed:
                    // Sessions are re-read only for ActionAdded; a closed action is looked up in
                    // the sessions already held.
                    var action = await GetAction(args.SessionId, args.ActionId, args.Notification == NotificationType.ActionAdded);
                    if (action is not null)
                    {
                        if (action.DataType.Code == noahActionMeasurement)
                        {
                            NotifyAudiogramChanged(args);
                        }
                        else
                        {
                            if (args.ModuleId == _ConfigMan.NoahModuleId)
                            {
                                NotifyHostChanged(args);
                            }
                        }
                    }
                    break;
                case NotificationType.CloseIMC:
                    NotifyHostClosing(args);
                    break;
                case NotificationType.PatientChanged:
                    NotifyPatientChanged(args);
                    break;
            }

            //Determine if the Noah call had a callback request
            switch (args.ICallbackHandlerRequest)
            {
                // Each request is answered through the matching ModuleAPI callback. Both answers
                // are false when the corresponding callback property is unset.
                case "CanSwitchPatient":
                    var canSwitch = await CanSwitchPatient();
                    await ModuleAPI.CanSwitchPatientCallBack(canSwitch);
                    break;
                case "AcceptToDisconnect":
                    var accepted = await AcceptToDisconnect();
                    await ModuleAPI.AcceptToDisconnectCallBack(accepted);
                    break;
            }
        }
    }

    /// <summary>
    /// False when the host version is unknown; true from MinimumNoahAutoREMVersion on.
    /// </summary>
    private bool IsImc2Noah()
    {
        bool imc2 = false;
        if (NoahConstants.NoahVersion?.Version is not null)
        {
            imc2 = NoahConstants.NoahVersion.Version.CompareTo(NoahConstants.MinimumNoahAutoREMVersion) >= 0;
        }
        return imc2;
    }

    /// <summary>
    /// If already connected and not in transparent mode, it returns true at once without re-reading
    /// launch info. Otherwise it connects if needed, reads the launch action, checks or switches
    /// the patient, and registers NoahNotification. A missing patient or any exception disconnects
    /// and returns false.
    /// </summary>
    private async Task<bool> Connect(bool transparentMode, long? patientId = null, Guid? guid = null)
    {
        _Logger.Log("Noah4Host.Connect", Category.Debug);

        if (_Connected && !transparentMode)
        {
            return true;
        }
        if (!_Connected)
        {
            await ConnectToNoah();
        }

        bool connected = false;

        if (_Connected)
        {
            try
            {
                // Launch info without an action id leaves _LaunchAction and LaunchActionID at
                // their previous values.
                var launchInfo = await ModuleAPI.GetLaunchInfo();
                if (launchInfo == null)
                {
                    _Logger.Log("launchInfo is null", Category.Debug);
                }
                else if (launchInfo.ActionId != null)
                {
                    LaunchActionID = launchInfo.ActionId.Value;
                    _LaunchAction = await GetAction(LaunchActionID);
                }

                var available = await IsPatientAvailable(transparentMode, patientId, guid);
                if (!available)
                {
                    // PatientNotFound is recorded only when a specific positive id was requested.
                    if (patientId.HasValue && patientId.Value > 0)
                    {
                        _LastModuleApiExceptionType = NoahExceptionType.PatientNotFound;
                    }
                    _Logger.Log("Patient not available. Disconnecting", Category.Debug);
                    await Disconnect();
                    return false;
                }

                // Uses the field directly; the ModuleAPI property read above has already created
                // the wrapper.
                await _ModuleAPI.RegisterAction(_EventIdentifier, NoahNotification);

                connected = true;
            }
            catch (Exception exception)
            {
                // An exception that is not a ModuleApiException is passed as null to
                // GetNoahExceptionType.
                _LastModuleApiExceptionType = await _ModuleAPI.GetNoahExceptionType(exception as ModuleApiException);
                _Logger.LogException(exception);
                _Logger.Log("Noah connection failed. Disconnecting", Category.Error);
                await Disconnect();
            }
        }

        return connected;
    }

    /// <summary>
    /// Does nothing below MinimumNoahVersion, which leaves _Connected false. A ModuleApiException
    /// with status code 0 triggers one forced dispose and a recursive retry. Other exceptions are
    /// only logged.
    /// </summary>
    private async Task ConnectToNoah()
    {
        if (NoahConstants.NoahVersion.Version.CompareTo(NoahConstants.MinimumNoahVersion) >= 0)
        {
            try
            {
                _LastModuleApiConnectRes = await ModuleAPI.Connect(_ConfigMan.NoahModuleId, false, false);
                _Logger.Log($"Noah Connection {(_LastModuleApiConnectRes == ConnectRes.Ok ? "SUCCEEDED" : $"FAILED. Error: {_LastModuleApiConnectRes}")}", Category.Info);
                // Any result other than Ok leaves the instance disconnected. The result stays
                // readable through GetLastModuleApiConnectRes.
                _Connected = _LastModuleApiConnectRes == ConnectRes.Ok;
            }
            catch (ModuleApiException mEx)
            {
                _LastModuleApiExceptionType = await _ModuleAPI.GetNoahExceptionType(mEx);
                _Logger.Log(await _ModuleAPI.GetNoahExceptionMesage(mEx), Category.Warning);

                if (mEx?.StatusCode == 0 && !_HasDisposedIllegally)
                {
                    _Logger.Log("Retrying Noah Connection", Category.Warning);

                    await ModuleAPI.DisposeIllegally();

                    // Set before the retry, so the recursive call cannot retry again.
                    _HasDisposedIllegally = true;

                    await ConnectToNoah();
                }
            }
            catch (Exception ex)
            {
                _Logger.Log($"{ex}", Category.Error);
            }
        }
    }

    private Task HandleNoahException(Exception ex)
    {
        return Disconnect();
    }

    /// <summary>
    /// Unregisters and disconnects, logging any failure. The finally block then clears the
    /// connection state and both callbacks and disposes the wrapper, so the state is reset even
    /// when unregister or disconnect throws.
    /// </summary>
    private async Task Disconnect()
    {
        try
        {
            try
            {
                await ModuleAPI.UnregisterAction(_EventIdentifier);

                await ModuleAPI.Disconnect();
            }
            catch (Exception exception)
            {
                _Logger.LogException(exception);
            }
        }
        finally
        {
            _Connected = false;
            _LaunchAction = null;
            AcceptDisconnectCallback = null;
            CanSwitchPatientCallback = null;

            await ModuleAPI.Dispose();
        }
    }

    private void NotifyHostChanged(NotifyEventArgs e)
    {
        if (CanFireEvent())
        {
            HostItemRemoved?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Not rate-limited. The flag is set before raising and nothing here clears it, so further
    /// audiogram events are dropped until a caller sets ProcessingAudiogram back to false.
    /// </summary>
    private void NotifyAudiogramChanged(NotifyEventArgs e)
    {
        if (!_ProcessingAudiogram)
        {
            _ProcessingAudiogram = true;
            AudiogramChanged?.Invoke(this, e);
        }
    }

    private void NotifyHostClosing(NotifyEventArgs e)
    {
        if (CanFireEvent())
        {
            HostClosing?.Invoke(this, e);
        }
    }

    private void NotifyPatientChanged(NotifyEventArgs e)
    {
        if (CanFireEvent())
        {
            PatientChanged?.Invoke(this, e);
        }
    }

    private bool CanFireEvent()
    {
        // TotalSeconds is the whole elapsed time, so only gaps under EventCooldown are suppressed;
        // each accepted event restarts the cooldown from now.
        var time = new TimeSpan(DateTime.Now.Ticks - _LastEventTime.Ticks);
        // Rejected events leave _LastEventTime unchanged: events at 0 s, 1.5 s and 2.5 s are
        // accepted, rejected, accepted.
        if (time.TotalSeconds < EventCooldown)
        {
            return false;
        }
        _LastEventTime = DateTime.Now;
        return true;
    }

    /// <summary>
    /// In transparent mode with a positive patientId, it switches the host to that id and requires
    /// the guid to match when both are known. Otherwise a current patient is enough; with none, it
    /// asks the host to pick one through SetPatientByInfo(null). Exceptions are logged and give
    /// false.
    /// </summary>
    private async Task<bool> IsPatientAvailable(bool transparentMode, long? patientId, Guid? guid = null)
    {
        bool available = false;
        try
        {
            if (!_Connected)
            {
                _Logger.Log("Not connected", Category.Debug);
                return false;
            }

            var patient = await ModuleAPI.CurrentPatient(false);

            //Determine if we should be in transparent mode
            if (transparentMode)
            {
                if (patientId != null && patientId > 0)
                {
                    _Logger.Log($"PatientId=  {patientId.Value},  CurrentPatientId = {patient?.Id ?? -1}", Category.Debug);
                    int[] Ids = new int[] { (int)(patientId.Value) };

                    var setPatient = await ModuleAPI.SetPatientByInfo(Ids);
                    if (setPatient.Result == SwitchPatientRes.Done)
                    {
                        // Re-read after a completed switch, so the guid check sees the new
                        // patient.
                        patient = await ModuleAPI.CurrentPatient(true);
                    }
                    // A switch counts as success only if the current patient is unknown, no guid
                    // was given, or the guid matches. Otherwise the patient is not available.
                    if (setPatient.Result == SwitchPatientRes.Done && (patient == null || guid == null || patient.Guid == guid))
                    {
                        _Logger.Log("SetPatientByInfo returned true. Id=" + setPatient.PatientId, Category.Debug);
                        return true;
                    }
                    _Logger.Log(string.Format("SetPatientByInfo({0}) returned false", patientId.Value), Category.Debug);
                    return false;
                }
            }
            else
            {
                if (patient is not null)
                {
                    return true;
                }
            }

            // Reached in transparent mode without a positive patientId.
            if (patient is not null)
            {
                _Logger.Log("ModuleAPI.CurrentPatient.Id=" + patient.Id, Category.Debug);
                _Logger.Log("ModuleAPI.CurrentPatient.Number=" + patient.Number, Category.Debug);
                return true;
            }

            _Logger.Log("ModuleAPI.CurrentPatient is null", Category.Debug);
            // Done from the host counts as available, whatever patient it chose.
            var setPatientNull = await ModuleAPI.SetPatientByInfo(null);
            if (setPatientNull.Result == SwitchPatientRes.Done)
            {
                _Logger.Log("SetPatientByInfo(null) returned true. Id=" + setPatientNull.PatientId, Category.Debug);
                available = true;
            }
            else
            {
                _Logger.Log("SetPatientByInfo null returned false", Category.Debug);
                available = false;
            }
        }
        catch (Exception exception)
        {
            _Logger.LogException(exception);
        }
        return available;
    }

    /// <summary>
    /// DateTime == compares ticks only. When kinds differ and ticks differ, both values are moved
    /// to UTC, and ToUniversalTime treats Unspecified as local. Example: 10:00 Utc and 12:00 Local
    /// on a UTC+2 machine compare equal.
    /// </summary>
    private bool AreDateTimesEqual(DateTime date1, DateTime date2)
    {
        var areDatesEqual = date1 == date2;
        if (!areDatesEqual && date1.Kind != date2.Kind)
        {
            //attempt to compare local vs. utc
            var utc1 = date1.Kind == DateTimeKind.Utc ? date1 : date1.ToUniversalTime();
            var utc2 = date2.Kind == DateTimeKind.Utc ? date2 : date2.ToUniversalTime();
            areDatesEqual = utc1 == utc2;
        }
        return areDatesEqual;
    }


    /// <summary>
    /// Null for any code other than the two real-ear codes.
    /// </summary>
    private async Task<SharedLib.Models.Action> GetRemAction(short actionType)
    {
        SharedLib.Models.Action remAction = null;
        if (actionType == noahActionRemLeftEar || actionType == noahActionRemRightEar)
        {
            remAction = await GetLatestMeasurementActionOfType(actionType);
        }
        return remAction;
    }

    /// <summary>
    /// For the measurement code, it refreshes and returns the cached newest audiogram action. Other
    /// codes are searched in the working session: within the launch action's group when one is set,
    /// else within the newest group holding a non-measurement action of this module. A
    /// non-selection action is dropped unless its group also holds a left or right selection
    /// action.
    /// </summary>
    private async Task<SharedLib.Models.Action> GetAction(short actionType)
    {
        if (!_Connected)
        {
            return null;
        }

        // The audiogram cache is refreshed on every call, whatever code is asked for.
        await CacheLatestAudiogramInfo();

        if (actionType == noahActionMeasurement)
        {
            return _AudiogramAction;
        }

        var session = await GetWorkingSession();
        if (session is null)
        {
            return null;
        }

        SharedLib.Models.Action action = null;
        if (_LaunchAction is not null)
        {
            if (_LaunchAction.DataType.Code == actionType)
            {
                action = _LaunchAction;
            }
            else
            {
                // Same group as the launch action, this code and this module, newest first.
                var actions = session.Actions.Where(n => n.ActionGroup == _LaunchAction.ActionGroup)
                                            .Where(n => n.DataType.Code == actionType)
                                            .Where(n => n.ModuleId == _ConfigMan.NoahModuleId)
                                            .OrderByDescending(n => n.CreateDate);
                action = actions.FirstOrDefault();
            }
        }
        else
        {
            // ActionGroup is a timestamp; the newest one among this module's non-measurement
            // actions picks the group.
            var orderedSessions = session.Actions.Where(n => n.DataType.Code != noahActionMeasurement)
                .Where(n => n.ModuleId == _ConfigMan.NoahModuleId)
                .OrderByDescending(n => n.ActionGroup).Select(n => n.ActionGroup);
            if (orderedSessions.Any())
            {
                var actionGroup = orderedSessions.First();
                var actions = session.Actions.Where(n => n.ActionGroup == actionGroup)
                    .Where(n => n.DataType.Code == actionType)
                    .Where(n => n.ModuleId == _ConfigMan.NoahModuleId)
                    .OrderByDescending(n => n.CreateDate);
                action = actions.FirstOrDefault();
            }
        }

        if (action is not null && actionType != noahActionSelectionLeft && actionType != noahActionSelectionRight)
        {
            var actions = session.Actions.Where(n => n.ActionGroup == action.ActionGroup);
            var hasPairedAction = actions.Any(a => a.DataType.Code == noahActionSelectionLeft || a.DataType.Code == noahActionSelectionRight);
            if (!hasPairedAction)
            {
                action = null;
            }
        }

        return action;
    }

    /// <summary>
    /// Matches this module's actions whose action group equals date, compared through
    /// AreDateTimesEqual against date.DateTime, whose Kind is Unspecified. The first match in
    /// session order is returned.
    /// </summary>
    private SharedLib.Models.Action GetAction(short actionType, SharedLib.Models.Session session, DateTimeOffset date)
    {
        SharedLib.Models.Action action = null;
        if (_Connected && session is not null)
        {
            action = session.Actions.Where(n => n.DataType.Code == actionType)
                                          .Where(n => n.ModuleId == _ConfigMan.NoahModuleId)
                                          .Where(n => AreDateTimesEqual(n.ActionGroup, date.DateTime))
                                          .FirstOrDefault();
        }

        return action;
    }

    /// <summary>
    /// Searches every session, re-reading them first when refresh is true. Null when no action
    /// matches both ids.
    /// </summary>
    private async Task<SharedLib.Models.Action> GetAction(int sessionId, int actionId, bool refresh = false)
    {
        var action = (await ModuleAPI.GetSessions(refresh, false)).SelectMany(s => s.Actions, (s, a) => new { s, a })
                                            .Where(a => a.s.Id == sessionId)
                                            .Where(a => a.a.Id == actionId)
                                            .Select(a => a.a);
        return action.FirstOrDefault();
    }

    /// <summary>
    /// Finds an action by id in any session.
    /// </summary>
    private async Task<SharedLib.Models.Action> GetAction(int actionId, bool refresh = false)
    {
        var action = (await ModuleAPI.GetSessions(refresh, false)).SelectMany(s => s.Actions, (s, a) => new { s, a })
                                            .Where(a => a.a.Id == actionId)
                                            .Select(a => a.a);
        return action.FirstOrDefault();
    }

    /// <summary>
    /// With a launch action, returns the session containing it, or null if none does. Otherwise
    /// returns the newest session that has a left or right selection action of this module.
    /// </summary>
    private async Task<SharedLib.Models.Session> GetWorkingSession()
    {
        if (!_Connected)
        {
            return null;
        }

        var patient = await ModuleAPI.CurrentPatient(false);
        if (patient is null)
        {
            return null;
        }

        var sessions = await ModuleAPI.GetSessions(false, false);
        if (_LaunchAction is not null)
        {
            return sessions.FirstOrDefault(s => s.Actions.Any(a => a.Id == _LaunchAction.Id));
        }

        var orderedSessions = sessions.OrderByDescending(x => x.CreateDate);
        foreach (var ses in orderedSessions)
        {
            var actions = ses.Actions;
            var hasPairedAction = actions.Any(a => a.ModuleId == _ConfigMan.NoahModuleId && (a.DataType.Code == noahActionSelectionRight || a.DataType.Code == noahActionSelectionLeft));
            if (hasPairedAction)
            {
                return ses;
            }
        }
        return null;
    }

    /// <summary>
    /// Compares calendar dates only, so a session created at any time that day matches. It takes
    /// the first such session in the host's order, and returns null if that one lacks a selection
    /// action of this module.
    /// </summary>
    private async Task<SharedLib.Models.Session> GetSession(DateTimeOffset date)
    {
        SharedLib.Models.Session session = null;
        var patient = await ModuleAPI.CurrentPatient(false);
        if (_Connected && patient is not null)
        {
            var sessions = await ModuleAPI.GetSessions(false, false);
            var selectedSession = sessions.Where(s => s.CreateDate.Date == date.Date).FirstOrDefault();
            if (selectedSession is not null &&
                selectedSession.Actions.Any(a => a.ModuleId == _ConfigMan.NoahModuleId && (a.DataType.Code == noahActionSelectionRight || a.DataType.Code == noahActionSelectionLeft)))
            {
                session = selectedSession;
            }
        }
        return session;
    }

    private bool IsValidMeasurementActionType(short actionType)
    {
        bool valid = (actionType == noahActionMeasurement || actionType == noahActionRemLeftEar || actionType == noahActionRemRightEar);
        return valid;
    }


    /// <summary>
    /// Walks sessions newest first and returns the newest action of the code in the first session
    /// that has one. Unlike GetAction, it does not filter by module.
    /// </summary>
    private async Task<SharedLib.Models.Action> GetLatestMeasurementActionOfType(short actionType)
    {
        var patient = await ModuleAPI.CurrentPatient(false);
        if (!_Connected || patient is null)
        {
            return null;
        }

        SharedLib.Models.Action action = null;
        if (IsValidMeasurementActionType(actionType))
        {
            var sessions = await ModuleAPI.GetSessions(false, false);
            if (sessions is not null)
            {
                var orderedSessions = sessions.OrderByDescending(s => s.CreateDate);
                if (orderedSessions.Any())
                {
                    foreach (var ses in orderedSessions)
                    {
                        var orderedActions = ses.Actions.Where(n => n.DataType.Code == actionType)
                                                        .OrderByDescending(n => n.CreateDate);
                        action = orderedActions.FirstOrDefault();

                        if (action != null) { break; }
                    }
                }
            }
        }

        return action;
    }

    /// <summary>
    /// Same walk as GetLatestMeasurementActionOfType, returning the session instead of the action.
    /// </summary>
    private async Task<SharedLib.Models.Session> GetLatestMeasurementSessionActionOfType(short actionType)
    {
        var patient = await ModuleAPI.CurrentPatient(false);
        if (!_Connected || patient is null)
        {
            return null;
        }

        SharedLib.Models.Session sessionResult = null;
        if (IsValidMeasurementActionType(actionType))
        {
            var sessions = await ModuleAPI.GetSessions(false, false);
            if (sessions is not null)
            {
                var orderedSessions = sessions.OrderByDescending(s => s.CreateDate);
                if (orderedSessions.Any())
                {
                    foreach (var ses in orderedSessions)
                    {
                        var orderedActions = ses.Actions.Where(n => n.DataType.Code == actionType)
                                                                  .OrderByDescending(n => n.CreateDate);
                        if (orderedActions.FirstOrDefault() is not null)
                        {
                            sessionResult = ses;
                            break;
                        }
                    }
                }
            }
        }

        return sessionResult;
    }


    /// <summary>
    /// Two separate lookups with the same rule, so the session and action agree as long as the
    /// sessions do not change between them.
    /// </summary>
    private async Task CacheLatestAudiogramInfo()
    {
        _AudiogramSession = await GetLatestAudiogramActionSession();
        _AudiogramAction = await GetLatestAudiogramAction();
    }

    private async Task<SharedLib.Models.Action> GetLatestAudiogramAction()
    {
        return await GetLatestMeasurementActionOfType(noahActionMeasurement);
    }

    private async Task<SharedLib.Models.Session> GetLatestAudiogramActionSession()
    {
        return await GetLatestMeasurementSessionActionOfType(noahActionMeasurement);
    }


    /// <summary>
    /// Item1 is false when disconnected, when no measurement action exists, or when conversion
    /// throws; the list passed in is then returned as is. Formats 500 and up are converted to 200
    /// first, falling back to the original when conversion returns null. A null list throws only
    /// when connected.
    /// </summary>
    private async Task<Tuple<bool, IList<IAudiogram>>> ReadAudiograms(IList<IAudiogram> audiograms,
                                                 IPatient patient = null, SharedLib.Models.Action audiogramAction = null)
    {
        if (!_Connected)
        {
            return new Tuple<bool, IList<IAudiogram>>(false, audiograms);
        }

        if (audiograms is null)
        {
            throw new ArgumentNullException("audiograms", "You must provide a valid list of audiograms to use this method.");
        }

        if (audiogramAction is null)
        {
            audiogramAction = await GetAction(noahActionMeasurement);
        }

        if (audiogramAction is null)
        {
            return new Tuple<bool, IList<IAudiogram>>(false, audiograms);
        }

        short wrsLeft = -32767;
        short wrsRight = -32767;

        var workingAction = audiogramAction;
        if (audiogramAction.DataType.Format >= FormatType500)
        {
            try
            {
                workingAction = await ModuleAPI.ConvertAction(audiogramAction.Id, FormatType200);
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
                return new Tuple<bool, IList<IAudiogram>>(false, audiograms);
            }
            if (workingAction is null)
            { 
                workingAction = audiogramAction;
            }
        }

        var bytes = await workingAction.GetPublicData();
        NoahAudiometricSession session = null;
        // A format with no parser here leaves session null, so the passed list is returned with
        // Item1 true.
        if (workingAction.DataType.Format == FormatType100)
        {
            session = new NoahAudiometricSessionType100();
        }
        else if (workingAction.DataType.Format == FormatType200)
        {
            session = new NoahAudiometricSessionType200();
        }
        else if (workingAction.DataType.Format == FormatType500)
        {
            session = new NoahAudiometricSessionType500();
        }
        else if (workingAction.DataType.Format == FormatType502)
        {
            session =  new NoahAudiometricSessionType502();
        }

        if (session is not null)
        {
            audiograms = session.ReadAudiograms(bytes);
            if (session.SpeechScoreWRRight is not null &&
                session.SpeechScoreWRRight.AssignedFrequencies.Count > 0)
            {
                WRRight = session.SpeechScoreWRRight;
            }
            if (session.SpeechScoreWRLeft is not null &&
                session.SpeechScoreWRLeft.AssignedFrequencies.Count > 0)
            {
                WRLeft = session.SpeechScoreWRLeft;
            }
            if (session.SpeechScoreWRBinaural is not null &&
                session.SpeechScoreWRBinaural.AssignedFrequencies.Count > 0)
            {
                WRBinaural = session.SpeechScoreWRBinaural;
            }
            if (session.SpeechScoreWRNRight is not null &&
                session.SpeechScoreWRNRight.AssignedFrequencies.Count > 0)
            {
                WRNRight = session.SpeechScoreWRNRight;
            }
            if (session.SpeechScoreWRNLeft is not null &&
                session.SpeechScoreWRNLeft.AssignedFrequencies.Count > 0)
            {
                WRNLeft = session.SpeechScoreWRNLeft;
            }

            // WR scores stay -32767 unless the session supplies them.
            wrsLeft = (session.WRLeft != -32767) ? session.WRLeft : wrsLeft;
            wrsRight = (session.WRRight != -32767) ? session.WRRight : wrsRight;
        }

        foreach (Audiogram aud in audiograms)
        {
            // Dates come from the original action, not the converted one.
            aud.CreationDate = audiogramAction.CreateDate;
        }

        // Fills a patient value only while it is still NaN: a score of 85 becomes 0.85, and a
        // missing score keeps NaN.
        if (patient is not null && double.IsNaN(patient.WRNLeft))
        {
            patient.WRNLeft = wrsLeft != -32767 ? (wrsLeft / 100.0) : double.NaN;
        }

        if (patient is not null && double.IsNaN(patient.WRNRight))
        {
            patient.WRNRight = wrsRight != -32767 ? (wrsRight / 100.0) : double.NaN;
        }

        return new Tuple<bool, IList<IAudiogram>>(true, audiograms);
    }

    /// <summary>
    /// Serializes the first left and first right audiogram, either of which may be null, into
    /// _PreviousAudiogramData.
    /// </summary>
    private void BackupLoadedAudiogram(IList<IAudiogram> audlist)
    {
        IAudiogram left = audlist.FirstOrDefault(aud => aud.Side == EarSide.Left);
        IAudiogram right = audlist.FirstOrDefault(aud => aud.Side == EarSide.Right);
        using (var writer = new NoahAudiogramWriter(left, right))
        {
            _PreviousAudiogramData = writer.Write();
        }
    }

    /// <summary>
    /// Uses the journal action found by GetAction, so it must share its group with a selection
    /// action. Public text is read only when the action is not hidden. Private data is always tried
    /// and decoded.
    /// </summary>
    private async Task ReadNotes()
    {
        if (!_Connected)
        {
            return;
        }

        var journalEntry = await GetAction(noahActionJournal);
        if (journalEntry is null)
        {
            return;
        }
        try
        {
            if (!journalEntry.Hidden)
            {
                var notes = await journalEntry.GetPublicData();
                if (notes != null && notes.Length != 0)
                {
                    SessionNotesContent = Encoding.UTF8.GetString(notes);
                }
            }

            var privateData = await journalEntry.GetPrivateData();
            if (privateData != null && privateData.Length != 0)
            {
                _PatientNotes = await TryDecryptPatientNotes(privateData);
            }
        }
        catch (Exception ex)
        {
            _Logger.LogException(ex);
        }
    }

    /// <summary>
    /// String ids passed to GetString; the text comes from the configured string service.
    /// </summary>
    private static class LocalStrings
    {
        public const string SelectionActionDesc = "5703";
        public const string Left = "2245";
        public const string Right = "2244";
        public const string LeftFitting = "3410";
        public const string RightFitting = "3411";
        public const string QuestionaireData = "3412";
        public const string RelatedData = "3413";
        public const string SessionNotes = "3691";
        public const string AudiogramMessage = "5037";
        public const string NOAH_REM_ACTION_DESC_STRING = "6163";
        public const string Right_Ear = "2913";
        public const string Left_Ear = "2914";
        public const string InOffice = "10917";
        public const string LiveAssist = "10511";
        public const string RemoteTuning = "9752";
        public const string PatientNotes = "3236";
    }

    // Try several decode strategies for the JournalEntry PrivateData blob.
    // 1) AES with "Noah" key/salt via ISteganographyService
    // 2) DES-based CyveZoDESEncryption (legacy)
    // 3) Plain text fallback
    private async Task<string> TryDecryptPatientNotes(byte[] encrypted)
    {
        string result = null;

        // 1) AES path
        byte[] password = null;
        byte[] salt = null;
        try
        {
            password = await _SteganographyService.SteganographyDatabaseService
                .GetValueAsync(DatabaseSuffix.Password.ToDatabaseKey("Noah"));
            salt = await _SteganographyService.SteganographyDatabaseService
                .GetValueAsync(DatabaseSuffix.Salt.ToDatabaseKey("Noah"));

            var decrypted = await _SteganographyService.CyveZoAesEncryption
                .DecryptAsync(encrypted, password, salt);
            result = System.Text.Encoding.UTF8.GetString(decrypted);
        }
        catch (Exception ex)
        {
            _Logger.Log("AES decryption failed: " + ex.Message, Category.Info);
        }
        finally
        {
            // Key material is zeroed whether or not decryption worked.
            password?.AsSpan().Clear();
            salt?.AsSpan().Clear();
        }

        // 2) DES-based CyveZo path
        if (string.IsNullOrWhiteSpace(result))
        {
            // Reached when AES threw or produced only whitespace.
            try
            {
                var obj = CyveZo.Fuse.Library.IOUtils.DESEncryptionHelper.DecryptByteArrayToObject(encrypted);
                if (obj != null)
                {
                    result = obj.ToString();
                }
            }
            catch (Exception ex)
            {
                _Logger.Log("DES decryption failed: " + ex.Message, Category.Info);
            }
        }

        // 3) Plain text fallback
        if (string.IsNullOrWhiteSpace(result))
        {
            try
            {
                var fallback = System.Text.Encoding.UTF8.GetString(encrypted);
                // When no converter is set, the raw text is returned.
                result = RtfToPlainTextAction?.Invoke(fallback) ?? fallback;
            }
            catch (Exception ex)
            {
                _Logger.Log("Plain text fallback failed: " + ex.Message, Category.Info);
            }
        }

        return result;
    }

    /// <summary>
    /// Null for a missing action, code 0, no private data or an empty list. Otherwise it returns
    /// the GZip-decompressed private data parsed into host objects.
    /// </summary>
    private async Task<List<IPersistableHostObject>> ActionToHostObjects(SharedLib.Models.Action action)
    {
        if (action is null || action.DataType.Code == 0)
        {
            return null;
        }

        var bytes = await action.GetPrivateData();
        if (bytes != null)
        {
            var text = await _HostHelper.DecompressFromGZipBytes(bytes);
            var list = _HostHelper.StringToIPersist(text);
            if (list.Count > 0)
            {
                return list;
            }
        }
        return null;
    }

    /// <summary>
    /// An empty model name stores nothing and reports success. The serial number is set only when
    /// given. The description comes from the localized format string with brand, model and ear, cut
    /// to 64 characters. Any exception returns false.
    /// </summary>
    private async Task<bool> SaveSelectionData(EarSide side,
                                                string serialNumber,
                                                string modelName,
                                                DateTime modificationDate)
    {
        try
        {
            if (string.IsNullOrEmpty(modelName))
            {
                return true;
            }

            THIDevDataFmt100 data = new();

            if (!string.IsNullOrEmpty(serialNumber))
            {
                data.SerialNumber = serialNumber;
            }

            data.TypeName = modelName;

            var bytes = Extensions.ToByteArray(data);

            //build action description
            string desc = GetString(LocalStrings.SelectionActionDesc);

            var earSide = side == EarSide.Left ? GetString(LocalStrings.Left) : GetString(LocalStrings.Right);
            string descriptionText = string.Format(desc, _Brand, modelName, earSide);
            if (!string.IsNullOrEmpty(descriptionText) && descriptionText.Length > MaxDescriptionLength)
            {
                descriptionText = descriptionText.Substring(0, MaxDescriptionLength);
            }

            short dataFormat = FormatType100;
            short dataCode = (side == EarSide.Left) ? noahActionHearingInstrumentLeft : noahActionHearingInstrumentRight;

            var action = new NewAction() { PublicData = bytes, ActionGroup = modificationDate, DataType = new SharedLib.Models.DataType { Format = dataFormat, Code = dataCode }, Description = descriptionText };

            var success = await SaveAction(action, modificationDate);

            return success;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Builds and stores one action from text. Item2 reports whether a report was attached. When
    /// disconnected, Item1 is false and Item2 is the inverse of saveFastView. Empty data with no
    /// journal patient notes counts as success and stores nothing.
    /// </summary>
    private async Task<Tuple<bool, bool>> SaveAction(string data,
                                                     HostObjectTypes hostType,
                                                     DateTime modificationDate,
                                                     string modelName = null,
                                                     HostSaveType hostSaveType = HostSaveType.InOffice,
                                                     string patientNotes = null,
                                                     string reportFile = null,
                                                     bool saveFastView = true)
    {
        bool success = false;
        bool isFastViewSaved = !saveFastView;
        if (_Connected)
        {
            success = isFastViewSaved = false;
            var hasData = !string.IsNullOrEmpty(data);
            var setPatientNotes = hostType == HostObjectTypes.JournalData && !string.IsNullOrEmpty(patientNotes);

            if (!hasData && !setPatientNotes)
            {
                success = true;
            }
            else
            {
                var noahProperties = await ModuleAPI.GetNoahProperties();

                byte[] formattedData = null;
                if (hasData)
                {
                    // Trimmed to the host's size limit before compressing or encoding.
                    data = CorrectDataLength(data, hostType, noahProperties, true);
                    formattedData = await FormatActionData(data, hostType);
                }
                else if (setPatientNotes)
                {
                    patientNotes = CorrectDataLength(patientNotes, hostType, noahProperties, false);
                }

                var action = new NewAction { ActionGroup = modificationDate };

                var hostSaveTypeString = string.Empty;
                switch (hostSaveType)
                {
                    case HostSaveType.RemoteFineTuning:
                        hostSaveTypeString = GetString(LocalStrings.RemoteTuning);
                        break;
                    case HostSaveType.LiveAssist:
                        hostSaveTypeString = GetString(LocalStrings.LiveAssist);
                        break;
                    default:
                        break;
                }

                // Non-journal actions carry the compressed data privately. A journal action
                // carries patient notes privately, encrypted, when there are any.
                if (hostType != HostObjectTypes.JournalData)
                {
                    action.PrivateData = formattedData;
                }
                else if (setPatientNotes)
                {
                    // Encrypt JournalEntry PrivateData with CyveZo AES
                    byte[] password = null;
                    byte[] salt = null;
                    try
                    {
                        password = await _SteganographyService.SteganographyDatabaseService
                            .GetValueAsync(DatabaseSuffix.Password.ToDatabaseKey("Noah"));
                        salt = await _SteganographyService.SteganographyDatabaseService
                            .GetValueAsync(DatabaseSuffix.Salt.ToDatabaseKey("Noah"));

                        var encrypted = await _SteganographyService.CyveZoAesEncryption
                            .EncryptAsync(System.Text.Encoding.UTF8.GetBytes(patientNotes), password, salt);
                        action.PrivateData = encrypted;
                    }
                    catch (Exception ex)
                    {
                        _Logger.LogException(ex);
                        // An encryption failure stops the save of this action.
                        return new Tuple<bool, bool>(false, isFastViewSaved);
                    }
                    finally
                    {
                        password?.AsSpan().Clear();
                        salt?.AsSpan().Clear();
                    }
                }

                // Item2 becomes true as soon as a report path is given with saveFastView set,
                // which makes Save pass saveFastView false to the next step.
                if (saveFastView && !string.IsNullOrEmpty(reportFile))
                {
                    action.FastView = await CreateFastView(reportFile);
                    isFastViewSaved = true;
                }

                string descriptionText = string.Empty;

                switch (hostType)
                {
                    case HostObjectTypes.FittingData_Left:
                        action.DataType = new SharedLib.Models.DataType { Format = FormatType100, Code = noahActionSelectionLeft };
                        descriptionText =
                            $"{_Brand} {GetString("3410")} {modelName} {hostSaveTypeString}";
                        break;
                    case HostObjectTypes.FittingData_Right:
                        action.DataType = new SharedLib.Models.DataType { Format = FormatType100, Code = noahActionSelectionRight };
                        descriptionText =
                            $"{_Brand} {GetString("3411")} {modelName} {hostSaveTypeString}";
                        break;
                    case HostObjectTypes.QuestionaireData:
                        action.DataType = new SharedLib.Models.DataType { Format = FormatType100, Code = noahActionQuestionaire };
                        descriptionText = $"{_Brand} {GetString("3412")}";
                        break;
                    case HostObjectTypes.OtherData:
                        action.DataType = new SharedLib.Models.DataType { Format = FormatType100, Code = noahActionOtherData };
                        descriptionText = $"{_Brand} {GetString("3413")}";
                        break;
                    case HostObjectTypes.JournalData:
                        action.DataType = new SharedLib.Models.DataType { Format = FormatType100, Code = noahActionJournal };
                        descriptionText = $"{_Brand} {GetString("3691")}";
                        if (hasData)
                        {
                            action.PublicData = System.Text.Encoding.UTF8.GetBytes(data);
                        }
                        else
                        {
                            // A journal holding only patient notes is stored hidden, and ReadNotes
                            // then skips its public data.
                            action.Hidden = true;
                        }
                        break;
                    default:
                        break;
                }

                if (!string.IsNullOrWhiteSpace(descriptionText))
                {
                    // Example: a 70-character description keeps its first 64 characters.
                    action.Description = (descriptionText.Length <= MaxDescriptionLength) ? descriptionText : descriptionText.Substring(0, MaxDescriptionLength);
                }

                success = await SaveAction(action, modificationDate);
            }
        }

        return new Tuple<bool, bool>(success, isFastViewSaved);
    }

    /// <summary>
    /// PDF bytes of the report file, or null when the path is empty, the file does not exist or
    /// reading fails.
    /// </summary>
    private async Task<FastView> CreateFastView(string clinicianReportFile)
    {
        FastView fastView = null;

        try
        {
            if (!string.IsNullOrEmpty(clinicianReportFile) &&
                System.IO.File.Exists(clinicianReportFile))
            {
                fastView = new FastView
                {
                    Format = FastViewDataFormat.PDF,
                    Data = await System.IO.File.ReadAllBytesAsync(clinicianReportFile)
                };
            }
        }
        catch (Exception ex)
        {
            _Logger.LogException(ex);
        }

        return fastView;
    }

    /// <summary>
    /// Public journal data uses the big blob limit; everything else, including journal patient
    /// notes, uses the small one. Length is counted in characters: a limit of 1000 and 1200
    /// characters keeps the first 1000. A null limit means no cut.
    /// </summary>
    private static string CorrectDataLength(string data, HostObjectTypes hostType, NoahProperties noahProperties, bool isPublic = true)
    {
        int? maxSize = ((hostType == HostObjectTypes.JournalData) && isPublic) ? noahProperties.MaxBigBlobSize : noahProperties.MaxSmallBlobSize;
        if (maxSize != null && data.Length > maxSize)
        {
            string message = string.Format("The private data for the {0} action exceeds the maximum size limit for this version of NOAH.", hostType);
            CyveZoLogger.Instance.Log(message, Category.Warning);

            return data[..(int)maxSize];
        }

        return data;
    }

    /// <summary>
    /// Forces the stored format from the code: measurement and real-ear actions use 200, every
    /// other code 100. Selection actions reference the cached or newest audiogram action. After a
    /// measurement is stored, the current session and the new action become the cached audiogram.
    /// Returns false only when disconnected, and a null action throws.
    /// </summary>
    private async Task<bool> SaveAction(NewAction action, DateTime modificationDate)
    {
        if (!_Connected)
        {
            return false;
        }

        if (action == null)
        {
            throw new ArgumentNullException("action", "You must provide a valid Action instance to use this method.");
        }
        else
        {
            var dataCode = action.DataType.Code;
            var dataFormat = (dataCode == noahActionMeasurement || dataCode == noahActionRemLeftEar || dataCode == noahActionRemRightEar) ? FormatType200 : FormatType100;
            action.DataType.Format = dataFormat;

            if (dataCode == noahActionSelectionRight || dataCode == noahActionSelectionLeft)
            {
                var existingAudiogram = (_AudiogramAction is not null) ? _AudiogramAction : await GetLatestAudiogramAction();
                if (existingAudiogram is not null)
                {
                    var existingAudiogramId = existingAudiogram.Id;
                    try
                    {
                        action.ReferencedActions = [existingAudiogramId];
                    }
                    catch { }
                }
            }

            // Stored under modificationDate. The returned id is used below only for measurement
            // actions.
            var actionId = await ModuleAPI.CreateAction(action, modificationDate);

            if (dataCode == noahActionMeasurement)
            {
                var activeSession = await ModuleAPI.CurrentSession(false);
                _AudiogramSession = activeSession;
                // Null when the new id is not among the current session's actions.
                _AudiogramAction = _AudiogramSession.Actions.FirstOrDefault(a => a.Id == actionId);
            }

            return true;
        }
    }

    /// <summary>
    /// Journal text becomes UTF-8, passed through PlainTextToRtfAction when it is set. Other data
    /// is GZip-compressed.
    /// </summary>
    private async Task<byte[]> FormatActionData(string data, HostObjectTypes hostType)
    {
        byte[] bytes = null;
        if (hostType == HostObjectTypes.JournalData)
        {
            var formattedRtf = PlainTextToRtfAction?.Invoke(data) ?? data;
            bytes = Encoding.UTF8.GetBytes(formattedRtf);
        }
        else
        {
            bytes = await _HostHelper.CompressToGZipBytes(data);
        }
        return bytes;
    }

    /// <summary>
    /// Empty when there is no config manager.
    /// </summary>
    private string GetString(string stringId)
    {
        return _ConfigMan?.StrServiceManager.GetString(stringId).StringValue ?? string.Empty;
    }
}
