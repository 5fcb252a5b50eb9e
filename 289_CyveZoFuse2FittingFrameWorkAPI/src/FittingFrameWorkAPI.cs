/*
 * Holds the device manager, the fitting session and one instance of each fitting handler, and
 * gives every handler a reference back to itself so they share that state. Setup runs in a fixed
 * order. The constructor stores only services, CreateEssentialHandlers builds the device manager,
 * session and the handlers others depend on, CreateRemainingHandlers builds the rest, and
 * InitializeAllHandlers calls Initialize on each. ResetAll clears the fitting rules, resets
 * handlers one by one, resets devices, then drops the session. ExistingSessionInformation is a
 * plain property bag with no logic.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.DeviceAccessLayer;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;

#pragma warning disable 1591
namespace CyveZo.Fuse2.FittingFrameWorkAPI {
  internal class ExistingSessionInformation : IExistingSessionInformation {
    public EarSide Side {
      get;
      set;
    }
    public Fuse3.DomainSupport.Interfaces.IProduct Product {
      get;
      set;
    }
    public Fuse3.Shared.Common.IDeviceInformation DeviceInformation {
      get;
      set;
    }
    public DRANOZA.Fitting.Preferences.RulePrefValue TargetRule {
      get;
      set;
    }
    public XPlatform.Common.StimulusTypes StimulusType {
      get;
      set;
    }
    public FittingTypes FittingType {
      get;
      set;
    }
    public CrosBiCrosModes CrosBiCrosMode {
      get;
      set;
    }
    public bool IsFlexDevice {
      get;
      set;
    }
  }

  public sealed class FittingFrameWorkAPI : IFittingFrameWorkAPI, IDisposable {
    /// <summary>
    /// Serializes CreateRemainingHandlers. It can be reached both from a caller and from the
    /// Task.Run thread of InitializeAllHandlers, and the lock keeps two passes from interleaving
    /// their assignments.
    /// </summary>
    private readonly object _CreateHandlersLock = new object();
    /// <summary>
    /// Makes Dispose idempotent, so a second call does nothing.
    /// </summary>
    private bool _Disposed;

    internal IDeviceManager DeviceManager {
      get;
      private set;
    }

    internal ISession Session {
      get;
      private set;
    }

    internal IUndoRedoService UndoRedoService {
      get;
    }

    internal DRANOZA.Fitting.Preferences.IPreferenceService PreferenceService {
      get;
    }

    public bool IsInitialized {
      get;
      set;
    }

    /// <summary>
    /// Each read asks DeviceManager again. Returns null before CreateEssentialHandlers and after
    /// Dispose, which clears DeviceManager.
    /// </summary>
    public IDeviceDetect DeviceDetect {
      get {
        return DeviceManager?.Get<IDeviceDetect>();
      }
    }

    public IDeviceMonitor DeviceMonitor {
      get {
        return DeviceManager?.Get<IDeviceMonitor>();
      }
    }

    public IDeviceCommunication DeviceCommunication {
      get {
        return DeviceManager?.Get<IDeviceCommunication>();
      }
    }

    /// <summary>
    /// All handler properties stay null until the matching Create method runs.
    /// </summary>
    public IFittingAPIAccessoriesHandler Accessories {
      get;
      private set;
    }

    public IFittingAPIConnectionHandler Connection {
      get;
      private set;
    }

    public IFittingAPIDeviceReadHandler DeviceRead {
      get;
      private set;
    }

    public IFittingAPIDeviceSaveHandler DeviceSave {
      get;
      private set;
    }

    public IFittingAPIDfsCalibrationHandler DfsCalibration {
      get;
      private set;
    }

    public IFittingAPIFeaturesHandler Features {
      get;
      private set;
    }

    public IFittingAPIADLHandler ADL {
      get;
      private set;
    }

    public IFittingAPIGainHandler Gain {
      get;
      private set;
    }
    public IFittingAPIHostHandler HostHandler {
      get;
      private set;
    }

    public IFittingAPIInSituPreparationHandler InSituPreparationHandler {
      get;
      private set;
    }

    public IFittingAPIInSituProgramHandler InSituProgramHandler {
      get;
      private set;
    }

    public IFittingAPISessionPropertiesHandler SessionProperties {
      get;
      private set;
    }

    public IFittingAPIProgramsHandler Programs {
      get;
      private set;
    }

    public IFittingAPIReconfigurationHandler Reconfiguration {
      get;
      private set;
    }

    public IFittingAPIDeviceResetHandler DeviceReset {
      get;
      private set;
    }

    public IFittingAPISatisfyHandler Satisfy {
      get;
      private set;
    }

    public IFittingAPISimulationHandler Simulation {
      get;
      private set;
    }

    public IFittingAPITestDeviceHandler TestDevice {
      get;
      private set;
    }

    public IFittingAPITransferSettingsHandler TransferSettings {
      get;
      private set;
    }

    public IFittingAPIConnectionValidation ConnectionValidation {
      get;
      private set;
    }

    public IFittingAPIDomainEventHandler EventHandler {
      get;
      private set;
    }

    public IFittingAPIEarToEarHandler EarToEar {
      get;
      private set;
    }

    public IFittingAPIREMHandler RemHandler {
      get;
      private set;
    }
    public IFittingAPIPhysicalPropertiesHandler PhysicalPropertiesHandler {
      get;
      private set;
    }
    public IFittingAPIFittingRuleHandler FittingRuleHandler {
      get;
      private set;
    }

    public IFittingAPIAutoRelateHandler FittingAPIAutoRelateHandler {
      get;
      private set;
    }

    public IFittingAPILockUnlockHandler LockUnlockHandler {
      get;
      private set;
    }

    public IFittingAPIFirmwareUpdateHandler FirmwareUpdateHandler {
      get;
      private set;
    }

    public IFittingAPICrosBiCrosHandler CrosBiCrosHandler {
      get;
      private set;
    }

    public IFittingAPISpeechInNoiseConverterHandler SpeechInNoiseConverterHandler {
      get;
      private set;
    }

    /// <summary>
    /// Creates no handlers and no session. configMan must be non-null because PreferenceServiceNew
    /// is read here.
    /// </summary>
    public FittingFrameWorkAPI(IConfigMan configMan, IUndoRedoService undoRedoService = null) {
      UndoRedoService = undoRedoService;
      PreferenceService = configMan.PreferenceServiceNew;
    }

    /// <summary>
    /// Must run before CreateRemainingHandlers, which reads DeviceManager and passes
    /// SessionProperties and Connection into later handlers. Calling it again replaces the device
    /// manager and session with new instances.
    /// </summary>
    public void CreateEssentialHandlers(IConfigMan configMan, ICyveZoLogger logger) {
      DeviceManager = new DeviceManager(configMan);
      Session = new Session(configMan, configMan.PreferenceServiceNew);
      Connection = new FittingAPIConnectionHandler(this, configMan, logger);
      SessionProperties = new FittingAPISessionPropertiesHandler(this, configMan.PreferenceServiceNew);
      HostHandler = new FittingAPIHostHandler(null, configMan.PreferenceServiceNew, this);
      EventHandler = new FittingAPIDomainEventHandler();
    }

    /// <summary>
    /// Each handler receives this instance and reaches DeviceManager, Session and its sibling
    /// handlers through it.
    /// </summary>
    public void CreateRemainingHandlers(IConfigMan configMan) {
      lock (_CreateHandlersLock) {
        Accessories = new FittingAPIAccessoriesHandler(this);
        DeviceRead = new FittingAPIDeviceReadHandler(this, configMan.PreferenceServiceNew);
        DeviceSave = new FittingAPIDeviceSaveHandler(this, configMan.PreferenceServiceNew);
        Features = new FittingAPIFeaturesHandler(this, configMan.PreferenceServiceNew);
        ADL = new FittingAPIADLHandler(this);
        Gain = new FittingAPIGainHandler(this, configMan.PreferenceServiceNew);
        Programs = new FittingAPIProgramsHandler(this, configMan);
        Reconfiguration = new FittingAPIReconfigurationHandler(this);
        DeviceReset = new FittingAPIDeviceResetHandler(this);
        Satisfy = new FittingAPISatisfyHandler(this);
        PhysicalPropertiesHandler = new FittingAPIPhysicalPropertiesHandler(this);
        Simulation = new FittingAPISimulationHandler(this, configMan.PreferenceServiceNew);
        DfsCalibration = new FittingAPIDfsCalibrationHandler(this);
        TestDevice = new FittingAPITestDeviceHandler(this);
        // Receives the SessionProperties instance built in CreateEssentialHandlers, so that
        // handler must already exist.
        TransferSettings = new FittingAPITransferSettingsHandler(this, configMan.PreferenceServiceNew, SessionProperties);
        ConnectionValidation = new FittingAPIConnectionValidation(this, configMan.PreferenceServiceNew);
        EarToEar = new FittingAPIEarToEarHandler(this, configMan.PreferenceServiceNew);
        InSituPreparationHandler = new FittingAPIInSituPreparationHandler(this, configMan.PreferenceServiceNew);
        InSituProgramHandler = new FittingAPIInSituProgramHandler(this);
        RemHandler = new FittingAPIREMHandler(this, configMan.PreferenceServiceNew);
        FittingRuleHandler = new FittingAPIFittingRuleHandler(this, configMan.PreferenceServiceNew);
        FittingAPIAutoRelateHandler = new FittingAPIAutoRelateHandler(this);
        // Takes ConnectionValidation and Connection as constructor arguments, so
        // ConnectionValidation must be assigned above this line. Moving that assignment below
        // would pass null.
        FirmwareUpdateHandler = new FittingAPIFirmwareUpdateHandler(DeviceManager.Get<IDeviceUpdate>(), DeviceManager.Get<IDeviceMonitor>(), SessionProperties, Connection, ConnectionValidation, DeviceManager.Get<IDeviceConnect>(), this, DeviceManager.Get<IDeviceSession>(), configMan);
        CrosBiCrosHandler = new FittingAPICrosBiCrosHandler(this, configMan);
        SpeechInNoiseConverterHandler = new FittingAPISpeechInNoiseConverterHandler(this);
        LockUnlockHandler = new FittingAPILockUnlockHandler(this, configMan.PreferenceServiceNew);
      }
    }

    /// <summary>
    /// Only marks the framework as initialized. The handlers are initialized by
    /// InitializeAllHandlers.
    /// </summary>
    public Task Initialize() {
      try {
        IsInitialized = true;
      } catch (Exception ex) {
        CyveZoLogger.Instance.LogException(ex);
      }
      return Task.CompletedTask;
    }

    #region Disposable
    /// <summary>
    /// Disposes only DeviceManager and clears it, leaving handlers and Session as they are. Only
    /// Dispose() calls this, always with disposing true.
    /// </summary>
    private void Dispose(bool disposing) {
      if (!_Disposed) {
        if (disposing && DeviceManager != null) {
          DeviceManager.Dispose();
          DeviceManager = null;
        }
        _Disposed = true;
      }
    }

    public void Dispose() {
      Dispose(true);
    }
    #endregion
    /// <summary>
    /// IsInitialized is cleared first so callers see the framework as not ready during the reset.
    /// Session is still set while Reset runs, so the fitting rules can be cleared. It becomes null
    /// only at the end, and only CreateEssentialHandlers creates a new one.
    /// </summary>
    public async Task ResetAll() {
      IsInitialized = false;
      // Handlers are reset one after another in this order. PhysicalPropertiesHandler,
      // FittingRuleHandler, FittingAPIAutoRelateHandler, LockUnlockHandler, FirmwareUpdateHandler,
      // SpeechInNoiseConverterHandler and EventHandler are not passed here.
      await Reset(Accessories, DeviceRead, DeviceSave, Features, ADL, Gain, EarToEar, SessionProperties, Programs, Reconfiguration, DeviceReset, Satisfy, Simulation, HostHandler, DfsCalibration, Connection, TestDevice, TransferSettings, ConnectionValidation, InSituPreparationHandler, InSituProgramHandler, RemHandler, CrosBiCrosHandler).ConfigureAwait(false);


      DeviceManager?.ResetAll();

      // A fixed 5000 ms pause after the device reset and before the session is dropped, so
      // ResetAll takes at least five seconds.
      await Task.Delay(5000).ConfigureAwait(false);

      Session = null;
    }

    /// <summary>
    /// Runs on a thread-pool thread. Any exception from a handler's Initialize faults the returned
    /// task.
    /// </summary>
    public Task InitializeAllHandlers() {
      return Task.Run(() => Initialize(AllHandlers()));
    }

    // Every handler, as the fields hold it when called.
    private object[] AllHandlers() {
      // Holds 24 entries, and initialization follows this order.
      return new object[] { Accessories, DeviceRead, DeviceSave, Features, ADL, Gain, EarToEar, SessionProperties, Programs, Reconfiguration, DeviceReset, Satisfy, Simulation, HostHandler, DfsCalibration, Connection, TestDevice, TransferSettings, ConnectionValidation, InSituPreparationHandler, InSituProgramHandler, RemHandler, CrosBiCrosHandler, LockUnlockHandler };
    }

    /// <summary>
    /// A single null entry triggers recreation of every handler built by CreateRemainingHandlers,
    /// replacing the existing ones too. Handlers from CreateEssentialHandlers are not rebuilt, so a
    /// null Connection, SessionProperties or HostHandler stays null and the loop skips it.
    /// CreateRemainingHandlers also needs DeviceManager to be set.
    /// </summary>
    private void Initialize(params object[] handlers) {
      // if any are null, that probabaly means that we are doing some testing, so just assume we need to create the full complement of handlers
      if (handlers.Any(x => x == null)) {
        // Recreation reads ConfigMan.Instance rather than any configMan passed earlier.
        CreateRemainingHandlers(ConfigMan.Instance);
        handlers = AllHandlers();
      }
      // After recreation the handlers array is rebuilt from the current handlers, so the new
      // handlers are initialized in this pass. Every non-null entry must derive from
      // FittingAPIBase or the cast throws.
      foreach (FittingAPIBase handler in handlers) {
        if (handler != null) {
          handler.Initialize();
        }
      }
    }

    /// <summary>
    /// Clears both ears' fitting rules before any handler reset, and only when Session and its
    /// FittingRuleManager exist. Null handlers are skipped, and a non-null entry that is not a
    /// FittingAPIBase throws InvalidCastException.
    /// </summary>
    private async Task Reset(params object[] handlers) {
      if (Session != null && Session.FittingRuleManager != null) {
        //Reset fitting rules
        Session.FittingRuleManager.ClearFittingRule(EarSide.Right);
        Session.FittingRuleManager.ClearFittingRule(EarSide.Left);
      }
      foreach (FittingAPIBase handler in handlers) {
        if (handler != null) {
          await handler.Reset().ConfigureAwait(false);
        }
      }
    }

  }
}
#pragma warning restore 1591
