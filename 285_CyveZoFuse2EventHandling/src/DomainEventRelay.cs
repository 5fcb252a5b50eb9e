/*
 * Forwards events raised by a fitting domain event handler to Prism's event aggregator, so UI code
 * can subscribe to typed bus events instead of to the handler itself. Initialize stores the
 * handler and attaches one private method per domain event. Each of those methods passes the
 * sender and payload to the generic PublishEvent, choosing the bus event type and the payload
 * type. PublishEvent looks up the bus event and publishes it directly when the caller is on the
 * dispatcher's thread; otherwise it queues the publish on the dispatcher. Dispose detaches the
 * same set of methods, disposes the handler and clears IsInitialized, so it pairs with the
 * subscriptions made during Initialize.
 */
using System;
using System.Collections.Generic;
using Prism.Events;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.PubSubEvents;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Dispatch.Interfaces;
using XPlatformCommon = CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.EventHandling
{
    /// <summary>
    /// Event relay that subscribes to events from the domain event handler and publishes
    /// corresponding UI-level events via the event aggregator.
    /// </summary>
    public sealed class DomainEventRelay : IDomainEventRelay, IDisposable
    {
        #region Properties and member variables

        /// <summary>
        /// Holds the domain event handler given to Initialize. It stays null until Initialize
        /// receives a non-null handler, and both subscription methods do nothing while it is null.
        /// Dispose also disposes this object, so once a handler is passed to Initialize its
        /// lifetime ends with the relay's.
        /// </summary>
        private IFittingAPIDomainEventHandler _DomainEventHandler;
        /// <summary>
        /// Prism aggregator from which PublishEvent resolves the bus event for each relayed domain
        /// event; every event this class publishes goes through it.
        /// </summary>
        private IEventAggregator _EventAggregator;
        private ICyveZoLogger _Logger;
        /// <summary>
        /// Decides where publishing happens. PublishEvent asks it whether the current thread has
        /// access, and otherwise queues the publish through it.
        /// </summary>
        private IDispatcher _Dispatcher;

        private List<Type> _UIEventTypes;

        /// <summary>
        /// Gets a value indicating whether this DomainEventRelay has been initialized.
        /// </summary>
        public bool IsInitialized { get; private set; }

        #endregion Properties and member variables

        #region Class Methods

        /// <summary>
        /// Initializes a new instance of the DomainEventRelay class.
        /// </summary>
        /// <remarks>
        /// @lvfparam eventAggregator IEventAggregator to use for publishing events
        /// @lvfparam logger ICyveZoLogger to use for logging
        /// @lvfparam dispatcher IDispatcher to use for dispatching events
        /// </remarks>
        public DomainEventRelay(IEventAggregator eventAggregator, ICyveZoLogger logger, IDispatcher dispatcher)
        {
            // The constructor stores its arguments without checking them. A null aggregator only
            // shows up at the first relayed event, where GetEvent throws inside PublishEvent's try
            // and the exception is logged instead of the event being published.
            _EventAggregator = eventAggregator;
            _Logger = logger;
            _Dispatcher = dispatcher;

            _UIEventTypes = new List<Type>();
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Detaching comes before disposing the handler, so no domain event raised while the
            // handler shuts down can reach a relay method and publish to the bus.
            UnsubscrubeToEvents();
            // The null-conditional covers a relay whose Initialize never received a handler; in
            // that case Dispose only clears the flag.
            _DomainEventHandler?.Dispose();
            // Cleared after both steps, so the flag turns false only once the relay has let go of
            // the handler's events.
            IsInitialized = false;
        }

        /// <inheritdoc/>
        public void Initialize(IFittingAPIDomainEventHandler domainEventHandler)
        {
            // A null handler is ignored: nothing is stored, no subscriptions are made, and
            // IsInitialized keeps its previous value. A second call with a handler replaces the
            // field without detaching from the earlier handler. If the same handler is passed
            // again, each method is attached twice and every event is relayed twice.
            if (domainEventHandler is not null)
            {
                _DomainEventHandler = domainEventHandler;

                // The field is set first because SubscribeToEvents reads _DomainEventHandler
                // rather than taking the handler as an argument.
                SubscribeToEvents();

                // Set only after all subscriptions are attached, so a true value means every
                // domain event listed in SubscribeToEvents is being relayed.
                IsInitialized = true;
            }
        }

        /// <summary>
        /// Attaches one relay method to each event of the domain handler. Each += here has a
        /// matching -= in UnsubscrubeToEvents. Adding an event to one list but not the other either
        /// leaves a subscription alive after Dispose or tries to remove one that was never added.
        /// </summary>
        private void SubscribeToEvents()
        {
            // Repeats Initialize's null check, so the method is harmless if called before a
            // handler is stored.
            if (_DomainEventHandler is not null)
            {
                _DomainEventHandler.AcceptedReceiverSetEvent += DomainEventHandler_AcceptedReceiverSetEvent;
                _DomainEventHandler.AdjustedBinauralWLPrograms += DomainEventHandler_AdjustedBinauralWLPrograms;
                _DomainEventHandler.ADLChanged += DomainEventHandler_ADLChanged;
                _DomainEventHandler.AlternateEnvironmentSet += DomainEventHandler_AlternateEnvironmentSet;
                _DomainEventHandler.BatteryLevelChanged += DomainEventHandler_BatteryLevelChanged;
                _DomainEventHandler.CommunicationDeviceChanged += DomainEventHandler_CommunicationDeviceChanged;
                _DomainEventHandler.ConnectionEstablishedEvent += DomainEventHandler_ConnectionEstablishedEvent;
                _DomainEventHandler.ConnectionLostEvent += DomainEventHandler_ConnectionLostEvent;
                _DomainEventHandler.HearingInstrumentInChargerEvent += DomainEventHandler_HearingInstrumentInChargerEvent;
                _DomainEventHandler.ConnectionStatusChangedEvent += DomainEventHandler_ConnectionStatusChangedEvent;
                _DomainEventHandler.CurrentCompressionModeChanged += DomainEventHandler_CurrentCompressionModeChanged;
                _DomainEventHandler.CurrentProgramChanged += DomainEventHandler_CurrentProgramChanged;
                _DomainEventHandler.CurrentProgramFeatureChanged += DomainEventHandler_CurrentProgramFeatureChanged;
                _DomainEventHandler.CurrentProgramMPOChanged += DomainEventHandler_CurrentProgramMPOChanged;
                _DomainEventHandler.CurrentProgramResponseChanged += DomainEventHandler_CurrentProgramResponseChanged;
                _DomainEventHandler.CurrentProgramTargetChanged += DomainEventHandler_CurrentProgramTargetChanged;
                _DomainEventHandler.CurrentProgramTsgOutPutChanged += DomainEventHandler_CurrentProgramTsgOutPutChanged;
                _DomainEventHandler.DeviceDetectedEvent += DomainEventHandler_DeviceDetectedEvent;
                _DomainEventHandler.DfsCalibrationCompleted += DomainEventHandler_DfsCalibrationCompleted;
                _DomainEventHandler.DfsLoggingToggled += DomainEventHandler_DfsLoggingToggled;
                _DomainEventHandler.DfsProgressChanged += DomainEventHandler_DfsProgressChanged;
                _DomainEventHandler.DomainDataLoadingEventCompleted += DomainEventHandler_DomainDataLoadingEventCompleted;
                _DomainEventHandler.DomainDataLoadingEventStarted += DomainEventHandler_DomainDataLoadingEventStarted;
                _DomainEventHandler.EarToEarChanged += DomainEventHandler_EarToEarChanged;
                _DomainEventHandler.GainChanged += DomainEventHandler_GainChanged;
                _DomainEventHandler.HostDataChanged += DomainEventHandler_HostDataChanged;
                _DomainEventHandler.HostFittingDataProcessed += DomainEventHandler_HostFittingDataProcessed;
                _DomainEventHandler.HostLoadCompleted += DomainEventHandler_HostLoadCompleted;
                _DomainEventHandler.HostPatientLoaded += DomainEventHandler_HostPatientLoaded;
                _DomainEventHandler.HostLoadStarted += DomainEventHandler_HostLoadStarted;
                _DomainEventHandler.InitialFitStarted += DomainEventHandler_InitialFitStarted;
                _DomainEventHandler.InitialFitCompleted += DomainEventHandler_InitialFitCompleted;
                _DomainEventHandler.InstrumentFeatureChanged += DomainEventHandler_InstrumentFeatureChanged;
                _DomainEventHandler.InstrumentReadCompleted += DomainEventHandler_InstrumentReadCompleted;
                _DomainEventHandler.LowBatteryEvent += DomainEventHandler_LowBatteryEvent;
                _DomainEventHandler.MuteChanged += DomainEventHandler_MuteChanged;
                _DomainEventHandler.NoahDisconnectRequested += DomainEventHandler_NoahDisconnectRequested;
                _DomainEventHandler.NoahHostAudiogramChanged += DomainEventHandler_NoahHostAudiogramChanged;
                _DomainEventHandler.NoahSwitchPatientRequested += DomainEventHandler_NoahSwitchPatientRequested;
                _DomainEventHandler.PediatricsAudiogramInputChanged += DomainEventHandler_PediatricsAudiogramInputChanged;
                _DomainEventHandler.ProductActivated += DomainEventHandler_ProductActivated;
                _DomainEventHandler.ProductCleared += DomainEventHandler_ProductCleared;
                _DomainEventHandler.ProgramFitted += DomainEventHandler_ProgramFitted;
                _DomainEventHandler.ReceiverStatusChangedtEvent += DomainEventHandler_ReceiverStatusChangedtEvent;
                _DomainEventHandler.RefreshAfterAutoREM += DomainEventHandler_RefreshAfterAutoREM;
                _DomainEventHandler.RemoteChannelStatusChanged += DomainEventHandler_RemoteChannelStatusChanged;
                _DomainEventHandler.RemoteServiceRequestLaunched += DomainEventHandler_RemoteServiceRequestLaunched;
                _DomainEventHandler.SatisfyEnabledChanged += DomainEventHandler_SatisfyEnabledChanged;
                _DomainEventHandler.SatisfyProgressChanged += DomainEventHandler_SatisfyProgressChanged;
                _DomainEventHandler.SatisfyProgressCompleted += DomainEventHandler_SatisfyProgressCompleted;
                _DomainEventHandler.SaveCompleted += DomainEventHandler_SaveCompleted;
                _DomainEventHandler.SaveUICompleted += DomainEventHandler_SaveUICompleted;
                _DomainEventHandler.SaveStarted += DomainEventHandler_SaveStarted;
                _DomainEventHandler.SessionAudiogramChanged += DomainEventHandler_SessionAudiogramChanged;
                _DomainEventHandler.SignalStrengthChanged += DomainEventHandler_SignalStrengthChanged;
                _DomainEventHandler.SolutionApplied += DomainEventHandler_SolutionApplied;
                _DomainEventHandler.TargetRuleChanged += DomainEventHandler_TargetRuleChanged;
                _DomainEventHandler.TAWrappedAction += DomainEventHandler_TAWrappedAction;
                _DomainEventHandler.TeleAudiologyDeviceDataReceived += DomainEventHandler_TeleAudiologyDeviceDataReceived;
                _DomainEventHandler.TeleaudiologyStatusChanged += DomainEventHandler_TeleaudiologyStatusChanged;
                _DomainEventHandler.TsgOnHiMicOffEvent += DomainEventHandler_TsgOnHiMicOffEvent;
                _DomainEventHandler.UIStatusChanged += DomainEventHandler_UIStatusChanged;
                _DomainEventHandler.DFSValueRecalculated += DomainEventHandler_DFSValueRecalculated;
                _DomainEventHandler.TxSideChanged += DomainEventHandler_TxSideChanged;
                _DomainEventHandler.FittingTypeChanged += DomainEventHandler_FittingTypeChanged;
                _DomainEventHandler.LowFrequencyGainRestrictionTriggered += DomainEventHandler_LowFrequencyGainRestrictionTriggered;
                _DomainEventHandler.CommunicationDeviceAdded += DomainEventHandler_CommunicationDeviceAdded;
                _DomainEventHandler.CommunicationDeviceRemoved += DomainEventHandler_CommunicationDeviceRemoved;
            }
        }

        /// <summary>
        /// Removes exactly the delegates SubscribeToEvents added. It uses the same method group for
        /// each event, which is what lets -= find and remove the matching delegate.
        /// </summary>
        private void UnsubscrubeToEvents()
        {
            // With no handler stored, as when Initialize was never given one, there is nothing to
            // detach and the method returns immediately.
            if (_DomainEventHandler is not null)
            {
                _DomainEventHandler.AcceptedReceiverSetEvent -= DomainEventHandler_AcceptedReceiverSetEvent;
                _DomainEventHandler.AdjustedBinauralWLPrograms -= DomainEventHandler_AdjustedBinauralWLPrograms;
                _DomainEventHandler.ADLChanged -= DomainEventHandler_ADLChanged;
                _DomainEventHandler.AlternateEnvironmentSet -= DomainEventHandler_AlternateEnvironmentSet;
                _DomainEventHandler.BatteryLevelChanged -= DomainEventHandler_BatteryLevelChanged;
                _DomainEventHandler.CommunicationDeviceChanged -= DomainEventHandler_CommunicationDeviceChanged;
                _DomainEventHandler.ConnectionEstablishedEvent -= DomainEventHandler_ConnectionEstablishedEvent;
                _DomainEventHandler.ConnectionLostEvent -= DomainEventHandler_ConnectionLostEvent;
                _DomainEventHandler.HearingInstrumentInChargerEvent -= DomainEventHandler_HearingInstrumentInChargerEvent;
                _DomainEventHandler.ConnectionStatusChangedEvent -= DomainEventHandler_ConnectionStatusChangedEvent;
                _DomainEventHandler.CurrentCompressionModeChanged -= DomainEventHandler_CurrentCompressionModeChanged;
                _DomainEventHandler.CurrentProgramChanged -= DomainEventHandler_CurrentProgramChanged;
                _DomainEventHandler.CurrentProgramFeatureChanged -= DomainEventHandler_CurrentProgramFeatureChanged;
                _DomainEventHandler.CurrentProgramMPOChanged -= DomainEventHandler_CurrentProgramMPOChanged;
                _DomainEventHandler.CurrentProgramResponseChanged -= DomainEventHandler_CurrentProgramResponseChanged;
                _DomainEventHandler.CurrentProgramTargetChanged -= DomainEventHandler_CurrentProgramTargetChanged;
                _DomainEventHandler.CurrentProgramTsgOutPutChanged -= DomainEventHandler_CurrentProgramTsgOutPutChanged;
                _DomainEventHandler.DeviceDetectedEvent -= DomainEventHandler_DeviceDetectedEvent;
                _DomainEventHandler.DfsCalibrationCompleted -= DomainEventHandler_DfsCalibrationCompleted;
                _DomainEventHandler.DfsLoggingToggled -= DomainEventHandler_DfsLoggingToggled;
                _DomainEventHandler.DfsProgressChanged -= DomainEventHandler_DfsProgressChanged;
                _DomainEventHandler.DomainDataLoadingEventCompleted -= DomainEventHandler_DomainDataLoadingEventCompleted;
                _DomainEventHandler.DomainDataLoadingEventStarted -= DomainEventHandler_DomainDataLoadingEventStarted;
                _DomainEventHandler.EarToEarChanged -= DomainEventHandler_EarToEarChanged;
                _DomainEventHandler.GainChanged -= DomainEventHandler_GainChanged;
                _DomainEventHandler.HostDataChanged -= DomainEventHandler_HostDataChanged;
                _DomainEventHandler.HostFittingDataProcessed -= DomainEventHandler_HostFittingDataProcessed;
                _DomainEventHandler.HostLoadCompleted -= DomainEventHandler_HostLoadCompleted;
                _DomainEventHandler.HostPatientLoaded -= DomainEventHandler_HostPatientLoaded;
                _DomainEventHandler.HostLoadStarted -= DomainEventHandler_HostLoadStarted;
                _DomainEventHandler.InitialFitStarted -= DomainEventHandler_InitialFitStarted;
                _DomainEventHandler.InitialFitCompleted -= DomainEventHandler_InitialFitCompleted;
                _DomainEventHandler.InstrumentFeatureChanged -= DomainEventHandler_InstrumentFeatureChanged;
                _DomainEventHandler.InstrumentReadCompleted -= DomainEventHandler_InstrumentReadCompleted;
                _DomainEventHandler.LowBatteryEvent -= DomainEventHandler_LowBatteryEvent;
                _DomainEventHandler.MuteChanged -= DomainEventHandler_MuteChanged;
                _DomainEventHandler.NoahDisconnectRequested -= DomainEventHandler_NoahDisconnectRequested;
                _DomainEventHandler.NoahHostAudiogramChanged -= DomainEventHandler_NoahHostAudiogramChanged;
                _DomainEventHandler.NoahSwitchPatientRequested -= DomainEventHandler_NoahSwitchPatientRequested;
                _DomainEventHandler.PediatricsAudiogramInputChanged -= DomainEventHandler_PediatricsAudiogramInputChanged;
                _DomainEventHandler.ProductActivated -= DomainEventHandler_ProductActivated;
                _DomainEventHandler.ProductCleared -= DomainEventHandler_ProductCleared;
                _DomainEventHandler.ProgramFitted -= DomainEventHandler_ProgramFitted;
                _DomainEventHandler.ReceiverStatusChangedtEvent -= DomainEventHandler_ReceiverStatusChangedtEvent;
                _DomainEventHandler.RefreshAfterAutoREM -= DomainEventHandler_RefreshAfterAutoREM;
                _DomainEventHandler.RemoteChannelStatusChanged -= DomainEventHandler_RemoteChannelStatusChanged;
                _DomainEventHandler.RemoteServiceRequestLaunched -= DomainEventHandler_RemoteServiceRequestLaunched;
                _DomainEventHandler.SatisfyEnabledChanged -= DomainEventHandler_SatisfyEnabledChanged;
                _DomainEventHandler.SatisfyProgressChanged -= DomainEventHandler_SatisfyProgressChanged;
                _DomainEventHandler.SatisfyProgressCompleted -= DomainEventHandler_SatisfyProgressCompleted;
                _DomainEventHandler.SaveCompleted -= DomainEventHandler_SaveCompleted;
                _DomainEventHandler.SaveUICompleted -= DomainEventHandler_SaveUICompleted;
                _DomainEventHandler.SaveStarted -= DomainEventHandler_SaveStarted;
                _DomainEventHandler.SessionAudiogramChanged -= DomainEventHandler_SessionAudiogramChanged;
                _DomainEventHandler.SignalStrengthChanged -= DomainEventHandler_SignalStrengthChanged;
                _DomainEventHandler.SolutionApplied -= DomainEventHandler_SolutionApplied;
                _DomainEventHandler.TargetRuleChanged -= DomainEventHandler_TargetRuleChanged;
                _DomainEventHandler.TAWrappedAction -= DomainEventHandler_TAWrappedAction;
                _DomainEventHandler.TeleAudiologyDeviceDataReceived -= DomainEventHandler_TeleAudiologyDeviceDataReceived;
                _DomainEventHandler.TeleaudiologyStatusChanged -= DomainEventHandler_TeleaudiologyStatusChanged;
                _DomainEventHandler.TsgOnHiMicOffEvent -= DomainEventHandler_TsgOnHiMicOffEvent;
                _DomainEventHandler.UIStatusChanged -= DomainEventHandler_UIStatusChanged;
                _DomainEventHandler.DFSValueRecalculated -= DomainEventHandler_DFSValueRecalculated;
                _DomainEventHandler.TxSideChanged -= DomainEventHandler_TxSideChanged;
                _DomainEventHandler.FittingTypeChanged -= DomainEventHandler_FittingTypeChanged;
                _DomainEventHandler.LowFrequencyGainRestrictionTriggered -= DomainEventHandler_LowFrequencyGainRestrictionTriggered;
                _DomainEventHandler.CommunicationDeviceAdded -= DomainEventHandler_CommunicationDeviceAdded;
                _DomainEventHandler.CommunicationDeviceRemoved -= DomainEventHandler_CommunicationDeviceRemoved;
            }
        }

        private void DomainEventHandler_AcceptedReceiverSetEvent(object sender, XPlatformCommon.EarSide e)
        {
            // The domain event hands over a bare EarSide rather than an EventArgs wrapper, so the
            // bus event is typed on EarSide and subscribers receive the enum value itself.
            PublishEvent<ReceiverAcceptedEvent, XPlatformCommon.EarSide>(sender, e);
        }

        private void DomainEventHandler_AdjustedBinauralWLPrograms(object sender, EventArgs<ProgramMismatchState> e)
        {
            // The wrapped ProgramMismatchState is forwarded unchanged; subscribers unwrap
            // EventArgs<ProgramMismatchState> themselves.
            PublishEvent<AdjustedBinauralWLProgramsEvent, EventArgs<ProgramMismatchState>>(sender, e);
        }

        private void DomainEventHandler_ADLChanged(object sender, ADLEventArgs e)
        {
            // ADLChanged publishes to a bus type named ADLReadEvent. The names differ, so when
            // tracing subscribers, search by the bus type rather than the domain event name.
            PublishEvent<ADLReadEvent, ADLEventArgs>(sender, e);
        }

        private void DomainEventHandler_AlternateEnvironmentSet(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            // The bus type here is AlternateEnvironmentSet, with no Event suffix; it is tied to
            // this domain event only by this call, not by a naming pattern.
            PublishEvent<AlternateEnvironmentSet, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_BatteryLevelChanged(object sender, BatteryLevelEventArgs e)
        {
            PublishEvent<BatteryLevelChangedEvent, BatteryLevelEventArgs>(sender, e);
        }

        private void DomainEventHandler_CommunicationDeviceChanged(object sender, EventArgs<CommunicationDeviceTypes> e)
        {
            // The CommunicationDeviceTypes value stays inside its EventArgs wrapper. The separate
            // Added and Removed events further down carry only a device name.
            PublishEvent<CommunicationDeviceChangedEvent, EventArgs<CommunicationDeviceTypes>>(sender, e);
        }

        private void DomainEventHandler_ConnectionEstablishedEvent(object sender, XPlatformCommon.EarSide e)
        {
            // ConnectionEstablishedEvent, ConnectionLostEvent, HearingInstrumentInChargerEvent and
            // ConnectionStatusChangedEvent all carry only the ear side, as a bare EarSide value.
            PublishEvent<ConnectionEstablishedEvent, XPlatformCommon.EarSide>(sender, e);
        }

        private void DomainEventHandler_ConnectionLostEvent(object sender, XPlatformCommon.EarSide e)
        {
            PublishEvent<ConnectionLostEvent, XPlatformCommon.EarSide>(sender, e);
        }

        private void DomainEventHandler_HearingInstrumentInChargerEvent(object sender, XPlatformCommon.EarSide e)
        {
            PublishEvent<HearingInstrumentInChargerEvent, XPlatformCommon.EarSide>(sender, e);
        }

        private void DomainEventHandler_ConnectionStatusChangedEvent(object sender, XPlatformCommon.EarSide e)
        {
            PublishEvent<ConnectionStatusChangedEvent, XPlatformCommon.EarSide>(sender, e);
        }

        private void DomainEventHandler_CurrentCompressionModeChanged(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            PublishEvent<CurrentCompressionModeChangedEvent, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_CurrentProgramChanged(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            // Most per-ear domain events, like this one, pass EventArgs<EarSide> through unchanged
            // to a bus event whose name matches the domain event.
            PublishEvent<CurrentProgramChangedEvent, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_CurrentProgramFeatureChanged(object sender, EventArgs<XPlatformCommon.EarSide, string> e)
        {
            // Two-value payload: the ear side and a string, kept together inside the EventArgs
            // instance the domain handler raised.
            PublishEvent<CurrentProgramFeatureChangedEvent, EventArgs<XPlatformCommon.EarSide, string>>(sender, e);
        }

        private void DomainEventHandler_CurrentProgramMPOChanged(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            PublishEvent<CurrentProgramMPOChangedEvent, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_CurrentProgramResponseChanged(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            PublishEvent<CurrentProgramResponseChangedEvent, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_CurrentProgramTargetChanged(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            PublishEvent<CurrentProgramTargetChangedEvent, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_CurrentProgramTsgOutPutChanged(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            PublishEvent<CurrentProgramTsgOutPutChangedEvent, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_DeviceDetectedEvent(object sender, EventArgs<IDeviceInformation> e)
        {
            // The device information arrives wrapped in EventArgs and is published as that
            // wrapper, so subscribers read the IDeviceInformation the domain handler supplied.
            PublishEvent<DeviceDetectedEvent, EventArgs<IDeviceInformation>>(sender, e);
        }

        private void DomainEventHandler_DfsCalibrationCompleted(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            PublishEvent<DFSCalibrationCompletedEvent, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_DfsLoggingToggled(object sender, EventArgs e)
        {
            // Plain EventArgs carries no data; the bus event only signals that the toggle
            // happened.
            PublishEvent<DfsLoggingToggledEvent, EventArgs>(sender, e);
        }

        private void DomainEventHandler_DfsProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Only ProgressPercentage is published, so the bus event is typed on int. For example,
            // a ProgressChangedEventArgs at 40 percent publishes the integer 40. The UserState
            // carried by the same arguments is not passed on.
            PublishEvent<DFSProgessChangedEvent, int>(sender, e.ProgressPercentage);
        }

        private void DomainEventHandler_DomainDataLoadingEventCompleted(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            PublishEvent<DomainDataLoadingEventCompleted, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_DomainDataLoadingEventStarted(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            PublishEvent<DomainDataLoadingEventStarted, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_EarToEarChanged(object sender, EventArgs e)
        {
            PublishEvent<EarToEarChangedEvent, EventArgs>(sender, e);
        }

        private void DomainEventHandler_GainChanged(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            PublishEvent<GainChangedEvent, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_HostDataChanged(object sender, EventArgs e)
        {
            PublishEvent<HostDataChangedEvent, EventArgs>(sender, e);
        }

        private void DomainEventHandler_HostFittingDataProcessed(object sender, EventArgs e)
        {
            // HostFittingDataProcessed publishes HostDataProcessedEvent; the bus name drops the
            // word Fitting.
            PublishEvent<HostDataProcessedEvent, EventArgs>(sender, e);
        }

        private void DomainEventHandler_HostLoadCompleted(object sender, EventArgs e)
        {
            PublishEvent<HostLoadCompletedEvent, EventArgs>(sender, e);
        }

        private void DomainEventHandler_HostPatientLoaded(object sender, EventArgs e)
        {
            PublishEvent<HostPatientLoadedEvent, EventArgs>(sender, e);
        }

        private void DomainEventHandler_HostLoadStarted(object sender, EventArgs e)
        {
            // Unlike its sibling host events, this one passes object as the payload type. The
            // EventArgs instance is therefore upcast, HostLoadStartedEvent must be a
            // CyveZoFittingEvent<object>, and subscribers receive the payload as object.
            PublishEvent<HostLoadStartedEvent, object>(sender, e);
        }

        private void DomainEventHandler_InitialFitStarted(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            PublishEvent<InitialFitStartedEvent, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_InitialFitCompleted(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            PublishEvent<InitialFitCompletedEvent, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_InstrumentFeatureChanged(object sender, EventArgs<XPlatformCommon.EarSide, string> e)
        {
            PublishEvent<InstrumentFeatureChangedEvent, EventArgs<XPlatformCommon.EarSide, string>>(sender, e);
        }

        private void DomainEventHandler_InstrumentReadCompleted(object sender, EventArgs e)
        {
            PublishEvent<InstrumentReadCompletedEvent, EventArgs>(sender, e);
        }

        private void DomainEventHandler_LowBatteryEvent(object sender, XPlatformCommon.EarSide e)
        {
            // Uses the bare EarSide payload like the connection events, not an EventArgs wrapper.
            PublishEvent<LowBatteryEvent, XPlatformCommon.EarSide>(sender, e);
        }

        private void DomainEventHandler_MuteChanged(object sender, EventArgs<XPlatformCommon.EarSide, bool> e)
        {
            // The bool travels with the ear side in one EventArgs<EarSide, bool>, so the ear and
            // the mute value arrive together.
            PublishEvent<MuteChangedEvent, EventArgs<XPlatformCommon.EarSide, bool>>(sender, e);
        }

        private void DomainEventHandler_NoahDisconnectRequested(object sender, EventArgs e)
        {
            PublishEvent<NoahDisconnectRequestedEvent, EventArgs>(sender, e);
        }

        private void DomainEventHandler_NoahHostAudiogramChanged(object sender, EventArgs e)
        {
            PublishEvent<NoahAudiogramChangedEvent, EventArgs>(sender, e);
        }

        private void DomainEventHandler_NoahSwitchPatientRequested(object sender, EventArgs e)
        {
            PublishEvent<NoahSwitchPatientRequestedEvent, EventArgs>(sender, e);
        }

        private void DomainEventHandler_PediatricsAudiogramInputChanged(object sender, EventArgs e)
        {
            PublishEvent<PediatricsAudiogramInputChangedEvent, EventArgs>(sender, e);
        }

        private void DomainEventHandler_ProductActivated(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            // Activation and clearing publish to separate bus events that share the same ear-side
            // wrapper, so a subscriber picks one by type alone.
            PublishEvent<ProductActivatedEvent, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_ProductCleared(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            PublishEvent<ProductClearedEvent, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_ProgramFitted(object sender, EventArgs<XPlatformCommon.EarSide, int> e)
        {
            // Ear side and int are forwarded together inside the domain handler's own EventArgs
            // instance.
            PublishEvent<ProgramFittedEvent, EventArgs<XPlatformCommon.EarSide, int>>(sender, e);
        }

        private void DomainEventHandler_ReceiverStatusChangedtEvent(object sender, XPlatformCommon.EarSide e)
        {
            // ReceiverStatusChangedtEvent is published as ReceiverConnectionStatusChangedEvent
            // with a bare EarSide payload.
            PublishEvent<ReceiverConnectionStatusChangedEvent, XPlatformCommon.EarSide>(sender, e);
        }

        private void DomainEventHandler_RefreshAfterAutoREM(object sender, EventArgs e)
        {
            PublishEvent<RefreshAfterAutoREMEvent, EventArgs>(sender, e);
        }

        private void DomainEventHandler_RemoteChannelStatusChanged(object sender, RemoteChannelStatus e)
        {
            // The RemoteChannelStatus value itself is the payload, with no wrapper.
            PublishEvent<RemoteChannelStatusChangedEvent, RemoteChannelStatus>(sender, e);
        }

        private void DomainEventHandler_RemoteServiceRequestLaunched(object sender, RemoteServiceRequestModel e)
        {
            // The request model is published as the payload directly, with no EventArgs wrapper
            // around it.
            PublishEvent<RemoteServiceRequestLaunched, RemoteServiceRequestModel>(sender, e);
        }

        private void DomainEventHandler_SatisfyEnabledChanged(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            PublishEvent<SatisfyEnabledChangedEvent, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_SatisfyProgressChanged(object sender, EventArgs<bool, XPlatformCommon.EarSide> e)
        {
            // The type arguments here run bool first and EarSide second, the reverse of the
            // ear-first pairs used elsewhere. The bus event must be declared with the same order.
            PublishEvent<SatisfyProgressChangedEvent, EventArgs<bool, XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_SatisfyProgressCompleted(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            PublishEvent<SatisfyProgressCompletedEvent, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_SaveCompleted(object sender, EventArgs<XPlatformCommon.EarSide, CommunicationStatusMessage> e)
        {
            // The payload type argument is EventArgs, so the EventArgs<EarSide,
            // CommunicationStatusMessage> instance is upcast. SaveCompletedEvent is therefore a
            // CyveZoFittingEvent<EventArgs>, and subscribers must cast to reach the ear side and
            // the message.
            PublishEvent<SaveCompletedEvent, EventArgs>(sender, e);
        }

        private void DomainEventHandler_SaveUICompleted(object sender, EventArgs<XPlatformCommon.EarSide, CommunicationStatusMessage> e)
        {
            // Unlike SaveCompleted, this keeps the full EventArgs<EarSide,
            // CommunicationStatusMessage> type, so its subscribers read the values without
            // casting.
            PublishEvent<SaveUICompletedEvent, EventArgs<XPlatformCommon.EarSide, CommunicationStatusMessage>>(sender, e);
        }

        private void DomainEventHandler_SaveStarted(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            // Same upcast as SaveCompleted: the ear-side arguments are published typed as
            // EventArgs.
            PublishEvent<SaveStartedEvent, EventArgs>(sender, e);
        }

        private void DomainEventHandler_SessionAudiogramChanged(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            PublishEvent<SessionAudiogramChangedEvent, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_SignalStrengthChanged(object sender, SignalStrengthEventArgs e)
        {
            // SignalStrengthEventArgs passes through unchanged as the payload.
            PublishEvent<SignalStrengthChangedEvent, SignalStrengthEventArgs>(sender, e);
        }

        private void DomainEventHandler_SolutionApplied(object sender, EventArgs<XPlatformCommon.EarSide, string> e)
        {
            PublishEvent<SolutionAppliedEvent, EventArgs<XPlatformCommon.EarSide, string>>(sender, e);
        }

        private void DomainEventHandler_TargetRuleChanged(object sender, EventArgs<RulePrefValue> e)
        {
            // The target rule preference value stays inside its EventArgs wrapper.
            PublishEvent<TargetRuleChangedEvent, EventArgs<RulePrefValue>>(sender, e);
        }

        private void DomainEventHandler_TAWrappedAction(object sender, bool e)
        {
            // A bare bool is the whole payload; the bus event type is what tells subscribers what
            // the flag refers to.
            PublishEvent<TAWrappedActionEvent, bool>(sender, e);
        }

        private void DomainEventHandler_TeleAudiologyDeviceDataReceived(object sender, DataReceivedEventArgs e)
        {
            // The bus type is written with its full namespace, which pins it to the UICommon type
            // rather than any same-named type reachable through the other using directives.
            PublishEvent<CyveZo.Fuse2.UICommon.TeleAudiologyDeviceDataReceivedEvent, DataReceivedEventArgs>(sender, e);
        }

        private void DomainEventHandler_TeleaudiologyStatusChanged(object sender, TeleaudiologyStatus e)
        {
            // Fully qualified for the same reason; the TeleaudiologyStatus value is forwarded as
            // the bare payload.
            PublishEvent<CyveZo.Fuse2.UICommon.TeleaudiologyStatusChangedEvent, TeleaudiologyStatus>(sender, e);
        }

        private void DomainEventHandler_TsgOnHiMicOffEvent(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            PublishEvent<TsgOnHiMicOffEvent, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_UIStatusChanged(object sender, bool e)
        {
            // Bare bool payload, as with TAWrappedAction.
            PublishEvent<UIStatusChangedEvent, bool>(sender, e);
        }

        private void DomainEventHandler_DFSValueRecalculated(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            PublishEvent<DFSValueRecalculatedEvent, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_TxSideChanged(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            PublishEvent<TxSideChangedEvent, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_FittingTypeChanged(object sender, EventArgs<XPlatformCommon.FittingTypes, XPlatformCommon.FittingTypes> e)
        {
            // Both FittingTypes values travel in one EventArgs, in the order the domain handler
            // placed them.
            PublishEvent<FittingTypeChangedEvent, EventArgs<XPlatformCommon.FittingTypes, XPlatformCommon.FittingTypes>>(sender, e);
        }

        private void DomainEventHandler_LowFrequencyGainRestrictionTriggered(object sender, EventArgs<XPlatformCommon.EarSide> e)
        {
            PublishEvent<LowFrequencyGainRestrictionTriggeredEvent, EventArgs<XPlatformCommon.EarSide>>(sender, e);
        }

        private void DomainEventHandler_CommunicationDeviceAdded(object sender, string communicationDeviceName)
        {
            // The device name string is the whole payload. Added and Removed publish to separate
            // bus events, so subscribers tell them apart by type without inspecting the string.
            PublishEvent<CommunicationDeviceAdded, string>(sender, communicationDeviceName);
        }

        private void DomainEventHandler_CommunicationDeviceRemoved(object sender, string communicationDeviceName)
        {
            PublishEvent<CommunicationDeviceRemoved, string>(sender, communicationDeviceName);
        }

        /// <summary>
        /// Central publish path shared by every relay method. TEvent names the Prism bus event and
        /// T its payload. The constraint requires TEvent to derive from CyveZoFittingEvent&lt;T&gt;
        /// and to have a parameterless constructor, which Prism's GetEvent&lt;TEvent&gt; needs to
        /// create the instance on first use. T is fixed at each call site and can be a base type of
        /// the domain argument, as with object and EventArgs above.
        /// </summary>
        private void PublishEvent<TEvent, T>(object sender, T arg) where TEvent : CyveZoFittingEvent<T>, new()
        {
            // The try covers the lookup, an inline publish including the subscribers it runs, and
            // the BeginInvoke call. An exception there is logged instead of flowing back into the
            // domain handler that raised the event. Anything the queued delegate throws when the
            // dispatcher later runs it happens after this block has exited.
            try
            {
                // Prism keeps one instance per event type, so repeated calls for the same TEvent
                // return the same bus event. The constraint makes TEvent a
                // CyveZoFittingEvent<T>, so the "as" cast here does not yield null for a TEvent
                // the compiler accepts.
                CyveZoFittingEvent<T> fittingEvent = _EventAggregator.GetEvent<TEvent>() as CyveZoFittingEvent<T>;

                // CheckAccess returns true when the caller is already on the dispatcher's thread.
                // With a null dispatcher, ?. yields null and ?? turns that into false, so control
                // goes to the else branch. There the null-conditional call skips both BeginInvoke
                // and Await, and nothing is published.
                if (_Dispatcher?.CheckAccess() ?? false)
                {
                    // Published synchronously: every subscriber runs before this method returns,
                    // and so before the domain event's raise returns.
                    fittingEvent.Publish(arg);
                }
                else
                {
                    // From any other thread, the publish is queued on the dispatcher at Normal
                    // priority. The lambda captures fittingEvent and arg, so subscribers see the
                    // payload that was passed to this call.
                    _Dispatcher?.BeginInvoke(() =>
                    {
                        fittingEvent.Publish(arg);
                    }, Fuse3.Dispatch.Interfaces.DispatcherPriority.Normal)
                    .Await(() =>
                    {
                        // Runs through Await after the queued publish and writes a debug line with
                        // the bus event's runtime type name, for example "ConnectionLostEvent
                        // raised". The inline branch writes no such line.
                        CyveZoLogger.Instance.Log(fittingEvent?.GetType().Name + " raised", XPlatform.Logging.Interfaces.Category.Debug);
                    });
                }
            }
            catch (Exception ex)
            {
                // Logged through the shared CyveZoLogger.Instance and not rethrown, so one failing
                // event does not stop the relay from handling later ones.
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        #endregion Class Methods
    }
}
