/*
 * Keeps a left-ear and a right-ear LED light pattern choice in step with two combo boxes, the
 * session's active products and the hearing instruments. InitializeAsync builds a three-item list
 * for each ear and selects the pattern stored on that ear's active product, or Disable when there
 * is none. A user selection is written back to the session products, and product activation and
 * domain data loading pull values back from them. A completed initial fit resets the view to
 * Disable, and a starting save turns each ear's choice into two boolean instrument features. Event
 * subscriptions are made in the constructor and removed in Dispose.
 */
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Instruments;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.BeepsVC.ViewModels
{
    public class LedLightPatternOptionsViewModel : BaseViewModel
    {
        /// <summary>
        /// Creates the combo box view models and their items, both when the lists are built and for
        /// every option item.
        /// </summary>
        private readonly IBindableFactory _BindableFactory;

        /// <summary>
        /// Backing fields for the two per-ear values. The save handler reads these values, not the
        /// combo selections.
        /// </summary>
        private LedLightPattern _LeftOptionValue;
        private LedLightPattern _RightOptionValue;

        private IFittingAPIFeaturesHandler _Features;
        private IFittingAPIHostHandler _HostHandler;
        /// <summary>
        /// Source of the left and right active products. A null product makes every handler here
        /// skip that ear.
        /// </summary>
        private IFittingAPISessionPropertiesHandler _Session;

        /// <summary>
        /// Used to subscribe in the constructor and to unsubscribe in Dispose.
        /// </summary>
        private global::Prism.Events.IEventAggregator _EventAggregator;

        /// <summary>
        /// String ids resolved through GetString for each item's display text and automation id.
        /// The same id serves both ears.
        /// </summary>
        internal static class RuntimeStringIds
        {
            public const string Disabled = "10790";
            public const string OperationalChange = "10803";
            public const string ContinuousFeedback = "10804";
        }

        /// <summary>
        /// Checked by SetFeatureOnHI, which writes no instrument feature while this is true. The
        /// constructor sets it back to false before it returns.
        /// </summary>
        public bool IsInitializing { get; set; }

        /// <summary>
        /// Both lists stay null until InitializeAsync runs. Only SyncLedLightPatternWithSession
        /// checks for that.
        /// </summary>
        public IBindableSimpleComboBoxViewModel<LedLightPattern> LeftEarsideLightPatternOptionItems { get; set; }
        public IBindableSimpleComboBoxViewModel<LedLightPattern> RightEarsideLightPatternOptionItems { get; set; }

        /// <summary>
        /// Changes go through SetProperty so bound views are notified. Setting this value does not
        /// touch the session product or the combo selection.
        /// </summary>
        public LedLightPattern LeftEarSideOptionValue
        {
            get => _LeftOptionValue;
            set => SetProperty(ref _LeftOptionValue, value);
        }

        public LedLightPattern RightEarSideOptionValue
        {
            get => _RightOptionValue;
            set => SetProperty(ref _RightOptionValue, value);
        }
        
        /// <summary>
        /// The base class receives a null dialog service. Subscribing happens last, so event
        /// handlers can fire before InitializeAsync has built the combo lists.
        /// </summary>
        public LedLightPatternOptionsViewModel(
            IStringServiceManager stringServiceManager,
            IBindableFactory bindableFactory,
            IFittingAPIFeaturesHandler fittingAPIFeatureHandler,
            IFittingAPIHostHandler fittingAPIHostHandler,
            global::Prism.Events.IEventAggregator eventAggregator,
            IFittingAPISessionPropertiesHandler session) : base(stringServiceManager, (ICyveZoDialogService)null)
        {
            IsInitializing = true;
            _BindableFactory = bindableFactory;
            _Features = fittingAPIFeatureHandler;
            _HostHandler = fittingAPIHostHandler;
            _EventAggregator = eventAggregator;
            _Session = session;

            IsInitializing = false;
            SubscribeToEvents();
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override async Task InitializeAsync()
        {
            // Base initialization runs first, then the lists are built and preselected from the
            // session.
            await base.InitializeAsync();
            await IntializeComboBoxItemsLists();
        }

        /// <summary>
        /// Copies the view value and the matching combo item from one ear to the other. If
        /// fromEarSide includes Left, Right takes Left's value; any other fromEarSide copies Right
        /// into Left. For example, with Left set to ContinuousFeedback and Left as the source,
        /// Right becomes ContinuousFeedback. This method writes nothing to the session products.
        /// </summary>
        public void CopySideToSide(EarSide fromEarSide, EarSide toEarSide)
        {
            if (fromEarSide.ContainsSide(EarSide.Left))
            {
                RightEarSideOptionValue = LeftEarSideOptionValue;
                RightEarsideLightPatternOptionItems.SelectedItem =
                    RightEarsideLightPatternOptionItems.ItemsSource.FirstOrDefault(x => x.Content == RightEarSideOptionValue);
            }
            else
            {
                LeftEarSideOptionValue = RightEarSideOptionValue;
                LeftEarsideLightPatternOptionItems.SelectedItem =
                    LeftEarsideLightPatternOptionItems.ItemsSource.FirstOrDefault(x => x.Content == LeftEarSideOptionValue);
            }
        }

        /// <summary>
        /// Builds one combo item. Content holds the enum value that selection lookups compare
        /// against, and DisplayContent is the localized string. The automation id combines the ear
        /// name with that string's text.
        /// </summary>
        private IBindableContentControlViewModel<LedLightPattern> LedLightPatternOptions(LedLightPattern ledLightPattern, string stringId, EarSide side)
        {
            var item = _BindableFactory.CreateBindableContentControlViewModel<LedLightPattern>();
            item.Content = ledLightPattern;
            item.DisplayContent = GetString(stringId);
            item.AutomationId = BeepsVCAutomationIds.GetLedLightPatternItemsAutomationIds(side.ToString(), GetString(stringId).StringValue);
            return item;
        }

        /// <summary>
        /// Runs synchronously and returns a completed task. Both ears get the same item order,
        /// Disable, OperationalChange, ContinuousFeedback, and both lists share one selection
        /// handler.
        /// </summary>
        private Task IntializeComboBoxItemsLists()
        {
            LeftEarsideLightPatternOptionItems = _BindableFactory.CreateBindableSimpleComboBoxViewModel<LedLightPattern>();
            LeftEarsideLightPatternOptionItems.AutomationId = BeepsVCAutomationIds.LeftLedLightPatternItems;
            LeftEarsideLightPatternOptionItems.AddItem(LedLightPatternOptions(LedLightPattern.Disable, RuntimeStringIds.Disabled, EarSide.Left));
            LeftEarsideLightPatternOptionItems.AddItem(LedLightPatternOptions(LedLightPattern.OperationalChange, RuntimeStringIds.OperationalChange, EarSide.Left));
            LeftEarsideLightPatternOptionItems.AddItem(LedLightPatternOptions(LedLightPattern.ContinuousFeedback, RuntimeStringIds.ContinuousFeedback, EarSide.Left));

            LeftEarsideLightPatternOptionItems.SelectionChangedCommand = new Fuse3.Presentation.Commands.
                        AnalyticsDelegateCommand(OnComboBoxSelectedIndex, BeepsVCAutomationIds.LeftLedLightPatternItems);

            // Disable is the fallback when the ear has no active product; otherwise the product's
            // stored pattern replaces it.
            LeftEarSideOptionValue = LedLightPattern.Disable;
            if (_Session.LeftActiveProduct != null)
            {
                LeftEarSideOptionValue = _Session.LeftActiveProduct.LEDLightPattern;
            }
            // FirstOrDefault yields null if the value matches none of the three items, which
            // leaves the combo with no selection.
            LeftEarsideLightPatternOptionItems.SelectedItem =
                LeftEarsideLightPatternOptionItems.ItemsSource.FirstOrDefault(x => x.Content == LeftEarSideOptionValue);

            RightEarsideLightPatternOptionItems = _BindableFactory.CreateBindableSimpleComboBoxViewModel<LedLightPattern>();
            RightEarsideLightPatternOptionItems.AutomationId = BeepsVCAutomationIds.RightLedLightPatternItems;
            RightEarsideLightPatternOptionItems.AddItem(LedLightPatternOptions(LedLightPattern.Disable, RuntimeStringIds.Disabled, EarSide.Right));
            RightEarsideLightPatternOptionItems.AddItem(LedLightPatternOptions(LedLightPattern.OperationalChange, RuntimeStringIds.OperationalChange, EarSide.Right));
            RightEarsideLightPatternOptionItems.AddItem(LedLightPatternOptions(LedLightPattern.ContinuousFeedback, RuntimeStringIds.ContinuousFeedback, EarSide.Right));

            RightEarsideLightPatternOptionItems.SelectionChangedCommand = new Fuse3.Presentation.Commands.
                        AnalyticsDelegateCommand(OnComboBoxSelectedIndex, BeepsVCAutomationIds.RightLedLightPatternItems);

            RightEarSideOptionValue = LedLightPattern.Disable;
            if (_Session.RightActiveProduct != null)
            {
                RightEarSideOptionValue = _Session.RightActiveProduct.LEDLightPattern;
            }
            RightEarsideLightPatternOptionItems.SelectedItem =
                RightEarsideLightPatternOptionItems.ItemsSource.FirstOrDefault(x => x.Content == RightEarSideOptionValue);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Ignored while the base reports loading, so selection changes made during a load are not
        /// written to the products. Otherwise both ears are re-read, whichever combo fired. Each
        /// value is copied into the view and into that ear's active product, and an ear without a
        /// product keeps its view value.
        /// </summary>
        private void OnComboBoxSelectedIndex()
        {
            if (IsLoading || IsLoadingAsync)
            {
                return;
            }

            if (_Session.LeftActiveProduct != null)
            {
                LeftEarSideOptionValue = LeftEarsideLightPatternOptionItems.SelectedItem.Content;
                _Session.LeftActiveProduct.LEDLightPattern = LeftEarSideOptionValue;
            }

            if (_Session.RightActiveProduct != null)
            {
                RightEarSideOptionValue = RightEarsideLightPatternOptionItems.SelectedItem.Content;
                _Session.RightActiveProduct.LEDLightPattern = RightEarSideOptionValue;
            }
        }

        /// <summary>
        /// Does nothing while IsInitializing is true. Otherwise it sets one feature on the given
        /// ear, skipping the set when the features handler is null, and then synchronizes the
        /// session with the device. Any exception is logged and swallowed, so a failed write does
        /// not stop the remaining writes in OnSaveStartedEvent.
        /// </summary>
        private async Task SetFeatureOnHI(EarSide side, string featureID, object value)
        {
            if (!IsInitializing)
            {
                try
                {
                    _Features?.SetInstrumentFeature(side, featureID, value, true);
                    await _Session.SynchronizeWithDevice();
                }
                catch (System.Exception ex)
                {
                    Fuse3.Logging.CyveZoLogger.Instance.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Subscribes by method group. UnSubscribeFromEvents removes the same four handlers.
        /// </summary>
        private void SubscribeToEvents()
        {
            _EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(OnInitialFitCompleted);
            _EventAggregator.GetEvent<SaveStartedEvent>().Subscribe(OnSaveStartedEvent);

            _EventAggregator.GetEvent<DomainDataLoadingEventCompleted>().Subscribe(OnDomainDataLoadingCompleted);
            _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);
        }

        private void UnSubscribeFromEvents()
        {
            _EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(OnInitialFitCompleted);
            _EventAggregator.GetEvent<SaveStartedEvent>().Unsubscribe(OnSaveStartedEvent);

            _EventAggregator.GetEvent<DomainDataLoadingEventCompleted>().Unsubscribe(OnDomainDataLoadingCompleted);
            _EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivated);
        }

        /// <summary>
        /// Maps each ear's choice to two features. Disable turns player and status off,
        /// OperationalChange turns player on and status off, and ContinuousFeedback turns both on.
        /// A value outside these three writes nothing. Left is written before right, and each call
        /// awaits its own device sync, so two ears mean four syncs. Because this handler is async
        /// void, the publisher does not wait for the writes to finish.
        /// </summary>
        private async void OnSaveStartedEvent(System.EventArgs obj)
        {
            if (_Session.LeftActiveProduct != null)
            {
                if (LeftEarSideOptionValue == LedLightPattern.Disable)
                {
                    await SetFeatureOnHI(EarSide.Left, "Os.IsLedPlayerEnabled", false);
                    await SetFeatureOnHI(EarSide.Left, "Os.IsLedPlayerStatusEnabled", false);
                }
                else if (LeftEarSideOptionValue == LedLightPattern.OperationalChange)
                {
                    await SetFeatureOnHI(EarSide.Left, "Os.IsLedPlayerEnabled", true);
                    await SetFeatureOnHI(EarSide.Left, "Os.IsLedPlayerStatusEnabled", false);
                }
                else if (LeftEarSideOptionValue == LedLightPattern.ContinuousFeedback)
                {
                    await SetFeatureOnHI(EarSide.Left, "Os.IsLedPlayerEnabled", true);
                    await SetFeatureOnHI(EarSide.Left, "Os.IsLedPlayerStatusEnabled", true);
                }
            }

            if (_Session.RightActiveProduct != null)
            {
                if (RightEarSideOptionValue == LedLightPattern.Disable)
                {
                    await SetFeatureOnHI(EarSide.Right, "Os.IsLedPlayerEnabled", false);
                    await SetFeatureOnHI(EarSide.Right, "Os.IsLedPlayerStatusEnabled", false);
                }
                else if (RightEarSideOptionValue == LedLightPattern.OperationalChange)
                {
                    await SetFeatureOnHI(EarSide.Right, "Os.IsLedPlayerEnabled", true);
                    await SetFeatureOnHI(EarSide.Right, "Os.IsLedPlayerStatusEnabled", false);
                }
                else if (RightEarSideOptionValue == LedLightPattern.ContinuousFeedback)
                {
                    await SetFeatureOnHI(EarSide.Right, "Os.IsLedPlayerEnabled", true);
                    await SetFeatureOnHI(EarSide.Right, "Os.IsLedPlayerStatusEnabled", true);
                }
            }
        }

        private void OnInitialFitCompleted(Fuse3.Shared.Common.EventArgs<EarSide> obj)
        {
            // Only the view values and selections are reset; the session products keep their
            // stored patterns.
            ResetLedLightPatternOptionToDefault();
        }

        /// <summary>
        /// A null argument does nothing. An ear whose product does not support the LED pattern, or
        /// any ear during auto fit, is first set to Disabled, in the view and in its product so the
        /// session sync that then runs for the activated side reloads Disabled.
        /// </summary>
        private void OnProductActivated(Fuse3.Shared.Common.EventArgs<EarSide> obj)
        {
            if (obj != null)
            {
                var side = obj.Value;
                // Right is handled before left. The sync below runs even when neither ear was
                // forced to Disable.
                if (side.ContainsSide(EarSide.Right) && _Session.RightActiveProduct != null)
                {
                    if (!_Session.RightActiveProduct.ProductStore.IsLEDLightPatternSupported || _Session.IsInAutoFit)
                    {
                        RightEarSideOptionValue = LedLightPattern.Disable;
                        _Session.RightActiveProduct.LEDLightPattern = LedLightPattern.Disable;
                        RightEarsideLightPatternOptionItems.SelectedItem =
                        RightEarsideLightPatternOptionItems.ItemsSource.FirstOrDefault(x => x.Content == RightEarSideOptionValue);
                    }
                }
                if (side.ContainsSide(EarSide.Left) && _Session.LeftActiveProduct != null)
                {
                    if (!_Session.LeftActiveProduct.ProductStore.IsLEDLightPatternSupported || _Session.IsInAutoFit)
                    {
                        LeftEarSideOptionValue = LedLightPattern.Disable;
                        _Session.LeftActiveProduct.LEDLightPattern = LedLightPattern.Disable;
                        LeftEarsideLightPatternOptionItems.SelectedItem =
                        LeftEarsideLightPatternOptionItems.ItemsSource.FirstOrDefault(x => x.Content == LeftEarSideOptionValue);
                    }
                }

                SyncLedLightPatternWithSession(side);
            }
        }

        /// <summary>
        /// Skips ears without an active product. It reads the combo lists without a null check, so
        /// it relies on InitializeAsync having run first.
        /// </summary>
        private void ResetLedLightPatternOptionToDefault()
        {
            if (_Session.LeftActiveProduct != null)
            {
                LeftEarSideOptionValue = LedLightPattern.Disable;
                LeftEarsideLightPatternOptionItems.SelectedItem =
                    LeftEarsideLightPatternOptionItems.ItemsSource.FirstOrDefault(x => x?.Content == LeftEarSideOptionValue);
            }

            if (_Session.RightActiveProduct != null)
            {
                RightEarSideOptionValue = LedLightPattern.Disable;
                RightEarsideLightPatternOptionItems.SelectedItem =
                    RightEarsideLightPatternOptionItems.ItemsSource.FirstOrDefault(x => x?.Content == RightEarSideOptionValue);
            }
        }

        /// <summary>
        /// For each ear with an active product, the view value is loaded from that product. The
        /// exception is a session going from monaural to binaural when the event names only this
        /// ear. In that case the other ear's product pattern is copied into this ear's view and
        /// product. For example, with IsMonauralToBinaural true and an event for Left, Left takes
        /// Right's pattern. If the other ear has no product in that case, this ear's value stays as
        /// it was.
        /// </summary>
        private void SyncLedLightPatternWithSession(EarSide eventEarSide)
        {
            if (_Session.LeftActiveProduct != null)
            {
                if (IsSessionMonauralToBinaural(eventEarSide, EarSide.Left))
                {
                    if(_Session.RightActiveProduct != null)
                    {
                        LeftEarSideOptionValue = _Session.RightActiveProduct.LEDLightPattern;
                        _Session.LeftActiveProduct.LEDLightPattern = _Session.RightActiveProduct.LEDLightPattern;
                    }
                }
                else
                {
                    LeftEarSideOptionValue = _Session.LeftActiveProduct.LEDLightPattern;
                }
                
                // These null checks let the sync run from events that arrive before
                // InitializeAsync has created the lists.
                if (LeftEarsideLightPatternOptionItems != null)
                {
                    LeftEarsideLightPatternOptionItems.SelectedItem =
                    LeftEarsideLightPatternOptionItems.ItemsSource?.
                    FirstOrDefault(x => x?.Content == LeftEarSideOptionValue);
                }
            }
            if (_Session.RightActiveProduct != null)
            {
                if (IsSessionMonauralToBinaural(eventEarSide, EarSide.Right))
                {
                    if(_Session.LeftActiveProduct != null)
                    {
                        RightEarSideOptionValue = _Session.LeftActiveProduct.LEDLightPattern;
                        _Session.RightActiveProduct.LEDLightPattern = _Session.LeftActiveProduct.LEDLightPattern;
                    }                    
                }
                else
                {
                    RightEarSideOptionValue = _Session.RightActiveProduct.LEDLightPattern;
                }

                if (RightEarsideLightPatternOptionItems != null)
                {
                    RightEarsideLightPatternOptionItems.SelectedItem =
                    RightEarsideLightPatternOptionItems.ItemsSource?.
                    FirstOrDefault(x => x?.Content == RightEarSideOptionValue);
                }
            }
        }

        /// <summary>
        /// True only when the session flag is set and the event ear is monaural and includes the
        /// ear being synced.
        /// </summary>
        private bool IsSessionMonauralToBinaural(EarSide eventEarSide, EarSide concernedEarSide)
        {
            return _Session.IsMonauralToBinaural && 
                eventEarSide.IsMonaural() && eventEarSide.ContainsSide(concernedEarSide);
        }

        /// <summary>
        /// Passes EarSide.None, so the sync is not tied to any activated ear.
        /// </summary>
        private void OnDomainDataLoadingCompleted(System.EventArgs e)
        {
            SyncLedLightPatternWithSession(EarSide.None);
        }

        public override void Dispose()
        {
            // Unsubscribing stops the aggregator from calling these handlers on a disposed view
            // model.
            base.Dispose();
            UnSubscribeFromEvents();
        }
    }
}
