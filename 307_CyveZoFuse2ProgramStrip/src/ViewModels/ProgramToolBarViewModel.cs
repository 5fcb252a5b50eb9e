/*
 * Drives a popup menu of program tools: a fixed set of entries whose enabled state and tooltips
 * are recomputed each time the popup opens, and whose selection opens the matching dialog.
 * Initialize must run after construction; it registers strings, builds the entries and subscribes
 * to Prism events, and Dispose removes those subscriptions. OnPropertyChanged links the parts:
 * setting SelectedTool runs the chosen action, and opening the popup runs UpdateStatus. Copy and
 * paste share one program index kept on the FittingContext region context. The Copy entry sets
 * that index, the Paste entry reads it, and several session events reset it to 0.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.ProgramStrip.Model;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ProgramStrip.ViewModels
{
    /// <summary>
    /// RegionContext is supplied from outside through IRegionContextAware. SelectedToolChanged
    /// reads and writes RegionContext.IsUILinked without a null check, so the context must be set
    /// before any enabled tool is chosen.
    /// </summary>
    public class ProgramToolBarViewModel :BaseViewModel, IRegionContextAware<FittingContext>
    {
        private const int DELAY = 300;
        #region Run Time Constants

        /// <summary>
        /// Keys registered with the string service through AddStrings in Initialize, so GetString
        /// can resolve them later for dialog titles and messages.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string Tools = "1984";
            public const string Recalculate = "2862";

            public const string OK = "7668";

            public const string RecalculateWarning = "8032";

            public const string Autorelate = "2970";
        }

        #endregion

        #region Private Fields
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPISatisfyHandler _SatisfyHandler;
        private readonly IFittingAPIProgramsHandler _ProgramHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IConfigMan _ConfigMan;
        private readonly IPreferenceService _PreferenceService;
        /// <summary>
        /// Null when the preference is not defined. In that case the program-names entry is both
        /// added to the list and updated in UpdateStatus, whatever the stored value is.
        /// </summary>
        private readonly Preference _ShowManageProgramNames;

        private ProgramToolBar _ManageProgramsMenuItem;
        private ProgramToolBar _RecalculateMenuItem;
        private ProgramToolBar _AutoRelateMenuItem;
        private ProgramToolBar _ManageProgramNamesMenuItem;
        private ProgramToolBar _CopyMenuItem;
        private ProgramToolBar _PasteMenuItem;

        /// <summary>
        /// Set when the current program changes and a program exists. The next
        /// CurrentProgramFeatureChangedEvent then counts as part of that switch and does not clear
        /// the copy source.
        /// </summary>
        private bool _IsCurrentProgramChanged;

        private string _AutomationId;
        private ObservableCollection<ProgramToolBar> _ToolList;
        private ProgramToolBar _SelectedTool;
        private bool _IsPopupOpen;
        private FittingContext _RegionContext;

        #endregion

        #region Public Properties

        public string AutomationId
        {
            get => _AutomationId;
            set => SetProperty(ref _AutomationId, value);
        }

        public ObservableCollection<ProgramToolBar> ToolList
        {
            get => _ToolList;
            set => SetProperty(ref _ToolList, value);
        }

        public ProgramToolBar SelectedTool
        {
            get => _SelectedTool;
            set => SetProperty(ref _SelectedTool, value);
        }

        public bool IsPopupOpen
        {
            get => _IsPopupOpen;
            set => SetProperty(ref _IsPopupOpen, value);
        }

        public FittingContext RegionContext
        {
            get => _RegionContext;
            set => SetProperty(ref _RegionContext, value);
        }

        /// <summary>
        /// Returns -1 when there is no region context, 0 after ResetCopyAndPaste, and the copied
        /// program's index after a Copy. CanPasteProgram treats any value of 0 or less as "nothing
        /// copied". Because the value lives on the shared context, anything holding the same
        /// FittingContext sees the same copy source.
        /// </summary>
        public int CopyProgramIndex
        {
            get => RegionContext?.CopyProgramIndex ?? -1;
            set
            {
                if (RegionContext != null)
                    RegionContext.CopyProgramIndex = value;
            }
        }
        #endregion

        #region ctor
        public ProgramToolBarViewModel
        (
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IEventAggregator eventAggregator,
            IFittingAPISatisfyHandler satisfyHandler,
            IFittingAPIProgramsHandler programHandler,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IConfigMan configMan
        ) : base(stringService, cyvezoDialogService)
        {
            _EventAggregator = eventAggregator;
            _SatisfyHandler = satisfyHandler;
            _ProgramHandler = programHandler;
            _SessionHandler = sessionHandler;
            _ConfigMan = configMan;
            _PreferenceService = _ConfigMan?.PreferenceServiceNew;

            _EventAggregator = eventAggregator;

            // Read once here. BuildToolsItems and UpdateStatus use it only to test whether the
            // preference exists.
            _ShowManageProgramNames = _PreferenceService.GetPreference("ShowManageProgramNames");

            AutomationId = ProgramToolBarAutomationIds.ToolsAction;
        }
        #endregion
        
        #region Public Methods

        /// <summary>
        /// The event handlers, HandleCurrentProgramChanged for example, write to the menu item
        /// fields. The items must therefore be built before the subscriptions are made.
        /// </summary>
        public override void Initialize()
        {
            AddStrings(typeof(RunTimeStringIDs));
            BuildToolsItems();
            SubscribeToEvents();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A missing program, a missing "TSG.Enabled" feature or a null feature value all give
        /// false. Any other value is cast straight to bool.
        /// </summary>
        private bool IsTsgEnabled(EarSide side)
        {
            var program = _ProgramHandler.GetCurrentUIProgram(side);
            var featureValue = program?.Features.FirstOrDefault(f => f.FeatureID == "TSG.Enabled")?.FeatureValue;
            if (featureValue == null)
            {
                return false;
            }
            return (bool)featureValue;
        }

        /// <summary>
        /// Each entry requires the session to be modifiable, no dummy program to be active, and not
        /// one side connected with the other simulated. On top of that, each entry has its own
        /// rule. For example, AutoRelate also needs MinProgramsCount above 1, so a binaural fitting
        /// whose products allow 4 and 2 programs qualifies, while one allowing 4 and 1 does not.
        /// </summary>
        private async Task UpdateStatus()
        {
            var isOneConnectedOneSimulated = _SessionHandler.IsOneSideConnectedOneSideSimulated();
            _ManageProgramsMenuItem.IsEnabled = !isOneConnectedOneSimulated && await CanManagePrograms() && _SessionHandler.CanModifySession && !_SessionHandler.IsDummyProgramActive;
            // Uses the same condition as BuildToolsItems, so the names entry is only updated when
            // it was put in the list.
            if (_ShowManageProgramNames == null || _PreferenceService.GetValue<bool>("ShowManageProgramNames"))
            {
            _ManageProgramNamesMenuItem.IsEnabled = !isOneConnectedOneSimulated && CanManageProgramNames() && _SessionHandler.CanModifySession && !_SessionHandler.IsDummyProgramActive;

            }
            _PasteMenuItem.IsEnabled = !isOneConnectedOneSimulated && CanPasteProgram() && _SessionHandler.CanModifySession && !_SessionHandler.IsDummyProgramActive;
            _CopyMenuItem.IsEnabled = !isOneConnectedOneSimulated && CanCopyProgram() && _SessionHandler.CanModifySession && !_SessionHandler.IsDummyProgramActive;
            _AutoRelateMenuItem.IsEnabled = !isOneConnectedOneSimulated && MinProgramsCount() > 1 && _SessionHandler.CanModifySession && !_SessionHandler.IsDummyProgramActive;
            _RecalculateMenuItem.IsEnabled = !isOneConnectedOneSimulated && _SessionHandler.CanModifySession && !_SessionHandler.IsDummyProgramActive;


            string pasteTooltip = null;
            string copyTooltip = null;
            string reorderTooptip = null;
            string recalculateTooltip = null;

            // Under restricted TSG editing, when TSG is on for either ear, Paste, Copy, Manage
            // Programs and Recalculate are turned off. A reason tooltip is set only for entries
            // that were enabled up to this point, so an entry already disabled for another reason
            // gets no TSG tooltip.
            if (_SessionHandler.IsTsgEditingRestricted())
            {
                if (IsTsgEnabled(EarSide.Left) || IsTsgEnabled(EarSide.Right))
                {
                    if (_PasteMenuItem.IsEnabled)
                    {
                        _PasteMenuItem.IsEnabled = false;
                        pasteTooltip = "Cannot paste another\u00A0program into this program because TSG is active in this program. Please paste another\u00A0program into this\u00A0program\u00A0in an office visit with the patient present.";
                    }

                    if (_CopyMenuItem.IsEnabled)
                    {
                        _CopyMenuItem.IsEnabled = false;
                        copyTooltip = "Cannot copy this program because TSG is active in this program. Please copy this program in an office visit with the patient present.";
                    }

                    if (_ManageProgramsMenuItem.IsEnabled)
                    {
                        _ManageProgramsMenuItem.IsEnabled = false;
                        reorderTooptip = "Cannot Reorder Programs because it may change the order of a TSG program. Please Reorder Programs in an office visit with the patient present.";
                    }


                    if (_RecalculateMenuItem.IsEnabled)
                    {
                        _RecalculateMenuItem.IsEnabled = false;
                        recalculateTooltip = "Cannot Recalculate settings via remote fine tuning. Please recalculate settings in an office visit with the patient present.";
                    }
                }
            }

            // The tooltips are assigned every time, even when null, so a reason set on an earlier
            // opening of the popup is cleared once it no longer applies.
            _PasteMenuItem.ToolTip = pasteTooltip;
            _CopyMenuItem.ToolTip = copyTooltip;
            _ManageProgramsMenuItem.ToolTip = reorderTooptip;
            _RecalculateMenuItem.ToolTip = recalculateTooltip;
        }

        /// <summary>
        /// CurrentProgramFeatureChangedEvent is not subscribed here. HandleCurrentProgramChanged
        /// adds and removes it on each program switch.
        /// </summary>
        private void SubscribeToEvents()
        {
            _EventAggregator.GetEvent<AutoRelateSaveRequestEvent>()?.Subscribe(OnAutoRelateBeforeSaveRequested);
            _EventAggregator.GetEvent<CurrentProgramChangedEvent>()?.Subscribe(HandleCurrentProgramChanged);
            _EventAggregator.GetEvent<GainChangedEvent>()?.Subscribe(OnGainChanged);
            _EventAggregator.GetEvent<ManageProgramsCompletedEvent>()?.Subscribe(OnManageProgramsCompleted);
            _EventAggregator.GetEvent<ConnectionLostEvent>()?.Subscribe(OnConnectionLost);
            _EventAggregator.GetEvent<ProductActivatedEvent>()?.Subscribe(OnProductActivated);
        }

        /// <summary>
        /// Also removes the feature-changed handler, which may still be subscribed after a program
        /// switch.
        /// </summary>
        private void UnsubscribeToEvents()
        {
            _EventAggregator.GetEvent<AutoRelateSaveRequestEvent>()?.Unsubscribe(OnAutoRelateBeforeSaveRequested);
            _EventAggregator.GetEvent<CurrentProgramChangedEvent>()?.Unsubscribe(HandleCurrentProgramChanged);
            _EventAggregator.GetEvent<CurrentProgramFeatureChangedEvent>()?.Unsubscribe(OnCurrentProgramFeatureChanged);
            _EventAggregator.GetEvent<GainChangedEvent>()?.Unsubscribe(OnGainChanged);
            _EventAggregator.GetEvent<ManageProgramsCompletedEvent>()?.Unsubscribe(OnManageProgramsCompleted);
            _EventAggregator.GetEvent<ConnectionLostEvent>()?.Unsubscribe(OnConnectionLost);
            _EventAggregator.GetEvent<ProductActivatedEvent>()?.Unsubscribe(OnProductActivated);
        }

        private void OnProductActivated(EventArgs<EarSide> obj)
        {
            ResetCopyAndPaste();
        }

        private void OnConnectionLost(EarSide obj)
        {
            ResetCopyAndPaste();
        }

        private void OnManageProgramsCompleted(EventArgs obj)
        {
            ResetCopyAndPaste();
        }

        /// <summary>
        /// Clears the copy source when the gain of the copied program changes. With no current
        /// program the index falls back to 0, which matches only an already reset source.
        /// </summary>
        private void OnGainChanged(EventArgs<EarSide> obj)
        {
            int programIndex = GetCurrentProgram()?.ProgramIndex ?? 0;
            if (programIndex == CopyProgramIndex)
            {
                ResetCopyAndPaste();
            }
        }

        /// <summary>
        /// The handler removes its own subscription after every call, so it acts at most once per
        /// program switch. When the flag from HandleCurrentProgramChanged is set, the call only
        /// clears the flag. Otherwise, a change to the program marked as copy source resets the
        /// copy.
        /// </summary>
        private void OnCurrentProgramFeatureChanged(EventArgs<EarSide, string> obj)
        {
            if (_IsCurrentProgramChanged == true)
            {
                _IsCurrentProgramChanged = false;
            }
            else
            {
                
                int programIndex = GetCurrentProgram()?.ProgramIndex ?? 0;
                if (programIndex == CopyProgramIndex)
                {
                    ResetCopyAndPaste();
                }
            }
            _EventAggregator.GetEvent<CurrentProgramFeatureChangedEvent>()?.Unsubscribe(OnCurrentProgramFeatureChanged);
        }

        /// <summary>
        /// The handler is unsubscribed before it is subscribed again, so repeated program switches
        /// never leave it registered twice. Copy and Paste states are set directly here, and
        /// UpdateStatus recomputes them the next time the popup opens.
        /// </summary>
        private void HandleCurrentProgramChanged(EventArgs<EarSide> obj)
        {
            _EventAggregator?.GetEvent<CurrentProgramFeatureChangedEvent>()?.Unsubscribe(OnCurrentProgramFeatureChanged);
            _CopyMenuItem.IsEnabled = true;
            _PasteMenuItem.IsEnabled = false;
            var program = GetCurrentProgram();
            if (program != null)
            {
                _IsCurrentProgramChanged = true;
                _EventAggregator?.GetEvent<CurrentProgramFeatureChangedEvent>()?.Subscribe(OnCurrentProgramFeatureChanged);
            }
        }

        /// <summary>
        /// In a binaural session the right ear's current program is used first, and the left ear's
        /// is used only if the right has none. In a monaural session the active side's program is
        /// used. The result can be null.
        /// </summary>
        private IUIProgram GetCurrentProgram()
        {
            IUIProgram program = null;

            if (_SessionHandler.IsBinaural)
            {
                program = _ProgramHandler.GetCurrentUIProgram(EarSide.Right);
                if (program == null)
                {
                    program = _ProgramHandler.GetCurrentUIProgram(EarSide.Left);
                }
            }
            else
            {
                program = _ProgramHandler.GetCurrentUIProgram(_SessionHandler.GetActiveProductSide());
            }

            return program;
        }
        /// <summary>
        /// Looks up a program slot by index with the same side preference as GetCurrentProgram.
        /// Null means neither looked-up side has a program at that index.
        /// </summary>
        private IUIProgram GetProgram(int index)
        {
            IUIProgram program = null;

            if (_SessionHandler.IsBinaural)
            {
                program = _ProgramHandler.GetUIProgram(EarSide.Right, index);
                if (program == null)
                {
                    program = _ProgramHandler.GetUIProgram(EarSide.Left, index);
                }
            }
            else
            {
                program = _ProgramHandler.GetUIProgram(_SessionHandler.GetActiveProductSide(), index);
            }

            return program;
        }

        /// <summary>
        /// Uses 0 rather than -1. Both values mean "nothing copied" to CanPasteProgram.
        /// </summary>
        private void ResetCopyAndPaste()
        {
            CopyProgramIndex = 0;
        }
        /// <summary>
        /// Answers an auto-relate save request by showing the "AutoRelateContent" dialog with the
        /// Autorelate string as its title.
        /// </summary>
        private void OnAutoRelateBeforeSaveRequested(object obj)
        {
            var parameters = new DialogParameters();
            parameters.Add("Title", base.GetString(RunTimeStringIDs.Autorelate));
            IDialogParameters parameters_Temp = parameters;
            CyveZoDialogService?.ShowDialogAsync("AutoRelateContent", parameters_Temp).Await();
        }

        private async Task SelectedToolChanged()
        {
            // Returns for a null selection as well as a disabled one. That matters because the
            // reset at the end of this method sets SelectedTool to null and re-enters it through
            // OnPropertyChanged. Early returns leave SelectedTool and IsPopupOpen unchanged.
            if (!(SelectedTool?.IsEnabled ?? false))
            {
                return;
            }
            int programIndex = GetCurrentProgram()?.ProgramIndex ?? 0;
            if (programIndex <= 0)
            {
                return;
            }

            // When Satisfy is enabled on either ear, choosing Recalculate shows only a warning
            // message dialog, and the Recalculate dialog itself is not opened.
            if (SelectedTool.DialogId == "Recalculate" &&
                (_SatisfyHandler.IsSatisfyEnabled(EarSide.Left) || _SatisfyHandler.IsSatisfyEnabled(EarSide.Right)))
            {
                var messageViewParameter = new MessageViewParameter()
                {
                    Message = GetString(RunTimeStringIDs.RecalculateWarning),
                    Thumbnail = ProgressStates.Question,
                    PositiveLabel = GetString(RunTimeStringIDs.OK),
                    AutomationId = SelectedTool.AutomationId,
                };
                var parameters = new DialogParameters();
                parameters.Add("Title", base.GetString(RunTimeStringIDs.Recalculate));
                parameters.Add("MessageViewParameter", messageViewParameter);
                IDialogParameters parameters_Temp = parameters;
                await (CyveZoDialogService?.ShowDialogAsync("MessageView", parameters_Temp, automationId: SelectedTool.AutomationId) ?? Task.CompletedTask);
            }
            else
            {
                // Stays null for every tool except Paste, so those dialogs receive a null
                // DialogContext.
                Tuple<int, int> tuple = null; // Used as Dialog Context
                var isUiLinked = RegionContext.IsUILinked;

                switch (SelectedTool.DialogId)
                {
                    case "CopyProgram":
                        // Copy records the current program as the source and still opens the
                        // "CopyProgram" dialog.
                        CopyProgramIndex = programIndex;
                        break;

                    case "PasteProgram":
                        // Passes the (source, target) pair. For example, copying program 2 and
                        // then pasting while program 3 is current gives (2, 3).
                        tuple = new Tuple<int, int>(CopyProgramIndex, programIndex);
                        RegionContext.IsUILinked = false;
                        break;
                }

                var parameters_Param = new DialogParameters();
                parameters_Param.Add("Title", SelectedTool.ToolBarName);
                parameters_Param.Add("DialogContext", tuple);

                IDialogParameters parameters_Copy_Temp = parameters_Param;
                await (CyveZoDialogService?.ShowDialogAsync(SelectedTool.DialogId, parameters_Copy_Temp, automationId: SelectedTool.AutomationId) ?? Task.CompletedTask);
                RegionContext.IsUILinked = isUiLinked;
            }

            // Setting SelectedTool to null re-enters OnPropertyChanged and SelectedToolChanged,
            // which returns at its first check. The popup is then closed.
            await System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                SelectedTool = null;
                IsPopupOpen = false;
            }));
        }

        /// <summary>
        /// The first argument is the dialog id, which SelectedToolChanged matches in its switch and
        /// passes to ShowDialogAsync. Five entries are always added. The program-names entry is
        /// added only when the preference is missing or set to true.
        /// </summary>
        private void BuildToolsItems()
        {
            _ManageProgramsMenuItem= new ProgramToolBar("ManagePrograms", base.GetString("9706"), ProgramToolBarAutomationIds.ReorderProgramsAction);
            _RecalculateMenuItem= new ProgramToolBar("Recalculate", base.GetString("9707"), ProgramToolBarAutomationIds.RecalculateAction);
            _AutoRelateMenuItem= new ProgramToolBar("AutoRelateContent", base.GetString("9708"), ProgramToolBarAutomationIds.AutoRelateAction);
            _ManageProgramNamesMenuItem= new ProgramToolBar("ManageProgramNames", base.GetString("9711"), ProgramToolBarAutomationIds.ManageProgramNamesAction);
            _CopyMenuItem= new ProgramToolBar("CopyProgram", base.GetString("9710"), ProgramToolBarAutomationIds.CopyProgramsAction);
            _PasteMenuItem= new ProgramToolBar("PasteProgram", base.GetString("9709"), ProgramToolBarAutomationIds.PasteProgramsAction);
            ToolList = new ObservableCollection<ProgramToolBar>();
            ToolList.Add(_ManageProgramsMenuItem);
            ToolList.Add(_RecalculateMenuItem);
            ToolList.Add(_AutoRelateMenuItem);
            if(_ShowManageProgramNames==null || _PreferenceService.GetValue<bool>("ShowManageProgramNames"))
                ToolList.Add(_ManageProgramNamesMenuItem);
            ToolList.Add(_CopyMenuItem);
            ToolList.Add(_PasteMenuItem);
        }

        /// <summary>
        /// Returns the indexes of regular slots with an EnvironmentId above 0. Returns null when
        /// the side has no active product or is neither Left nor Right. The slots are fetched in
        /// every case.
        /// </summary>
        private async Task<List<int>> ProgramsIndexesList(EarSide side)
        {
            IActiveProduct activeProduct = (side.Equals(EarSide.Left)) ? _SessionHandler?.LeftActiveProduct : (side.Equals(EarSide.Right)) ? _SessionHandler?.RightActiveProduct : null;

            var slots = await _ProgramHandler.GetProgramSlots(side);

            return (activeProduct != null) ? (slots?.Where(s => s.SlotType == UIProgramSlotType.Regular && s.EnvironmentId > 0).Select(s => s.ProgramIndex).ToList()) : null;
        }

        /// <summary>
        /// The right side is queried only when the left has at most one program. Examples: left
        /// [1,2] gives true; left [1] and right [2] give true through the final rule; left [1] and
        /// right [1] give false; left [1] with no right product gives a right count of 0, so the
        /// product is 0 and the result is false.
        /// </summary>
        private async Task<bool> CanManagePrograms()
        {
            var leftProgramIndexes = await ProgramsIndexesList((EarSide.Left));
            
            var leftProgramsCount = leftProgramIndexes?.Count ?? 0;

            if (leftProgramsCount > 1)
                return true; // if left product has more than 1 program , Manage Programs is enabled

            var rightProgramIndexes = await ProgramsIndexesList((EarSide.Right));
            var rightProgramsCount = rightProgramIndexes?.Count ?? 0;
            if (rightProgramsCount > 1)
                return true; // if right product has more than 1 program , Manage Programs is enabled

            return leftProgramsCount * rightProgramsCount == 1 && !leftProgramIndexes.Contains(rightProgramIndexes[0]);// enabled Manage Programs if it's a binaural product, both products have one program each, and not the same program.
        }

        /// <summary>
        /// A binaural session needs both products to be wireless and must not be one side connected
        /// with the other simulated. A monaural session checks the left product unless the active
        /// side is Right. A null session handler gives false.
        /// </summary>
        private bool CanManageProgramNames()
        {
            return _SessionHandler != null &&
                    (_SessionHandler?.IsBinaural == true
                        ? _SessionHandler.RightActiveProduct?.IsWireless == true &&
                          _SessionHandler.LeftActiveProduct?.IsWireless == true &&
                          !_SessionHandler.IsOneSideConnectedOneSideSimulated()
                        : _SessionHandler.GetActiveProductSide() != EarSide.Right
                            ? _SessionHandler.LeftActiveProduct?.IsWireless == true
                            : _SessionHandler.RightActiveProduct?.IsWireless == true);
        }

        /// <summary>
        /// A null program makes the lifted comparison false, so the &amp;&amp; stops before
        /// program.ProgramIndex is read. Example: binaural products allowing 1 and 4 programs give
        /// min 1 and max 4, so program 1 cannot be copied and program 3 can.
        /// </summary>
        private bool CanCopyProgram()
        {
            var program = GetCurrentProgram();
            return program?.ProgramIndex <= MaxProgramsCount() && (MinProgramsCount() > 1 || program.ProgramIndex > 1);
        }

        /// <summary>
        /// On top of the copy rules, the target must differ from the copied index and must pass
        /// CheckDaiPasteRules.
        /// </summary>
        private bool CanPasteProgram()
        {
            if (CopyProgramIndex <= 0)
            {
                return false;
            }

            var program = GetCurrentProgram();
            if (program?.ProgramIndex <= MaxProgramsCount() && (program.ProgramIndex != CopyProgramIndex) && (MinProgramsCount() > 1 || program.ProgramIndex > 1))
            {
                return CheckDaiPasteRules(CopyProgramIndex, program.ProgramIndex);
            }
            return false;
        }

        /// <summary>
        /// A missing product or store counts as 0. In a binaural session the lower program limit of
        /// the two sides wins.
        /// </summary>
        private int MinProgramsCount() => _SessionHandler?.IsBinaural == false
            ? _SessionHandler.GetActiveProduct(_SessionHandler.GetActiveProductSide())?.ProductStore?.MaxProgramCount ?? 0
            : Math.Min(_SessionHandler.GetActiveProduct(EarSide.Left)?.ProductStore?.MaxProgramCount ?? 0,
                _SessionHandler.GetActiveProduct(EarSide.Right)?.ProductStore?.MaxProgramCount ?? 0);

        /// <summary>
        /// The higher program limit of the two sides, with missing products counting as 0. It is
        /// used as the upper bound for copy and paste indexes and for the DAI scan.
        /// </summary>
        private int MaxProgramsCount() => Math.Max(_SessionHandler?.RightActiveProduct?.ProductStore?.MaxProgramCount ?? 0,
            _SessionHandler?.LeftActiveProduct?.ProductStore?.MaxProgramCount ?? 0);

        /// <summary>
        /// True when the program at this index on the right side has EnvironmentId 9. Otherwise the
        /// left side is checked. A missing program reads as 0.
        /// </summary>
        private bool IsDaiProgram(int index)
        {
            bool isDAI = false;

            var program = _ProgramHandler.GetUIProgram(EarSide.Right, index);
            if ((program?.EnvironmentId ?? 0) == 9)
            {
                isDAI = true;
            }
            else
            {
                program = _ProgramHandler.GetUIProgram(EarSide.Left, index);
                if ((program?.EnvironmentId ?? 0) == 9)
                {
                    isDAI = true;
                }
            }

            return isDAI;
        }

        /// <summary>
        /// Scans from MaxProgramsCount down to 1 and returns the highest index that is DAI on
        /// either side. Returns 0 when none is.
        /// </summary>
        private int LastDaiProgramIndex()
        {
            int programsCount = MaxProgramsCount();
            for (int i = programsCount; i > 0; i--)
            {
                if (IsDaiProgram(i))
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Both indexes must lie within 1..MaxProgramsCount. An existing target program always
        /// allows the paste. An empty target slot allows it only when there is no DAI program at
        /// all or the source is DAI. Example: with max 4, pasting program 2 into empty slot 4 while
        /// program 3 is DAI and 2 is not gives false.
        /// </summary>
        private bool CheckDaiPasteRules(int fromIndex, int toIndex)
        {
            int programsCount = MaxProgramsCount();
            if (fromIndex < 1 || fromIndex > programsCount || toIndex < 1 || toIndex > programsCount)
            {
                return false;
            }

            if (GetProgram(toIndex) != null)
            {
                return true;
            }

            return LastDaiProgramIndex() < 1 || IsDaiProgram(fromIndex);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Handles only two cases. A change of SelectedTool runs the chosen tool. IsPopupOpen
        /// becoming true recomputes status, and closing the popup does nothing here.
        /// </summary>
        protected override async void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            if (args.PropertyName == nameof(SelectedTool))
            {
                await SelectedToolChanged();
            }
            else if (args.PropertyName == nameof(IsPopupOpen) && IsPopupOpen)
            {
                await UpdateStatus();
            }
        }
        /// <summary>
        /// Removes the handlers this view model registered with the event aggregator, including any
        /// pending feature-changed handler.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            UnsubscribeToEvents();
        }


        #endregion
    }
}
