using System.Collections.Concurrent;
using CyveZo.Fuse2.Noah4Host;
using ModuleApiProxyLib;
using SharedLib.Models;
using Action = SharedLib.Models.Action;

namespace CyveZo.Fuse2.Noah4Host
{
    /// <summary>
    /// Wraps the Noah module API: lookups are cached per wrapper instance until refreshed or
    /// replaced, while create, convert, launch, delete and connection calls pass straight through
    /// uncached.
    /// </summary>
    public class ModuleApiWrapper : ModuleApiWrapperBase
    {
        /// <summary>
        /// Cache for actions, category, modules, module categories, etc.
        /// </summary>
        private ConcurrentDictionary<string, object> _ActionsCache = new ConcurrentDictionary<string, object>();

        public ModuleApiWrapper(CyveZo.XPlatform.Logging.Interfaces.ILogger logger = null)
            : base(logger)
        {

        }

        #region Methods

        #region Async

        /// <summary>
        /// Get a list of action categories
        /// </summary>
        public async Task<List<ActionCategory>> ActionCategories()
        {
            var key = nameof(ActionCategories);

            // A cached entry is returned for the life of this wrapper; later changes in Noah are
            // not seen here. A null result from Noah is cached as well, so it keeps being returned
            // without another call.
            if (_ActionsCache.ContainsKey(key)) return (_ActionsCache[key] as List<ActionCategory>)!;

            // Check and store are separate steps, so two concurrent first calls may both query
            // Noah; the last result to finish wins the entry.
            var actionCategories = _ActionsCache[key] = await ModuleAPI.GetActionCategories();

            return (actionCategories as List<ActionCategory>)!;
        }

        /// <summary>
        /// Returns all actions
        /// </summary>
        public async Task<List<Action>> ActionCollection()
        {
            var key = nameof(ActionCollection);

            if (_ActionsCache.ContainsKey(key)) return (_ActionsCache[key] as List<Action>)!;

            var actionCollection = _ActionsCache[key] = await ModuleAPI.GetActions();

            return (actionCollection as List<Action>)!;
        }

        /// <summary>
        /// Returns an action
        /// </summary>
        public async Task<Action> GetAction(int actionId)
        {
            // Each action id gets its own entry, e.g. id 42 is stored under "GetAction_42", so one
            // wrapper can hold many actions at once.
            var key = $"{nameof(GetAction) }_{actionId}";

            if (_ActionsCache.ContainsKey(key)) return (_ActionsCache[key] as Action)!;

            var action = _ActionsCache[key] = await ModuleAPI.GetAction(actionId);

            return (action as Action)!;
        }

        /// <summary>
        /// Get a list of the supported action converters
        /// </summary>
        public async Task<List<ActionConverter>> ActionConverters()
        {
            var key = nameof(ActionConverters);

            if (_ActionsCache.ContainsKey(key)) return (_ActionsCache[key] as List<ActionConverter>)!;

            var actionConverters = _ActionsCache[key] = await ModuleAPI.GetActionConverters();

            return (actionConverters as List<ActionConverter>)!;
        }

        /// <summary>
        /// Creates a new action
        /// </summary>
        public Task<int> CreateAction(NewAction newAction, DateTime? createDate = null)
        {
            // Not cached, and creating an action does not clear the cached ActionCollection, so
            // that list can be missing the new action.
            return ModuleAPI.CreateAction(newAction, createDate);
        }

        /// <summary>
        /// Get the currently active patient
        /// </summary>
        public async Task<Patient> CurrentPatient(bool refresh = false)
        {
            var key = nameof(CurrentPatient);

            // Pass refresh as true after a patient switch; otherwise the patient read first is
            // returned even when Noah has moved on.
            if (!refresh && _ActionsCache.ContainsKey(key)) return (_ActionsCache[key] as Patient)!;

            var currentPatient = _ActionsCache[key] = await ModuleAPI.GetCurrentPatient();

            return (currentPatient as Patient)!;
        }

        /// <summary>
        /// Get the currently active session
        /// </summary>
        public async Task<Session> CurrentSession(bool includeReferences = true)
        {
            var key = nameof(CurrentSession);

            // includeReferences is not part of the key, so the first call decides the result; a
            // later call with a different flag gets the cached session unchanged.
            if (_ActionsCache.ContainsKey(key)) return (_ActionsCache[key] as Session)!;

            var currentSession = _ActionsCache[key] = await ModuleAPI.GetCurrentSession(includeReferences);

            return (currentSession as Session)!;
        }

        /// <summary>
        /// Get the currently active user
        /// </summary>
        public async Task<User> CurrentUser()
        {
            var key = nameof(CurrentUser);

            if (_ActionsCache.ContainsKey(key)) return (_ActionsCache[key] as User)!;

            var currentUser = _ActionsCache[key] = await ModuleAPI.GetCurrentUser();

            return (currentUser as User)!;
        }

        /// <summary>
        /// eTona specific. Whether or not Noah allows editing actions from previous sessions.
        /// </summary>
        public async Task<bool?> EditOldActionsAllowed()
        {
            var key = nameof(EditOldActionsAllowed);

            // The value is cast with "as bool?", so a null from Noah comes back as null rather
            // than false.
            if (_ActionsCache.ContainsKey(key)) return (_ActionsCache[key] as bool?);

            var editOldActionsAllowed = _ActionsCache[key] = await ModuleAPI.EditOldActionsAllowed();

            return (editOldActionsAllowed as bool?);
        }

        /// <summary>
        /// Check whether eTONA is installed or not
        /// </summary>
        /// <returns> Always false </returns>
        public Task<bool> eTONAInstalled()
        {
            // Answers without calling Noah, so callers always see false.
            return Task.FromResult(false);
        }

        /// <summary>
        /// Get the currently active language
        /// </summary>
        public async Task<int?> LanguageId()
        {
            var key = nameof(LanguageId);

            // A cached null is returned as null; the null-forgiving operator does not turn it into
            // a value.
            if (_ActionsCache.ContainsKey(key)) return (_ActionsCache[key] as int?)!;

            var languageId = _ActionsCache[key] = await ModuleAPI.GetLanguageId();

            return (languageId as int?);
        }

        /// <summary>
        /// Get a list of manufacturers
        /// </summary>
        public async Task<List<Manufacturer>> Manufacturers()
        {
            var key = nameof(Manufacturers);

            if (_ActionsCache.ContainsKey(key)) return (_ActionsCache[key] as List<Manufacturer>)!;

            var manufacturers = _ActionsCache[key] = await ModuleAPI.GetManufacturers();

            return (manufacturers as List<Manufacturer>)!;
        }

        /// <summary>
        /// Returns a set of properties describing the environment Noah is working in - eg. whether the patient database is shared with other software, whether Noah is centrally managed etc.  
        /// </summary>
        /// <returns>A NoahProperties instance with all relevant information.  The call may fail and return null.</returns>
        public async Task<NoahProperties> GetNoahProperties()
        {
            var key = nameof(GetNoahProperties);

            if (_ActionsCache.ContainsKey(key)) return (_ActionsCache[key] as NoahProperties)!;

            // Noah may return null here, and that null is cached, so a failed first call is not
            // retried by later calls.
            var noahProperties = _ActionsCache[key] = await ModuleAPI.GetNoahProperties();

            return (noahProperties as NoahProperties)!;
        }

        public Task<Manufacturer> Manufacturer()
        {
            // Never calls Noah; callers get a null Manufacturer and must check for it.
            return Task.FromResult<Manufacturer>(null!);
        }

        /// <summary>
        /// Get the ModuleAlias as defined by Noah - which represents the currently overall type of the program. Typically this will be a value representing a Hi-pro device, like e.g. 4850, or a value telling it is an instrument diagnostic device, etc.
        /// </summary>
        public async Task<int?> ModuleAlias()
        {
            var key = nameof(ModuleAlias);

            if (_ActionsCache.ContainsKey(key)) return (_ActionsCache[key] as int?)!;

            var moduleAlias = _ActionsCache[key] = await ModuleAPI.GetModuleAlias();

            return (moduleAlias as int?)!;
        }

        /// <summary>
        /// Get a list of the module categories
        /// </summary>
        public async Task<List<ModuleCategory>> ModuleCategories()
        {
            var key = nameof(ModuleCategories);

            if (_ActionsCache.ContainsKey(key)) return (_ActionsCache[key] as List<ModuleCategory>)!;

            var moduleCategories = _ActionsCache[key] = await ModuleAPI.GetModuleCategories();

            return (moduleCategories as List<ModuleCategory>)!;
        }

        /// <summary>
        /// Get a list of the modules
        /// </summary>
        public async Task<List<Module>> Modules()
        {
            var key = nameof(Modules);

            if (_ActionsCache.ContainsKey(key)) return (_ActionsCache[key] as List<Module>)!;

            var modules = _ActionsCache[key] = await ModuleAPI.GetModules();

            return (modules as List<Module>)!;
        }

        /// <summary>
        /// Get the currently active region
        /// </summary>
        public async Task<int?> RegionId()
        {
            var key = nameof(RegionId);

            if (_ActionsCache.ContainsKey(key)) return (_ActionsCache[key] as int?)!;

            var regionId = _ActionsCache[key] = await ModuleAPI.GetRegionId();

            return (regionId as int?)!;
        }

        /// <summary>
        /// Notify, that the running module should be closed and launched again after Noah has been restored.
        /// </summary>
        /// <param name="module">The module identifier to launch after closing this</param>
        /// <param name="action">The action to pass to the launched program</param>
        public Task CloseAndLaunchWithAction(int module, Action action)
        {
            return ModuleAPI.CloseAndLaunchWithAction(module, action);
        }

        /// <summary>
        /// Establish a connection to Noah. 
        /// NB: After connecting to Noah and finished work, remember to call the Disconnect() method!
        /// </summary>
        /// <param name="moduleId">ID of your module, a negative value instructs Noah to select the first appearance of your dll-name in the system registry</param>
        /// <param name="connectAsPrintHandler">Set to true if your module can act as a print handler for Noah</param>
        /// <param name="switchPatientWithoutDisconnect">Set to true if your module can switch between patients without disconnecting from Noah</param>
        /// <returns></returns>
        public Task<ConnectRes> Connect(int moduleId, bool connectAsPrintHandler = false, bool switchPatientWithoutDisconnect = false)
        {
            // A negative moduleId tells Noah to pick the module by dll name. Disconnect must be
            // called after the work is done.
            return ModuleAPI.Connect(moduleId, connectAsPrintHandler, switchPatientWithoutDisconnect);
        }

        /// <summary>
        /// Converts an action in one format to another format
        /// </summary>
        /// <param name="actionId">Id of an existing action</param>
        /// <param name="convertToFormat">One of the values determined by ActionDataType</param>
        public Task<Action> ConvertAction(int actionId, short convertToFormat)
        {
            // Not cached and not added to the GetAction entries, so every call reaches Noah.
            return ModuleAPI.ConvertAction(actionId, convertToFormat);
        }

        /// <summary>
        /// Delete PatientInfo of specified patient
        /// </summary>
        /// <param name="identification">Patient identification</param>
        public Task DeleteInfoByPatientID(string identification)
        {
            return ModuleAPI.DeleteInfoByPatientID(identification);
        }

        /// <summary>
        /// Deletes module specific setup data of the manufacturer
        /// </summary>
        /// <param name="manufacturerID">ID of the manufacturer setup that constains the data</param>
        /// <param name="key">Key of the data to delete</param>
        public Task DeleteManufacturerSetup(int manufacturerID, string key)
        {
            return ModuleAPI.DeleteManufacturerSetupData(manufacturerID, key);
        }

        /// <summary>
        /// Disconnects from Noah.
        /// </summary>
        public Task Disconnect()
        {
            // The cache is kept after disconnecting; values read before a reconnect are still
            // returned.
            return ModuleAPI.Disconnect();
        }

        /// <summary>
        /// Gets information about how your module is launched by Noah
        /// </summary>
        /// <returns>Module Launch info. Returns null if it was not possible to get a valid result</returns>
        public Task<LaunchInfo> GetLaunchInfo()
        {
            return ModuleAPI.GetLaunchInfo();
        }

        /// <summary>
        /// Lifetime services are not supported.
        /// </summary>
        /// <returns>Always null</returns>
        public Task<object> GetLifetimeService()
        {
            return Task.FromResult<object>(null!);
        }

        /// <summary>
        /// Reads back the module specific setup stored for current customer
        /// </summary>
        /// <param name="manufacturerID">ID of the manufacturer setup that constains the data</param>
        /// <param name="keys">Setup keys for the module to recieve</param>
        /// <returns>List of stored setup data</returns>
        public Task<ManufacturerSetup[]> GetManufacturerSetup(int manufacturerID, string[] keys)
        {
            return ModuleAPI.GetManufacturerSetupData(manufacturerID, keys);
        }

        /// <summary>
        /// Gets setup keys of specified manufacturer
        /// </summary>
        /// <param name="manufacturerID">ID of manufacturer requested</param>
        /// <returns>List of setup keys of specified manufacturer ID</returns>
        public Task<string[]> GetManufacturerSetupKeys(int manufacturerID)
        {
            return ModuleAPI.GetManufacturerSetupKeys(manufacturerID);
        }

        /// <summary>
        /// Get Patient IDs by PatientInfo
        /// </summary>
        /// <param name="patientInfo">Patient info (last name, first name, and birth date)</param>
        /// <returns>Patient ID's in an int array</returns>
        public Task<int[]> GetPatientIDsByInfo(string patientInfo)
        {
            return ModuleAPI.GetPatientIDsByInfo(patientInfo);
        }

        /// <summary>
        /// Gets the PatientSetups for patients used with modules assigned to the same company as currently active user belongs to
        /// </summary>
        /// <returns>An array of patient setups</returns>
        public Task<PatientSetup[]> GetPatientSetupForCompanyModulesEx()
        {
            return ModuleAPI.GetPatientSetupForCompanyModulesEx();
        }

        /// <summary>
        /// Gets the patient setups for all patient in the database
        /// </summary>
        /// <returns>An array of patient setups</returns>
        public Task<PatientSetup[]> GetPatientsSetupEx()
        {
            return ModuleAPI.GetPatientsSetupEx();
        }

        /// <summary>
        /// Get the currently running modules
        /// </summary>
        public Task<int[]> GetRunningModules()
        {
            return ModuleAPI.GetRunningModules();
        }

        /// <summary>
        /// Gets all sessions in the patient database
        /// </summary>
        /// <param name="refresh"> Whether or not to refresh an existing cache </param>
        /// <param name="includeReferences"> Whether to include calculated sessions or not </param>
        /// <returns>A list of sessions</returns>
        public async Task<List<Session>> GetSessions(bool refresh = false, bool includeReferences = true)
        {
            var key = nameof(GetSessions);

            // includeReferences is not in the key; pass refresh as true to reload with a different
            // flag.
            if (!refresh && _ActionsCache.ContainsKey(key)) return (_ActionsCache[key] as List<Session>)!;

            var sessions = _ActionsCache[key] = await ModuleAPI.GetSessions(includeReferences);

            return (sessions as List<Session>)!;
        }

        /// <summary>
        /// Checks if the Noah database is reachable.
        /// </summary>
        /// <returns>True if the alive request succeed</returns>
        public Task<bool> IsNoahAlive()
        {
            return ModuleAPI.IsNoahAlive();
        }

        /// <summary>
        /// Launch the module with a specific action.
        /// </summary>
        /// <param name="moduleId">Id of the module to launch</param>
        /// <param name="action">The action to pass to the launched program</param>
        public Task LaunchWithAction(int moduleId, Action action)
        {
            return ModuleAPI.LaunchWithAction(moduleId, action);
        }

        /// <summary>
        /// Insert PatientInfo for specified patient
        /// </summary>
        /// <param name="identification">Patient identification</param>
        public Task PutInfoByPatientID(string identification)
        {
            return ModuleAPI.PutInfoByPatientID(identification);
        }

        /// <summary>
        /// Saving module specific setup is not supported; the call does nothing
        /// </summary>
        /// <param name="SetupData">Array of key/value pairs and specifications for how, where and when they should be saved/loaded</param>
        public Task PutManufacturerSetup(ManufacturerSetup[] SetupData)
        {
            // Discards the setup data; nothing is sent to Noah.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Import the source files for patient database and e-mailaddress-database and put it in the module's directory.
        /// </summary>
        /// <param name="path">Absolute path to normally the module's validation directory.</param>
        public Task PutValidationFiles(string path)
        {
            return ModuleAPI.PutValidationFiles(path);
        }

        /// <summary>
        /// Registering as print handler is not supported; both outputs are null
        /// </summary>
        /// <param name="moduleId">ID of calling module</param>
        /// <param name="module">Module previously assigned to handle print actions for the current session</param>
        /// <param name="action">Action previously handled by original print handling module</param>
        public Task RegisterPrintHandler(int moduleId, out Module module, out object action)
        {
            // The out values are null on every return, so callers must handle a null module and
            // action.
            module = null!;
            action = null!;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Change patient. Used when a module can switch between patients without disconnecting from Noah, in which case this method should be called instead of the deprecated ChangePatientByInfo.
        /// </summary>
        /// <param name="patientInfo">Integer array representing the patient info (0: lastname, 1: firstname, 2: birthdate)</param>
        /// <returns>The response to the set patient call</returns>
        public Task<SetPatientByInfoResponse> SetPatientByInfo(int[] patientInfo)
        {
            return ModuleAPI.SetPatientByInfo(patientInfo);
        }

        /// <summary>
        /// Starting the Noah GUI program is not supported
        /// </summary>
        /// <returns>Always false</returns>
        public Task<bool> StartNoahGUI()
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Check whether or not the user has accepted a pending disconnect
        /// </summary>
        public bool AcceptToDisconnect()
        {
            // Always false; it does not reflect what the user chose.
            return false;
        }

        /// <summary>
        /// Check whether or not switching patients is currently possible or not
        /// </summary>
        public bool CanSwitchPatient()
        {
            // Always false, no matter what Noah reports.
            return false;
        }

        /// <summary>
        /// Tell Noah whether to disconnect when user has accepted a disconnect, otherwise the call should return without disconnecting.
        ///
        /// NOTE! This call should ONLY be called as a reply to the NotificationType.DisconnectRequest in the NotifyEvent
        /// </summary>
        public Task AcceptToDisconnectCallBack(bool accepted)
        {
            // Send this only as the reply to a DisconnectRequest notification.
            return ModuleAPI.AcceptToDisconnectCallBack(accepted);
        }

        /// <summary>
        /// Tell Noah whether patients are allowed to be switched or not 
        ///
        /// NOTE! This call should ONLY be called as a reply to the NotificationType.PatientSwitchRequest in the NotifyEvent
        /// </summary>
        public Task CanSwitchPatientCallBack(bool accepted)
        {
            // Send this only as the reply to a PatientSwitchRequest notification.
            return ModuleAPI.CanSwitchPatientCallBack(accepted);
        }

        public Task<Version> GetInstalledNoahVersion()
        {
            // Reads through the static library entry point rather than through ModuleAPI, so this
            // call does not create the instance or the handler tables.
            return ModuleApiProxyLib.ModuleApiLib.GetInstalledNoahVersion();
        }

        public Task<object> InitializeLifetimeService()
        {
            return Task.FromResult<object>(null!);
        }

        #endregion

        #endregion
    }
}
