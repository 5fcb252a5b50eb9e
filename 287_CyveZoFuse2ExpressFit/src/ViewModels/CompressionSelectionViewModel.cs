/*
 * Lets the user pick a curve compression mode for the concerned ear side and writes that choice to
 * every program on continue. InitializeAsync may first replace the SemiLinear default with Linear,
 * based on the patient's experience level. AddInteractionContentsForConcernedSide then builds one
 * information panel whose radio items are limited to the modes the compression feature lists.
 * Clicking an item stores its mode in _CurrentOption, the single piece of state shared by
 * building, selection and OnContinue.
 */
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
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
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    public class CompressionSelectionViewModel : ExpressFitBaseViewModel, ICompressionSelectionViewModel
    {
        /// <summary>
        /// Starting selection when the patient's experience level does not force Linear.
        /// </summary>
        private const CurveCompressionMode DEFAULT_OPTION = CurveCompressionMode.SemiLinear;

        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IFittingAPIGainHandler _GainHandler;

        /// <summary>
        /// Read when the radio items are created, to mark which item starts selected, and read
        /// again in OnContinue as the value written. Only InitializeAsync and the radio command
        /// change it.
        /// </summary>
        private CurveCompressionMode _CurrentOption = DEFAULT_OPTION;

        public CompressionSelectionViewModel(IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIFeaturesHandler featuresHandler,
            IFittingAPIGainHandler gainHandler,
            IFittingAPIConnectionHandler connectionHandler)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, connectionHandler)
        {
            _SessionHandler = sessionHandler;
            _FeaturesHandler = featuresHandler;
            _GainHandler = gainHandler;
        }

        /// <summary>
        /// Keys passed to GetString to fetch the displayed title and option labels.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Title = "7933";

            public const string LinearFitting = "7957";

            public const string SemiLinearFitting = "7958";

            public const string WDRCFitting = "7959";
        }

        #region Load

        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            // item 1
            IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> item1 = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Information);
            item1.Content.Title.Text = GetString(RuntimeStrings.Title);

            // One command is shared by all three radio items, and each item passes its own mode as
            // the parameter. A null parameter falls back to the enum's default value through
            // GetValueOrDefault.
            var command = new global::Prism.Commands.DelegateCommand<CurveCompressionMode?>((p) => { _CurrentOption = p.GetValueOrDefault(); });
            string groupName = GetGroupName(ConcernedSide);
            // For a binaural side, the right ear's program feature decides the options for both
            // ears. The "as" cast gives null when the result is not a Feature, and then no radio
            // item is added.
            Feature compressionFeature = _FeaturesHandler.GetProgramFeatureById(ConcernedSide.IsBinaural() ? EarSide.Right : ConcernedSide, "JALLERIX.CompressionMode") as Feature;
            // Items are added in the order WDRC, SemiLinear, Linear, each only if the feature
            // offers a value with that exact id. If none match, the panel still shows its title
            // alone.
            if (IsCompressionOptionAvailable(compressionFeature, "WDRC"))
            {
                item1.Content.AddItem(PresentationFactory.CreateRadioActionItem(command,
                                                    CurveCompressionMode.WDRC,
                                                    _CurrentOption,
                                                    GetString(RuntimeStrings.WDRCFitting),
                                                    groupName,
                                                    ConcernedSide));
            }

            if (IsCompressionOptionAvailable(compressionFeature, "SemiLinear"))
            {
                item1.Content.AddItem(PresentationFactory.CreateRadioActionItem(command,
                                                    CurveCompressionMode.SemiLinear,
                                                    _CurrentOption,
                                                    GetString(RuntimeStrings.SemiLinearFitting),
                                                    groupName,
                                                    ConcernedSide));
            }

            if (IsCompressionOptionAvailable(compressionFeature, "Linear"))
            {
                item1.Content.AddItem(PresentationFactory.CreateRadioActionItem(command,
                                                    CurveCompressionMode.Linear,
                                                    _CurrentOption,
                                                    GetString(RuntimeStrings.LinearFitting),
                                                    groupName,
                                                    ConcernedSide));
            }

            itemsViewModel.AddContent(item1);
        }

        /// <summary>
        /// True only when the feature exists and one of its values has exactly the given id. For
        /// example, a feature listing "Linear" and "WDRC" yields false for "SemiLinear".
        /// </summary>
        private bool IsCompressionOptionAvailable(Feature compressionFeature, string featureValueId)
        {
            if (compressionFeature == null)
                return false;

            return compressionFeature.FeatureValues.Any((x) => x.FeatureValueId == featureValueId);
        }

        /// <summary>
        /// Name the base class uses for the parameter that holds this screen's ear side.
        /// </summary>
        protected override string GetConcernedSideParameter()
        {
            return "CompressionSelectionSide";
        }

        /// <summary>
        /// Nothing is built when mainContentsPerSide is null. Otherwise the vertical list is
        /// registered under ConcernedSide, which may be binaural.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide mainContentsPerSide)
        {
            if (mainContentsPerSide != null)
            {
                IObjectItemsViewModel itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Vertical;

                AddInteractionContents(itemsViewModel);

                mainContentsPerSide.Add(ConcernedSide, itemsViewModel);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes the same mode to each concerned ear in turn, left before right. Only after both
        /// writes finish does it report the action, with no parameters. The value written is
        /// whatever _CurrentOption holds, so without a click it is the default or the Linear value
        /// set at initialization.
        /// </summary>
        protected override async Task OnContinue()
        {
            if (IsConcernedSide(EarSide.Left))
            {
                await _GainHandler.SetCompressionModeForAllPrograms(EarSide.Left, _CurrentOption);
            }

            if (IsConcernedSide(EarSide.Right))
            {
                await _GainHandler.SetCompressionModeForAllPrograms(EarSide.Right, _CurrentOption);
            }

            await Context.RaiseActionPerformed(null);
        }

        #endregion

        #region Public methods

        public override Task InitializeAsync()
        {
            ExperienceLevels experienceLevel = _SessionHandler.Patient.ExperienceLevel;
            // Only the ExperienceLinear level changes the selection; any other level keeps the
            // current value. The change happens before base.InitializeAsync runs.
            if (experienceLevel == ExperienceLevels.ExperienceLinear && CurveCompressionMode.Linear != _CurrentOption)
            {
                _CurrentOption = CurveCompressionMode.Linear;
            }

            return base.InitializeAsync();
        }

        #endregion
    }
}
