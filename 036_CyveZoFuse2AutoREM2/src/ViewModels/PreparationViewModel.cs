/*
 * Drives a preparation screen where the user picks the ear to measure and a measurement module
 * before a REM session, and sees the vent picked for each side. Shared state lives in the injected
 * AutoREMRegionContextViewModel, and this view model writes the chosen side and module back into
 * it as MeasuredSide and DeviceType. Initialize builds the ear list from the connected sides.
 * InitializeAsync then builds titles, vent properties and the module list, in that order, after
 * the REM preference has been loaded. Changing either combo box goes through an async coercion
 * that may first show a warning dialog. An accepted change resets cached UI values, disposes the
 * REM session and clears measured curves.
 */
using DRANOZA.Fitting.Preferences;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.AutoREM2.Backend;
using CyveZo.Fuse2.AutoREM2.Common;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.AutoREM;
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using SharedLib.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Input;
using Module = SharedLib.Models.Module;
using MouseButtonState = System.Windows.Input.MouseButtonState;

namespace CyveZo.Fuse2.AutoREM2.ViewModels
{
    /// <summary>
    /// Gets its shared AutoREMRegionContextViewModel through the RegionContext property, which the
    /// IRegionContextAware interface requires.
    /// </summary>
    public class PreparationViewModel : BaseViewModel, IRegionContextAware<AutoREMRegionContextViewModel>
    {
        #region Fields
        private readonly IEventAggregator _EventAggregator;
        private readonly IPreferenceService _PreferenceService;
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
        private readonly IFittingAPIPhysicalPropertiesHandler _PhysicalPropertiesHandler;
        private readonly IFittingAPIDfsCalibrationHandler _CalibrationHandler;
        private readonly IFittingAPICrosBiCrosHandler _CrosHandler;
        private readonly IFittingAPIREMHandler _RemHandler;
        private readonly IBindableFactory _BindableFactory;
        private readonly IRegionManager _RegionManager;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;
        private readonly IComponentFactory _ComponentFactory;
        private readonly ILogger _Logger;
        /// <summary>
        /// Shared with the other AutoREM views; most methods read it or write into it, so it should
        /// be set before Initialize and InitializeAsync run.
        /// </summary>
        private AutoREMRegionContextViewModel _RegionContext;
        private ILayoutViewModel _RightTitleViewModel;
        private ILayoutViewModel _LeftTitleViewModel;
        /// <summary>
        /// Created anew on every Initialize, so bindings see a new instance each time the region
        /// context is replaced.
        /// </summary>
        private EarSideBindableComboBoxViewModel? _EarSideBindableComboBoxViewModel;
        /// <summary>
        /// Created only in InitializeDeviceTypes, so it stays null until InitializeAsync reaches
        /// that step; OnIsBusy checks for that.
        /// </summary>
        private ModuleBindableComboBoxViewModel? _ModuleBindableComboBoxViewModel;
        /// <summary>
        /// Holds the description text of one randomly chosen PreparationImageTypes value, which the
        /// view binds to as an image path.
        /// </summary>
        private string? _PreparationImageTypePath;
        /// <summary>
        /// Stays null when neither a recommended nor a default vent value can be found for the left
        /// side.
        /// </summary>
        private PhysicalPropertiesViewModel? _LeftPhysicalProperty;
        private PhysicalPropertiesViewModel? _RightPhysicalProperty;
        private ICommand? _OpenPhysicalPropertiesCommand;
        #endregion
        #region Properties
        public AutoREMRegionContextViewModel RegionContext
        {
            get { return _RegionContext; }
            // Replacing the context on a live instance tears the instance down and rebuilds it, so
            // the ear list is rebuilt from the new context's connected sides.
            set {
                // Read before Dispose, because Dispose sets IsInitialized to false and the flag
                // would otherwise be lost.
                bool isInitialized = IsInitialized;
                if (isInitialized)
                {
                    this.Dispose();
                }
                SetProperty(ref _RegionContext, value);
                if (isInitialized)
                {
                    // Only the synchronous Initialize runs again here; IsInitializedAsync is not
                    // cleared, so the work done in InitializeAsync is not repeated.
                    this.Initialize();
                }
            } 
        }

        public ILayoutViewModel RightTitleViewModel
        {
            get { return this._RightTitleViewModel; }
            set { this.SetProperty(ref this._RightTitleViewModel, value); }
        }

        public ILayoutViewModel LeftTitleViewModel
        {
            get { return this._LeftTitleViewModel; }
            set { this.SetProperty(ref this._LeftTitleViewModel, value); }
        }

        public EarSideBindableComboBoxViewModel? EarSideBindableComboBoxViewModel
        {
            get => _EarSideBindableComboBoxViewModel;
            private set => SetProperty(ref _EarSideBindableComboBoxViewModel, value);
        }

        public ModuleBindableComboBoxViewModel? ModuleBindableComboBoxViewModel
        {
            get => _ModuleBindableComboBoxViewModel;
            private set => SetProperty(ref _ModuleBindableComboBoxViewModel, value);
        }

        public string? PreparationImageTypePath
        {
            get => _PreparationImageTypePath;
            private set => SetProperty(ref _PreparationImageTypePath, value);
        }

        public PhysicalPropertiesViewModel? LeftPhysicalProperty
        {
            get { return _LeftPhysicalProperty; }
            set { SetProperty(ref _LeftPhysicalProperty, value); }
        }

        public PhysicalPropertiesViewModel? RightPhysicalProperty
        {
            get { return _RightPhysicalProperty; }
            set { SetProperty(ref _RightPhysicalProperty, value); }
        }

        public ICommand? OpenPhysicalPropertiesCommand
        {
            get { return _OpenPhysicalPropertiesCommand; }
            private set { SetProperty(ref _OpenPhysicalPropertiesCommand, value); }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Chains to the full constructor with every dependency null, so no service is available to
        /// the instance.
        /// </summary>
        public PreparationViewModel()
            :this(null,null,null,null,null,null,null,null,null,null,null,null,null,null)
        {
           
        }

        public PreparationViewModel(
            IStringServiceManager? stringServiceManager, 
            ICyveZoDialogService? cyvezoDialogService,
            IEventAggregator? eventAggregator,
            IFittingAPISessionPropertiesHandler? sessionPropertiesHandler,
            IPreferenceService? preferenceService,
            IBindableFactory? bindableFactory,
            IControlsExtendedFactory? controlsExtendedFactory,
            IFittingAPIDfsCalibrationHandler? calibrationHandler,
            IFittingAPIPhysicalPropertiesHandler? physicalPropertiesHandler,
            IFittingAPICrosBiCrosHandler? crosHandler,
            IFittingAPIREMHandler? remHandler,
            IRegionManager? regionManager,
            IComponentFactory? componentFactory,
            ILogger? logger)
            :base(stringServiceManager, cyvezoDialogService)
        {
           // Every dependency is stored as given, with no null check; the rest of the class uses
           // ?. on some of them and calls others directly.
           _EventAggregator = eventAggregator;
           _SessionPropertiesHandler = sessionPropertiesHandler;
           _PhysicalPropertiesHandler = physicalPropertiesHandler;
           _CalibrationHandler = calibrationHandler;
           _CrosHandler = crosHandler;
           _RemHandler = remHandler;
           _PreferenceService = preferenceService;
           _BindableFactory = bindableFactory;
           _ControlsExtendedFactory = controlsExtendedFactory;
           _RegionManager = regionManager;
           _ComponentFactory = componentFactory;
           _Logger = logger;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Guarded by IsInitialized, so repeated calls do nothing until Dispose clears the flag.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();
                // Runs before the steps below, which resolve RunTimeStringIDs keys through
                // GetString.
                AddStrings(typeof(RunTimeStringIDs));
                InitializePreparationImage();
                InitializeEarSides();
                // Passes false to the context's SetTargetRuleDisplay each time this page
                // initializes.
                RegionContext?.SetTargetRuleDisplay(false);
            }
        }

        /// <summary>
        /// Guarded by IsInitializedAsync, which is set only at the very end; if an awaited step
        /// throws, the flag stays false and the next call runs the whole sequence again.
        /// </summary>
        public override async Task InitializeAsync()
        {
            if (!IsInitializedAsync)
            {               
                InitializeCommands();
                LeftTitleViewModel = InitializeTitle(EarSide.Left);
                RightTitleViewModel = InitializeTitle(EarSide.Right);
                // EarSide.Both makes InitializePhysicalProperties handle the left side and then
                // the right side.
                InitializePhysicalProperties(EarSide.Both);
                // The open-fitting flag is true when the vent accommodation is affected on either
                // side. Example: right false and left true gives true.
                _RegionContext.CachedUIValues.IsOpenFitting =  _PhysicalPropertiesHandler.DoesAffectsVentAccomodation(EarSide.Right)  || 
                                                               _PhysicalPropertiesHandler.DoesAffectsVentAccomodation(EarSide.Left);
                // Matched by the Unsubscribe in Dispose, so the handler is attached once per
                // initialize and dispose cycle.
                _EventAggregator?.GetEvent<IsBusyEvent>().Subscribe(OnIsBusy);
                // Awaited before InitializeDeviceTypes, which reads the RemDriverType preference
                // to build the module list.
                await _RemHandler.InitializeRemPreference();
                await InitializeDeviceTypes();
                // Published after the module list exists and RegionContext.DeviceType has been
                // set, so navigation state is refreshed against the chosen module.
                _EventAggregator?.GetEvent<RefreshNavigationStateEvent>().Publish();
                IsInitializedAsync = true;
            }
        }

        /// <summary>
        /// Returns null when no component factory was injected. The thumbnail is EarLeft only for
        /// EarSide.Left and EarRight for any other value.
        /// </summary>
        private ILayoutViewModel InitializeTitle(EarSide side)
        {
            ILayoutViewModel? layoutViewModel = _ComponentFactory?.CreateLayoutViewModel();
            if (layoutViewModel != null)
            {
                layoutViewModel.Title.FontSize = FontSize.Body;
                layoutViewModel.Thumbnail.Content = side == EarSide.Left ? IconTypes.EarLeft : IconTypes.EarRight;
                layoutViewModel.Thumbnail.SetWidth(MaterialAllSizes.Medium);
                layoutViewModel.ThumbnailTitleSpacing = MaterialAllSizes.Small;
                // Title text is set only for a single side; a binaural side gets icon and sizing
                // but no title.
                if (side.IsMonaural())
                {
                    layoutViewModel.Title.Text = GetString(side == EarSide.Left ? RunTimeStringIDs.LeftInstrument : RunTimeStringIDs.RightInstrument);
                }
            } 
            return layoutViewModel;
        }

        /// <summary>
        /// IsInitialized is cleared first, so a second Dispose call skips the unsubscribe and
        /// base.Dispose.
        /// </summary>
        public override void Dispose()
        {
            if(IsInitialized)
            {
                IsInitialized = false;
                _EventAggregator?.GetEvent<IsBusyEvent>().Unsubscribe(OnIsBusy);
                base.Dispose();
            }
        }

        /// <summary>
        /// Disables both combo boxes while busy and enables them again afterwards. Example: Value
        /// true sets IsEnabled to false.
        /// </summary>
        private void OnIsBusy(EventArgs<bool> e)
        {
            if (e != null)
            {
                EarSideBindableComboBoxViewModel.IsEnabled = !e.Value;
                // The module combo is created later, in InitializeAsync, so a busy event can
                // arrive while it is still null.
                if (ModuleBindableComboBoxViewModel != null)
                {
                    ModuleBindableComboBoxViewModel.IsEnabled = !e.Value;
                }
            }
        }

        private void InitializePreparationImage()
        {
            // The upper bound of GetInt32 is exclusive, so randomNumber is 0 or 1 and only the
            // first two PreparationImageTypes values can be chosen.
            var randomNumber = RandomNumberGenerator.GetInt32(0, 2);
            var type = (PreparationImageTypes)randomNumber;
            PreparationImageTypePath = type.GetDescription();
        }

        /// <summary>
        /// Result tells the combo box whether to accept the new selection. It stays true when the
        /// dialog is skipped or the user confirms, and becomes false only if the negative action
        /// runs, which includes closing the dialog.
        /// </summary>
        private async Task<bool> CoerceEarSideBindableComboBoxViewModelSelectedItem(object value)
        {
            bool isValid = true;
            // The positive action applies the change and is awaited inside ResetREMDialogOrProceed
            // before isValid is returned.
            await ResetREMDialogOrProceed(() => {                
                return ProceedEarSideItemViewModel();
            }, 
            () => {
                isValid = false;
                return Task.CompletedTask;
            });
            return isValid;
        }

        /// <summary>
        /// Same accept or reject rule as the ear-side coercion, but an accepted change applies the
        /// newly selected module.
        /// </summary>
        private async Task<bool> CoerceModuleBindableComboBoxViewModelSelectedItem(object value)
        {
            bool isValid = true;
            await ResetREMDialogOrProceed(() => {
                return ProceedDeviceTypeItemViewModel();
            },
            () => {
                isValid = false;
                return Task.CompletedTask;
            });
            return isValid;
        }

        /// <summary>
        /// Items are added in the fixed order Both, Right, Left. Example: all sides connected, no
        /// CROS, MeasuredSide Left gives items [Both, Right, Left] with Left selected; an unmatched
        /// MeasuredSide selects the first item.
        /// </summary>
        private void InitializeEarSides()
        {
            bool isFound = false;
            EarSideBindableComboBoxViewModel = new EarSideBindableComboBoxViewModel();
            EarSideBindableComboBoxViewModel.ItemsSource = new ObservableCollection<IBindableContentControlViewModel<EarSide>>();
            EarSideBindableComboBoxViewModel.AutomationId = PreparationAutomationIds.EarSelectionItems;
            // Set before SelectedItem is assigned below, so every later user change goes through
            // the REM warning check.
            EarSideBindableComboBoxViewModel.CoerceSelectedItemFunctionAsync = CoerceEarSideBindableComboBoxViewModelSelectedItem;
            // Without a region context the list stays empty and nothing is selected.
            if (RegionContext!=null)
            {
                EarSide allSides = RegionContext.GetConnectedSide();
                // With CROS/BiCROS enabled, the transmitter side is removed through
                // ReturnExcluding, so only the remaining side can be chosen for measurement.
                if (_CrosHandler.CrosBiCrosEnabled())
                {
                    allSides = allSides.ReturnExcluding(_CrosHandler.TxSide);
                }
                // Both is offered only when both sides are connected and CROS/BiCROS is off.
                if (allSides.ContainsSide(EarSide.Both) && !_CrosHandler.CrosBiCrosEnabled())
                {
                    IBindableContentControlViewModel<EarSide> earSideBindableContentControlViewModel = _BindableFactory.CreateBindableContentControlViewModel<EarSide>();
                    earSideBindableContentControlViewModel.Content = EarSide.Both;
                    earSideBindableContentControlViewModel.DisplayContent = GetString(RunTimeStringIDs.BothEars);
                    earSideBindableContentControlViewModel.AutomationId = PreparationAutomationIds.GetEarSelectionItemsAutomationIds(EarSide.Both.ToString());
                    EarSideBindableComboBoxViewModel.ItemsSource.Add(earSideBindableContentControlViewModel);
                    if (!isFound && RegionContext.MeasuredSide == EarSide.Both)
                    {
                        EarSideBindableComboBoxViewModel.SelectedItem = earSideBindableContentControlViewModel;
                        isFound = true;
                    }
                }
                if (allSides.ContainsSide(EarSide.Right))
                {
                    IBindableContentControlViewModel<EarSide> earSideBindableContentControlViewModel = _BindableFactory.CreateBindableContentControlViewModel<EarSide>();
                    earSideBindableContentControlViewModel.Content = EarSide.Right;
                    earSideBindableContentControlViewModel.DisplayContent = GetString(RunTimeStringIDs.RightEar);
                    earSideBindableContentControlViewModel.AutomationId = PreparationAutomationIds.GetEarSelectionItemsAutomationIds(EarSide.Right.ToString());
                    EarSideBindableComboBoxViewModel.ItemsSource.Add(earSideBindableContentControlViewModel);
                    if (!isFound && RegionContext.MeasuredSide == EarSide.Right)
                    {
                        EarSideBindableComboBoxViewModel.SelectedItem = earSideBindableContentControlViewModel;
                        isFound = true;
                    }
                }
                if (allSides.ContainsSide(EarSide.Left))
                {
                    IBindableContentControlViewModel<EarSide> earSideBindableContentControlViewModel = _BindableFactory.CreateBindableContentControlViewModel<EarSide>();
                    earSideBindableContentControlViewModel.Content = EarSide.Left;
                    earSideBindableContentControlViewModel.DisplayContent = GetString(RunTimeStringIDs.LeftEar);
                    earSideBindableContentControlViewModel.AutomationId =PreparationAutomationIds.GetEarSelectionItemsAutomationIds(EarSide.Left.ToString());
                    EarSideBindableComboBoxViewModel.ItemsSource.Add(earSideBindableContentControlViewModel);
                    if (!isFound && RegionContext.MeasuredSide == EarSide.Left)
                    {
                        EarSideBindableComboBoxViewModel.SelectedItem = earSideBindableContentControlViewModel;
                        isFound = true;
                    }
                }
                // Falls back to the first listed side when the measured side stored in the context
                // is not among the offered items.
                if (!isFound && EarSideBindableComboBoxViewModel.ItemsSource.Any())
                {                    
                    EarSideBindableComboBoxViewModel.SelectedItem = EarSideBindableComboBoxViewModel.ItemsSource[0];
                }
            }
        }

        /// <summary>
        /// Builds one item per RemDriverType preference value whose localized name matches a module
        /// reported by RemHostNoah, in preference order. The item selected is chosen by the rule
        /// below or falls back to the first item. The chosen module is then written back to
        /// RegionContext.DeviceType.
        /// </summary>
        private async Task InitializeDeviceTypes()
        {
            bool isFound = false;
            ModuleBindableComboBoxViewModel = new ModuleBindableComboBoxViewModel();
            ModuleBindableComboBoxViewModel.ItemsSource = new ObservableCollection<IBindableContentControlViewModel<Module>>();
            ModuleBindableComboBoxViewModel.AutomationId = PreparationAutomationIds.DeviceTypeItems;
            ModuleBindableComboBoxViewModel.CoerceSelectedItemFunctionAsync = CoerceModuleBindableComboBoxViewModelSelectedItem;
            // Runs on every selection change, separately from the coercion callback set just
            // above.
            ModuleBindableComboBoxViewModel.SelectionChangedCommand = new DelegateCommand(ModuleChangedCommand);
            var remDriverPreference = _PreferenceService?.GetPreference("RemDriverType");
            if (remDriverPreference != null)
            {
                // A null task, meaning no context or no RemHostNoah, leaves availableModules null
                // and so leaves the list empty.
                var availableModulesTask = _RegionContext?.RemHostNoah?.GetImc2Modules();
                var availableModules = availableModulesTask == null ? null : (await availableModulesTask)?.OrderBy(m => m?.Name)?.ToList();
                if (availableModules != null)
                {
                    foreach (var item in remDriverPreference.Values)
                    {
                        if (item?.Name != null)
                        {
                            // Preference values carry string IDs, so each is localized with
                            // GetString before it is compared with the module's Name. A value with
                            // no matching module is skipped.
                            var module = availableModules.FirstOrDefault(p=>p?.Name == GetString(item.Name).StringValue);
                            if (module != null)
                            {
                                IBindableContentControlViewModel<Module> bindableContentControlViewModel = _BindableFactory.CreateBindableContentControlViewModel<Module>();
                                bindableContentControlViewModel.Content = module;
                                bindableContentControlViewModel.DisplayContent = GetString(item.Name);
                                bindableContentControlViewModel.AutomationId = PreparationAutomationIds.GetDeviceTypeItemsAutomationIds(module.Name);
                                ModuleBindableComboBoxViewModel.ItemsSource.Add(bindableContentControlViewModel);
                                // With no device type stored yet, the preference's EditValue picks
                                // the item. Otherwise the item whose name matches the stored
                                // device type wins, and only the first match is selected.
                                if (!isFound && 
                                   (((RegionContext.DeviceType == null && remDriverPreference?.EditValue == module.Name) ||
                                   (module.Name == RegionContext.DeviceType?.Name))))
                                {
                                    ModuleBindableComboBoxViewModel.SelectedItem = bindableContentControlViewModel;
                                    isFound = true;
                                }
                            }                            
                        }                        
                    }
                }               
            }
            if (!isFound && ModuleBindableComboBoxViewModel.ItemsSource.Any())
            {
                ModuleBindableComboBoxViewModel.SelectedItem = ModuleBindableComboBoxViewModel.ItemsSource[0];
            }
            // When the list is empty, RegionContext.DeviceType keeps its previous value.
            if(ModuleBindableComboBoxViewModel?.SelectedItem?.Content != null)
            {
                RegionContext.DeviceType = ModuleBindableComboBoxViewModel?.SelectedItem?.Content;                
            }
            
        }

        /// <summary>
        /// Calls KillModule on the selected module only when the right mouse button is held down at
        /// the moment the selection changes; an ordinary selection does nothing here.
        /// </summary>
        private void ModuleChangedCommand()
        {
            if (Mouse.RightButton == MouseButtonState.Pressed)
            {
                RegionContext?.RemHostNoah?.KillModule(ModuleBindableComboBoxViewModel?.SelectedItem?.Content);
            }
        }

        private void InitializeCommands()
        {
           OpenPhysicalPropertiesCommand = new DelegateCommand(OpenPhysicalProperties);            
        }

        /// <summary>
        /// Handles a binaural side by recursing once for Left and once for Right. For a single side
        /// it prefers the recommended vent value and falls back to the default, marking the result
        /// as not recommended.
        /// </summary>
        private void InitializePhysicalProperties(EarSide side)
        {
            if (side.IsBinaural())
            {
                InitializePhysicalProperties(EarSide.Left);
                InitializePhysicalProperties(EarSide.Right);
            }
            else if(side.IsMonaural())
            {
                var ventValue = GetRecommendedVentValue(side);
                bool isRecommended = true;
                if (ventValue == null)
                {
                    ventValue = GetDefaultVentValue(side);
                    isRecommended = false;
                }
                
                // If neither value exists, the side's property is not assigned, so it keeps any
                // earlier value or stays null.
                if (ventValue!=null)
                {
                    // The content text comes from the vent value's string ID, and
                    // IsRecommendedValue records whether the recommended or the default value was
                    // used.
                    var physicalProperty = new PhysicalPropertiesViewModel(_ControlsExtendedFactory, _Logger) { IsAvailable = ventValue != null, Content = GetString(ventValue?.FeatureValueStringId), IsRecommendedValue = isRecommended };
                    physicalProperty.Image.SourcePath = ventValue?.DomePicturePath;
                    if (side == EarSide.Left)
                    {
                        LeftPhysicalProperty = physicalProperty;
                    }
                    else
                    {
                        RightPhysicalProperty = physicalProperty;
                    }
                }
            }

        }

        /// <summary>
        /// Returns the VentConfiguration feature from the Regular vent features of the side's
        /// active product and current device configuration. It returns null if that feature is
        /// missing or is not a VentFeature.
        /// </summary>
        private VentFeature? GetVentFeature(EarSide side)
        {
            var product = _SessionPropertiesHandler.GetActiveProduct(side)?.ProductStore;
            var features = _PhysicalPropertiesHandler.GetPhysicalPropertyFeatures(side, product, _SessionPropertiesHandler.GetCurrentDeviceConfiguration(side), VentTypes.Regular);
            return features?.FirstOrDefault(feature => feature.FeatureID == "VentConfiguration") as VentFeature;
        }

        /// <summary>
        /// The handler returns a recommended feature value ID, which is then looked up among the
        /// vent feature's values. The result is null with no active product, no vent feature or no
        /// value with that ID.
        /// </summary>
        private VentFeatureValue? GetRecommendedVentValue(EarSide side)
        {
            var ventTag = GetVentFeature(side);
            var product = _SessionPropertiesHandler.GetActiveProduct(side)?.ProductStore;
            if(product != null)
            {
                var recommendedVentValue = _PhysicalPropertiesHandler.GetRecommendedVentDomeId(side, product, ventTag, product.CurrentDeviceConfig, false);
                var ventValue = ventTag?.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == recommendedVentValue);
                return ventValue as VentFeatureValue;
            }
            return null;
        }

        /// <summary>
        /// Used as the fallback when no recommended value exists; it returns null when there is no
        /// vent feature or its default is not a VentFeatureValue.
        /// </summary>
        private VentFeatureValue? GetDefaultVentValue(EarSide side)
        {
            var ventTag = GetVentFeature(side);
            return ventTag?.DefaultFeatureValue as VentFeatureValue;
        }

        /// <summary>
        /// Shows the warning dialog only on an initialized page with a valid REM session, because
        /// only then is there measurement data to lose. In every other case the positive action
        /// runs at once.
        /// </summary>
        private async Task ResetREMDialogOrProceed(Func<Task> positiveAction, Func<Task> negativeAction)
        {
            if (IsInitialized && RegionContext != null && RegionContext.IsValidRemSession())
            {
                var dialogParameters = new MessageViewParameter()
                {
                    Message = GetString(RunTimeStringIDs.WarningMessage),
                    Thumbnail = ProgressStates.Warning,
                    PositiveLabel = GetString(RunTimeStringIDs.Yes),
                    NegativeLabel = GetString(RunTimeStringIDs.No),
                    PositiveAction = positiveAction,
                    NegativeAction = negativeAction,
                    IsNegativeActionTriggeredOnCloseAction = true
                };
                IDialogParameters myDialogParameters = new DialogParameters { { "Title", GetString(RunTimeStringIDs.WarningTitle) }, { "MessageViewParameter", dialogParameters } };
                // With no dialog service, neither action runs and the await completes at once, so
                // the coercion methods report the change as valid.
                await (CyveZoDialogService?.ShowDialogAsync("MessageView", myDialogParameters) ?? Task.CompletedTask);
            }
            else
            {
                await (positiveAction?.Invoke() ?? Task.CompletedTask);
            }
        }

        /// <summary>
        /// Stores the selected ear, or default(EarSide) when nothing is selected, in the shared
        /// context. On an initialized page it also discards cached values and the running REM
        /// session.
        /// </summary>
        private async Task ProceedEarSideItemViewModel()
        {
            if (RegionContext != null)
            {
                RegionContext.MeasuredSide = EarSideBindableComboBoxViewModel?.SelectedItem?.Content ?? default(EarSide);
                if (IsInitialized)
                {
                    RegionContext.ResetCachedUIValues();
                    // Must be set before ClearREMCurves, which clears curves only when
                    // HasPreparationChanges is true.
                    RegionContext.HasPreparationChanges = true;
                    await RegionContext.DisposeREM();
                }
            }
            // Also runs when the page is not initialized, but then it clears curves only if
            // HasPreparationChanges was already true.
            ClearREMCurves();
            _RegionContext.HasActiveREM = false;
        }

        /// <summary>
        /// Mirrors ProceedEarSideItemViewModel for the module choice, and recomputes the
        /// open-fitting flag after the cached UI values are reset.
        /// </summary>
        private async Task ProceedDeviceTypeItemViewModel()
        {
            if (RegionContext != null)
            {
                RegionContext.DeviceType = ModuleBindableComboBoxViewModel?.SelectedItem?.Content;
                if (IsInitialized)
                {
                    RegionContext.ResetCachedUIValues();
                    // Same rule as InitializeAsync: true when vent accommodation is affected on
                    // either side.
                    _RegionContext.CachedUIValues.IsOpenFitting = _PhysicalPropertiesHandler.DoesAffectsVentAccomodation(EarSide.Right) ||
                                                                  _PhysicalPropertiesHandler.DoesAffectsVentAccomodation(EarSide.Left);
                    RegionContext.HasPreparationChanges = true;
                    await RegionContext.DisposeREM();
                }
            }
            ClearREMCurves();
            _RegionContext.HasActiveREM = false;
        }

        /// <summary>
        /// Clears tube calibration, unaided, insertion, aided and target curve data together, then
        /// asks navigation to refresh because earlier measurement steps no longer have data.
        /// </summary>
        private void ClearREMCurves()
        {
            if (RegionContext != null && RegionContext.HasPreparationChanges)
            {
                RegionContext?.RemBridge?.ClearCurveData(AutoRemCurveType.TubeCalibration, AutoRemCurveType.UnaidedGain, AutoRemCurveType.InsertionGain, AutoRemCurveType.AidedGain, AutoRemCurveType.Target);
                _EventAggregator?.GetEvent<RefreshNavigationStateEvent>().Publish();
            }
        }

        /// <summary>
        /// Navigates in three stages: InstrumentDetailsMain into MainContent, then
        /// InstrumentSetupMainContent into InstrumentSetupWholeRegion, then PhysicalPropertiesPage
        /// into InstrumentSetupContentRegion.
        /// </summary>
        private void OpenPhysicalProperties()
        {
            _RegionManager?.
                NavigateTo("InstrumentDetailsMain").
                    In("MainContent").
                    ThenTo(StringIDs.InstrumentSetupMainContent).
                    In("InstrumentSetupWholeRegion").
                        ThenTo(StringIDs.PhysicalPropertiesPage).
                            In("InstrumentSetupContentRegion");
        }
        #endregion
        #region Property RunTimeStringIDs - language ResourceKeys mapping, update after a string service upgrade
        /// <summary>
        /// Specified runtime related string ids for localization (which are the keys of the resource file)
        /// </summary>
        public static class RunTimeStringIDs
        {
            /// <summary>
            /// The whole type is passed to AddStrings in Initialize, and these fields are the keys
            /// given to GetString throughout the class.
            /// </summary>
            public static readonly string Title = "7737";
            public static readonly string BothEars = "7568";
            public static readonly string RightEar = "7569";
            public static readonly string LeftEar = "7570";
            public static readonly string EarSelection = "9978";
            public static readonly string DeviceType = "9990";
            public static readonly string WarningTitle = "10017";
            public static readonly string WarningMessage = "10018";
            public static readonly string Yes = "840";
            public static readonly string No = "841";
            public static readonly string PhysicalPropertyWarning = "10582";
            public static readonly string PhysicalPropertyAdvice1 = "10888";
            public static readonly string PhysicalPropertyAdvice2 = "10889";
            public static readonly string PhysicalPropertyLinkText = "1987";
            public static readonly string RightInstrument = "3760";
            public static readonly string LeftInstrument = "3761";
            public static readonly string CROS = "10974";
        }
        #endregion

        #region Property DesignTimeStringIDs - language ResourceKeys defintion with storybook properties 
        /// <summary>
        /// Each entry pairs a key name with an ObjectName that holds -1 and readable placeholder
        /// text.
        /// </summary>
        public static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> Title = new Tuple<string, ObjectName>("Title", new ObjectName(-1, "Title"));
            public static readonly Tuple<string, ObjectName> BothEars = new Tuple<string, ObjectName>("BothEars", new ObjectName(-1, "Both Ears"));
            public static readonly Tuple<string, ObjectName> RightEar = new Tuple<string, ObjectName>("RightEar", new ObjectName(-1, "Right Ear"));
            public static readonly Tuple<string, ObjectName> LeftEar = new Tuple<string, ObjectName>("LeftEar", new ObjectName(-1, "Left Ear"));
            public static readonly Tuple<string, ObjectName> EarSelection = new Tuple<string, ObjectName>("EarSelection", new ObjectName(-1, "Ear Selection"));
            public static readonly Tuple<string, ObjectName> DeviceType = new Tuple<string, ObjectName>("DeviceType", new ObjectName(-1, "Device Type"));
            public static readonly Tuple<string, ObjectName> WarningTitle = new Tuple<string, ObjectName>("WarningTitle", new ObjectName(-1, "WarningTitle"));
            public static readonly Tuple<string, ObjectName> WarningMessage = new Tuple<string, ObjectName>("WarningMessage", new ObjectName(-1, "WarningMessage"));
            public static readonly Tuple<string, ObjectName> Yes = new Tuple<string, ObjectName>("Yes", new ObjectName(-1, "Yes"));
            public static readonly Tuple<string, ObjectName> No = new Tuple<string, ObjectName>("No", new ObjectName(-1, "No"));
            public static readonly Tuple<string, ObjectName> PhysicalPropertyAdvice1 = new Tuple<string, ObjectName>("Physical Property Advice1", new ObjectName(-1, "Physical Property Advice1"));
            public static readonly Tuple<string, ObjectName> PhysicalPropertyAdvice2 = new Tuple<string, ObjectName>("Physical Property Advice2", new ObjectName(-1, "Physical Property Advice2"));
            public static readonly Tuple<string, ObjectName> PhysicalPropertyLinkText = new Tuple<string, ObjectName>("PhysicalPropertyLinkText", new ObjectName(-1, "PhysicalPropertyLinkText"));
            public static readonly Tuple<string, ObjectName> RightInstrument = new Tuple<string, ObjectName>("RightInstrument", new ObjectName(-1, "RightInstrument"));
            public static readonly Tuple<string, ObjectName> LeftInstrument = new Tuple<string, ObjectName>("LeftInstrument", new ObjectName(-1, "LeftInstrument"));
            public static readonly Tuple<string, ObjectName> CROS = new Tuple<string, ObjectName>("CROS", new ObjectName(-1, "CROS"));
        }
        #endregion

        /// <summary>
        /// View names used as navigation targets by OpenPhysicalProperties.
        /// </summary>
        private class StringIDs
        {
            public const string InstrumentSetupMainContent = "InstrumentSetupMainContent";
            public const string PhysicalPropertiesPage = "PhysicalPropertiesPage";
        }
    }
}
