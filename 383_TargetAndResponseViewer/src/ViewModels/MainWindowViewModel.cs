/*
 * Builds the main view of a target and response viewer: one page per ear that has an active
 * product, plus two lists of label and value rows describing the fitting-rule settings and the
 * connected devices. Initialize fills the rows, creates a left page and then a right page, selects
 * the first page and subscribes to program, rule, connection and experience events. Every event
 * handler funnels into DoRefresh, which passes a callback to the debouncer; that callback runs
 * Refresh through the dispatcher. Refresh saves each page's expanded states and the selected ear,
 * tears everything down with CleanUp, reruns Initialize and then restores what it saved. CleanUp
 * also unsubscribes, so each Initialize pass adds a single set of subscriptions.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using CyveZo.Fuse2.Common;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules;
using CyveZo.XPlatform.FittingRules.Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using EventArgs = System.EventArgs;

namespace TargetAndResponseViewer.ViewModels
{
    /// <summary>
    /// Owns the ear pages and the information rows, and rebuilds all of them from the session
    /// whenever a subscribed event arrives.
    /// </summary>
    public class MainWindowViewModel : BaseViewModel
    {
        /// <summary>
        /// Delay handed to the debouncer in DoRefresh.
        /// </summary>
        private const int REFRESH_TIMEOUT = 500;
        /// <summary>
        /// Placeholder shown for any row whose value cannot be read from the session.
        /// </summary>
        private const string NA = "N/A";
        /// <summary>
        /// Fixed culture so numbers and formatted rows look the same whatever the machine's
        /// regional settings are.
        /// </summary>
        private readonly CultureInfo _EnglishCultureInfo = new CultureInfo("en-US");
        /// <summary>
        /// Holds the same instance as the FittingRuleHandler property; GetTargetRuleName reads it
        /// through this field.
        /// </summary>
        private IFittingAPIFittingRuleHandler _FittingRuleHandler;
        private IFittingAPIFirmwareUpdateHandler _FirmwareUpdateHandler;
        private IEventAggregator _EventAggregator;
        /// <summary>
        /// Shared by every event handler through DoRefresh, so one debouncer gates all refresh
        /// requests.
        /// </summary>
        private ActionHelper _RefreshDebouncer = new ActionHelper();
        private TargetAndResponseViewerViewModel _SelectedPage;

        /// <summary>
        /// Holds at most two pages, added left first, then right.
        /// </summary>
        public ObservableCollection<TargetAndResponseViewerViewModel> ViewModels { get; set; } = new ObservableCollection<TargetAndResponseViewerViewModel>();
        public ObservableCollection<InformationViewModel> RuleViewModels { get; set; } = new ObservableCollection<InformationViewModel>();
        public ObservableCollection<InformationViewModel> DeviceViewModels { get; set; } = new ObservableCollection<InformationViewModel>();

        /// <summary>
        /// These handlers are exposed internally, and each page is constructed with this instance
        /// as its first argument.
        /// </summary>
        internal IFittingAPIProgramsHandler ProgramsHandler { get; private set; }
        internal IFittingAPISessionPropertiesHandler SessionPropertiesAPI { get; private set; }
        internal IFittingAPIREMHandler RemHandlerAPI { get; private set; }
        internal IFittingAPIFittingRuleHandler FittingRuleHandler { get; private set; }

        public TargetAndResponseViewerViewModel SelectedPage
        {
            get
            {
                return _SelectedPage;
            }
            set
            {
                SetProperty(ref _SelectedPage, value);
            }
        }

        /// <summary>
        /// Only stores dependencies; nothing is read from the session until Initialize runs.
        /// </summary>
        public MainWindowViewModel(IFittingAPISessionPropertiesHandler sessionProperties,
                                   IFittingAPIFittingRuleHandler fittingRuleHandler,
                                   IFittingAPIProgramsHandler programsHandler,
                                   IFittingAPIREMHandler remHandler,
                                   IFittingAPIFirmwareUpdateHandler firmwareUpdateHandler,
                                   IEventAggregator eventAggregator,
                                   IStringServiceManager stringServiceManager,
                                   ICyveZoDialogService dialogService)
           : base(stringServiceManager, dialogService)
        {
            SessionPropertiesAPI = sessionProperties;
            FittingRuleHandler = fittingRuleHandler;
            _FittingRuleHandler = fittingRuleHandler;
            ProgramsHandler = programsHandler;
            RemHandlerAPI = remHandler;
            _FirmwareUpdateHandler = firmwareUpdateHandler;
            _EventAggregator = eventAggregator;
        }

        /// <summary>
        /// The information rows are built before the pages, and subscribing comes last. Refresh
        /// runs CleanUp first, so the subscriptions from the previous pass are removed before new
        /// ones are added.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            CreateInformationSection();

            // A page exists only for an ear whose active product is non-null, so a one-ear fitting
            // yields a single page.
            if (SessionPropertiesAPI.GetActiveProduct(EarSide.Left) != null)
            {
                TargetAndResponseViewerViewModel leftVm = new TargetAndResponseViewerViewModel(this, EarSide.Left);
                leftVm.Initialize();
                ViewModels.Add(leftVm);
            }
            if (SessionPropertiesAPI.GetActiveProduct(EarSide.Right) != null)
            {
                TargetAndResponseViewerViewModel rightVm = new TargetAndResponseViewerViewModel(this, EarSide.Right);
                rightVm.Initialize();
                ViewModels.Add(rightVm);
            }
            // With neither ear active, no page is created and nothing is selected here.
            if (ViewModels.Count > 0)
            {
                SelectedPage = ViewModels.First();
            }
            SubscribeToEvents();
        }

        /// <summary>
        /// Rebuilds every row and page from the current session while keeping what the user had
        /// open.
        /// </summary>
        public void Refresh()
        {
            // These states are captured before CleanUp disposes the pages, because they cannot be
            // read afterwards.
            IList<bool> leftIsExpanded = GetIsExpandedStates(EarSide.Left);
            IList<bool> rightIsExpanded = GetIsExpandedStates(EarSide.Right);
            // EarSide.None is stored when nothing is selected; pages exist only for Left and
            // Right, so None matches no page later.
            EarSide currentPage = this.SelectedPage?.EarSide ?? EarSide.None;

            CleanUp();
            Initialize();

            // Each ear's saved states are applied to the new page for that ear; an ear that has
            // disconnected is skipped.
            SetIsExpandedStates(EarSide.Left, leftIsExpanded);
            SetIsExpandedStates(EarSide.Right, rightIsExpanded);

            // Restores the previous ear when that ear is still connected. Otherwise this falls
            // back to the first page that Initialize chose, or null when no page exists.
            SelectedPage = ViewModels.FirstOrDefault(p => p.EarSide == currentPage) ?? ViewModels.FirstOrDefault();
        }

        /// <summary>
        /// Runs CleanUp before the base disposal, so the pages and rows are released and the events
        /// unsubscribed.
        /// </summary>
        public override void Dispose()
        {
            CleanUp();
            base.Dispose();
        }

        /// <summary>
        /// Rebuilds both row lists. Rule rows come first; device rows list the right ear, then an
        /// empty spacer row, then the left ear.
        /// </summary>
        private void CreateInformationSection()
        {
            ClearInformationSection();
            // The value short.MinValue marks the case where there is no patient. Age 30 displays
            // as "30"; with no patient the row falls back to the rule's age, for example "Not set
            // (24)".
            int patientAge = SessionPropertiesAPI.Patient?.AgeInMonths ?? short.MinValue;
            var havePatient = SessionPropertiesAPI.Patient != null;

            // Coupler and stimulus are read only when a patient exists; otherwise both rows show
            // N/A.
            string value = havePatient ? SessionPropertiesAPI.CouplerType.ToString() : NA;
            AddInformation(RuleViewModels, "CouplerType:", value);
            value = havePatient ? SessionPropertiesAPI.StimulusType.ToString() : NA;
            AddInformation(RuleViewModels, "Stimulus Type:", value);
            value = GetAidQuantity();
            AddInformation(RuleViewModels, "Aid Quantity:", value);
            value = GetTransducer();
            AddInformation(RuleViewModels, "Transducer:", value);
            value = patientAge != short.MinValue ? patientAge.ToString(_EnglishCultureInfo) : GetCurrentFittingRuleAgeInMonths();
            AddInformation(RuleViewModels, "Patient Age (Months):", value);
            value = havePatient ? GetExperienceLevel(SessionPropertiesAPI.Patient.ExperienceLevel) : NA;
            AddInformation(RuleViewModels, "Patient Experience:", value);
            value = GetTargetRuleName();
            AddInformation(RuleViewModels, "Fitting Rule:", value);
            value = GetCurrentProgramName();
            AddInformation(RuleViewModels, "Current Program:", value);

            value = SessionPropertiesAPI.RightActiveProduct?.ProductStore?.ModelName ?? NA;
            AddInformation(DeviceViewModels, "Right Model Name:", value);
            // If the product or its store is null, the whole chain yields null and the row shows
            // N/A.
            value = SessionPropertiesAPI.RightActiveProduct?.ProductStore?.CurrentDeviceConfig.ToString() ?? NA;
            AddInformation(DeviceViewModels, "Right Config:", value);
            value = GetDeviceID(EarSide.Right);
            // The CDI name becomes the tooltip on the DeviceID row; it is null when that ear has
            // no product.
            string tooltip = GetCDIName(EarSide.Right);
            AddInformation(DeviceViewModels, "Right DeviceID:", value, tooltip);
            // Blank label and value act as a visual separator between the right and left device
            // rows.
            AddInformation(DeviceViewModels, string.Empty, string.Empty);
            value = SessionPropertiesAPI.LeftActiveProduct?.ProductStore?.ModelName ?? NA;
            AddInformation(DeviceViewModels, "Left Model Name:", value);
            value = SessionPropertiesAPI.LeftActiveProduct?.ProductStore?.CurrentDeviceConfig.ToString() ?? NA;
            AddInformation(DeviceViewModels, "Left Config:", value);
            value = GetDeviceID(EarSide.Left);
            tooltip = GetCDIName(EarSide.Left);
            AddInformation(DeviceViewModels, "Left DeviceID:", value, tooltip);
        }

        /// <summary>
        /// None maps to a fixed onboarding label. Any other level shows the enum name of the
        /// session patient's current level, which the caller has already checked is non-null.
        /// </summary>
        private string GetExperienceLevel(ExperienceLevels experienceLevel)
        {
            string experienceLevelString = string.Empty;
            if (experienceLevel == ExperienceLevels.None)
            {
                experienceLevelString = "FirstTimeUserOnboarding";
            }
            else
            {
                experienceLevelString = SessionPropertiesAPI.Patient.ExperienceLevel.ToString();
            }
            return experienceLevelString;
        }

        /// <summary>
        /// A null list is ignored. The tooltip defaults to null for rows that have none.
        /// </summary>
        private void AddInformation(ObservableCollection<InformationViewModel> list, string label, string value, string tooltip = null)
        {
            if (list != null)
            {
                InformationViewModel viewModel = new InformationViewModel(label, value, tooltip);
                list.Add(viewModel);
            }
        }

        /// <summary>
        /// Both lists go to DisposeList before CreateInformationSection adds new rows.
        /// </summary>
        private void ClearInformationSection()
        {
            DisposeList(RuleViewModels);
            DisposeList(DeviceViewModels);
        }

        /// <summary>
        /// Only a current program of the concrete Program type with a fitting rule gives a value;
        /// any other case shows N/A.
        /// </summary>
        private string GetAidQuantity()
        {
            string output = NA;
            var program = GetCurrentProgram() as Program;

            if (program != null && program.FittingRule != null)
            {
                output = ((FittingRule)program.FittingRule).AidQuantity.ToString();
            }
            return output;
        }

        /// <summary>
        /// Headphone and bone-vibrator transducers also report where they were measured, for
        /// example "TDH_HEADPHONE in" followed by the MeasuredIn value. Other transducers show only
        /// the enum name.
        /// </summary>
        private string GetTransducer()
        {
            string output = NA;
            var program = GetCurrentProgram() as Program;

            if (program != null && program.FittingRule != null)
            {
                Transducer transducer = ((FittingRule)program.FittingRule).AudiogramTransducer;

                output = transducer.ToString();
                if (transducer == Transducer.TDH_HEADPHONE || transducer == Transducer.Bone_Vibrator)
                {
                    output = string.Format(_EnglishCultureInfo, "{0} in {1}", output, ((FittingRule)program.FittingRule).MeasuredIn);
                }
            }
            return output;
        }

        /// <summary>
        /// The rule name is a key passed to GetString, so the output is null rather than N/A when
        /// the lookup returns null. For a custom rule, the first rule from GetAllFittingRules with
        /// the same BaseType is appended in parentheses, giving "Name (Base)".
        /// </summary>
        private string GetTargetRuleName()
        {
            string output = NA;
            var targetRuleValue = _FittingRuleHandler?.TargetRule;

            if (targetRuleValue != null)
            {
                output = GetString(targetRuleValue.Name)?.StringValue;
                if (targetRuleValue.IsCustom)
                {
                    string type = targetRuleValue.BaseType;
                    var baseRule = _FittingRuleHandler.GetAllFittingRules().FirstOrDefault(r => r.BaseType == type);
                    if (baseRule != null)
                    {
                        output = string.Format(_EnglishCultureInfo, "{0} ({1})", output, baseRule.ToString());
                    }
                }
            }
            return output;
        }

        private string GetCurrentProgramName()
        {
            string output = NA;
            var program = GetCurrentProgram();

            if (program != null)
            {
                output = program.DisplayName;
            }
            return output;
        }

        /// <summary>
        /// The right product is preferred; the left product is used only when the right one is
        /// null. The program matching the UI's current program index for that ear is returned, or
        /// null when none matches.
        /// </summary>
        private IProgram GetCurrentProgram()
        {
            IProgram output = null;
            var activeProduct = SessionPropertiesAPI.RightActiveProduct ?? SessionPropertiesAPI.LeftActiveProduct;

            if (activeProduct != null)
            {
                // -1 is used when the handler or the current UI program is missing, so only a
                // program with index -1 could match.
                int programIndex = ProgramsHandler?.GetCurrentUIProgram(activeProduct.EarSide)?.ProgramIndex ?? -1;
                output = activeProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex);
            }
            return output;
        }

        /// <summary>
        /// Used only when there is no patient; it shows the age stored on the current program's
        /// rule, for example "Not set (24)".
        /// </summary>
        private string GetCurrentFittingRuleAgeInMonths()
        {
            string output = NA;
            var program = GetCurrentProgram() as Program;

            if (program != null && program.FittingRule != null)
            {
                output = string.Format(_EnglishCultureInfo, "Not set ({0})", ((FittingRule)program.FittingRule).AgeInMonths);
            }
            return output;
        }

        /// <summary>
        /// Non-monaural sides return N/A at once. A firmware version from the update handler is
        /// preferred; otherwise the version is parsed from the CDI name. The result stays N/A when
        /// the product is not an ActiveProduct or when its ID or CDI name is null.
        /// </summary>
        private string GetDeviceID(EarSide side)
        {
            string id = NA;
            if (!side.IsMonaural())
            {
                return id;
            }

            var productModel = SessionPropertiesAPI.GetActiveProduct(side) as ActiveProduct;
            if (productModel != null)
            {
                var fwVersion = _FirmwareUpdateHandler.GetDeviceFirmwareVersion(side, false);
                if (fwVersion != null)
                {
                    id = $"{productModel.ID} - (Version: {fwVersion})";
                }
                else
                {
                    if (productModel.ID != null && productModel.CurrentCDIName != null)
                    {
                        StringVersion cdi = new StringVersion(productModel.CurrentCDIName);
                        id = $"{productModel.ID} - (Version from CDI: {cdi.Version})";
                    }
                }
            }
            return id;
        }

        /// <summary>
        /// Prefixes "CDI: " to the product's CDI name, or returns null when that ear has no active
        /// product.
        /// </summary>
        private string GetCDIName(EarSide side)
        {
            string name = null;
            var productModel = SessionPropertiesAPI.GetActiveProduct(side);
            if (productModel != null)
            {
                name = "CDI: " + productModel.CurrentCDIName;
            }
            return name;
        }

        /// <summary>
        /// Row lists, then pages, then events; once this finishes, no handler can trigger a refresh
        /// until SubscribeToEvents runs again.
        /// </summary>
        private void CleanUp()
        {
            ClearInformationSection();
            DisposeList(ViewModels);

            UnSubscribeFromEvents();
        }

        /// <summary>
        /// Returns an empty list for a non-monaural side or an ear with no page.
        /// SetIsExpandedStates then receives that empty list after the rebuild.
        /// </summary>
        private IList<bool> GetIsExpandedStates(EarSide side)
        {
            IList<bool> isExpandedList = new List<bool>();
            if (side.IsMonaural())
            {
                var vm = ViewModels.FirstOrDefault(vm => vm.EarSide == side);
                if (vm != null)
                {
                    isExpandedList = vm.GetIsExpandedStates();
                }
            }
            return isExpandedList;
        }

        /// <summary>
        /// Does nothing when the rebuilt view has no page for that side, so states saved for a
        /// now-disconnected ear are dropped.
        /// </summary>
        private void SetIsExpandedStates(EarSide side, IList<bool> isExpandedList)
        {
            if (side.IsMonaural())
            {
                var vm = ViewModels.FirstOrDefault(vm => vm.EarSide == side);
                if (vm != null)
                {
                    vm.SetIsExpandedStates(isExpandedList);
                }
            }
        }

        /// <summary>
        /// Six program, rule and instrument-read events share HandleTargetsChanged; connection and
        /// experience changes have their own handlers, which also just refresh.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<CurrentProgramResponseChangedEvent>().Subscribe(HandleTargetsChanged);
                _EventAggregator.GetEvent<CurrentProgramChangedEvent>().Subscribe(HandleTargetsChanged);
                _EventAggregator.GetEvent<CurrentProgramMPOChangedEvent>().Subscribe(HandleTargetsChanged);
                _EventAggregator.GetEvent<TargetRuleChangedEvent>().Subscribe(HandleTargetsChanged);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(HandleTargetsChanged);
                _EventAggregator.GetEvent<CurrentProgramTargetChangedEvent>().Subscribe(HandleTargetsChanged);
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(HandleEarSideChanged);
                _EventAggregator.GetEvent<PatientExperienceLevelChangedEvent>().Subscribe(HandleExperienceLevelChanged);
            }
        }

        /// <summary>
        /// Mirrors SubscribeToEvents event for event. Each method group here produces a delegate
        /// equal to the one subscribed, which is how each subscription is matched for removal.
        /// </summary>
        private void UnSubscribeFromEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<CurrentProgramResponseChangedEvent>().Unsubscribe(HandleTargetsChanged);
                _EventAggregator.GetEvent<CurrentProgramChangedEvent>().Unsubscribe(HandleTargetsChanged);
                _EventAggregator.GetEvent<CurrentProgramMPOChangedEvent>().Unsubscribe(HandleTargetsChanged);
                _EventAggregator.GetEvent<TargetRuleChangedEvent>().Unsubscribe(HandleTargetsChanged);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(HandleTargetsChanged);
                _EventAggregator.GetEvent<CurrentProgramTargetChangedEvent>().Unsubscribe(HandleTargetsChanged);
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(HandleEarSideChanged);
                _EventAggregator.GetEvent<PatientExperienceLevelChangedEvent>().Unsubscribe(HandleExperienceLevelChanged);
            }
        }

        /// <summary>
        /// The payload is ignored; any target-related change rebuilds the whole view.
        /// </summary>
        private void HandleTargetsChanged(EventArgs obj)
        {
            DoRefresh();
        }

        /// <summary>
        /// The side is ignored because Refresh re-checks both ears and adds or drops pages as
        /// products come and go.
        /// </summary>
        private void HandleEarSideChanged(EarSide side)
        {
            DoRefresh();
        }

        private void HandleExperienceLevelChanged(EventArgs<PreferenceValue> newPatientExperience)
        {
            DoRefresh();
        }

        /// <summary>
        /// Every event goes through the same debouncer with REFRESH_TIMEOUT. When the callback
        /// runs, Refresh is posted with Dispatcher.BeginInvoke, so the observable collections are
        /// rebuilt on the dispatcher's thread rather than on the thread that ran the callback.
        /// </summary>
        private void DoRefresh()
        {
            _RefreshDebouncer.Debounce(REFRESH_TIMEOUT, p =>
            {
                Dispatcher.BeginInvoke(() =>
                {
                    Refresh();
                }).Await();
            }, null);
        }
    }
}
