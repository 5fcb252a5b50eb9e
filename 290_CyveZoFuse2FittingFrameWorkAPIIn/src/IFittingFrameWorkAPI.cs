/*
 * Declares the root facade of the fitting framework: one disposable object that exposes device
 * detection, device communication and a read-only property for each functional handler, such as
 * programs, satisfy, REM, transfer settings and test devices. Handler creation is split into two
 * calls: CreateEssentialHandlers takes the configuration and a logger, and CreateRemainingHandlers
 * takes the configuration alone. Initialize, InitializeAllHandlers and ResetAll are the lifecycle
 * entry points, and IsInitialized is a settable flag.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

/// <summary>
/// Extends IDisposable, so whoever holds an instance is responsible for calling Dispose.
/// </summary>
public interface IFittingFrameWorkAPI : IDisposable
{
    IDeviceDetect DeviceDetect { get; }
    /// <summary>
    /// Has a public setter, unlike the handler properties, so callers can change the initialized
    /// state directly.
    /// </summary>
    bool IsInitialized { get; set; }
    IDeviceCommunication DeviceCommunication { get; }
    IFittingAPIAccessoriesHandler Accessories { get; }
    IFittingAPIConnectionHandler Connection { get; }
    IFittingAPIDeviceReadHandler DeviceRead { get; }
    IFittingAPIDeviceSaveHandler DeviceSave { get; }
    IFittingAPIDfsCalibrationHandler DfsCalibration { get; }
    IFittingAPIFeaturesHandler Features { get; }
    IFittingAPIADLHandler ADL { get; }
    IFittingAPIGainHandler Gain { get; }
    IFittingAPIHostHandler HostHandler { get; }
    IFittingAPIInSituPreparationHandler InSituPreparationHandler { get; }
    IFittingAPIInSituProgramHandler InSituProgramHandler { get; }
    IFittingAPISessionPropertiesHandler SessionProperties { get; }
    IFittingAPIProgramsHandler Programs { get; }
    IFittingAPIReconfigurationHandler Reconfiguration { get; }
    IFittingAPIDeviceResetHandler DeviceReset { get; }
    IFittingAPISatisfyHandler Satisfy { get; }
    IFittingAPISimulationHandler Simulation { get; }
    IFittingAPITestDeviceHandler TestDevice { get; }
    IFittingAPITransferSettingsHandler TransferSettings { get; }
    IFittingAPIConnectionValidation ConnectionValidation { get; }
    IFittingAPIEarToEarHandler EarToEar { get; }
    IFittingAPIDomainEventHandler EventHandler { get; }
    IFittingAPIREMHandler RemHandler { get; }
    IFittingAPIPhysicalPropertiesHandler PhysicalPropertiesHandler { get; }
    IFittingAPIFittingRuleHandler FittingRuleHandler { get;  }

    /// <summary>
    /// Introduced for TIH Phase2
    /// </summary>
    IFittingAPIAutoRelateHandler FittingAPIAutoRelateHandler { get;  }

    IFittingAPICrosBiCrosHandler CrosBiCrosHandler { get; }

    /// <summary>
    /// Introduced for global HiPro related
    /// </summary>
    IFittingAPILockUnlockHandler LockUnlockHandler { get; }


    Task Initialize();
    Task ResetAll();
    Task InitializeAllHandlers();

    /// <summary>
    /// Only this creation call receives the ICyveZoLogger; the remaining-handlers call gets the
    /// IConfigMan alone.
    /// </summary>
    void CreateEssentialHandlers(IConfigMan configMan, ICyveZoLogger logger);

    void CreateRemainingHandlers(IConfigMan configMan);
    /// <summary>
    /// Declared after the lifecycle methods, but like the other handler properties it is read-only.
    /// </summary>
    IFittingAPIFirmwareUpdateHandler FirmwareUpdateHandler { get; }
    IFittingAPISpeechInNoiseConverterHandler SpeechInNoiseConverterHandler { get; }
}
