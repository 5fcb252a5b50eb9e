/*
 * Drives the ExpressFit step navigation. It registers one action per step with the ISyneNia
 * service and keeps an observable list of navigation items in line with which super states are
 * available. It enables the steps up to the one the state machine is entering.
 * InitializeNavigation must run first: it stores the item collection, a full copy used later to
 * re-add removed items, and the context, then builds the step table and wires everything up.
 * Transition requests from the context reach OnStateTransitionRequested on the WPF dispatcher.
 * Entering FittingSuperState decides whether the reconfiguration, gain adjustment and in-situ
 * steps are offered.
 */
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine;
using CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    public class ExpressFitNavigationController : IExpressFitNavigationController
    {
        // Fields     
        private readonly Fuse3.FittingFrameworkAPI.Interfaces.IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIInSituPreparationHandler _InSituPreparationHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidator;
        private readonly IPreferenceService _PreferenceService;
        private readonly ISyneNia _SyneNia;
        private IExpressFitContext _Context;
        private ObservableCollection<NavigationItem> _NavigationItems;
        private List<NavigationItem> _AllNavigationItems;
        private List<NavigationInfo> _NavigationInfoCollection;
        public ExpressFitNavigationController(ISyneNia syneNia,
                                              Fuse3.FittingFrameworkAPI.Interfaces.IFittingAPISessionPropertiesHandler sessionHandler,
                                              IFittingAPIInSituPreparationHandler inSituPreparationHandler,
                                              IFittingAPIConnectionValidation connectionValidator,
                                              IPreferenceService preferenceService)
        {
            _SyneNia = syneNia;
            _SessionHandler = sessionHandler;
            _InSituPreparationHandler = inSituPreparationHandler;
            _ConnectionValidator = connectionValidator;
            _PreferenceService = preferenceService;
        }

        // IExpressFitNavigationController
        public void InitializeNavigation(ObservableCollection<NavigationItem> navigationItems, IExpressFitContext context)
        {
            _NavigationItems = navigationItems;
            // The snapshot is taken before any item is removed, so AddNavigationItem can later
            // restore an item that RemoveNavigationItem took out of the visible collection.
            _AllNavigationItems = navigationItems.ToList();
            _Context = context;

            // Without both a collection and a context the fields are stored but no actions, enable
            // states or transition callback are set up.
            if (_NavigationItems != null && context != null)
            {
                // The step table must exist before SetNavigationActions and the enable logic read
                // it.
                InitializeNavigationSuperStateMap();
                SetNavigationActions();
                InitializeNavigationItems(navigationItems);
                _Context.SetTransitionRequestedAction(OnStateTransitionRequested);
                // At start-up, in-situ availability depends only on the auto-fit flag; product
                // support is checked later, when FittingSuperState is requested.
                HandleInsituAvailability(IsAutoFitNotFromInsitu);
            }
        }

        private void InitializeNavigationSuperStateMap()
        {
            // Order ranks the steps; only relative values matter. A step is enabled when its Order
            // is at or below the current step's, and re-added items are placed after the last
            // visible item with a lower or equal Order.
            _NavigationInfoCollection = new List<NavigationInfo>
            {
                new NavigationInfo("ExpressFitConnect", typeof(ConnectionSuperState), "VerifyCommunicationDeviceView", 100),
                new NavigationInfo("ExpressFitInitialFit", typeof(FittingSuperState), "InitialFitView", 200),
                new NavigationInfo("ExpressFitReconfiguration", typeof(ReconfigurationSuperState), "ReconfigureSelectionView", 300),
                new NavigationInfo("ExpressFitPhysicalProperties", typeof(PhysicalPropertiesSuperState), "PhysicalPropertiesView", 400),
                new NavigationInfo("ExpressFitGainAdjustmentProperties", typeof(GainAdjustmentPropertiesSuperState), "GainAdjustmentPropertiesView", 500),
                new NavigationInfo("ExpressFitCalibrate", typeof(DFSCalibrationSuperState), "DFSCalibrationView", 600),
                new NavigationInfo("ExpressFitInsitu", typeof(InsituAudiometrySuperState), "InSituMainPreparationView", 700),
                new NavigationInfo("ExpressFitSave", typeof(SaveSuperState), "SaveView", 800),
            };
        }

        private void SetNavigationActions()
        {
            Action navigationAction;
            foreach (NavigationInfo navigationInfo in _NavigationInfoCollection)
            {
                // The Connect step first removes the fitting for both sides through
                // NavigateToConnection; every other step transitions straight to its super state.
                if (navigationInfo.NavigationId == "ExpressFitConnect")
                {
                    navigationAction = () =>
                    {
                        NavigateToConnection().Await();
                    };
                }
                else
                {
                    navigationAction = () =>
                    {
                        // Since C# 5, a foreach variable is fresh for each iteration, so each
                        // lambda captures its own entry's TargetState; the returned task is not
                        // awaited here.
                        TransitionTo(navigationInfo.TargetState);
                    };
                }
                _SyneNia.SetupNavigationItem(navigationInfo.NavigationId, navigationAction, navigationInfo.TargetView);
            }
        }

        private void InitializeNavigationItems(IEnumerable<NavigationItem> navigationItems)
        {
            foreach (NavigationItem item in navigationItems)
            {
                // Only the Connect step starts enabled; later steps are enabled as transitions
                // arrive.
                item.IsEnabled = (item.NavigationID == "ExpressFitConnect");
            }
            // The gain adjustment tab stays hidden until
            // HandleGainAdjustmentProperitesAvailability finds band quantity data.
            SetNavigationItemTabVisibilityTo(false);
        }

        private async Task NavigateToConnection()
        {
            // With ConfigureAwait(false), the transition that follows may run off the caller's
            // synchronization context.
            await _SessionHandler.RemoveFittingForSideAsync(EarSide.Both).ConfigureAwait(false);
            await TransitionTo(typeof(ConnectionSuperState));
        }

        private Task TransitionTo(Type state)
            => _Context.TransitionToState(new Transition() { State = state, TrailLog = $"User requested transition to {state.Name}" });

        private void OnStateTransitionRequested(Type state)
        {
            // Every change to the observable collection and to IsEnabled is made inside this
            // dispatcher call.
            PostOnUIThread(() =>
            {
                if (state == typeof(FittingSuperState))
                {
                    // Optional steps are evaluated when fitting starts, and FittingSuperState is
                    // then marked unavailable in the context.
                    HandleExpressFitStepsAvailability();
                    _Context.MarkSuperStateAsUnavailable(typeof(FittingSuperState));
                }
                else if (state == typeof(ReceiverReconnectSuperState))
                {
                    // ReceiverReconnectSuperState has no table entry, so the following
                    // EnableNavigationItemForState finds nothing and every step stays disabled.
                    DisableAllNavigationItems();
                }
                EnableNavigationItemForState(state);
            });
        }

        private void PostOnUIThread(Action action)
        {
            // Dispatcher.Invoke is synchronous: the calling thread waits until the action has
            // finished on the UI thread.
            Application.Current.Dispatcher.Invoke(action);
        }

        private void HandleExpressFitStepsAvailability()
        {
            HandleReconfigurationAvailability();
            HandleGainAdjustmentProperitesAvailability();
            HandleInsituAvailability(IsInsituSupported);
        }

        private void DisableAllNavigationItems()
        {
            _NavigationInfoCollection.ForEach(x => ChangeNavigationItemEnableState(x, false));
        }

        private void HandleGainAdjustmentProperitesAvailability()
        {
            // The tab is shown if either side's active product has a non-null BandQtyList;
            // otherwise the item is removed and its super state is marked unavailable.
            if (_SessionHandler.LeftActiveProduct?.ProductStore.BandQtyList is not null ||
                _SessionHandler.RightActiveProduct?.ProductStore.BandQtyList is not null)
            {
                SetNavigationItemTabVisibilityTo(true);
            }
            else
            {
                RemoveNavigationItem("ExpressFitGainAdjustmentProperties");
                _Context.MarkSuperStateAsUnavailable(typeof(GainAdjustmentPropertiesSuperState));
            }
        }

        private void EnableNavigationItemForState(Type state)
        {
            // NavigationInfo is a struct, so a state missing from the table yields a default value
            // whose NavigationId is null; the IsNullOrEmpty check handles that case.
            var navigationInfo = _NavigationInfoCollection.FirstOrDefault(x => x.TargetState.Equals(state));

            if (!string.IsNullOrEmpty(navigationInfo.NavigationId))
            {
                var navigationStep = _NavigationItems.FirstOrDefault(x => x.NavigationID == navigationInfo.NavigationId);
                // Example: for PhysicalPropertiesSuperState (Order 400), Connect, InitialFit,
                // Reconfiguration and PhysicalProperties are enabled, and Gain, Calibrate, Insitu
                // and Save are disabled. Steps already removed from the collection are skipped.
                if (navigationStep != null)
                {
                    _NavigationInfoCollection
                        .Where(x => x.Order <= navigationInfo.Order)
                        .ToList()
                        .ForEach(x => ChangeNavigationItemEnableState(x, true));

                    _NavigationInfoCollection
                        .Where(x => x.Order > navigationInfo.Order)
                        .ToList()
                        .ForEach(x => ChangeNavigationItemEnableState(x, false));

                }
            }
        }

        private void ChangeNavigationItemEnableState(NavigationInfo navigationInfo, bool isEnabled)
        {
            var navigationStep = _NavigationItems.FirstOrDefault(x => x.NavigationID == navigationInfo.NavigationId);
            if (navigationStep is not null)
                navigationStep.IsEnabled = isEnabled;
        }

        private void HandleReconfigurationAvailability()
        {
            // Any result other than EarSide.None means reconfiguration is recommended for at least
            // one side.
            var result = _ConnectionValidator.ReconfigurationRecommendedExpressFit();
            var isReconfigurationAvailable = result != EarSide.None;

            if (isReconfigurationAvailable)
            {
                AddNavigationItem("ExpressFitReconfiguration");
                _Context.MarkSuperStateAsAvailable(typeof(ReconfigurationSuperState));
            }
            else
            {
                RemoveNavigationItem("ExpressFitReconfiguration");
                _Context.MarkSuperStateAsUnavailable(typeof(ReconfigurationSuperState));
            }
        }

        private void HandleInsituAvailability(Func<bool> isInsituSupportedCondition)
        {
            // The condition is passed in as a delegate, so initialization can use only the
            // auto-fit flag while fitting entry uses the full product check.
            var isInsituAvailable = isInsituSupportedCondition();

            if (isInsituAvailable)
            {
                AddNavigationItem("ExpressFitInsitu");
                _Context.MarkSuperStateAsAvailable(typeof(InsituAudiometrySuperState));
            }
            else
            {
                RemoveNavigationItem("ExpressFitInsitu");
                _Context.MarkSuperStateAsUnavailable(typeof(InsituAudiometrySuperState));
            }
        }

        public bool IsAutoFitNotFromInsitu()
        {
            var param = _Context.Parameters["IsAutoFitFromInsitu"];
            // When the auto-fit was started from in-situ, this returns false and the in-situ step
            // is withheld.
            return !param.GetValueAs<bool>();
        }

        public bool IsInsituSupported()
        {
            var isInsituSupported = false;

            if (IsAutoFitNotFromInsitu())
            {
                // A product parameter whose value is null counts as not supporting in-situ.
                var leftProduct = _Context.Parameters["LeftProduct"]?.GetValueAs<IProduct>();
                var rightProduct = _Context.Parameters["RightProduct"]?.GetValueAs<IProduct>();

                // For custom devices these calls overwrite IsInSituSupported before it is read
                // below.
                UpdateInSituPrefCustomProduct(leftProduct);
                UpdateInSituPrefCustomProduct(rightProduct);

                var isLeftInSituSupported = leftProduct?.IsInSituSupported ?? false;
                var isRightInSituSupported = rightProduct?.IsInSituSupported ?? false;

                isInsituSupported = isLeftInSituSupported || isRightInSituSupported;
            }

            return isInsituSupported;
        }

        public bool SessionHasValidAudiogram()
        {
            // True when at least one side has an audiogram.
            return _SessionHandler.HasAudiogramForSide(EarSide.Left) || _SessionHandler.HasAudiogramForSide(EarSide.Right);
        }

        private void RemoveNavigationItem(string navigationId)
        {
            var navigationItem = _NavigationItems.FirstOrDefault(x => x.NavigationID == navigationId);

            if (navigationItem is not null)
                _NavigationItems.Remove(navigationItem);
        }

        private void AddNavigationItem(string navigationId)
        {
            // Items are taken from the full snapshot, because a removed item is no longer in the
            // visible collection.
            var navigationitem = _AllNavigationItems.FirstOrDefault(x => x.NavigationID == navigationId);
            var navigationIfo = _NavigationInfoCollection.FirstOrDefault(x => x.NavigationId == navigationId);

            // If the item is already visible, nothing happens, so repeated calls do not duplicate
            // it.
            if (_NavigationItems.Any(x => x.NavigationID == navigationitem?.NavigationID) is false)
            {
                // Example: with Connect(100), InitialFit(200) and PhysicalProperties(400) visible,
                // adding Reconfiguration(300) finds index 1 and inserts at 2. If no visible item
                // has a lower or equal Order, FindLastIndex returns -1 and the item goes first.
                var navigationStepIndex = _NavigationItems.ToList().FindLastIndex(x => _NavigationInfoCollection.First(info => info.NavigationId == x.NavigationID).Order <= navigationIfo.Order);
                _NavigationItems.Insert(navigationStepIndex + 1, navigationitem);
            }
        }

        private void SetNavigationItemTabVisibilityTo(bool isVisible)
        {
            // Only the gain adjustment item's visibility is changed, and only when it is currently
            // in the collection.
            var reconfigurationNavigationStep = _NavigationItems.FirstOrDefault(x => x.NavigationID == "ExpressFitGainAdjustmentProperties");

            if (reconfigurationNavigationStep is not null)
                reconfigurationNavigationStep.IsVisible = isVisible;
        }

        private void UpdateInSituPrefCustomProduct(IProduct product)
        {
            if (product is not null && product.IsCustomDevice())
            {
                // For custom devices, in-situ is supported only when both the preference allows it
                // and the preparation handler reports it available. Other products keep their own
                // flag.
                var canShowInSitu = _PreferenceService.GetValue<bool>("InSituForCustom");
                product.IsInSituSupported = canShowInSitu && _InSituPreparationHandler.IsInSituAvailable(product);
            }
        }
        // End of IExpressFitNavigationController

        // Structure
        private struct NavigationInfo
        {
            public string NavigationId { get; }
            public Type TargetState { get; }
            public string TargetView { get; }
            /// <summary>
            /// Rank of the step in the workflow; larger numbers come later.
            /// </summary>
            public int Order { get; }

            public NavigationInfo(string navigationId, Type targetState, string targetView, int order)
            {
                NavigationId = navigationId;
                TargetState = targetState;
                TargetView = targetView;
                Order = order;
            }

            public override string ToString()
            {
                return NavigationId;
            }
        }
    }
}
