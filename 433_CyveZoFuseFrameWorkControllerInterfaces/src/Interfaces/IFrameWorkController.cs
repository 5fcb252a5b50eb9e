/*
 * Declares the contract through which domain code drives the connected hearing instruments:
 * simulation, initial fit, connection, reading, writing, reset, calibration, accessory pairing and
 * host load and save. Long-running work is started by a method and reported through a
 * FuseWorkerCompletedEventHandler event, with some flows also raising a matching Started event.
 * Many members take an EarSide so that one contract serves each side. Instrument-level members
 * address a side, and program-level members address a side plus an integer program index.
 */
using System;
using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.FrameWorkController.Interfaces
{
    /// <summary>
    /// Deals with business logic tasks for initial fit, simulation and deal breaker handling.
    /// </summary>
    public interface IFrameWorkController
    {
        /// <summary>
        /// Simulates the specified right product.
        /// </summary>
        /// <param name="rightProduct">The right product.</param>
        /// <param name="leftProduct">The left product.</param>
        /// <param name="forcedSide">To force a different side, use this otherwise keep the default value</param>
        void Simulate(CyveZo.Fuse.DomainSupport.Product rightProduct, CyveZo.Fuse.DomainSupport.Product leftProduct, EarSide forcedSide = EarSide.NO_EARS);

        /// <summary>
        /// Simulates the specified right device.
        /// </summary>
        /// <param name="rightDevice">The right device.</param>
        /// <param name="leftDevice">The left device.</param>
        /// <param name="forcedSide">To force a different side, use this otherwise keep the default value</param>
        void Simulate(DetectedDeviceInformation? rightDevice, DetectedDeviceInformation? leftDevice, EarSide forcedSide = EarSide.NO_EARS);

        /// <summary>
        /// Does the ignore device update.
        /// </summary>
        void PerformIgnoreDeviceUpdate();

        /// <summary>
        /// Does the initial fit.
        /// </summary>
        /// <param name="side">The side.</param>
        void PerformInitialFit(EarSide side);

        /// <summary>
        /// Does the adjust programs to client fitting mode changes.
        /// </summary>
        void DoAdjustProgramsforClientFittingModeChanges();

        /// <summary>
        /// Does the adjust programs to environment changes.
        /// </summary>
        void DoAdjustProgramsforFrequentEnvironmentChanges();

        /// <summary>
        /// Replaces the active product on one side and fits it, reporting progress from 5 to 100;
        /// progressMsg, when given, replaces the default text.
        /// </summary>
        void SetActiveProductsInSession(EarSide side, CyveZo.Fuse.DomainSupport.Product product, string progressMsg = null);

        /// <summary>
        /// Scales the sides' gains from the session's target percentage to the one given, which the session then holds.
        /// </summary>
        void ApplyPercentageGain(TargetPercentage percentage, EarSide side = EarSide.BOTH_EARS);

        /// <summary>
        /// Occurs when simulate is completed.
        /// </summary>
        event FuseWorkerCompletedEventHandler SimulateCompletedHandler;

        /// <summary>
        /// Occurs when initial fit is completed.
        /// </summary>
        event FuseWorkerCompletedEventHandler InitialFitCompletedHandler;

        /// <summary>
        /// Occurs when ignore device update is completed.
        /// </summary>
        event FuseWorkerCompletedEventHandler IgnoreDeviceUpdateCompletedHandler;

        // What the domain (programs, products, features) and its services ask of the controller
        // that drives the instruments.
        bool IsTempProductCreationInProgress { get; }
        /// <summary>
        /// Like IsTempProductCreationInProgress, this has only a getter here, so callers can query
        /// the flag but cannot change it through this contract.
        /// </summary>
        bool IsTransferInProgress { get; }
        /// <summary>
        /// The side-specific queries here return a plain bool per side, so each ear is checked
        /// separately.
        /// </summary>
        bool IsBLEDevice(EarSide side);
        bool IsHIFresh(EarSide side);
        /// <summary>
        /// The two flags are independent, which allows any of the four combinations of preferences
        /// and reset handling.
        /// </summary>
        void PreWriteHI(EarSide side, bool applyPreferences, bool isResetDevice);
        /// <summary>
        /// Takes a file name and a separate path as strings and reports its outcome only as a bool.
        /// </summary>
        bool CreateFDIDeviceImage(EarSide side, string FileName, string CDIPath);
        /// <summary>
        /// The value is typed as Object, so nothing at compile time ties it to the chosen
        /// IdentificationInfo field; the caller must pass a matching type.
        /// </summary>
        void SetIdentificationField(EarSide side, IdentificationInfo info, Object value);
        void ResetDoNotBootFlagInInstrument(EarSide side, FuseDoNotBootFlag doNotBootFlag);
        void SetRawDFSDataOnInstrument(EarSide side, String rawdata);
        void UpdateUICalibrationOfflineDevices(EarSide side);
        void UpdateSatisfyAfterADLRead(EarSide side, EarSide satisfyUseSessionSide);
        void CommitSatisfyProgress(EarSide side);
        /// <summary>
        /// Hold and Release are addressed per side and are meant to be used as a pair.
        /// </summary>
        void SynchronizeHold(EarSide side);
        void SynchronizeRelease(EarSide side);
        void SetPhysicalPropertiesFeature(EarSide side, string featureId, object featurevalue);
        /// <summary>
        /// There are two overloads: one takes a feature id with a loosely typed value, the other
        /// takes a whole IFeature.
        /// </summary>
        void SetInstrumentFeature(EarSide side, string FeatureId, object FeatureValueID);
        void SetInstrumentFeature(EarSide side, IFeature feature);
        object GetInstrumentFeature(EarSide side, string FeatureId);
        bool HasFeatureOnInstrument(EarSide side, string featureId);
        /// <summary>
        /// Arguments go through params object[] and the result comes back as Object, so the caller
        /// builds and casts both against the chosen command key.
        /// </summary>
        Object ExecuteCommandOnInstrument(EarSide side, String commandKey, params object[] parameters);
        /// <summary>
        /// Exposes the device access layer's product object for one side to callers outside the
        /// controller.
        /// </summary>
        CyveZo.Fuse.DeviceAccessLayer.IRatatoskProduct GetInstrumentObject(EarSide side);
        SysCurve GetTwoCCCouplerOffsetCurve(EarSide side, string powerLevelConfigure);
        /// <summary>
        /// Without an index this overload names no program; the next overload targets one program
        /// index.
        /// </summary>
        void LoadMSGCurve(EarSide side);
        void LoadMSGCurve(EarSide side, int ProgramIndex);
        void CalculateGainClampingCurve(EarSide side, SysCurve msgCurve);
        /// <summary>
        /// This overload takes an index and returns nothing, while the next creates a program and
        /// returns it.
        /// </summary>
        void CreateInstrumentProgram(EarSide side, int ProgramIndex);
        CyveZo.Fuse.DeviceAccessLayer.IRatatoskProgram CreateInstrumentProgram(EarSide side);
        CyveZo.Fuse.DeviceAccessLayer.IRatatoskProgram CreateInsituProgram(EarSide side);
        void RemoveProgram(EarSide side, int programIndex);
        void SynchronizeProgram(EarSide side, int programIndex);
        CommunicationStatusMessage StartProgram(EarSide side, int programindex);
        void SetCurrentRunningProgram(EarSide side, int programIndex);
        void SetProgramDisplayName(EarSide side, int ProgramIndex, String displayName);
        void SetFeatureOnProgram(EarSide side, int programIndex, string feature, object featureValue);
        void SetFeatureOnProgram(EarSide side, int programIndex, IFeature feature);
        object GetFeatureOnProgram(EarSide side, int programIndex, string FeatureId);
        /// <summary>
        /// The parameter order here is side, featureId, programIndex, unlike the neighbouring
        /// program members that take the index before the feature, so positional calls must follow
        /// this order.
        /// </summary>
        bool HasFeatureOnProgram(EarSide side, string featureId, int programIndex);
        /// <summary>
        /// desiredFeatureValue defaults to null, so it is optional for callers.
        /// </summary>
        void ResetAfxDFSFeatureToDefault(EarSide side, int ProgramIndex, IFeatureValue desiredFeatureValue = null);
        Object ExecuteCommandOnProgram(EarSide side, int programIndex, String commandKey, params object[] parameters);
        void SetMPO(EarSide side, int programIndex, CurveCollection newMPO);
        /// <summary>
        /// eCurves defaults to SatisfyCurves.Both; pass another value to limit which curves receive
        /// the new gains.
        /// </summary>
        void SetGain(EarSide side, int programIndex, CurveCollection newGains, SatisfyCurves eCurves = SatisfyCurves.Both);
        /// <summary>
        /// Takes the input levels as a list and returns one CurveCollection for the chosen program.
        /// </summary>
        CurveCollection GetProgramResponses(EarSide side, int programIndex, List<InputLevels> inputlevels, SatisfyCurves eCurves = SatisfyCurves.Both);
        CurveCollection GetProgramSatisfyCurrentGains(EarSide side, int programIndex, List<InputLevels> inputlevels);
        SysCurve GetMaxStableGain(EarSide side, int programIndex);
        /// <summary>
        /// Gives callers direct access to the device manager in addition to the wrapped members
        /// above.
        /// </summary>
        CyveZo.Fuse.DeviceAccessLayer.DeviceManager DeviceManager { get; }
        void FittingDongleLeaveTestMode();

        // The accessory pairing the wireless wizard (253) asks for.
        event FuseWorkerCompletedEventHandler PairAccessoryProcessCompleted;
        /// <summary>
        /// Returns a status message at once, while the end of pairing is announced through
        /// PairAccessoryProcessCompleted.
        /// </summary>
        CommunicationStatusMessage PairAccessoriesAsync(FuseAccessoryType type, int timeOut);
        void StopPairing();
        void WriteAccessories();
        bool RefreshAccessories();

        // What the connection flow (224's state machine, its states and dialogs) asks of the
        // controller.
        ConnectionLostHandler ConnectionLostEventOverride { get; set; }
        /// <summary>
        /// Readable and writable, unlike NeedDfsCalibrationSide below, which callers can only read.
        /// </summary>
        EarSide ReadDeviceNeededSide { get; set; }
        EarSide NeedDfsCalibrationSide { get; }
        IConnectionValidation GetConnectionValidation();
        /// <summary>
        /// Uses the standard ProgressChangedEventHandler, so subscribers receive a percentage and
        /// an optional user state.
        /// </summary>
        event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;
        event FuseWorkerCompletedEventHandler ConnectProcessCompleted;
        event FuseWorkerCompletedEventHandler ReadProcessCompleted;
        event FuseWorkerCompletedEventHandler WriteProcessCompleted;
        event FuseWorkerCompletedEventHandler ADLReadCompleted;
        event FuseWorkerCompletedEventHandler CreateTempActiveProductsCompleted;
        event FuseWorkerCompletedEventHandler SynchronizeTempToInstrumentCompleted;
        event FuseWorkerCompletedEventHandler SatisfyCompletionCheckCompleted;
        event FuseWorkerCompletedEventHandler ReconfigureProcessCompleted;
        event FuseWorkerCompletedEventHandler DeviceUpgradeProcessCompleted;
        event FuseWorkerCompletedEventHandler DfsCalibrationCompleted;
        event FuseWorkerCompletedEventHandler LoadFromHostCompletedHandler;
        event FuseWorkerCompletedEventHandler CloseJALLERIXCompletedHandler;
        /// <summary>
        /// The Started and Completed pairs from here down share the completion handler type, so
        /// start notifications carry the same event signature as completion ones.
        /// </summary>
        event FuseWorkerCompletedEventHandler BackupTransferTestSettingsStarted;
        event FuseWorkerCompletedEventHandler BackupTransferTestSettingsCompleted;
        event FuseWorkerCompletedEventHandler RestoreSettingsStarted;
        event FuseWorkerCompletedEventHandler RestoreSettingsCompleted;
        event FuseWorkerCompletedEventHandler DetectStarted;
        event FuseWorkerCompletedEventHandler DetectCompleted;
        event FuseWorkerCompletedEventHandler ReconnectStarted;
        event FuseWorkerCompletedEventHandler ReconnectCompleted;
        event FuseWorkerCompletedEventHandler RebootStarted;
        event FuseWorkerCompletedEventHandler RebootCompleted;
        event FuseWorkerCompletedEventHandler PreResetStarted;
        event FuseWorkerCompletedEventHandler PreResetCompleted;
        /// <summary>
        /// Reset has only a completion event in this contract, with no Started counterpart.
        /// </summary>
        event FuseWorkerCompletedEventHandler ResetProcessCompleted;
        CommunicationStatusMessage ConnectHearingInstruments();
        /// <summary>
        /// Both optional arguments default to "no side" and no test mode, so a plain read of a side
        /// passes just the side.
        /// </summary>
        CommunicationStatusMessage ReadHearingInstruments(EarSide side, EarSide satisfyUseSessionSide = EarSide.NO_EARS, bool isInTestMode = false);
        /// <summary>
        /// The second side argument has no default here and must always be given.
        /// </summary>
        CommunicationStatusMessage ReadADL(EarSide side, EarSide dateMismatchUseSessionSide);
        CommunicationStatusMessage SatisfyCompletionCheck(EarSide side);
        CommunicationStatusMessage UpdateDevice(CyveZo.Fuse.DeviceAccessLayer.DeviceUpdateData data);
        CommunicationStatusMessage DoFinalProgrammingOnInstruments();
        CommunicationStatusMessage LoadFromHost();
        /// <summary>
        /// Reports success as a bool, whereas LoadFromHost returns a CommunicationStatusMessage.
        /// </summary>
        bool SaveToHost(DeviceSaveOptions saveOption);
        void HandleFittingSoftwareClosing();
        void HandleFittingSoftwareStarting();
        void VerifyConnectionState();
        void UpdateCanConnect(EarSide side = EarSide.BOTH_EARS);
        /// <summary>
        /// validateBinauralFeatures defaults to true; pass false to remove a side's fitting without
        /// that check.
        /// </summary>
        void RemoveFittingForSide(EarSide side, bool validateBinauralFeatures = true);
        void ResetBinauralFeatures(EarSide side);
        void SetActiveProductsStateForSessionMisMatch(EarSide side);
        void ChooseDeviceAudiogram(EarSide side);
        /// <summary>
        /// Both devices are nullable, so either side can be passed as null; the overload below
        /// takes domain products instead.
        /// </summary>
        void CreateTempActiveProducts(DetectedDeviceInformation? rightDevice, DetectedDeviceInformation? leftDevice);
        void CreateTempActiveProducts(CyveZo.Fuse.DomainSupport.Product rightProduct, CyveZo.Fuse.DomainSupport.Product leftProduct);
        /// <summary>
        /// Takes the side being transferred from and the detected device information for the
        /// transfer.
        /// </summary>
        void CreateTempActiveProductSideTransfer(EarSide transferFromSide, DetectedDeviceInformation device);
        void SynchronizeTempToInstrument(EarSide side);
        /// <summary>
        /// reconfigureDevices defaults to true; pass false to reconfigure without the device step.
        /// </summary>
        void Reconfigure(CyveZo.Fuse.DomainSupport.Product rightNewProduct, CyveZo.Fuse.DomainSupport.Product leftNewProduct, bool reconfigureDevices = true);
        void ResetInstrument(EarSide side, bool fullReset);
        /// <summary>
        /// skipReadInfoSpace defaults to false, so the info space read is skipped only when asked.
        /// </summary>
        void DoPreReset(EarSide side, bool skipReadInfoSpace = false);
        /// <summary>
        /// failureCount defaults to 0, so a first call can leave it out and later calls can pass a
        /// running count.
        /// </summary>
        void DfsCalibrateAsync(EarSide side, int failureCount = 0);
        /// <summary>
        /// Takes no side, so it is not addressed to one ear.
        /// </summary>
        void CancelDfsCalibration();
        object GetFittingSoftWareDataItem(EarSide side, string featureId);
        /// <summary>
        /// The flag decides how a missing device is treated during the reconnect.
        /// </summary>
        void ReconnectAsync(bool ignoreMissingDevice);
        void RestoreSettingsAsync();
        void TransferTestSettingsAsync();
        void DisposeBackupObjects();
        /// <summary>
        /// The ready-for-test and restored states each come as a per-side getter and setter pair of
        /// methods rather than properties, because both take a side.
        /// </summary>
        bool IsReadyForTest(EarSide side);
        void SetIsReadyForTest(EarSide side, bool isReadyForTest);
        bool IsRestored(EarSide side);
        void SetIsRestored(EarSide side, bool isRestored);
        /// <summary>
        /// Test preferences are held per side as an ObservableList, which the setter below replaces
        /// as a whole list.
        /// </summary>
        ObservableList<CyveZo.Fuse.DomainSupport.Preference> GetTestPreferences(EarSide side);
        void SetTestPreferences(EarSide side, ObservableList<CyveZo.Fuse.DomainSupport.Preference> testPreferences);
        /// <summary>
        /// Takes the same DeviceSaveOptions as SaveToHost but returns nothing.
        /// </summary>
        void Save(DeviceSaveOptions option);
        /// <summary>
        /// Has the same return type as LoadFromHost and takes no arguments.
        /// </summary>
        CommunicationStatusMessage ExpressLoadFromHost();
    }
}
