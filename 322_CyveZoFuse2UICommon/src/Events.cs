using Prism.Events;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.OpenTok.Signals;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using System;

using DataReceivedEventArgs = CyveZo.XPlatform.RemoteCommunication.Contracts.DataReceivedEventArgs;

namespace CyveZo.Fuse2.UICommon
{
#region Fitting Flow Events

    /// <summary>
    /// Event published by SatisfyProgressSource to update SatisfyViewModel's ProgressBarValue
    /// </summary>
    public class SatisfyProgressChangedEvent : CyveZoFittingEvent<EventArgs<bool, EarSide>> { }

    /// <summary>
    /// Event published by AdaptiveNoiseManagementVolumeSource and NoiseManagementMusicSensitivitySource to update NoiseManagementTuningViewModel.
    /// </summary>
    public class AdjustedBinauralWLProgramsEvent : CyveZoFittingEvent<EventArgs<ProgramMismatchState>> { }

    /// <summary>
    /// Event published by AutomatedPrefsTuningViewModel to update RegularDataViewModel after AREM run is complete.
    /// </summary>
    public class RefreshAfterAutoREMEvent : CyveZoFittingEvent<EventArgs> { }

    /// <summary>
    /// Event event away product configuration changes.
    /// </summary>
    public class ProductConfigurationChangedEvent : PubSubEvent<EventArgs<EarSide, ObjectName>>
    {
    }

    /// <summary>
    /// Event raised when the sold state of an instrument changes.
    /// </summary>
    public class InstrumentSoldChangedEvent : PubSubEvent<EventArgs<EarSide>>
    {
    }

    /// <summary>
    /// Event event away clinican make a manual lock/unlock change
    /// </summary>
    public class LockedUnlockedToggleFlippedEvent : PubSubEvent<EventArgs>
    {
    }

    /// <summary>
    /// Event raised when the lock/unlock state of the instruments is updated.
    /// </summary>
    public class InstrumentLockUnlockUpdatedEvent : PubSubEvent<EventArgs<bool, bool>>
    {
    }

    /// <summary>
    /// Event event associated with starting and stopping a teleaudiology session
    /// </summary>
    public class TeleaudiologySessionEvent : PubSubEvent<ITeleAudiologyViewModel>
    {
    }

    /// <summary>
    /// Event associated with incoming data from device that needs to be handled. 
    /// </summary>
    public class TeleAudiologyDeviceDataReceivedEvent : CyveZoFittingEvent<DataReceivedEventArgs>
    {
    }

    /// <summary>
    /// Event associated with sending a signal to remote session using data channel. 
    /// Event data: DataChannel type and data to send over channel. 
    /// </summary>
    public class TeleAudiologySendRemoteDataEvent : CyveZoFittingEvent<EventArgs<DataChannel, object>>
    {

    }

    /// <summary>
    /// Event associated request a teleaudiology connection to be initialized
    /// </summary>
    public class TeleAudiologyStartConnectionEvent : CyveZoFittingEvent<EventArgs> { }

    /// <summary>
    /// Event published when teleaudiology status changes (established, terminated, etc).
    /// </summary>
    public class TeleaudiologyStatusChangedEvent : CyveZoFittingEvent<TeleaudiologyStatus>
    {
    }

    /// <summary>
    /// Event published when a sign-in ends; the payload tells whether the user is signed in.
    /// </summary>
    public class UserSignedInEvent : CyveZoFittingEvent<bool> { }

    /// <summary>
    /// Event published when the patient's consent has been submitted; the payload tells whether
    /// the patient consented.
    /// </summary>
    public class UserConsentedEvent : CyveZoFittingEvent<bool> { }

    /// <summary>
    /// Event published when the user has signed out.
    /// </summary>
    public class UserSignedOutEvent : CyveZoFittingEvent<bool> { }

    /// <summary>
    /// Event published when the cloud asks the user to sign in again; the payload tells whether the services are down.
    /// </summary>
    public class AuthenticationRequiredEvent : CyveZoFittingEvent<bool> { }

    /// <summary>
    /// Event published with the side whose hearing instrument connected or disconnected.
    /// </summary>
    public class ConnectionStatusChangedEvent : CyveZoFittingEvent<EarSide> { }

    /// <summary>
    /// Event published with the side whose product has become the active one.
    /// </summary>
    public class ProductActivatedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    /// <summary>
    /// Event published with the product pair chosen for the ears.
    /// </summary>
    public class ProductSelectedEvent : CyveZoFittingEvent<ProductSelection> { }

    /// <summary>
    /// Event published when remoe channel status changes.
    /// </summary>
    public class RemoteChannelStatusChangedEvent : CyveZoFittingEvent<RemoteChannelStatus>
    {
    }

    /// <summary>
    /// Event published when the UI state for tele audiology changes.
    /// </summary>
    public class UIStatusChangedEvent : CyveZoFittingEvent<bool>
    {
    }

    /// <summary>
    /// Sent by the UI whenever the parent Pediatrics has be changed in the prompts for pediatric audiograms.
    /// </summary>
    public class PediatricsAudiogramInputChangedEvent : CyveZoFittingEvent<EventArgs>
    { }

    /// <summary>
    /// Notifies tele audiology service to cancel connection loop.
    /// </summary>
    public class ConnectionCancelled : CyveZoFittingEvent<EventArgs>
    {
    }

    /// <summary>
    /// Notifies when client has accepted the side of a receiver.
    /// </summary>
    public class ReceiverAcceptedEvent : CyveZoFittingEvent<EarSide>
    {
    }

    /// <summary>
    /// Notifies when the receiver of a side has lost its connection.
    /// </summary>
    public class ReceiverConnectionLostEvent : CyveZoFittingEvent<EarSide>
    {
    }

    /// <summary>
    /// Event requesting a transition related to in-situ measurement.
    /// </summary>
    public class InsituTransitionEvent : PubSubEvent<string>
    {
    }
    /// <summary>
    /// Published through CyveZoFittingEvent, like the other fitting-flow events, rather than a
    /// bare PubSubEvent. The payload carries only the EarSide whose in-situ audiogram changed, so
    /// subscribers must look up the new values themselves.
    /// </summary>
    public class InsituAudiogramChangedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }
    /// <summary>
    /// Raised per ear, and the EarSide in the payload names that ear. A binaural change can
    /// therefore arrive as two separate publications, and handlers should tolerate running once for
    /// each side.
    /// </summary>
    public class AlternateEnvironmentSet : CyveZoFittingEvent<EventArgs<EarSide>> { }
    /// <summary>
    /// The payload is a single bool with no ear or context attached. Subscribers get only the flag,
    /// so any state it toggles must be tracked by the subscriber between publications.
    /// </summary>
    public class TAWrappedActionEvent : CyveZoFittingEvent<bool>
    { }
    /// <summary>
    /// The bool payload is read as an on/off switch for view-model updates. A publisher that sends
    /// true should also send a matching false, or subscribers that honour it stay paused.
    /// </summary>
    public class PauseViewModelUpdatesEvent: CyveZoFittingEvent<bool>
    { }

    /// <summary>
    /// Event published when a connection is terminated via unplugging or terminating connection
    /// </summary>
    public class ConnectionTerminatedEvent : PubSubEvent { }

    /// <summary>
    /// Event published when the audiogram page closes (the pediatric audiogram inputs then ask to recalculate)
    /// </summary>
    public class AudiogramPageClosingEvent : PubSubEvent { }

    /// <summary>
    /// Event published when a cloud call finds no internet connection (true when found before the call)
    /// </summary>
    public class InternetConnectionLostEvent : PubSubEvent<object> { }

    /// <summary>
    /// Event published when beep test is activated/deactivated
    /// </summary>
    public class BeepInProgressEvent : PubSubEvent<bool> { }

    /// <summary>
    /// Event triggered when navigation and other controls needs to be disabled
    /// </summary>
    public class NavigationAndControlsAccessChangedEvent : PubSubEvent<bool> { }

    /// <summary>
    /// Event triggered when MainSystem content has been loaded.
    /// </summary>
    public class MainSystemContentLoadedEvent : PubSubEvent
    {
    }

    /// <summary>
    /// Event triggered when DFS is recalculated.
    /// </summary>
    public class DFSValueRecalculatedEvent : CyveZoFittingEvent<EventArgs<EarSide>>
    {
    }

    /// <summary>
    /// Event triggered when TXSide is being changed.
    /// </summary>
    public class TxSideChangedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    /// <summary>
    /// Event triggered when Fitting Type is being updated.
    /// </summary>
    public class FittingTypeChangedEvent : CyveZoFittingEvent<EventArgs<FittingTypes, FittingTypes>> { }

    /// <summary>
    /// Event triggered when low frequency gain restriction is triggered
    /// </summary>
    public class LowFrequencyGainRestrictionTriggeredEvent : CyveZoFittingEvent<EventArgs<EarSide>> {}

    /// <summary>
    /// Event triggered when snackbar needs to be closed 
    /// </summary>
    public class SnackbarCloseRequestedEvent : PubSubEvent {}

    /// <summary>
    /// Event triggered when patient is loaded
    /// </summary>
    public class PatientLoadedEvent : PubSubEvent
    {
    }

    /// <summary>
    /// The payload is a plain EventArgs with no data, so the event says only that a dome changed.
    /// Subscribers must reread the current dome state rather than expect it in the event.
    /// </summary>
    public class DomeUpdatedEvent : CyveZoFittingEvent<EventArgs> { }
    /// <summary>
    /// The string payload identifies the device that was added. It is the same payload type that
    /// CommunicationDeviceRemoved uses, so subscribers can match additions and removals by that
    /// string.
    /// </summary>
    public class CommunicationDeviceAdded : CyveZoFittingEvent<string>
    {
    }

    /// <summary>
    /// The string payload should equal the one sent by CommunicationDeviceAdded for the same
    /// device. Otherwise subscribers cannot find the entry to remove.
    /// </summary>
    public class CommunicationDeviceRemoved : CyveZoFittingEvent<string>
    {
    }

    /// <summary>
    /// Event to stop auto-fit from searching for HI  
    /// </summary>
    public class SearchForHiEvent : CyveZoFittingEvent<bool> { }

    /// <summary>
    /// Event to toggle page exit active state and related UI
    /// </summary>
    public class PageExitRequestedEvent : CyveZoFittingEvent<EventArgs<string, Action>>
    {
    }
    /// <summary>
    /// Event to disable page exit
    /// </summary>
    public class PageExitResponseEvent : CyveZoFittingEvent<GenericEventArgs<string, bool, Action>>
    {
    }

    /// <summary>
    /// Event to request connection with client
    /// </summary>
    public class RequestConnectionEvent : PubSubEvent
    {
    }

    /// <summary>
    /// Event to request Auto Fit
    /// </summary>
    public class RequestAutoFitEvent : PubSubEvent<bool>
    {
    }

    #endregion

#region Domain Events

    /// <summary>
    /// The current program of a side changed.
    /// </summary>
    public class CurrentProgramChangedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    /// <summary>
    /// The compression mode of a side's current program changed.
    /// </summary>
    public class CurrentCompressionModeChangedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    /// <summary>
    /// A feature of a side's current program changed; the string is the feature id.
    /// </summary>
    public class CurrentProgramFeatureChangedEvent : CyveZoFittingEvent<EventArgs<EarSide, string>> { }

    /// <summary>
    /// The MPO curve of a side's current program changed.
    /// </summary>
    public class CurrentProgramMPOChangedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    /// <summary>
    /// The target curves of a side's current program changed.
    /// </summary>
    public class CurrentProgramTargetChangedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    /// <summary>
    /// The TSG output of a side's current program changed.
    /// </summary>
    public class CurrentProgramTsgOutPutChangedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    /// <summary>
    /// The gains of a side changed.
    /// </summary>
    public class GainChangedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    /// <summary>
    /// The gain clamping of a side changed.
    /// </summary>
    public class GainClampingChangedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    /// <summary>
    /// The satisfy progress of a side completed.
    /// </summary>
    public class SatisfyProgressCompletedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    /// <summary>
    /// A fine-tuning solution was applied to a side; the string names it.
    /// </summary>
    public class SolutionAppliedEvent : CyveZoFittingEvent<EventArgs<EarSide, string>> { }

    /// <summary>
    /// An instrument feature of a side changed; the string is the feature id.
    /// </summary>
    public class InstrumentFeatureChangedEvent : CyveZoFittingEvent<EventArgs<EarSide, string>> { }

    /// <summary>
    /// The receiver connection of the sides changed.
    /// </summary>
    public class ReceiverConnectionStatusChangedEvent : CyveZoFittingEvent<EarSide> { }

    /// <summary>
    /// The instrument of the sides was put in its charger.
    /// </summary>
    public class HearingInstrumentInChargerEvent : CyveZoFittingEvent<EarSide> { }

    /// <summary>
    /// A side was muted or unmuted.
    /// </summary>
    public class MuteChangedEvent : CyveZoFittingEvent<EventArgs<EarSide, bool>> { }

    /// <summary>
    /// The domain data of a side started loading.
    /// </summary>
    public class DomainDataLoadingEventStarted : CyveZoFittingEvent<EventArgs<EarSide>> { }

    /// <summary>
    /// The feedback calibration of a side completed.
    /// </summary>
    public class DFSCalibrationCompletedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    /// <summary>
    /// The feedback calibration progressed; the number is its percentage.
    /// </summary>
    public class DFSProgessChangedEvent : CyveZoFittingEvent<int> { }

    /// <summary>
    /// Feedback logging was switched on or off.
    /// </summary>
    public class DfsLoggingToggledEvent : CyveZoFittingEvent<EventArgs> { }

    /// <summary>
    /// The ear-to-ear settings changed.
    /// </summary>
    public class EarToEarChangedEvent : CyveZoFittingEvent<EventArgs> { }

    /// <summary>
    /// TSG is on while the instrument microphone of a side is off.
    /// </summary>
    public class TsgOnHiMicOffEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    /// <summary>
    /// The host started loading its data.
    /// </summary>
    public class HostLoadStartedEvent : CyveZoFittingEvent<object> { }

    /// <summary>
    /// The host loaded its patient.
    /// </summary>
    public class HostPatientLoadedEvent : CyveZoFittingEvent<EventArgs> { }

    /// <summary>
    /// Saving started.
    /// </summary>
    public class SaveStartedEvent : CyveZoFittingEvent<EventArgs> { }

    /// <summary>
    /// The data logging of an instrument was read.
    /// </summary>
    public class ADLReadEvent : CyveZoFittingEvent<CyveZo.Fuse3.Shared.Common.ADLEventArgs> { }

    /// <summary>
    /// The battery level of an instrument changed.
    /// </summary>
    public class BatteryLevelChangedEvent : CyveZoFittingEvent<CyveZo.Fuse3.Shared.Common.BatteryLevelEventArgs> { }

    /// <summary>
    /// The communication device in use changed.
    /// </summary>
    public class CommunicationDeviceChangedEvent : CyveZoFittingEvent<EventArgs<CyveZo.Fuse3.Shared.Common.CommunicationDeviceTypes>> { }

    /// <summary>
    /// An instrument was detected.
    /// </summary>
    public class DeviceDetectedEvent : CyveZoFittingEvent<EventArgs<CyveZo.Fuse3.Shared.Common.IDeviceInformation>> { }

    /// <summary>
    /// A remote-service request was launched.
    /// </summary>
    public class RemoteServiceRequestLaunched : CyveZoFittingEvent<CyveZo.Fuse3.Shared.Common.RemoteServiceRequestModel> { }

    /// <summary>
    /// Saving to a side completed, with its result.
    /// </summary>
    public class SaveUICompletedEvent : CyveZoFittingEvent<EventArgs<EarSide, CyveZo.Fuse3.Shared.Common.CommunicationStatusMessage>> { }

    /// <summary>
    /// The signal strength of an instrument changed.
    /// </summary>
    public class SignalStrengthChangedEvent : CyveZoFittingEvent<CyveZo.Fuse3.Shared.Common.SignalStrengthEventArgs> { }

    /// <summary>
    /// The response curves of a side's current program changed.
    /// </summary>
    public class CurrentProgramResponseChangedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    /// <summary>
    /// A program of a side was fitted; the number is the program index.
    /// </summary>
    public class ProgramFittedEvent : CyveZoFittingEvent<EventArgs<EarSide, int>> { }

    /// <summary>
    /// The initial fit of a side started.
    /// </summary>
    public class InitialFitStartedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    /// <summary>
    /// The initial fit of a side completed.
    /// </summary>
    public class InitialFitCompletedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    /// <summary>
    /// Satisfy was enabled or disabled on a side.
    /// </summary>
    public class SatisfyEnabledChangedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    /// <summary>
    /// The instruments were read.
    /// </summary>
    public class InstrumentReadCompletedEvent : CyveZoFittingEvent<EventArgs> { }

    /// <summary>
    /// The product of a side was cleared.
    /// </summary>
    public class ProductClearedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    /// <summary>
    /// The connection to the instruments of the sides was established.
    /// </summary>
    public class ConnectionEstablishedEvent : CyveZoFittingEvent<EarSide> { }

    /// <summary>
    /// The connection to the instruments of the sides was lost.
    /// </summary>
    public class ConnectionLostEvent : CyveZoFittingEvent<EarSide> { }

    /// <summary>
    /// The domain data of a side finished loading.
    /// </summary>
    public class DomainDataLoadingEventCompleted : CyveZoFittingEvent<EventArgs<EarSide>> { }

    /// <summary>
    /// The host data was processed.
    /// </summary>
    public class HostDataProcessedEvent : CyveZoFittingEvent<EventArgs> { }

    /// <summary>
    /// Saving completed.
    /// </summary>
    public class SaveCompletedEvent : CyveZoFittingEvent<EventArgs> { }

    /// <summary>
    /// A save to the instruments started or ended (its action info type), for the instruments' lock status.
    /// </summary>
    public class SaveToInstrumentEvent : CyveZoFittingEvent<EventArgs<object>> { }

    #endregion
}
