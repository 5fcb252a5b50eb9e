/*
 * Lets the user pick a curve compression mode (WDRC, SemiLinear or Linear) for each ear and writes
 * that choice to all programs when the user continues. InitializeParametersAsync reads the
 * connecting and simulating sides from the context parameters. InitializeAsync fixes the concerned
 * side and computes a starting mode per ear. AddInteractionContentsForConcernedSide builds one
 * radio group per shown ear from the values that the "JALLERIX.CompressionMode" feature offers.
 * The radio commands write into the shared _CurrentOptionLeft and _CurrentOptionRight fields, and
 * OnContinue sends those fields to the gain handler for each concerned side.
 */
using Prism.Commands;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class CompressionSelectionViewModel : ConnectionBaseViewModel, ICompressionSelectionViewModel
    {
        #region DI Fields

        /// <summary>
        /// Injected handlers: features and session are queried to decide which options and sides
        /// appear, gain receives the final modes, and preferences supply a fallback experience
        /// level.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IFittingAPIGainHandler _GainHandler;
        private readonly DRANOZA.Fitting.Preferences.IPreferenceService _PreferenceService;
        #endregion

        #region Local Fields
        /// <summary>
        /// Filled in InitializeParametersAsync; they decide which ears get content, together with
        /// the compression feature checks.
        /// </summary>
        private EarSide _ConnectingSide;
        private EarSide _SimulatingSide;
        /// <summary>
        /// This default only holds until InitializeAsync, which overwrites both per-ear fields with
        /// the result of GetCurrentCompressionMode.
        /// </summary>
        private const CurveCompressionMode DEFAULT_OPTION = CurveCompressionMode.SemiLinear;
        private CurveCompressionMode _CurrentOptionLeft = DEFAULT_OPTION;
        private CurveCompressionMode _CurrentOptionRight = DEFAULT_OPTION;        
        #endregion

        #region Ctor.

        public CompressionSelectionViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout,
                                       IInstrumentSideContentProvider sideContentProvider, ISystemStateService systemStateService,
                                       IStatemachinePresentationFactory presentationFactory, IFittingAPISessionPropertiesHandler sessionHandler,
                                       IFittingAPIFeaturesHandler featuresHandler, IFittingAPIGainHandler gainHandler, DRANOZA.Fitting.Preferences.IPreferenceService preferenceService)
                                : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)

        {
            _SessionHandler = sessionHandler;
            _FeaturesHandler = featuresHandler;
            _GainHandler = gainHandler;
            _PreferenceService = preferenceService;
        }

        #endregion

        #region Base Overrides

        /// <summary>
        /// SetConcernedSide must run first, because GetCurrentCompressionMode checks ConcernedSide
        /// and would otherwise see an unset side. The modes are stored before base.InitializeAsync
        /// runs, so any content built during it sees the computed modes rather than the field
        /// default.
        /// </summary>
        public override async Task InitializeAsync()
        {
            SetConcernedSide();

            _CurrentOptionLeft = GetCurrentCompressionMode(EarSide.Left);
            _CurrentOptionRight = GetCurrentCompressionMode(EarSide.Right);
            await base.InitializeAsync();

            // Back is removed only after base initialization, so the removal acts on the footer as
            // the base left it.
            ScreenLayout.FooterViewModel.RemoveFooterItem("Back", false);
        }

        /// <summary>
        /// Names the context parameter "CompressionSelectionSide" that the base class uses for the
        /// concerned side of this screen.
        /// </summary>
        protected override string GetConcernedSideParameter() => "CompressionSelectionSide";

        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide != null)
            {
                // An ear is shown when it is being connected, or simulated while it has the
                // feature, or when it has an active product without the feature while the other
                // ear has it. Example: right simulated, right product present but featureless,
                // left has the feature, so the third clause adds Right. Right is always added
                // before Left.
                if (_ConnectingSide.ContainsSide(EarSide.Right) ||
                    (_SimulatingSide.ContainsSide(EarSide.Right) && HasCompressionFeature(EarSide.Right)) ||
                    (_SessionHandler.GetActiveProduct(EarSide.Right) is not null && !HasCompressionFeature(EarSide.Right) && HasCompressionFeature(EarSide.Left)))
                {
                    AddInteractionContentForSide(EarSide.Right, interactionContentsPerSide);
                }

                if (_ConnectingSide.ContainsSide(EarSide.Left) ||
                    (_SimulatingSide.ContainsSide(EarSide.Left) && HasCompressionFeature(EarSide.Left)) ||
                    (_SessionHandler.GetActiveProduct(EarSide.Left) is not null && !HasCompressionFeature(EarSide.Left) && HasCompressionFeature(EarSide.Right)))
                {
                    AddInteractionContentForSide(EarSide.Left, interactionContentsPerSide);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only concerned sides are written, so a side shown just for display keeps its device
        /// value. The action is raised only after both awaited writes complete.
        /// </summary>
        protected override async Task OnContinue()
        {
            CyveZoLogger.Instance.Log("Workflow:: Continue from Compression selection screen", Category.UserInteraction);

            if (IsConcernedSide(EarSide.Left))
            {
                await _GainHandler.SetCompressionModeForAllPrograms(EarSide.Left, _CurrentOptionLeft);
            }

            if (IsConcernedSide(EarSide.Right))
            {
                await _GainHandler.SetCompressionModeForAllPrograms(EarSide.Right, _CurrentOptionRight);
            }

            await Context.RaiseActionPerformed(null);
        }

        /// <summary>
        /// Base parameters are initialized first so that Context.Parameters is ready before it is
        /// read.
        /// </summary>
        protected override async Task InitializeParametersAsync()
        {
            await base.InitializeParametersAsync();

            // Only the presence of the "IsChangeFittingTypeRequested" key matters here, not its
            // value.
            bool areChangeFittingTypeParamsDefined = Context.Parameters.Has("IsChangeFittingTypeRequested");

            // When a fitting type change is requested, the side comes from the live session rather
            // than from the "ConnectSide" parameter.
            _ConnectingSide = areChangeFittingTypeParamsDefined ? _SessionHandler.GetConnectedSide() :
                                 Context.Parameters["ConnectSide"].GetValueAs<EarSide>();
            
            // "SimulateSide" is read unconditionally, so this parameter has to exist in both
            // flows.
            _SimulatingSide = Context.Parameters["SimulateSide"].GetValueAs<EarSide>();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns Linear only when all five checks hold; in every other case it returns WDRC, so
        /// SemiLinear is never chosen as the starting mode.
        /// </summary>
        private CurveCompressionMode GetCurrentCompressionMode(EarSide side)
        {
            CurveCompressionMode currentCompressionMode = CurveCompressionMode.WDRC;

            Feature compressionFeature = _FeaturesHandler.GetProgramFeatureById(side, "JALLERIX.CompressionMode", -1) as Feature;
            IActiveProduct product = _SessionHandler.GetActiveProduct(side);

            // For a non-concerned side this whole check fails at once, and WDRC is returned
            // without looking at the product.
            if (ConcernedSide.ContainsSide(side) &&
                product is not null && compressionFeature is not null && IsPatientExperienceLevelLinear()
                && product.SupportsMultipleCompressionModes && IsCompressionOptionAvailable(compressionFeature, featureValueId: nameof(CurveCompressionMode.Linear)))
            {
                currentCompressionMode = CurveCompressionMode.Linear;
            }

            return currentCompressionMode;
        }

        /// <summary>
        /// The 'as' cast gives null for a missing feature and also for a result that is not a
        /// Feature; both count as no feature.
        /// </summary>
        private bool HasCompressionFeature(EarSide side)
        {
            Feature compressionFeature = _FeaturesHandler.GetProgramFeatureById(side, "JALLERIX.CompressionMode", -1) as Feature;

            return compressionFeature is not null;
        }

        private bool IsPatientExperienceLevelLinear()
        {
            string experienceLevel = _PreferenceService.GetValue<string>(key: "ExperienceLevel");
            // Either source is enough: the patient record or the "ExperienceLevel" preference set
            // to "ExperienceLinear".
            return _SessionHandler.Patient.ExperienceLevel == ExperienceLevels.ExperienceLinear || experienceLevel == "ExperienceLinear";
        }

        /// <summary>
        /// Builds a vertical container holding the title and radio group for one ear and registers
        /// it under that ear.
        /// </summary>
        private void AddInteractionContentForSide(EarSide side, IInteractionContentPerSide interactionContentsPerSide)
        {
            IObjectItemsViewModel objectItemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            objectItemsViewModel.Orientation = ItemOrientation.Vertical;

            AddUserActionOptionsForSide(side, objectItemsViewModel);

            interactionContentsPerSide.Add(side, objectItemsViewModel);
        }

        private void AddUserActionOptionsForSide(EarSide side, IObjectItemsViewModel itemsViewModel)
        {
            var horComponent = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Title);
            horComponent.Content.Title.Text = GetString(RuntimeStrings.Title);
            // The preselected option for the radio group is read from the per-ear field that
            // InitializeAsync filled.
            CurveCompressionMode currentOption = side == EarSide.Left ? _CurrentOptionLeft : _CurrentOptionRight;

            // The lambda captures side, so each ear's command only updates that ear's field. A
            // null parameter stores the enum's zero value.
            ICommand command = new DelegateCommand<CurveCompressionMode?>(p =>
            {
                if (side == EarSide.Left)
                {
                    _CurrentOptionLeft = p.GetValueOrDefault();
                }
                else
                {
                    _CurrentOptionRight = p.GetValueOrDefault();
                }
            });

            // Each ear gets its own group name, so selecting an option for one ear does not clear
            // the other.
            string groupName = GetGroupName(side);
            AddCompressionOptions(side, horComponent.Content, currentOption, command, groupName);
            itemsViewModel.AddContent(horComponent);
        }

        /// <summary>
        /// A concerned side gets one radio item per value the feature offers, always in the order
        /// WDRC, SemiLinear, Linear. With no feature, it gets no items.
        /// </summary>
        private void AddCompressionOptions(EarSide side, ILayoutContentObjectItemsViewModel viewModel, CurveCompressionMode currentOption, ICommand command, string groupName)
        {
            Feature compressionFeature = _FeaturesHandler.GetProgramFeatureById(side, "JALLERIX.CompressionMode", -1) as Feature;

            if (ConcernedSide.ContainsSide(side))
            {
                if (IsCompressionOptionAvailable(compressionFeature, featureValueId: nameof(CurveCompressionMode.WDRC)))
                {
                    viewModel.AddItem(PresentationFactory.CreateRadioActionItem(command, CurveCompressionMode.WDRC, currentOption,
                        GetString(RuntimeStrings.WDRCFitting), groupName, side));
                }

                if (IsCompressionOptionAvailable(compressionFeature, featureValueId: nameof(CurveCompressionMode.SemiLinear)))
                {
                    viewModel.AddItem(PresentationFactory.CreateRadioActionItem(command, CurveCompressionMode.SemiLinear, currentOption,
                        GetString(RuntimeStrings.SemiLinearFitting), groupName, side));
                }

                if (IsCompressionOptionAvailable(compressionFeature, featureValueId: nameof(CurveCompressionMode.Linear)))
                {
                    viewModel.AddItem(PresentationFactory.CreateRadioActionItem(command, CurveCompressionMode.Linear, currentOption,
                        GetString(RuntimeStrings.LinearFitting), groupName, side));
                }
            }
            else
            {
                // A non-concerned side shows only its current mode as a single item, with the
                // value and current option equal. A mode outside these three cases adds nothing.
                switch (currentOption)
                {
                    case CurveCompressionMode.WDRC:
                        viewModel.AddItem(PresentationFactory.CreateRadioActionItem(command, CurveCompressionMode.WDRC, CurveCompressionMode.WDRC,
                            GetString(RuntimeStrings.WDRCFitting), groupName, side));
                        break;
                    case CurveCompressionMode.SemiLinear:
                        viewModel.AddItem(PresentationFactory.CreateRadioActionItem(command, CurveCompressionMode.SemiLinear, CurveCompressionMode.SemiLinear,
                            GetString(RuntimeStrings.SemiLinearFitting), groupName, side));
                        break;
                    case CurveCompressionMode.Linear:
                        viewModel.AddItem(PresentationFactory.CreateRadioActionItem(command, CurveCompressionMode.Linear, CurveCompressionMode.Linear,
                            GetString(RuntimeStrings.LinearFitting), groupName, side));
                        break;
                }
            }
        }

        /// <summary>
        /// A null feature counts as offering no options. Otherwise an option exists when a feature
        /// value id equals the enum member name, for example "Linear".
        /// </summary>
        private bool IsCompressionOptionAvailable(Feature compressionFeature, string featureValueId)
        {
            if (compressionFeature is null)
                return false;

            return compressionFeature.FeatureValues.Any(x => x.FeatureValueId == featureValueId);
        }
        #endregion

        #region RuntimeString

        /// <summary>
        /// String ids that GetString resolves into the displayed title and option labels.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Title = "7960";
            public const string LinearFitting = "7957";
            public const string SemiLinearFitting = "7958";
            public const string WDRCFitting = "7959";
        }
        #endregion
    }
}
