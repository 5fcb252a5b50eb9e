/*
 * Acts as a single event hub for the fitting domain. Code inside the assembly calls the internal
 * Raise methods, and each one forwards its sender and payload to the matching public event, so
 * subscribers attach in one place instead of on each source. The class keeps no state besides the
 * event delegate fields. Each Raise method reads its field through the null-conditional operator,
 * so raising an event with no subscribers does nothing, and handlers run synchronously on the
 * calling thread. Dispose assigns null to the event fields it lists, which drops the subscriber
 * references held there.
 */
using System;
using System.ComponentModel;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using ADLEventArgs = CyveZo.Fuse3.Shared.Common.ADLEventArgs;
using EventArgs = System.EventArgs;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// The class has no access modifier, so it is internal. Code outside this assembly reaches it
    /// only through its interfaces, and because the Raise methods are internal too, only code in
    /// the assembly can fire these events.
    /// </summary>
    class FittingAPIDomainEventHandler: IFittingAPIDomainEventHandler, IDisposable
    {
        /// <summary>
        /// Payloads come in two shapes. Some events pass the value itself (EarSide, bool, string or
        /// a status object) as the generic argument, and others wrap it in EventArgs&lt;...&gt;. A
        /// handler must match the declared type exactly: an EventHandler&lt;EarSide&gt; cannot
        /// attach to CurrentProgramChanged, which carries EventArgs&lt;EarSide&gt;.
        /// </summary>
        public event EventHandler<EarSide> AcceptedReceiverSetEvent;
        public event EventHandler<EventArgs<ProgramMismatchState>> AdjustedBinauralWLPrograms;
        public event EventHandler<ADLEventArgs> ADLChanged;
        public event EventHandler<EventArgs<EarSide>> AlternateEnvironmentSet;
        public event EventHandler<BatteryLevelEventArgs> BatteryLevelChanged;
        public event EventHandler<EventArgs<CommunicationDeviceTypes>> CommunicationDeviceChanged;
        public event EventHandler<EarSide> ConnectionEstablishedEvent;
        public event EventHandler<EarSide> ConnectionLostEvent;
        public event EventHandler<EarSide> HearingInstrumentInChargerEvent;
        public event EventHandler<EarSide> ConnectionStatusChangedEvent;
        public event EventHandler<EventArgs<EarSide>> CurrentCompressionModeChanged;
        public event EventHandler<EventArgs<EarSide>> CurrentProgramChanged;
        /// <summary>
        /// The string travels as the second type argument next to the side. What it names is
        /// decided by whoever calls the Raise method, since this class only forwards it.
        /// </summary>
        public event EventHandler<EventArgs<EarSide, string>> CurrentProgramFeatureChanged;
        public event EventHandler<EventArgs<EarSide>> CurrentProgramMPOChanged;
        public event EventHandler<EventArgs<EarSide>> CurrentProgramResponseChanged;
        public event EventHandler<EventArgs<EarSide>> CurrentProgramTargetChanged;
        public event EventHandler<EventArgs<EarSide>> CurrentProgramTsgOutPutChanged;
        public event EventHandler<EventArgs<IDeviceInformation>> DeviceDetectedEvent;

        public event EventHandler<EventArgs<EarSide>> DfsCalibrationCompleted;
        public event EventHandler DfsLoggingToggled;
        /// <summary>
        /// Uses the ComponentModel delegate rather than EventHandler&lt;T&gt;, so subscribers
        /// receive ProgressChangedEventArgs and read the value from its ProgressPercentage
        /// property.
        /// </summary>
        public event ProgressChangedEventHandler DfsProgressChanged;
        public event EventHandler<EventArgs<EarSide>> DomainDataLoadingEventCompleted;
        public event EventHandler<EventArgs<EarSide>> DomainDataLoadingEventStarted;
        public event EventHandler EarToEarChanged;
        public event EventHandler<EventArgs<EarSide>> GainChanged;
        public event EventHandler HostDataChanged;
        public event EventHandler HostFittingDataProcessed;
        public event EventHandler HostLoadCompleted;
        public event EventHandler HostPatientLoaded;
        public event EventHandler HostLoadStarted;
        public event EventHandler<EventArgs<EarSide>> InitialFitStarted;
        public event EventHandler<EventArgs<EarSide>> InitialFitCompleted;
        public event EventHandler<EventArgs<EarSide>> InSituOnToneIsDone;
        public event EventHandler<EventArgs<EarSide>> InSituTalkOverStarted;
        public event EventHandler<EventArgs<EarSide>> InSituTalkOverStopped;
        public event EventHandler<EventArgs<EarSide, string>> InstrumentFeatureChanged;
        public event EventHandler InstrumentReadCompleted;
        public event EventHandler<EarSide> LowBatteryEvent;
        public event EventHandler<EventArgs<EarSide, bool>> MuteChanged;
        public event EventHandler NoahDisconnectRequested;
        public event EventHandler NoahHostAudiogramChanged;
        public event EventHandler NoahHostClosing;
        public event EventHandler NoahHostItemRemoved;
        public event EventHandler NoahSwitchPatientRequested;
        public event EventHandler<System.EventArgs> PediatricsAudiogramInputChanged;
        public event EventHandler<EventArgs<EarSide>> ProductActivated;
        public event EventHandler<EventArgs<EarSide>> ProductCleared;
        public event EventHandler<EventArgs<EarSide, int>> ProgramFitted;
        /// <summary>
        /// Fired by RaiseReceiverStatusChangedEvent. Subscribers must attach under the event name
        /// exactly as declared here, which differs from the method name.
        /// </summary>
        public event EventHandler<EarSide> ReceiverStatusChangedtEvent;
        public event EventHandler<System.EventArgs> RefreshAfterAutoREM;
        public event EventHandler<RemoteChannelStatus> RemoteChannelStatusChanged;
        public event EventHandler<RemoteServiceRequestModel> RemoteServiceRequestLaunched;
        public event EventHandler<EventArgs<EarSide>> SatisfyEnabledChanged;
        /// <summary>
        /// The type arguments are in the order bool then EarSide, the reverse of MuteChanged's
        /// EarSide then bool. Handlers for the two events therefore cannot share the same argument
        /// type.
        /// </summary>
        public event EventHandler<EventArgs<bool, EarSide>> SatisfyProgressChanged;
        public event EventHandler<EventArgs<EarSide>> SatisfyProgressCompleted;
        public event EventHandler<EventArgs<EarSide, CommunicationStatusMessage>> SaveCompleted;
        public event EventHandler<EventArgs<EarSide, CommunicationStatusMessage>> SaveUICompleted;
        public event EventHandler<EventArgs<EarSide>> SaveStarted;
        public event EventHandler<EventArgs<EarSide>> SessionAudiogramChanged;
        public event EventHandler<SignalStrengthEventArgs> SignalStrengthChanged;
        public event EventHandler<EventArgs<EarSide, string>> SolutionApplied;
        public event EventHandler<EventArgs<RulePrefValue>> TargetRuleChanged;
        public event EventHandler<bool> TAWrappedAction;
        /// <summary>
        /// Fired by RaiseDeviceDataReceived, whose name does not match this event's name. Search by
        /// the method name when tracing where it originates.
        /// </summary>
        public event EventHandler<DataReceivedEventArgs> TeleAudiologyDeviceDataReceived;
        public event EventHandler<TeleaudiologyStatus> TeleaudiologyStatusChanged;
        public event EventHandler<EventArgs<EarSide>> TsgOnHiMicOffEvent;
        public event EventHandler<bool> UIStatusChanged;

        public event EventHandler<EventArgs<EarSide>> DFSValueRecalculated;
        public event EventHandler<EventArgs<EarSide>> TxSideChanged;
        /// <summary>
        /// Carries two FittingTypes values. Which one comes first, and what each means, is set by
        /// the caller of RaiseFittingTypeChanged, because this class passes the pair through
        /// untouched.
        /// </summary>
        public event EventHandler<EventArgs<FittingTypes,FittingTypes>> FittingTypeChanged;
        public event EventHandler<EventArgs<EarSide>> LowFrequencyGainRestrictionTriggered;
        public event EventHandler<string> CommunicationDeviceAdded;
        public event EventHandler<string> CommunicationDeviceRemoved;


        /// <summary>
        /// Assigning null to a field-like event removes every handler attached to it in one step.
        /// This object then stops keeping those subscribers reachable, and later Raise calls for
        /// the cleared events do nothing. The body only writes null, so calling Dispose twice is
        /// harmless, and a later += simply starts a new invocation list. An event added to the
        /// class is cleared here only if it is also added to this list.
        /// </summary>
        public void Dispose()
        {
            AcceptedReceiverSetEvent = null;
            AdjustedBinauralWLPrograms = null;
            ADLChanged = null;
            AlternateEnvironmentSet = null;
            BatteryLevelChanged = null;
            CommunicationDeviceChanged = null;
            ConnectionEstablishedEvent = null;
            ConnectionLostEvent = null;
            HearingInstrumentInChargerEvent = null;
            ConnectionStatusChangedEvent = null;
            CurrentCompressionModeChanged = null;
            CurrentProgramChanged = null;
            CurrentProgramFeatureChanged = null;
            CurrentProgramMPOChanged = null;
            CurrentProgramResponseChanged = null;
            CurrentProgramTargetChanged = null;
            CurrentProgramTsgOutPutChanged = null;
            DeviceDetectedEvent = null;
            DfsCalibrationCompleted = null;
            DfsLoggingToggled = null;
            DfsProgressChanged = null;
            DomainDataLoadingEventCompleted = null;
            DomainDataLoadingEventStarted = null;
            EarToEarChanged = null;
            GainChanged = null;
            HostDataChanged = null;
            HostFittingDataProcessed = null;
            HostLoadCompleted = null;
            HostLoadStarted = null;
            InitialFitStarted = null;
            InitialFitCompleted = null;
            InSituOnToneIsDone = null;
            InSituTalkOverStarted = null;
            InSituTalkOverStopped = null;
            InstrumentFeatureChanged = null;
            InstrumentReadCompleted = null;
            LowBatteryEvent = null;
            MuteChanged = null;
            NoahDisconnectRequested = null;
            NoahHostAudiogramChanged = null;
            NoahHostClosing = null;
            NoahHostItemRemoved = null;
            NoahSwitchPatientRequested = null;
            PediatricsAudiogramInputChanged = null;
            ProductActivated = null;
            ProductCleared = null;
            ProgramFitted = null;
            ReceiverStatusChangedtEvent = null;
            RefreshAfterAutoREM = null;
            RemoteChannelStatusChanged = null;
            RemoteServiceRequestLaunched = null;
            SatisfyEnabledChanged = null;
            SatisfyProgressChanged = null;
            SatisfyProgressCompleted = null;
            SaveCompleted = null;
            SaveUICompleted = null;
            SaveStarted = null;
            SessionAudiogramChanged = null;
            SignalStrengthChanged = null;
            SolutionApplied = null;
            TargetRuleChanged = null;
            TAWrappedAction = null;
            TeleAudiologyDeviceDataReceived = null;
            TeleaudiologyStatusChanged = null;
            TsgOnHiMicOffEvent = null;
            UIStatusChanged = null;
            DFSValueRecalculated = null;
            TxSideChanged = null;
            FittingTypeChanged = null;
            LowFrequencyGainRestrictionTriggered = null;


        }




        /// <summary>
        /// Passes the EarSide value itself as the event argument, with no wrapper object. The
        /// sender is forwarded unchanged, so subscribers see the object that called this method
        /// rather than the hub.
        /// </summary>
        internal void RaiseAcceptedReceiverSetEvent(object sender, EarSide side)
        {
            // The ?. operator reads the delegate field once and invokes that reference. A handler
            // removed on another thread between the check and the call therefore cannot cause a
            // NullReferenceException, and with no subscribers the call is skipped.
            AcceptedReceiverSetEvent?.Invoke(sender, side);
        }

        internal void RaiseAdjustedBinauralWLPrograms(object sender, EventArgs<ProgramMismatchState> e)
        {
            // If a subscriber throws, the remaining handlers in the invocation list do not run.
            // The exception propagates out of this method to the code that raised the event, since
            // nothing here catches it.
            AdjustedBinauralWLPrograms?.Invoke(sender, e);

        }

        internal void RaiseADLChanged(object sender, ADLEventArgs e)
        {
            ADLChanged?.Invoke(sender, e);
        }

        internal void RaiseAlternateEnvironmentSet(object sender, EventArgs<EarSide> e)
        {
            AlternateEnvironmentSet?.Invoke(sender, e);
        }

        internal void RaiseBatteryLevelChangedEvent(object sender, BatteryLevelEventArgs e)
        {
            BatteryLevelChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Unlike most Raise methods, this one takes the bare enum and builds the
        /// EventArgs&lt;CommunicationDeviceTypes&gt; wrapper itself, so callers never construct it.
        /// </summary>
        internal void RaiseCommunicationDeviceChanged(object sender, CommunicationDeviceTypes type)
        {
            CommunicationDeviceChanged?.Invoke(sender, new EventArgs<CommunicationDeviceTypes>(type));
        }

        internal void RaiseConnectionEstablishedEvent(object sender, EarSide side)
        {
            ConnectionEstablishedEvent?.Invoke(sender, side);
        }

        internal void RaiseConnectionLostEvent(object sender, EarSide side)
        {
            ConnectionLostEvent?.Invoke(sender, side);
        }

        internal void RaiseHearingInstrumentInChargerEvent(object sender, EarSide side)
        {
            HearingInstrumentInChargerEvent?.Invoke(sender, side);
        }

        internal void RaiseConnectionStatusChangedEvent(object sender, EarSide side)
        {
            ConnectionStatusChangedEvent?.Invoke(sender, side);
        }

        internal void RaiseCurrentCompressionModeChanged(object sender, EventArgs<EarSide> e)
        {
            CurrentCompressionModeChanged?.Invoke(sender, e);

        }

        internal void RaiseCurrentProgramChanged(object sender, EventArgs<EarSide> e)
        {
            CurrentProgramChanged?.Invoke(sender, e);
        }

        internal void RaiseCurrentProgramFeatureChanged(object sender, EventArgs<EarSide, string> e)
        {
            CurrentProgramFeatureChanged?.Invoke(sender, e);
        }

        internal void RaiseCurrentProgramMPOChanged(object sender, EventArgs<EarSide> e)
        {
            CurrentProgramMPOChanged?.Invoke(sender, e);
        }

        internal void RaiseCurrentProgramResponseChanged(object sender, EventArgs<EarSide> e)
        {
            CurrentProgramResponseChanged?.Invoke(sender, e);
        }

        internal void RaiseCurrentProgramTargetChanged(object sender, EventArgs<EarSide> e)
        {
            CurrentProgramTargetChanged?.Invoke(sender, e);
        }

        internal void RaiseCurrentProgramTsgOutPutChanged(object sender, EventArgs<EarSide> e)
        {
            CurrentProgramTsgOutPutChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Fires TeleAudiologyDeviceDataReceived, not an event named after this method. The args
        /// object is forwarded as received.
        /// </summary>
        internal void RaiseDeviceDataReceived(object sender, DataReceivedEventArgs args)
        {
            TeleAudiologyDeviceDataReceived?.Invoke(sender, args);
        }

        internal void RaiseDeviceDetectedEvent(object sender, EventArgs<IDeviceInformation> e)
        {
            DeviceDetectedEvent?.Invoke(sender, e);
        }

        internal void RaiseDFSCalibrationCompleted(object sender, EventArgs<EarSide> e)
        {
            DfsCalibrationCompleted?.Invoke(sender, e);
        }

        internal void RaiseDfsLoggingToggled(object sender, EventArgs e)
        {
            DfsLoggingToggled?.Invoke(sender, e);
        }

        /// <summary>
        /// Wraps a plain int in ProgressChangedEventArgs with a null user state. For example,
        /// progress 40 reaches handlers as ProgressPercentage 40 and UserState null.
        /// </summary>
        internal void RaiseDFSProgressChanged(object sender, int progress)
        {
            DfsProgressChanged?.Invoke(sender, new ProgressChangedEventArgs(progress, null));
        }

        /// <summary>
        /// Raises DomainDataLoadingEventCompleted. This class keeps no record of whether the
        /// matching started event was raised first, so the start-then-complete order depends
        /// entirely on the callers.
        /// </summary>
        internal void RaiseDomainDataLoadingCompletedEvent(object sender, EventArgs<EarSide> e)
        {
            DomainDataLoadingEventCompleted?.Invoke(sender, e);
        }

        /// <summary>
        /// Raises DomainDataLoadingEventStarted. Subscribers get no guarantee from this class that
        /// a completed event will follow.
        /// </summary>
        internal void RaiseDomainDataLoadingStartedEvent(object sender, EventArgs<EarSide> e)
        {
            DomainDataLoadingEventStarted?.Invoke(sender, e);
        }

        internal void RaiseEarToEarChanged(object sender, EventArgs e)
        {
            EarToEarChanged?.Invoke(sender, e);
        }

        internal void RaiseGainChanged(object sender, EventArgs<EarSide> e)
        {
            GainChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Despite the "requested" in its name, this method fires HostDataChanged.
        /// </summary>
        internal void RaiseHostDataChangeRequested(object sender, EventArgs e)
        {
            HostDataChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Fires HostFittingDataProcessed, whose name differs from this method's.
        /// </summary>
        internal void RaiseHostDataProcessed(object sender, EventArgs e)
        {
            HostFittingDataProcessed?.Invoke(sender, e);
        }

        internal void RaiseHostLoadCompleted(object sender, EventArgs e)
        {
            HostLoadCompleted?.Invoke(sender, e);
        }

        internal void RaiseHostPatientLoaded(object sender, EventArgs e)
        {
            HostPatientLoaded?.Invoke(sender, e);
        }

        /// <summary>
        /// HostLoadStarted and HostLoadCompleted are independent events. Nothing here pairs them or
        /// enforces their order.
        /// </summary>
        internal void RaiseHostLoadStarted(object sender, EventArgs e)
        {
            HostLoadStarted?.Invoke(sender, e);
        }

        internal void RaiseInitialFitStarted(object sender, EventArgs<EarSide> e)
        {
            InitialFitStarted?.Invoke(sender, e);
        }

        internal void RaiseInitialFitCompleted(object sender, EventArgs<EarSide> e)
        {
            InitialFitCompleted?.Invoke(sender, e);
        }

        internal void RaiseInSituTalkOverStarted(object sender, EventArgs<EarSide> e)
        {
            InSituTalkOverStarted?.Invoke(sender, e);
        }

        internal void RaiseInSituTalkOverStopped(object sender, EventArgs<EarSide> e)
        {
            InSituTalkOverStopped?.Invoke(sender, e);
        }

        /// <summary>
        /// Fires InSituOnToneIsDone. Trace subscribers by that event name rather than by this
        /// method's name.
        /// </summary>
        internal void RaiseInSituToneCompleted(object sender, EventArgs<EarSide> e)
        {
            InSituOnToneIsDone?.Invoke(sender, e);
        }

        internal void RaiseInstrumentFeatureChanged(object sender, EventArgs<EarSide, string> e)
        {
            InstrumentFeatureChanged?.Invoke(sender, e);
        }

        internal void RaiseInstrumentReadCompleted(object sender, EventArgs e)
        {
            InstrumentReadCompleted?.Invoke(sender, e);
        }

        /// <summary>
        /// The parameter named e is the EarSide value itself, not an args object, and it is passed
        /// straight to the handlers.
        /// </summary>
        internal void RaiseLowBatteryEvent(object sender, EarSide e)
        {
            LowBatteryEvent?.Invoke(sender, e);
        }

        internal void RaiseMuteChanged(object sender, EventArgs<EarSide, bool> e)
        {
            MuteChanged?.Invoke(sender, e);
        }

        internal void RaiseNoahDisconnectRequested(object sender, EventArgs e)
        {
            NoahDisconnectRequested?.Invoke(sender, e);
        }

        internal void RaiseNoahHostAudiogramChanged(object sender, EventArgs e)
        {
            NoahHostAudiogramChanged?.Invoke(sender, e);
        }

        internal void RaiseNoahHostClosing(object sender, EventArgs e)
        {
            NoahHostClosing?.Invoke(sender, e);
        }

        internal void RaiseNoahHostItemRemoved(object sender, EventArgs e)
        {
            NoahHostItemRemoved?.Invoke(sender, e);
        }

        internal void RaiseNoahSwitchPatientRequested(object sender, EventArgs e)
        {
            NoahSwitchPatientRequested?.Invoke(sender, e);
        }

        /// <summary>
        /// Spells out System.EventArgs, which is the same type the EventArgs alias names in the
        /// other methods.
        /// </summary>
        internal void RaisePediatricsAudiogramInputChanged(object sender, System.EventArgs args)
        {
            PediatricsAudiogramInputChanged?.Invoke(sender, args);
        }

        internal void RaiseProductActivated(object sender, EventArgs<EarSide> e)
        {
            ProductActivated?.Invoke(sender, e);
        }

        internal void RaiseProductCleared(object sender, EventArgs<EarSide> e)
        {
            ProductCleared?.Invoke(sender, e);
        }

        internal void RaiseProgramFitted(object sender, EventArgs<EarSide, int> e)
        {
            ProgramFitted?.Invoke(sender, e);
        }

        /// <summary>
        /// Fires ReceiverStatusChangedtEvent, the event name as declared, with the side passed
        /// bare.
        /// </summary>
        internal void RaiseReceiverStatusChangedEvent(object sender, EarSide side)
        {
            ReceiverStatusChangedtEvent?.Invoke(sender, side);
        }

        internal void RaiseRefreshAfterAutoREM(object sender, System.EventArgs e)
        {
            RefreshAfterAutoREM?.Invoke(sender, e);
        }

        /// <summary>
        /// The status object is handed to handlers directly as the event argument, with no wrapper.
        /// </summary>
        internal void RaiseRemoteChannelStatusChanged(object sender, RemoteChannelStatus status)
        {
            RemoteChannelStatusChanged?.Invoke(sender, status);

        }

        internal void RaiseRemoteServiceRequestLaunched(object sender, RemoteServiceRequestModel model)
        {
            RemoteServiceRequestLaunched?.Invoke(sender, model);
        }

        internal void RaiseSatisfyEnabledChanged(object sender, EventArgs<EarSide> e)
        {
            SatisfyEnabledChanged?.Invoke(sender, e);
        }

        internal void RaiseSatisfyProgressChanged(object sender, EventArgs<bool, EarSide> e)
        {
            SatisfyProgressChanged?.Invoke(sender, e);
        }

        internal void RaiseSatisfyProgressCompleted(object sender, EventArgs<EarSide> e)
        {
            SatisfyProgressCompleted?.Invoke(sender, e);

        }


        /// <summary>
        /// The CommunicationStatusMessage arrives with the side inside one EventArgs&lt;EarSide,
        /// CommunicationStatusMessage&gt; object, so handlers read both from the same argument.
        /// </summary>
        internal void RaiseSaveCompleted(object sender, EventArgs<EarSide, CommunicationStatusMessage> e)
        {
            SaveCompleted?.Invoke(sender, e);
        }

        internal void RaiseSessionAudiogramChanged(object sender, EventArgs<EarSide> e)
        {
            SessionAudiogramChanged?.Invoke(sender, e);
        }

        internal void RaiseSignalStrengthChanged(object sender, SignalStrengthEventArgs e)
        {
            SignalStrengthChanged?.Invoke(sender, e);
        }

        internal void RaiseSolutionApplied(object sender, EventArgs<EarSide, string> e)
        {
            SolutionApplied?.Invoke(sender, e);
        }

        internal void RaiseTargetRuleChanged(object sender, EventArgs<RulePrefValue> e)
        {
            TargetRuleChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Forwards a bare bool whose meaning is fixed by the caller. This class attaches no
        /// interpretation to it.
        /// </summary>
        internal void RaiseTAWrappedAction(object sender, bool args)
        {
            TAWrappedAction?.Invoke(sender, args);
        }

        internal void RaiseTeleaudiologyStatusChanged(object sender, TeleaudiologyStatus status)
        {
            TeleaudiologyStatusChanged?.Invoke(sender, status);
        }

        internal void RaiseTsgOnHiMicOffEvent(object sender, EventArgs<EarSide> e)
        {
            TsgOnHiMicOffEvent?.Invoke(sender, e);
        }

        /// <summary>
        /// The bool is named isReading here. Handlers receive that value directly as their event
        /// argument.
        /// </summary>
        internal void RaiseUIStatusChanged(object sender, bool isReading)
        {
            UIStatusChanged?.Invoke(sender, isReading);
        }

        internal void RaiseDFSValueRecalculated(object sender, EventArgs<EarSide> e)
        {
            DFSValueRecalculated?.Invoke(sender, e);
        }

        /// <summary>
        /// Fires TxSideChanged, whose name differs from this method's in letter case only.
        /// </summary>
        internal void RaiseTXSideChanged(object sender, EventArgs<EarSide> e)
        {
            TxSideChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// The two FittingTypes values are forwarded in the order the caller placed them in the
        /// args object.
        /// </summary>
        internal void RaiseFittingTypeChanged(object sender,EventArgs<FittingTypes,FittingTypes> e)
        {
            FittingTypeChanged?.Invoke(sender, e);
        }

        internal void RaiseLowFrequencyGainRestrictionTriggered(object sender, EventArgs<EarSide> e)
        {
            LowFrequencyGainRestrictionTriggered?.Invoke(sender, e);
        }

        /// <summary>
        /// The device name string is passed as-is. No check is made here, so a null or empty name
        /// reaches handlers unchanged.
        /// </summary>
        internal void RaiseCommunicationDeviceAdded(object sender, string communicationDeviceName)
        {
            CommunicationDeviceAdded?.Invoke(sender, communicationDeviceName);
        }

        /// <summary>
        /// Mirrors RaiseCommunicationDeviceAdded and forwards the removed device's name unchanged
        /// to CommunicationDeviceRemoved subscribers.
        /// </summary>
        internal void RaiseCommunicationDeviceRemoved(object sender, string communicationDeviceName)
        {
            CommunicationDeviceRemoved?.Invoke(sender, communicationDeviceName);
        }
    }
}
