using System;
using System.ComponentModel;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.RemoteCommunication.Contracts;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces
{
    /// <summary>
    /// Interface for the Domain Event handler.
    /// </summary>
    public interface IFittingAPIDomainEventHandler : IDisposable
    {
        /// <summary>
        /// Occurs when [accepted receiver set event].
        /// </summary>
        event EventHandler<EarSide> AcceptedReceiverSetEvent;

        /// <summary>
        /// Occurs when [adjusted binaural wl programs].
        /// </summary>
        event EventHandler<EventArgs<ProgramMismatchState>> AdjustedBinauralWLPrograms;

        /// <summary>
        /// Occurs when [ADL changed].
        /// </summary>
        event EventHandler<ADLEventArgs> ADLChanged;

        /// <summary>
        /// Occurs when [alternate environment set].
        /// </summary>
        event EventHandler<EventArgs<EarSide>> AlternateEnvironmentSet;

        /// <summary>
        /// Occurs when battery level status changed.
        /// </summary>
        event EventHandler<BatteryLevelEventArgs> BatteryLevelChanged;

        /// <summary>
        ///  Occurs when the communication device type changed.
        /// </summary>
        event EventHandler<EventArgs<CommunicationDeviceTypes>> CommunicationDeviceChanged;

        /// <summary>
        /// Occurs when [connection established event].
        /// </summary>
        event EventHandler<EarSide> ConnectionEstablishedEvent;

        /// <summary>
        /// Occurs when [connection lost event].
        /// </summary>
        event EventHandler<EarSide> ConnectionLostEvent;

        /// <summary>
        /// Occurs when HI is detected to be in charger in status event.
        /// </summary>
        event EventHandler<EarSide> HearingInstrumentInChargerEvent;

        /// <summary>
        /// Occurs when [connection status changed event].
        /// </summary>
        event EventHandler<EarSide> ConnectionStatusChangedEvent;

        /// <summary>
        /// Occurs when [current compression mode changed].
        /// </summary>
        event EventHandler<EventArgs<EarSide>> CurrentCompressionModeChanged;

        /// <summary>
        /// Occurs when [current program changed].
        /// </summary>
        event EventHandler<EventArgs<EarSide>> CurrentProgramChanged;

        /// <summary>
        /// Occurs when [current program feature changed].
        /// </summary>
        event EventHandler<EventArgs<EarSide, string>> CurrentProgramFeatureChanged;

        /// <summary>
        /// Occurs when [current program mpo changed].
        /// </summary>
        event EventHandler<EventArgs<EarSide>> CurrentProgramMPOChanged;

        /// <summary>
        /// Occures when response data changed.
        /// </summary>
        event EventHandler<EventArgs<EarSide>> CurrentProgramResponseChanged;

        /// <summary>
        /// Occurs when [current program target changed].
        /// </summary>
        event EventHandler<EventArgs<EarSide>> CurrentProgramTargetChanged;

        /// <summary>
        /// Raised per ear when the tone-generator output of the current program changes; the
        /// payload carries only the side, so handlers must read the new output back themselves.
        /// </summary>
        event EventHandler<EventArgs<EarSide>> CurrentProgramTsgOutPutChanged;

        /// <summary>
        /// Occurs when [device detected event].
        /// </summary>
        event EventHandler<EventArgs<IDeviceInformation>> DeviceDetectedEvent;

        /// <summary>
        /// Occurs when [Dfs Calibration completed].
        /// </summary>
        event EventHandler<EventArgs<EarSide>> DfsCalibrationCompleted;

        /// <summary>
        /// Occurs when DFS is toggled.
        /// </summary>
        event EventHandler DfsLoggingToggled;

        /// <summary>
        /// Occurs when DFS percentage is updated.
        /// </summary>
        event ProgressChangedEventHandler DfsProgressChanged;

        /// <summary>
        /// Occurs when [Domain data loading event completed].
        /// </summary>
        event EventHandler<EventArgs<EarSide>> DomainDataLoadingEventCompleted;

        /// <summary>
        /// Occurs when [Domain data loading event started].
        /// </summary>
        event EventHandler<EventArgs<EarSide>> DomainDataLoadingEventStarted;

        /// <summary>
        /// Occurs when [EarToEar changed].
        /// </summary>
        event EventHandler EarToEarChanged;

        /// <summary>
        /// Occurs when the gain changes.
        /// </summary>
        event EventHandler<EventArgs<EarSide>> GainChanged;

        /// <summary>
        /// Occurs when [host data changed].
        /// </summary>
        event EventHandler HostDataChanged;

        /// <summary>
        /// Occurs when [host fitting data processed].
        /// </summary>
        event EventHandler HostFittingDataProcessed;

        /// <summary>
        /// Occurs when [host load completed].
        /// </summary>
        event EventHandler HostLoadCompleted;

        /// <summary>
        /// event to signal host load patient is loaded.
        /// </summary>
        event EventHandler HostPatientLoaded;

        /// <summary>
        /// Occurs when [Host Load started event].
        /// </summary>
        event EventHandler HostLoadStarted;

        /// <summary>
        /// Occurs when [initial fit started].
        /// </summary>
        event EventHandler<EventArgs<EarSide>> InitialFitStarted;

        /// <summary>
        /// Occurs when [initial fit completed].
        /// </summary>
        event EventHandler<EventArgs<EarSide>> InitialFitCompleted;

        /// <summary>
        /// Occurs when [In-Si tone completed].
        /// </summary>
        event EventHandler<EventArgs<EarSide>> InSituOnToneIsDone;

        /// <summary>
        /// Occurs when [in-si talk over started].
        /// </summary>
        event EventHandler<EventArgs<EarSide>> InSituTalkOverStarted;

        /// <summary>
        /// Occurs when [in-si talk over stopped].
        /// </summary>
        event EventHandler<EventArgs<EarSide>> InSituTalkOverStopped;

        /// <summary>
        /// Occurs when [instrument feature changed].
        /// </summary>
        event EventHandler<EventArgs<EarSide, string>> InstrumentFeatureChanged;

        /// <summary>
        /// Occurs when [instrument read completed].
        /// </summary>
        event EventHandler InstrumentReadCompleted;

        /// <summary>
        /// Occurs when [low battery event].
        /// </summary>
        event EventHandler<EarSide> LowBatteryEvent;

        /// <summary>
        /// Occurs when mute is changed.
        /// </summary>
        event EventHandler<EventArgs<EarSide, bool>> MuteChanged;

        /// <summary>
        /// Event to signal that the Noah environment has made a disconnect request
        /// due to a hearing aid replacement.
        /// </summary>
        event EventHandler NoahDisconnectRequested;

        /// <summary>
        /// Event to signal NOAH host audiograms changed from NOAH side
        /// </summary>
        event EventHandler NoahHostAudiogramChanged;

        /// <summary>
        /// Event to signal that the Noah environment has made a switch patient request.
        /// </summary>
        event EventHandler NoahSwitchPatientRequested;

        /// <summary>
        /// Occurs whenever the pediatrics audiogram input is changed.
        /// </summary>
        event EventHandler<EventArgs> PediatricsAudiogramInputChanged;

        /// <summary>
        /// Occurs when [product activated].
        /// </summary>
        event EventHandler<EventArgs<EarSide>> ProductActivated;

        /// <summary>
        /// Occurs when [product cleared].
        /// </summary>
        event EventHandler<EventArgs<EarSide>> ProductCleared;

        /// <summary>
        /// Occurs when [program fitted].
        /// Returns EarSide and ProgramIndex.
        /// </summary>
        event EventHandler<EventArgs<EarSide, int>> ProgramFitted;

        /// <summary>
        /// Occurs when [receiver Type detection]
        /// </summary>
        event EventHandler<EarSide> ReceiverStatusChangedtEvent;

        /// <summary>
        /// Occur when REM measurement automatically performed
        /// </summary>
        event EventHandler<EventArgs> RefreshAfterAutoREM;

        /// <summary>
        /// Occurs when [remote channel status changed].
        /// </summary>
        event EventHandler<RemoteChannelStatus> RemoteChannelStatusChanged;

        /// <summary>
        /// Occurs when remote service request launched.
        /// </summary>
        event EventHandler<RemoteServiceRequestModel> RemoteServiceRequestLaunched;

        /// <summary>
        /// Occurs when [satisfy enabled changed].
        /// </summary>
        event EventHandler<EventArgs<EarSide>> SatisfyEnabledChanged;

        /// <summary>
        /// Occurs when [satisfy progress changed].
        /// </summary>
        event EventHandler<EventArgs<bool, EarSide>> SatisfyProgressChanged;


        /// <summary>
        /// Occurs when [satisfy progress completed].
        /// </summary>
        event EventHandler<EventArgs<EarSide>> SatisfyProgressCompleted;

        /// <summary>
        /// Occurs when [fromSession]
        /// </summary>
        event EventHandler<EventArgs<EarSide, CommunicationStatusMessage>> SaveCompleted;

        /// <summary>
        /// Occurs when [fromUI]
        /// </summary>
        event EventHandler<EventArgs<EarSide, CommunicationStatusMessage>> SaveUICompleted;

        /// <summary>
        /// Occurs when save has started.
        /// </summary>
        event EventHandler<EventArgs<EarSide>> SaveStarted;

        /// <summary>
        /// Occurs when [session audiogram changed].
        /// </summary>
        event EventHandler<EventArgs<EarSide>> SessionAudiogramChanged;

        /// <summary>
        /// Occurs when single/dual receiver status has changed or link to host computer timed out.
        /// </summary>
        event EventHandler<SignalStrengthEventArgs> SignalStrengthChanged;

        /// <summary>
        /// Occurs when [solution applied].
        /// </summary>
        event EventHandler<EventArgs<EarSide, string>> SolutionApplied;

        /// <summary>
        /// Occurs after a change of: general, hearing type, pediatric fitting rule.
        /// </summary>
        event EventHandler<EventArgs<RulePrefValue>> TargetRuleChanged;

        /// <summary>
        /// wrap up action for teleaudiology
        /// true : success
        /// false : fail
        /// </summary>
        event EventHandler<bool> TAWrappedAction;

        /// <summary>
        /// Occurs when teleaudiology device data is received throug httpclient bx
        /// </summary>
        event EventHandler<DataReceivedEventArgs> TeleAudiologyDeviceDataReceived;

        /// <summary>
        /// Occurs when teleaudiology status is changed
        /// </summary>
        event EventHandler<TeleaudiologyStatus> TeleaudiologyStatusChanged;

        /// <summary>
        /// Occurs when the TSG emits a tone but the internalmic is off
        /// </summary>
        event EventHandler<EventArgs<EarSide>> TsgOnHiMicOffEvent;

        /// <summary>
        /// The bool carries the new UI status; the contract gives no other meaning to true or
        /// false, so handlers should rely only on what the raiser documents.
        /// </summary>
        event EventHandler<bool> UIStatusChanged;

        /// <summary>
        /// Raised per ear after the DFS value has been recalculated, separate from
        /// DfsCalibrationCompleted, so listeners of one do not see the other.
        /// </summary>
        event EventHandler<EventArgs<EarSide>> DFSValueRecalculated;

        /// <summary>
        /// Raised with the ear side whose transmit side changed; handlers read the new state from
        /// the session rather than from the arguments.
        /// </summary>
        event EventHandler<EventArgs<EarSide>> TxSideChanged;

        /// <summary>
        /// Carries two fitting types; the order of the pair is fixed by the raiser, so handlers
        /// must not swap them when comparing the old and new values.
        /// </summary>
        event EventHandler<EventArgs<FittingTypes, FittingTypes>> FittingTypeChanged;

        /// <summary>
        /// Raised per ear when a low-frequency gain restriction takes effect, so gain views can
        /// refresh after the device limits the gains.
        /// </summary>
        event EventHandler<EventArgs<EarSide>> LowFrequencyGainRestrictionTriggered;

        /// <summary>
        /// Added and removed carry only a string identifier for the communication device;
        /// subscribers must match on that string to pair an add with its remove.
        /// </summary>
        event EventHandler<string> CommunicationDeviceAdded;
        event EventHandler<string> CommunicationDeviceRemoved;
    }
}
