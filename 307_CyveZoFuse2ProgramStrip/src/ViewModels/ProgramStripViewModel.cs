using System;
using System.Windows.Input;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.UICommon;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Prism.Mvvm;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.XPlatform.Logging.Interfaces;
using IEventAggregator = Prism.Events.IEventAggregator;
using log4net;
using Prism.Commands;
using Prism.Ioc;
using Prism.Regions;
using CyveZo.Fuse2.ProgramStrip.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Windows.Data;
using System.Linq;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using DRANOZA.Fitting.Preferences;
using ILogger = CyveZo.Fuse3.Logging.Interfaces.ICyveZoLogger;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.Theme.Interfaces;

namespace CyveZo.Fuse2.ProgramStrip.ViewModels
{
    public partial class ProgramStripViewModel : BaseViewModelEx, IRegionContextAware<FittingContext>, INavigationAware
    {
        /// <summary>
        /// Dummy program slot indicator.
        /// </summary>
        private readonly List<NavigationItem> _DummySlotsNavigationItems = new List<NavigationItem>();

        /// <summary>
        /// Fitting API Host handler.
        /// </summary>
        private readonly IFittingAPIHostHandler _HostHandler = Prism.Ioc.ContainerLocator.Container.Resolve<IFittingAPIHostHandler>();

        /// <summary>
        /// Determines whether dummy program slot was deleted.
        /// </summary>
        private bool _IsDummyDeleted;

        /// <summary>
        /// Main program index
        /// </summary>
        private const int MainProgramIndex = 1;

        /// <summary>
        /// Remove program identifier
        /// </summary>
        private const string RemoveProgramID = "RemoveProgram";

        /// <summary>
        /// Recalculate program identifier
        /// </summary>
        private const string RecalculateProgramID = "RecalculateProgram";

        /// <summary>
        /// Copy program identifier
        /// </summary>
        private const string CopyProgramID = "CopyProgramID";

        /// <summary>
        /// Paste program identifier
        /// </summary>
        private const string PasteProgramID = "PasteProgramID";

        /// <summary>
        /// Auto relate program identifier
        /// </summary>
        private const string AutoRelateProgramID = "AutoRelateProgramID";

        /// <summary>
        /// Environment identifier of the default e.g. main program. Main program is always NORMAL.
        /// </summary>
        /// <remarks>Shall be an enum, but DllIntroprt issues disallow this</remarks>
        private const short DefaultEnvironmentId = 1;

        /// <summary>
        /// Index of the dummy program slot for NOAH products. NOAH products has 9 program slots (8 visible + 1 hidden, last, program slot).
        /// This is a special case of dummy program slot.
        /// </summary>
        private const short DummyProgramSlotIndex = 8;
        
        /// <summary>
        /// Program API handler.
        /// </summary>
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;

        /// <summary>
        /// Session API handler.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

        /// <summary>
        /// Satisfy Api Handler
        /// </summary>
        private readonly IFittingAPISatisfyHandler _SatisfyHandler;

        /// <summary>
        /// Features API handler.
        /// </summary>
        private readonly IFittingAPIFeaturesHandler _Features;

        /// <summary>
        /// Configuration manager.
        /// </summary>
        private readonly IConfigMan _ConfigMan;

        /// <summary>
        /// Auto Relate Api Handler
        /// </summary>
        private readonly IFittingAPIAutoRelateHandler _AutoRelateHandler;

        /// <summary>
        /// Ear To Ear Api Handler
        /// </summary>
        private readonly IFittingAPIEarToEarHandler _EarToEarHandler;

        private readonly IFittingAPIConnectionHandler _ConnectionHandler;

        private readonly IFittingAPIDfsCalibrationHandler _CalibrationHandler;

        private readonly IFittingAPICrosBiCrosHandler _CrosHandler;

        private readonly IFittingAPISpeechInNoiseConverterHandler _SpeechInNoiseConverterHandler;

        /// <summary>
        /// Logger.
        /// </summary>
        private readonly ILogger _Logger;

        /// <summary>
        /// Undo redo service interface
        /// </summary>
        private readonly IUndoRedoService _UndoRedoService;

        /// <summary>
        /// Preference service encapsulating settings from the Windows Registry
        /// </summary>
        private readonly IPreferenceService _PreferenceService;

        /// <summary>
        /// Extended control factory
        /// </summary>
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;

        private bool _IsCurrentProgramChanged;

        /// <summary>
        /// Gets the index of the last selected program.
        /// </summary>
        private int _CurrentProgramIndex;

        /// <summary>
        /// Manage programs completed, used for an initialization phase
        /// </summary>
        private bool _ManageProgramsCompleted;

        /// <summary>
        /// Backing field for current selected item
        /// </summary>
        private NavigationItem _CurrentNavigationItem;

        /// <summary>
        /// Gets whether one side is connected and the other side is simulated.
        /// </summary>
        public bool IsOneSideConnectedOneSideSimulated => _SessionHandler?.IsOneSideConnectedOneSideSimulated() ?? false;

        /// <summary>
        /// With no session handler the side is Undefined.
        /// </summary>
        private EarSide ConnectedSide => _SessionHandler?.GetConnectedSide() ?? EarSide.None;

        /// <summary>
        /// Currently selected item
        /// </summary>
        public NavigationItem CurrentNavigationItem
        {
            get { return _CurrentNavigationItem; }
            // SetProperty raises change notification only when the value differs; that is why the
            // environment handler clears the item to null first.
            set { SetProperty(ref _CurrentNavigationItem, value); }
        }

        #region Program ListBox Properties

        /// <summary>
        /// Backing field program list box items, i.e. environment and program slot combinations
        /// </summary>
        private ObservableCollection<NavigationItem> _ProgramDisplayItems;

        /// <summary>
        /// Collection of environment and program slot display items
        /// </summary>
        public ObservableCollection<NavigationItem> ProgramDisplayItems
        {
            get
            {
                if (_ProgramDisplayItems == null)
                {
                    _ProgramDisplayItems = new ObservableCollection<NavigationItem>();
                    // The lock lets the collection be changed from non-UI threads while WPF binds
                    // to it. It is registered once, when the collection is first created.
                    BindingOperations.EnableCollectionSynchronization(ProgramDisplayItems, _ProgramDisplayItemsLock);
                }

                return _ProgramDisplayItems;
            }
        }

        /// <summary>
        /// Gets or sets the program slot view models for programs slots from API, dummy environments are added as separate data context
        /// in the <see cref="ProgramDisplayItems"/> collection
        /// </summary>
        private List<ProgramSlotViewModel> _ProgramSlotViewModels;

        private List<ProgramSlotViewModel> ProgramSlotViewModels
        {
            get
            {
                if (_ProgramSlotViewModels == null)
                {
                    _ProgramSlotViewModels = new List<ProgramSlotViewModel>();
                }

                return _ProgramSlotViewModels;
            }
        }
        #endregion Program ListBox Properties

        #region Dummy Program Slot

        /// <summary>
        /// Deletes the dummy program slot.
        /// </summary>
        private async Task DeleteDummyProgramSlot()
        {
            // An open drop-down on the current item is closed first, so it does not stay open over
            // a slot that is about to be reset.
            if (CurrentNavigationItem?.IsOpened ?? false)
            {
                CurrentNavigationItem.IsOpened = false;
            }

            // The session's dummy programs are cleared before the slot view model is touched. Only
            // the first slot reporting dummy slots is reset; any further dummy slot keeps its
            // environment.
            _SessionHandler.ClearDummyPrograms();
            var dummyProgramSlot = ProgramSlotViewModels.FirstOrDefault(ps => ps.HasDummySlots());
            if (dummyProgramSlot != null)
            {
                if (dummyProgramSlot.LeftProgramSlot != null)
                {
                    // Environment id 0 marks the side as having no environment. A side without a
                    // program slot is left alone.
                    dummyProgramSlot.LeftEnvironmentId = 0;
                }

                if (dummyProgramSlot.RightProgramSlot != null)
                {
                    dummyProgramSlot.RightEnvironmentId = 0;
                }

                _IsDummyDeleted = true;
                // Moving back to the first slot after clearing the dummy keeps the selection off a
                // slot whose environment was just reset to 0. The flag set above makes
                // CanAddDummyProgramSlot false from now on, so no new dummy slot is offered.
                await ChangeCurrentProgram(ProgramSlotViewModels[0], true);
            }
        }

        /// <summary>
        /// Creates the dummy program slot which indicates no DB program for this ear side exists yet,
        /// but is intended to be created when entering a parameter in a page for the given program.
        /// </summary>
        private DummyProgramSlot CreateDummyProgramForSide(IUIProgramSlot programSlotToCopy)
        {
            // Only a single ear side gets a dummy program; a null slot or a non-monaural side
            // yields null.
            if (programSlotToCopy == null || !programSlotToCopy.Side.IsMonaural()) return null;

            // The dummy is based on the first program of that side's active product, combined with
            // the host's stored dummy program for the same side.
            var dummyUIProgram = CreateDummyUIProgram(_SessionHandler.GetActiveProduct(programSlotToCopy.Side).AllPrograms[0],
                programSlotToCopy.Side == EarSide.Left ? _HostHandler.LeftDummyProgram : _HostHandler.RightDummyProgram);

            // Cannot use _SessionHandler.GetActiveProduct(programSlot.Side).Programs[0], as changes (e.g. MPO) are undone,
            // if the created dummy program slot isn't confirmed and saved.
            var dummyProgramSlot = new DummyProgramSlot(programSlotToCopy, dummyUIProgram);

            return dummyProgramSlot;
        }

        private IDummyUIProgram CreateDummyUIProgram(IProgram programToCopy, IProgram databaseDummyProgram)
        {
            // The copy starts as a fresh dummy from programToCopy. It is replaced or filled below
            // only when a stored dummy program with a defined side exists.
            IDummyUIProgram dummyUIProgram = new DummyUIProgram(programToCopy, false);

            if (databaseDummyProgram != null && databaseDummyProgram.Side != EarSide.None)
            {
                // A stored dummy with features is read in and cached on the session for its side.
                // Without features, the cached session dummy for that side is reused, so the
                // session object stays the one in use. The cast assumes the stored dummy is a
                // Program; any other type fails on the Features access.
                if ((databaseDummyProgram as Program).Features != null && (databaseDummyProgram as Program).Features.Any())
                {
                    dummyUIProgram.ReadProgramIntoDummyUIProgram(databaseDummyProgram);

                    if (dummyUIProgram.Side == EarSide.Left) _SessionHandler.LeftDummyUIProgram = dummyUIProgram;
                    if (dummyUIProgram.Side == EarSide.Right) _SessionHandler.RightDummyUIProgram = dummyUIProgram;
                }
                else
                {
                    // When no session dummy is cached yet for that side, the fresh dummy is kept.
                    dummyUIProgram = (dummyUIProgram.Side == EarSide.Left ? _SessionHandler.LeftDummyUIProgram : _SessionHandler.RightDummyUIProgram) ?? dummyUIProgram;
                }

                dummyUIProgram.IsActivated = true;
            }

            return dummyUIProgram;
        }

        /// <summary>
        /// Can add dummy program slot.
        /// </summary>
        private bool CanAddDummyProgramSlot()
        {
            // A dummy slot is offered only when none was deleted, none exists yet, and every slot
            // with index 4 or less already has an environment. For example, if slot 3 has no
            // environment, the dummy is not offered.
            return !_IsDummyDeleted
                && !ProgramSlotViewModels.Any(ps => !ps.HasEnvironment && ps.ProgramIndex <= 4)
                && !ProgramSlotViewModels.Any(ps => ps.HasDummySlots());
        }

        #endregion Dummy Program Slot

        #region Event handling

        /// <summary>
        /// Reacts to selection of a dummy program slot.
        /// </summary>
        /// <remarks>
        /// This may be accompanied by a different event (NavigationFilterActivated) having got the opposite flag coming into play.
        /// </remarks>
        private async Task OnDummyProgramSelected(NavigationItem navigationItem)
        {
            // While the TSG view is active in its region, a dummy selection is not applied. The
            // strip returns to the last real program instead. _CurrentProgramIndex is 1-based, so
            // index 1 maps to element 0.
            if (RegionManagerExtension.IsCurrentActiveViewInRegion(Prism.Ioc.ContainerLocator.Container.Resolve<Prism.Regions.IRegionManager>(), "TSGAdjustmentsRegion", "TSGView") == true)
            {
                await ChangeCurrentProgram(ProgramSlotViewModels[_CurrentProgramIndex - 1], true);
                return;
            }

            // Set and select NavigationItem for this drop down selection to have small indicator visible for dummy program slot.
            // (This is to have reasonable data for ContextMenu command parameter and to get small indicator for dummy program slot i.e. DataContext is ProgramSlotViewModel.)
            CurrentNavigationItem = navigationItem;

            // Update dummy program slot environment.
            var programSlotViewModel = navigationItem.Data as ProgramSlotViewModel;
            var leftDummyUiProgram = programSlotViewModel?.LeftProgramSlot?.UIProgram as IDummyUIProgram;
            var rightDummyUiProgram = programSlotViewModel?.RightProgramSlot?.UIProgram as IDummyUIProgram;

            // A dummy side is activated only when that ear has an active product, so a missing
            // side stays inactive.
            if (leftDummyUiProgram != null && _SessionHandler.GetActiveProduct(EarSide.Left) != null)
            {
                leftDummyUiProgram.IsActive = true;
            }

            if (rightDummyUiProgram != null && _SessionHandler.GetActiveProduct(EarSide.Right) != null)
            {
                rightDummyUiProgram.IsActive = true;
            }

            // Add or remove program item in the context, based on number of selected program.
            AddRemoveProgramMenuItem(programSlotViewModel);

            // Send event about changed DummyProgramSlot to Upsell as well
            // to correct visibility and disabled state of Upsell button (RW-12200) because of disabled state of dummy program only has Upsell.
            EventAggregator.GetEvent<CheckDummyProgramCurrentEvent>().Publish(new EventArgs<IUIProgram, IUIProgram>(leftDummyUiProgram, rightDummyUiProgram));
        }

        #endregion

        #region Navigation
        /// <summary>
        /// Called on environment was selected.
        /// </summary>
        /// <param name="programDisplayItem">Program display item.</param>
        /// <param name="selectedEnvironment">Selected environment.</param>
        /// <param name="slotViewModel"></param>
        private void OnEnvironmentSelected(NavigationItem programDisplayItem, NavigationItem selectedEnvironment, ProgramSlotViewModel slotViewModel)
        {
            //Problem CurrentNavigationItem ist still only for this page selected also when filter active == false  -> so that the checkbox will be set on the program
            //CurrentNavigationItem = null or false to remove selection from last page
            CurrentNavigationItem.IsOpened = false;
            // The current item is cleared first, so the following assignment raises a change even
            // if the same item is picked again. Clearing also drops the selection left over from
            // the previous page.
            CurrentNavigationItem = null;

            //Make it selectable before set as CurrentNavigationItem
            programDisplayItem.IsSelectable = true;
            CurrentNavigationItem = programDisplayItem;

            programDisplayItem.IsOpened = false;
            programDisplayItem.IsSelected = true;
            programDisplayItem.IsChecked = true;
            // The slot shows the chosen environment's name as its header.
            programDisplayItem.Header = selectedEnvironment.Header;

            // Update dummy program slot environment.
            var envOptionsViewModel = selectedEnvironment.Data as EnvironmentOptionsViewModel;
            // The environment is written for each side the option covers, so a binaural option
            // sets both dummy sides to the same id.
            if (envOptionsViewModel?.HasLeftSide == true)
            {
                SetDummyEnvironment(slotViewModel, EarSide.Left, envOptionsViewModel.EnvironmentId);
            }

            if (envOptionsViewModel?.HasRightSide == true)
            {
                SetDummyEnvironment(slotViewModel, EarSide.Right, envOptionsViewModel.EnvironmentId);
            }

            // Add or remove program item in the context, based on number of selected program.
            AddRemoveProgramMenuItem(slotViewModel);

            //Send event about changed DummyProgramSlot to Upsell as well
            //to correct visibility and disabled state of Upsell button (RW-12200) because of disabled state of dummy program only has Upsell.
            EventAggregator.GetEvent<CheckDummyProgramCurrentEvent>().Publish(new EventArgs<IUIProgram, IUIProgram>(slotViewModel.LeftProgramSlot?.UIProgram, slotViewModel.RightProgramSlot?.UIProgram));
        }
        #endregion

        /// <summary>
        /// Adds or remove program menu item, if possible
        /// </summary>
        /// <param name="programSlotViewModel">Program slot view model.</param>
        private void AddRemoveProgramMenuItem(ProgramSlotViewModel programSlotViewModel)
        {
            // The menu is only supplemented here. A remove entry is added only when the rebuilt
            // menu lacks one, so it is never duplicated.
            var newContextMenu = UpdateProgramCommands(programSlotViewModel);
            if (newContextMenu != null)
            {

                var itemForRemove = newContextMenu.FirstOrDefault(item => item?.ID == RemoveProgramID) as CyveZoToolTipMenuItem;
                if (itemForRemove == null)
                {
                    var resourceName = ProgramStripAutomationIds.GetProgramSlotCommandsIds(ProgramStripAutomationIds.RemoveProgramSlot, programSlotViewModel.ProgramIndex.ToString());
                    // The can-delete state and tooltip are computed once, when the item is
                    // created. Later state changes do not update this entry; Item1 enables the
                    // command and Item2 is the tooltip.
                    var canDeleteTooltip = CanDeleteProgramTooltip(programSlotViewModel);
                    itemForRemove = new CyveZoToolTipMenuItem
                    {
                        Parent = null,
                        ID = RemoveProgramID,
                        Title = GetString("9652"),
                        Command = new AnalyticsDelegateCommand(() => DeleteProgram(programSlotViewModel).Await(),
                            () => canDeleteTooltip.Item1,
                            resourceName),
                        AutomationId = resourceName,
                        ToolTip = canDeleteTooltip.Item2,
                        ShowToolTipOnDisabled = !canDeleteTooltip.Item1 && canDeleteTooltip.Item2 != null,
                    };

                    // Index 0 keeps Remove as the first menu entry, matching the order in
                    // BuildContextMenu.
                    newContextMenu.Insert(0, itemForRemove);
                }
            }
        }

        /// <summary>
        /// Context menu.
        /// </summary>
        private ObservableCollection<CyveZoMenuItem> _ContextMenu;

        /// <summary>
        /// Gets the context menu.
        /// </summary>
        public ObservableCollection<CyveZoMenuItem> ContextMenu
        {
            get
            {
                // The menu is built on first access. BuildContextMenu assigns the field before
                // adding items, so the nested ContextMenu calls inside it do not recurse.
                if (_ContextMenu == null)
                {
                    BuildContextMenu();
                }

                return _ContextMenu;
            }
        }

        public bool IsWireless { get; private set; }

        public ICommand SideSelectedCommand { get; private set; }

        /// <summary>
        /// regionContext
        /// </summary>
        private FittingContext _RegionContext;

        public FittingContext RegionContext
        {
            get
            {
                return _RegionContext;
            }
            set
            {
                SetProperty(ref _RegionContext, value);
            }
        }

        public int CopyProgramIndex
        {
            get
            {
                // With no region context the copy index reads as 0, and writes are dropped.
                return RegionContext?.CopyProgramIndex ?? 0;
            }
            set
            {
                if (RegionContext != null)
                    RegionContext.CopyProgramIndex = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgramStripViewModel"/> class.
        /// </summary>
        public ProgramStripViewModel(IStringServiceManager stringService,
            IFittingAPIProgramsHandler programsHandler,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPISpeechInNoiseConverterHandler speechInNoiseConverterHandler,
            IFittingAPIFeaturesHandler features,
            IFittingAPISatisfyHandler satisfyHandler,
            IEventAggregator eventAggregator,
            ICyveZoDialogService cyvezoDialogService,
            IConfigMan configMan,
            IFittingAPIAutoRelateHandler autoRelateHandler,
            IFittingAPIEarToEarHandler earToEarHandler,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPIDfsCalibrationHandler calibrationHandler,
            IFittingAPICrosBiCrosHandler crosHandler,
            ILogger logger,
            IUndoRedoService undoRedoService,
            IPreferenceService preferenceService,
            IControlsExtendedFactory controlsExtendedFactory)
            : base(stringService, cyvezoDialogService, eventAggregator)
        {
            _ProgramsHandler = programsHandler;
            _SessionHandler = sessionHandler;
            _Features = features;
            _SatisfyHandler = satisfyHandler;
            _ConfigMan = configMan;
            _AutoRelateHandler = autoRelateHandler;
            _EarToEarHandler = earToEarHandler;
            _ConnectionHandler = connectionHandler;
            _CalibrationHandler = calibrationHandler;
            _CrosHandler = crosHandler;
            _SpeechInNoiseConverterHandler = speechInNoiseConverterHandler;
            _Logger = logger;
            _UndoRedoService = undoRedoService;
            _PreferenceService = preferenceService;
            _ControlsExtendedFactory = controlsExtendedFactory;
        }

        public override async Task InitializeAsync()
        {
            if (!IsInitializedAsync)
            {
                // Updates stay disabled until the handlers and event subscriptions exist, so no
                // update runs against a half-built view model.
                UpdateEnabled = false;
                // ConfigureAwait(false) lets the rest continue off the UI thread. Collection and
                // property updates after this point therefore rely on the collection
                // synchronization set up in ProgramDisplayItems.
                await base.InitializeAsync().ConfigureAwait(false);

                // The setup part will run in background, as it's rather heavy and really doesn't change.
                await Task.Run(() =>
                {
                    AddStrings(typeof(RuntimeStrings));

                    SideSelectedCommand = new DelegateCommand<object[]>((p) => OnSideSelected(p).Await());
                    StringService.AfterLanguageChange += StringServiceManagerAfterLanguageChange;

                    ShouldBlockUIOnResumeUpdates = true;

                    SubscribeToEvents();
                });

                IsVisible = true;
                UpdateEnabled = true;
                // int.MaxValue is passed as the update argument to request a full update once
                // setup has finished.
                await DoUpdate(int.MaxValue);

                IsLoading = false;
                IsLoadingAsync = false;
            }
        }

        /// <summary>
        /// Calculates minimum programs count
        /// </summary>
        private int MinProgramsCount()
        {
            // In a binaural session the smaller of the two products' program limits applies, for
            // example 4 and 5 give 4. A missing product or store counts as 0, so the result is 0
            // whenever either side is absent.
            return _SessionHandler?.IsBinaural == true
                ? Math.Min(_SessionHandler.GetActiveProduct(EarSide.Left)?.ProductStore?.MaxProgramCount ?? (short)0,
                           _SessionHandler.GetActiveProduct(EarSide.Right)?.ProductStore?.MaxProgramCount ?? (short)0)
                : _SessionHandler.GetActiveProduct(_SessionHandler.GetActiveProductSide())?.ProductStore?.MaxProgramCount ?? (short)0;
        }

        /// <summary>
        /// Builds the context menu.
        /// </summary>
        private void BuildContextMenu()
        {
            _ContextMenu = new ObservableCollection<CyveZoMenuItem>();

            //we not use the feature automaition id here because it allways is set disabled for not binaural
            ContextMenu.Add(new CyveZoToolTipMenuItem
            {
                ID = RemoveProgramID,
                Title = GetString("9652"),
                Command = new AnalyticsDelegateCommand<ProgramSlotViewModel>((p) => DeleteProgram(p).Await(), CanDeleteProgram, ProgramStripAutomationIds.RemoveContextMenuAction),
                AutomationId = ProgramStripAutomationIds.RemoveContextMenuAction
            });

            ContextMenu.Add(new CyveZoToolTipMenuItem
            {
                ID = RecalculateProgramID,
                Title = GetString("6142"),
                Command = new AnalyticsDelegateCommand<ProgramSlotViewModel>((p) => RecalculateProgram(p).Await(), CanRecalculateProgram, ProgramStripAutomationIds.RecalculateContextMenuAction),
                ShowToolTipOnDisabled = true,
                ShowToolTipOnEnabled = false,
                AutomationId = ProgramStripAutomationIds.RecalculateContextMenuAction
            });

            ContextMenu.Add(new CyveZoToolTipMenuItem
            {
                ID = CopyProgramID,
                Title = GetString("6301"),
                Command = new AnalyticsDelegateCommand<ProgramSlotViewModel>((p) => CopyProgram(p).Await(), CanCopyProgram, ProgramStripAutomationIds.CopyContextMenuAction),
                ShowToolTipOnDisabled = true,
                ShowToolTipOnEnabled = false,
                AutomationId = ProgramStripAutomationIds.CopyContextMenuAction
            });

            ContextMenu.Add(new CyveZoToolTipMenuItem
            {
                ID = PasteProgramID,
                Title = GetString("6302"),
                Command = new AnalyticsDelegateCommand<ProgramSlotViewModel>((p) => PasteProgram(p).Await(), CanPasteProgram, ProgramStripAutomationIds.PasteContextMenuAction),
                ShowToolTipOnDisabled = true,
                ShowToolTipOnEnabled = false,
                AutomationId = ProgramStripAutomationIds.PasteContextMenuAction
            });
        }

        /// <summary>
        /// Updates the program context menu.
        /// </summary>
        /// <param name="programSlotViewModel">The program slot view model.</param>
        internal void UpdateContextMenu(ProgramSlotViewModel programSlotViewModel)
        {
            // A null slot leaves the menu bound to the previous slot's parameters.
            if (programSlotViewModel != null)
            {
                foreach (CyveZoMenuItem menu in ContextMenu)
                {
                    menu.CommandParameter = programSlotViewModel;
                    // RaiseCanExecuteChanged is needed because the parameter changed without a
                    // command event, so enabled states would otherwise stay stale.
                    if (menu.Command is AnalyticsDelegateCommandBase analyticCommand) analyticCommand.RaiseCanExecuteChanged();
                }
            }
        }
    }
}
