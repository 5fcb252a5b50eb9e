/*
 * Keeps the program strip view model in step with application events, so that reads, product and
 * connection changes, fitting changes and program edits rebuild or refresh its program list. Most
 * handlers ignore their arguments and call InitializePrograms for a full rebuild, while program
 * switches and fits only call UpdateProgramDisplayItems. Several handlers also reset
 * CopyProgramIndex to -1, which drops a pending copy source. A separate pair of system
 * initialization events detaches the main handlers when initialization starts, then rebuilds and
 * reattaches them when the connection-terminated event arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;
using Shared = CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.ProgramStrip.ViewModels
{
    public partial class ProgramStripViewModel : BaseViewModelEx, IRegionContextAware<FittingContext>, INavigationAware
    {
        /// <summary>
        /// This runs again after every finished system initialization, so each Subscribe is guarded
        /// by Contains. Prism adds a new subscription on each Subscribe call, so without the guard
        /// a handler would run once per registration on every publish.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            // Without an event aggregator nothing is subscribed, and the view model then never
            // reacts to these events.
            if (EventAggregator != null)
            {
                // The null-conditional Contains yields a nullable bool. Comparing it with false is
                // true only when the event exists and the handler is not yet attached, so a null
                // event is skipped instead of subscribed.
                if (EventAggregator.GetEvent<HostLoadCompletedEvent>()?.Contains(HandleReadCompleted) == false)
                {
                    EventAggregator.GetEvent<HostLoadCompletedEvent>()?.Subscribe(HandleReadCompleted);
                }

                if (EventAggregator.GetEvent<InstrumentReadCompletedEvent>()?.Contains(HandleInstrumentReadCompleted) == false)
                {
                    EventAggregator.GetEvent<InstrumentReadCompletedEvent>()?.Subscribe(HandleInstrumentReadCompleted);
                }

                if (EventAggregator.GetEvent<ManageProgramsCompletedEvent>()?.Contains(HandleManageProgramsCompleted) == false)
                {
                    EventAggregator.GetEvent<ManageProgramsCompletedEvent>()?.Subscribe(HandleManageProgramsCompleted);
                }

                if (EventAggregator.GetEvent<CurrentProgramChangedEvent>()?.Contains(HandleCurrentProgramChanged) == false)
                {
                    EventAggregator.GetEvent<CurrentProgramChangedEvent>()?.Subscribe(HandleCurrentProgramChanged);
                }

                if (EventAggregator.GetEvent<ProductActivatedEvent>()?.Contains(HandleProductActivated) == false)
                {
                    EventAggregator.GetEvent<ProductActivatedEvent>()?.Subscribe(HandleProductActivated);
                }

                if (EventAggregator.GetEvent<ProgramFittedEvent>()?.Contains(HandleProgramFitted) == false)
                {
                    EventAggregator.GetEvent<ProgramFittedEvent>()?.Subscribe(HandleProgramFitted);
                }

                if (EventAggregator.GetEvent<InitialFitCompletedEvent>()?.Contains(HandleInitialFitCompleted) == false)
                {
                    EventAggregator.GetEvent<InitialFitCompletedEvent>()?.Subscribe(HandleInitialFitCompleted);
                }

                if (EventAggregator.GetEvent<CurrentProgramTsgOutPutChangedEvent>()?.Contains(HandleCurrentTSGOutputChanged) == false)
                {
                    EventAggregator.GetEvent<CurrentProgramTsgOutPutChangedEvent>()?.Subscribe(HandleCurrentTSGOutputChanged);
                }

                if (EventAggregator.GetEvent<CurrentProgramFeatureChangedEvent>()?.Contains(HandleCurrentProgramFeatureChanged) == false)
                {
                    EventAggregator.GetEvent<CurrentProgramFeatureChangedEvent>()?.Subscribe(HandleCurrentProgramFeatureChanged);
                }

                if (EventAggregator.GetEvent<GainChangedEvent>()?.Contains(HandleGainChanged) == false)
                {
                    EventAggregator.GetEvent<GainChangedEvent>()?.Subscribe(HandleGainChanged);
                }

                if (EventAggregator.GetEvent<ConnectionLostEvent>()?.Contains(HandleConnectionLost) == false)
                {
                    EventAggregator.GetEvent<ConnectionLostEvent>()?.Subscribe(HandleConnectionLost);
                }

                if (EventAggregator.GetEvent<ProductClearedEvent>()?.Contains(HandleProductCleared) == false)
                {
                    EventAggregator.GetEvent<ProductClearedEvent>()?.Subscribe(HandleProductCleared);
                }

                if (EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Contains(HandleConnectionStatusChanged) == false)
                {
                    EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(HandleConnectionStatusChanged);
                }

                if (EventAggregator.GetEvent<AutoRelateEvent>()?.Contains(OnAutoRelateCompleted) == false)
                {
                    EventAggregator.GetEvent<AutoRelateEvent>().Subscribe(OnAutoRelateCompleted);
                }

                if (EventAggregator.GetEvent<EarToEarChangedEvent>()?.Contains(HandleEarToEarChanged) == false)
                {
                    EventAggregator.GetEvent<EarToEarChangedEvent>()?.Subscribe(HandleEarToEarChanged);
                }

                if (EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>()?.Contains(OnMajorFirmwareVersionChanged) == false)
                {
                    EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>()?.Subscribe(OnMajorFirmwareVersionChanged);
                }

                if (EventAggregator.GetEvent<FittingTypeChangedEvent>()?.Contains(HandleFittingTypeChanged) == false)
                {
                    EventAggregator.GetEvent<FittingTypeChangedEvent>()?.Subscribe(HandleFittingTypeChanged);
                }
            }
        }

        /// <summary>
        /// Both old and new fitting types are ignored; any change of fitting type triggers a full
        /// rebuild.
        /// </summary>
        private void HandleFittingTypeChanged(Shared.EventArgs<FittingTypes, FittingTypes> obj)
        {
            InitializePrograms();
        }

        /// <summary>
        /// These two subscriptions stay attached while the main set is detached, because they are
        /// what restores it. UnsubscribeFromConnectionEvents removes them.
        /// </summary>
        private void SubscribeToSystemInitializationEvents()
        {
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<PauseViewModelUpdatesEvent>().Subscribe(OnSystemInitializationStarted);
                EventAggregator.GetEvent<ConnectionTerminatedEvent>().Subscribe(OnSystemInitializationFinished);
            }
        }

        /// <summary>
        /// The flag is ignored; the main handlers are detached whatever its value.
        /// </summary>
        private void OnSystemInitializationStarted(bool shouldPauseDomainRefresh)
        {
            UnsubscribeFromEvents();
        }

        /// <summary>
        /// The rebuild runs before resubscribing, so changes published while the handlers were
        /// detached are picked up from current state rather than from events.
        /// </summary>
        private void OnSystemInitializationFinished()
        {
            InitializePrograms();
            SubscribeToEvents();
        }

        /// <summary>
        /// Which ear changed is not used; any connection status change rebuilds the whole list.
        /// </summary>
        private void HandleConnectionStatusChanged(EarSide obj)
        {
            InitializePrograms();
        }

        private void HandleProductCleared(Shared.EventArgs<EarSide> obj)
        {
            InitializePrograms();
        }

        private void HandleInitialFitCompleted(Shared.EventArgs<EarSide> obj)
        {
            InitializePrograms();
        }

        private void HandleReadCompleted(EventArgs obj)
        {
            InitializePrograms();
        }

        private void HandleInstrumentReadCompleted(EventArgs obj)
        {
            InitializePrograms();
        }

        /// <summary>
        /// The event delegate returns void, so this wrapper has to be async void; it awaits the
        /// Task-returning method so the steps there run in order.
        /// </summary>
        private async void HandleManageProgramsCompleted(EventArgs obj)
        {
            await OnHandleManageProgramsCompleted();
        }

        /// <summary>
        /// The list is rebuilt first. Display items are refreshed only when ValidateDAIEnvironments
        /// returns true, but the completed flag and the copy reset happen either way.
        /// </summary>
        private async Task OnHandleManageProgramsCompleted()
        {
            InitializePrograms();

            if (await ValidateDAIEnvironments())
            {
                UpdateProgramDisplayItems();
            }

            _ManageProgramsCompleted = true;
            CopyProgramIndex = -1;
        }

        /// <summary>
        /// A program switch only refreshes what is displayed; the slot list is not rebuilt.
        /// </summary>
        private void HandleCurrentProgramChanged(Shared.EventArgs<EarSide> obj)
        {
            UpdateProgramDisplayItems();
        }

        private void HandleProductActivated(Shared.EventArgs<EarSide> obj)
        {
            InitializePrograms();
        }

        private void HandleProgramFitted(Shared.EventArgs<EarSide, int> obj)
        {
            UpdateProgramDisplayItems();
        }

        private void HandleCurrentTSGOutputChanged(Shared.EventArgs<EarSide> obj)
        {
            HandleTSGChanges(obj.Value);
        }

        /// <summary>
        /// A gain change on the program that was chosen as copy source cancels the copy. For
        /// example, with CopyProgramIndex 2 and the current program at index 2, it becomes -1. With
        /// no current program, the null index never equals the copy index, so nothing changes.
        /// </summary>
        private void HandleGainChanged(Shared.EventArgs<EarSide> obj)
        {
            if (GetCurrentProgram()?.ProgramIndex == CopyProgramIndex)
            {
                CopyProgramIndex = -1;
            }
        }

        /// <summary>
        /// OldValue carries the feature name and Value the ear side. For the two TSG features, the
        /// handler detaches itself while HandleTSGChanges runs and reattaches afterwards. Any
        /// CurrentProgramFeatureChangedEvent published during that update therefore does not call
        /// back into this handler.
        /// </summary>
        private void HandleCurrentProgramFeatureChanged(Shared.EventArgs<EarSide, string> obj)
        {
            if (obj.OldValue == "TSG.MicEnabled" || obj.OldValue == "TSG.TSGRemoteControlMute")
            {
                EventAggregator.GetEvent<CurrentProgramFeatureChangedEvent>()?.Unsubscribe(HandleCurrentProgramFeatureChanged);
                HandleTSGChanges(obj.Value);
                EventAggregator.GetEvent<CurrentProgramFeatureChangedEvent>()?.Subscribe(HandleCurrentProgramFeatureChanged);
            }

            // One-shot flag: the first feature change after it is set clears it and leaves
            // CopyProgramIndex as it is.
            if (_IsCurrentProgramChanged)
            {
                _IsCurrentProgramChanged = false;
                return;
            }

            if (GetCurrentProgram()?.ProgramIndex == CopyProgramIndex)
            {
                CopyProgramIndex = -1;
            }
        }

        /// <summary>
        /// Raising the change notification makes bindings re-read
        /// IsOneSideConnectedOneSideSimulated after one side drops. Any pending copy is cancelled.
        /// </summary>
        private void HandleConnectionLost(EarSide obj)
        {
            RaisePropertyChanged(nameof(IsOneSideConnectedOneSideSimulated));
            CopyProgramIndex = -1;
        }

        /// <summary>
        /// In a binaural session the right ear's current program wins and the left is the fallback.
        /// Otherwise the active product side decides. The result can still be null, so callers use
        /// null-conditional access.
        /// </summary>
        private IUIProgram GetCurrentProgram()
        {
            IUIProgram currentProgram;
            if (_SessionHandler.IsBinaural)
            {
                currentProgram = _ProgramsHandler.GetCurrentUIProgram(EarSide.Right);
                if (currentProgram == null)
                {
                    currentProgram = _ProgramsHandler.GetCurrentUIProgram(EarSide.Left);
                }
            }
            else
            {
                currentProgram = _ProgramsHandler.GetCurrentUIProgram(_SessionHandler.GetActiveProductSide());
            }

            return currentProgram;
        }

        /// <summary>
        /// Only the slot currently selected in navigation is updated, and only when its data is a
        /// ProgramSlotViewModel; other slots keep their TSG state until a rebuild.
        /// </summary>
        private void HandleTSGChanges(EarSide side)
        {
            if (CurrentNavigationItem?.Data is ProgramSlotViewModel programSlotViewModel)
            {
                // Both the TSG state and the mic state are looked up by the slot's program index
                // and the given side.
                programSlotViewModel.SetTsg(side, IsTsgEnabled(programSlotViewModel.ProgramIndex, side),
                    IsTsgMicEnabled(programSlotViewModel.ProgramIndex, side));

                // After SetTsg, the slot's DisplayName and Description are copied onto its
                // navigation item, so the header and tooltip show the slot's values after the TSG
                // change.
                var nav = ProgramNavigationItem(programSlotViewModel);
                if (nav != null)
                {
                    nav.Header = programSlotViewModel.DisplayName;
                    nav.ToolTip = programSlotViewModel.Description;
                }
            }
        }

        private void OnAutoRelateCompleted(bool obj)
        {
            InitializePrograms();
        }

        /// <summary>
        /// Counterpart of SubscribeToEvents for the handlers it lists. The
        /// PauseViewModelUpdatesEvent and ConnectionTerminatedEvent handlers are left attached.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<HostLoadCompletedEvent>()?.Unsubscribe(HandleReadCompleted);
                EventAggregator.GetEvent<InstrumentReadCompletedEvent>()?.Unsubscribe(HandleInstrumentReadCompleted);
                EventAggregator.GetEvent<ManageProgramsCompletedEvent>()?.Unsubscribe(HandleManageProgramsCompleted);
                EventAggregator.GetEvent<CurrentProgramChangedEvent>()?.Unsubscribe(HandleCurrentProgramChanged);
                EventAggregator.GetEvent<ProductActivatedEvent>()?.Unsubscribe(HandleProductActivated);
                EventAggregator.GetEvent<ProgramFittedEvent>()?.Unsubscribe(HandleProgramFitted);
                EventAggregator.GetEvent<InitialFitCompletedEvent>()?.Unsubscribe(HandleInitialFitCompleted);
                EventAggregator.GetEvent<CurrentProgramTsgOutPutChangedEvent>()?.Unsubscribe(HandleCurrentTSGOutputChanged);
                EventAggregator.GetEvent<CurrentProgramFeatureChangedEvent>()?.Unsubscribe(HandleCurrentProgramFeatureChanged);
                EventAggregator.GetEvent<GainChangedEvent>()?.Unsubscribe(HandleGainChanged);
                EventAggregator.GetEvent<ConnectionLostEvent>()?.Unsubscribe(HandleConnectionLost);
                EventAggregator.GetEvent<ProductClearedEvent>()?.Unsubscribe(HandleProductCleared);
                EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(HandleConnectionStatusChanged);
                EventAggregator.GetEvent<AutoRelateEvent>().Unsubscribe(OnAutoRelateCompleted);
                EventAggregator.GetEvent<EarToEarChangedEvent>()?.Unsubscribe(HandleEarToEarChanged);
                EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>()?.Unsubscribe(OnMajorFirmwareVersionChanged);
            }
        }

        /// <summary>
        /// Removes the system initialization pair. After this, no event can reattach the main
        /// handlers.
        /// </summary>
        private void UnsubscribeFromConnectionEvents()
        {
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<PauseViewModelUpdatesEvent>().Unsubscribe(OnSystemInitializationStarted);
                EventAggregator.GetEvent<ConnectionTerminatedEvent>().Unsubscribe(OnSystemInitializationFinished);
            }
        }

        private void HandleEarToEarChanged(EventArgs obj)
        {
            InitializePrograms();
        }

        /// <summary>
        /// A major firmware version change can alter the available programs, so the list is
        /// rebuilt.
        /// </summary>
        private void OnMajorFirmwareVersionChanged()
        {
            InitializePrograms();
        }

        /// <summary>
        /// Left slots come before right slots in the returned list. When neither side has an active
        /// product, the list is empty and IsWireless stays false.
        /// </summary>
        private async Task<List<IUIProgramSlot>> BuildProgramSlots()
        {
            // The flag is reset first, so a side that has become inactive no longer counts as
            // wireless.
            IsWireless = false;
            var programSlots = new List<IUIProgramSlot>();
            if (_SessionHandler.LeftActiveProduct != null)
            {
                programSlots.AddRange(await _ProgramsHandler.GetProgramSlots(EarSide.Left));
                IsWireless = _SessionHandler.LeftActiveProduct.IsWireless;
            }

            if (_SessionHandler.RightActiveProduct != null)
            {
                programSlots.AddRange(await _ProgramsHandler.GetProgramSlots(EarSide.Right));
                // OR-ing makes IsWireless true if either side is wireless. For example, a
                // non-wireless left and a wireless right give true.
                IsWireless |= _SessionHandler.RightActiveProduct.IsWireless;
            }

            return programSlots;
        }
    }
}
