// Stand-in for the Noah office system's module API client library (ModuleApiProxyLib.ModuleApiLib):
// the calls the fitting program makes to the office system. It answers as an office system that is
// running with no measurement modules installed (a module speaking IMC protocol 2 that is launched starts its
// IMC server on the REM equipment stand-in, ImcRemServer) and the patient its user opened (OpenPatient, none
// until then): it keeps the actions a module stores for that patient during this run in a session per day,
// and the module's setup data of the patient; it reports no user or module.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedLib.Models;
using Action = SharedLib.Models.Action;

namespace ModuleApiProxyLib
{
    /// <summary>
    /// The connection to the office system, one per process.
    /// </summary>
    public class ModuleApiLib
    {
        static readonly Lazy<ModuleApiLib> _Instance = new Lazy<ModuleApiLib>(() => new ModuleApiLib());

        readonly List<Action> _Actions = new List<Action>();
        readonly Dictionary<int, List<Session>> _Sessions = new Dictionary<int, List<Session>>();
        readonly Dictionary<int, byte[]> _SetupData = new Dictionary<int, byte[]>();
        int _SessionCount;
        bool _Connected;
        int _ModuleId;
        ImcRemServer _ImcServer;

        public static ModuleApiLib Instance => _Instance.Value;

        /// <summary>
        /// The patient the office system's user has open; null while none is.
        /// </summary>
        public Patient OpenPatient { get; set; }

        /// <summary>
        /// Raised for each notification the office system sends the module.
        /// </summary>
        public event EventHandler<NotifyEventArgs> EventReceived;

        /// <summary>
        /// No office system is installed here, so there is no version to report.
        /// </summary>
        public static Task<Version> GetInstalledNoahVersion() => Task.FromResult<Version>(null);

        public Task<ConnectRes> Connect(int moduleId, bool connectAsPrintHandler, bool switchPatientWithoutDisconnect)
        {
            _Connected = true;
            _ModuleId = moduleId;
            return Task.FromResult(ConnectRes.Ok);
        }

        public Task Disconnect()
        {
            _Connected = false;
            return Task.CompletedTask;
        }

        public Task<bool> IsNoahAlive() => Task.FromResult(_Connected);

        public Task<List<ActionCategory>> GetActionCategories() => Task.FromResult(new List<ActionCategory>());

        public Task<List<ActionConverter>> GetActionConverters() => Task.FromResult(new List<ActionConverter>());

        public Task<List<Action>> GetActions()
        {
            lock (_Actions) return Task.FromResult(_Actions.ToList());
        }

        public Task<Action> GetAction(int actionId)
        {
            lock (_Actions) return Task.FromResult(_Actions.FirstOrDefault(a => a.Id == actionId));
        }

        /// <summary>
        /// Stores the action in the open patient's session of its day (a new session on a new day) and tells
        /// the module it was added; the new action's id is returned.
        /// </summary>
        public Task<int> CreateAction(NewAction newAction, DateTime? createDate)
        {
            var patient = OpenPatient ?? throw NoPatient();
            Action action;
            Session session;
            lock (_Actions)
            {
                action = new Action
                {
                    Id = _Actions.Count + 1,
                    ModuleId = _ModuleId,
                    CreateDate = createDate ?? DateTime.Now,
                    LastModifiedDate = createDate ?? DateTime.Now,
                    ActionGroup = newAction.ActionGroup ?? createDate ?? DateTime.Now,
                    DataType = newAction.DataType,
                    Description = newAction.Description,
                    Hidden = newAction.Hidden,
                    PublicData = newAction.PublicData,
                    PrivateData = newAction.PrivateData
                };
                _Actions.Add(action);
                var sessions = SessionsOf(patient);
                session = sessions.FirstOrDefault(s => s.CreateDate.Date == action.CreateDate.Date);
                if (session == null)
                    sessions.Add(session = new Session { Id = ++_SessionCount, CreateDate = action.CreateDate });
                session.Actions.Add(action);
            }
            EventReceived?.Invoke(this, new NotifyEventArgs { Notification = NotificationType.ActionAdded, SessionId = session.Id });
            return Task.FromResult(action.Id);
        }

        /// <summary>
        /// The office system converts between the data formats it knows; with no converters installed
        /// an action is only given back in its own format.
        /// </summary>
        public Task<Action> ConvertAction(int actionId, short convertToFormat)
        {
            lock (_Actions) return Task.FromResult(_Actions.FirstOrDefault(a => a.Id == actionId && a.DataType?.Format == convertToFormat));
        }

        public Task<Patient> GetCurrentPatient() => Task.FromResult(OpenPatient);

        /// <summary>
        /// Today's session of the open patient, once an action is stored in it.
        /// </summary>
        public Task<Session> GetCurrentSession(bool includeReferences)
        {
            lock (_Actions) return Task.FromResult(OpenPatient == null ? null : SessionsOf(OpenPatient).FirstOrDefault(s => s.CreateDate.Date == DateTime.Today));
        }

        public Task<List<Session>> GetSessions(bool includeReferences)
        {
            lock (_Actions) return Task.FromResult(OpenPatient == null ? new List<Session>() : SessionsOf(OpenPatient).ToList());
        }

        List<Session> SessionsOf(Patient patient)
        {
            if (!_Sessions.TryGetValue(patient.Id, out var sessions))
                _Sessions[patient.Id] = sessions = new List<Session>();
            return sessions;
        }

        public Task<User> GetCurrentUser() => Task.FromResult<User>(null);

        public Task<bool?> EditOldActionsAllowed() => Task.FromResult<bool?>(null);

        public Task<int?> GetLanguageId() => Task.FromResult<int?>(null);

        public Task<int?> GetRegionId() => Task.FromResult<int?>(null);

        public Task<int?> GetModuleAlias() => Task.FromResult<int?>(null);

        public Task<List<Manufacturer>> GetManufacturers() => Task.FromResult(new List<Manufacturer>());

        public Task<NoahProperties> GetNoahProperties() => Task.FromResult(new NoahProperties());

        public Task<List<ModuleCategory>> GetModuleCategories() => Task.FromResult(new List<ModuleCategory>());

        public Task<List<Module>> GetModules() => Task.FromResult(new List<Module>());

        public Task<int[]> GetRunningModules() => Task.FromResult(new int[0]);

        public Task<LaunchInfo> GetLaunchInfo() => Task.FromResult<LaunchInfo>(null);

        public Task<PatientSetup[]> GetPatientSetupForCompanyModulesEx() => Task.FromResult(new PatientSetup[0]);

        public Task<PatientSetup[]> GetPatientsSetupEx() => Task.FromResult(new PatientSetup[0]);

        public Task<int[]> GetPatientIDsByInfo(string patientInfo) => Task.FromResult(new int[0]);

        /// <summary>
        /// There is no patient to select, so a switch is never done.
        /// </summary>
        public Task<SetPatientByInfoResponse> SetPatientByInfo(int[] patientInfo) =>
            Task.FromResult(new SetPatientByInfoResponse { Result = SwitchPatientRes.Failed });

        /// <summary>
        /// The module's data kept with the open patient (null until the module sets some).
        /// </summary>
        public Task<byte[]> GetSetupData()
        {
            var patient = OpenPatient ?? throw NoPatient();
            lock (_SetupData) return Task.FromResult(_SetupData.TryGetValue(patient.Id, out var data) ? data : null);
        }

        public Task SetSetupData(byte[] data)
        {
            var patient = OpenPatient ?? throw NoPatient();
            lock (_SetupData) _SetupData[patient.Id] = data;
            return Task.CompletedTask;
        }

        public Task PutInfoByPatientID(string identification) => throw NoPatient();

        public Task DeleteInfoByPatientID(string identification) => throw NoPatient();

        public Task<ManufacturerSetup[]> GetManufacturerSetupData(int manufacturerID, string[] keys) => Task.FromResult(new ManufacturerSetup[0]);

        public Task<string[]> GetManufacturerSetupKeys(int manufacturerID) => Task.FromResult(new string[0]);

        public Task DeleteManufacturerSetupData(int manufacturerID, string key) => Task.CompletedTask;

        public Task PutValidationFiles(string path) => Task.CompletedTask;

        public Task LaunchWithAction(int moduleId, Action action) => throw NoModule(moduleId);

        public Task CloseAndLaunchWithAction(int module, Action action) => throw NoModule(module);

        public Task AcceptToDisconnectCallBack(bool accepted)
        {
            if (accepted) _Connected = false;
            return Task.CompletedTask;
        }

        public Task CanSwitchPatientCallBack(bool accepted) => Task.CompletedTask;

        /// <summary>
        /// The REM equipment behind the IMC server a measurement module starts.
        /// </summary>
        public ImcRemServer RemEquipment { get; } = new ImcRemServer();

        /// <summary>
        /// A module that speaks IMC protocol 2 starts its IMC server on the REM equipment, which reports the
        /// module connected; no other module's server starts.
        /// </summary>
        public Task<bool> LaunchIMC(Module module)
        {
            _ImcServer = module?.Protocols?.Any(p => p.Number == 2) == true ? RemEquipment : null;
            if (_ImcServer == null)
                return Task.FromResult(false);
            _ImcServer.Notify -= Send;
            _ImcServer.Notify += Send;
            // The server takes its start-up time (a sweep's) before it reports the module connected.
            Task.Delay(RemEquipment.SweepTime).ContinueWith(_ => Send(new NotifyEventArgs { Notification = NotificationType.ConnectedToModule, ModuleId = module.ModuleId }));
            return Task.FromResult(true);
        }

        void Send(NotifyEventArgs args) => EventReceived?.Invoke(this, args);

        public Task<IMCServerCommand> IMCCommand(IMCServerCommand cmd) =>
            _ImcServer == null ? throw NoImcServer() : Task.FromResult(_ImcServer.Execute(cmd));

        public Task SetIMCCommandResult(IMCServerCommand cmd) => throw NoImcServer();

        public Task IMCDataReady(object data) => throw NoImcServer();

        public Task StopIMCServer()
        {
            _ImcServer = null;
            return Task.CompletedTask;
        }

        static ModuleApiException NoPatient() =>
            new ModuleApiException { NoahError = NoahExceptionType.PatientNotFound, ErrorMessage = $"No patient is open ({(int)NoahExceptionType.PatientNotFound})" };

        static ModuleApiException NoModule(int moduleId) =>
            new ModuleApiException { ErrorMessage = $"Module {moduleId} is not installed" };

        static ModuleApiException NoImcServer() =>
            new ModuleApiException { ErrorMessage = "No IMC server is running" };
    }
}
