/*
 * Assembles the view-model tree for the beeps screen from a domain service factory, a session and
 * a configuration object. The constructor fetches one melody-playing service per ear and caches
 * them in a dictionary. That dictionary is shared by the feature list view models and the beeps
 * child view models. BuildBeepsViewModel creates a root view model and attaches, in order, the
 * left and right LED children, a manual-controls child holding multi-button and volume-sync
 * children, and a nested beeps container with six per-feature children. The list builders accept
 * injected parts and fall back to factory-made ones when given null.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Reflection;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.UI.CustomControls.BeepsVc;
using CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels;
using CyveZo.Fuse.UI.CustomControls.EarToEar;
using CyveZo.Fuse.UI.CustomControls.Model;
using CyveZo.Fuse.UI.Support.Interfaces;
using CyveZo.Fuse.UI.Support.Models;
using CyveZo.Fuse.UI.Support.ViewModels;
using CyveZo.Fuse.UI.Support.ViewModelSupport;

  namespace CyveZo.Fuse.UI.CustomControls.BeepsVc
{
    public class BeepsBuilder
    {
        /// <summary>
        /// Keys under which children are registered; they are public so callers can look the
        /// children up by the same strings.
        /// </summary>
        public const string LeftLedViewModelKey = "LeftLedViewModel";
        public const string RightLedViewModelKey = "RightLedViewModel";
        public const string MultibuttonStatusViewModelKey = "MultibuttonStatusViewModel";
        public const string E2EVolumeSyncViewModelKey = "E2EVolumeSyncViewModel";
        
        private readonly DomainServices.IServiceFactory _factory;
        private readonly ArgumentValidator _validator = new ArgumentValidator();
        /// <summary>
        /// Filled in the constructor with exactly the two ear sides. BuildListViewModel indexes it
        /// by side, so any other EarSide value would throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<EarSide, DomainServices.IMelodyPlayingService> _melodyServices = new Dictionary<EarSide, DomainServices.IMelodyPlayingService>();
        private readonly NameResolver _nameResolver = new NameResolver();
        private readonly ISession _Session;
        private readonly IConfigMan _ConfigMan;

        public BeepsBuilder(DomainServices.IServiceFactory factory, ISession session, IConfigMan configMan)
        {
            // Only factory and session are checked; configMan is stored as given and passed on to
            // E2EVolumeSyncViewModel.
            _validator.VerifyParamsNonNull(factory, session);
            _factory = factory;
            _Session = session;
            _ConfigMan = configMan;
            _melodyServices[EarSide.LEFT_EAR] = _factory.GetMelodyPlayingService(EarSide.LEFT_EAR);
            _melodyServices[EarSide.RIGHT_EAR] = _factory.GetMelodyPlayingService(EarSide.RIGHT_EAR);
        }

        public FeaturesListViewModel BuildListViewModel(EarSide side, IFeatureModelFactory featureFactory = null, DomainServices.IFeatureService featureService = null)
        {
            // Each null argument is replaced by a factory-created default, and the default feature
            // factory gets the melody service for the requested side.
            var actualFeatureFactory = featureFactory ?? new FeatureModelFactory(_factory.GetFeatureRetrievalService(), _melodyServices[side]);
            var actualFeatureService = featureService ?? _factory.GetFeatureService();
            return new FeaturesListViewModel(actualFeatureFactory, actualFeatureService, _factory.GetStringService(),side);
        }

        public DualSidedFeatureListViewModel BuildDualListViewModel(IFeaturesListViewModel left = null, IFeaturesListViewModel right = null,
            System.Func<DomainFeature.Interfaces.IFeature,bool> filterCriteria = null)
        {
            // When both lists are missing, the right list is built before the left.
            var actualright = right ?? BuildListViewModel(EarSide.RIGHT_EAR);
            var actualLeft = left ?? BuildListViewModel(EarSide.LEFT_EAR);
            // The same filter goes to both sides and replaces any filter the passed-in lists
            // already had. If filterCriteria is omitted, both filters become null.
            actualright.FeaturesFilter = actualLeft.FeaturesFilter = filterCriteria;

            return new DualSidedFeatureListViewModel(actualLeft, actualright, _factory.GetStringService());
        }

        public BeepsViewModel BuildBeepsViewModel()
        {
            // Children are added to the root in this order: LED view models, manual controls, then
            // the beeps container.
            var viewModel = new BeepsViewModel(_factory);
            AddLedViewModels(viewModel);
            AddManualViewModel(viewModel);
            AddBeepsVcViewModel(viewModel);
            return viewModel;
        }

        private void AddBeepsVcViewModel(BeepsViewModel mainViewModel)
        {
            // A second BeepsViewModel serves only as a container for six feature children and is
            // attached to the root under "BeepsVC". Each child receives the same shared
            // melody-service dictionary.
            var beepsViewModel = new BeepsViewModel(_factory);
            beepsViewModel.AddChildViewModel("SmartStart", new SmartStartViewModel(_factory, _melodyServices));
            beepsViewModel.AddChildViewModel("ProgramChange", new ProgramChangeViewModel(_factory,_melodyServices));
            beepsViewModel.AddChildViewModel("LowBatteryBeeps", new BatteryWarningViewMode(_factory, _melodyServices));
            beepsViewModel.AddChildViewModel("WirelessBeeps", new WirelessBeepsViewModel(_factory, _melodyServices));
            beepsViewModel.AddChildViewModel("AutoProgram", new AutoProgramViewModel(_factory, _melodyServices));
            beepsViewModel.AddChildViewModel("VolumeControl", new VolumeControlViewModel(_factory, _melodyServices));

            mainViewModel.AddChildViewModel("BeepsVC", beepsViewModel);
        }

        private void AddLedViewModels(BeepsViewModel mainViewModel)
        {
            // Each side gets its own LED demo service from the factory for that ear, while the
            // feature and string services come from the same factory getters.
            var leftLedViewModel = new LedViewModel(_factory.GetFeatureService(),_factory.GetLedDemoService(EarSide.LEFT_EAR), _factory.GetStringService(),EarSide.LEFT_EAR);
            var rightLedViewModel = new LedViewModel(_factory.GetFeatureService(), _factory.GetLedDemoService(EarSide.RIGHT_EAR), _factory.GetStringService(),EarSide.RIGHT_EAR);
            mainViewModel.AddChildViewModel(LeftLedViewModelKey, leftLedViewModel);
            mainViewModel.AddChildViewModel(RightLedViewModelKey, rightLedViewModel);
        }

        private void AddManualViewModel(BeepsViewModel mainViewModel)
        {
            // Manual controls hold the multi-button warning and volume-sync children under the
            // public keys. Those children are therefore reached through "ManualControls" rather
            // than directly from the root.
            var manualChildViewModel = new ManualControlsViewModel(_factory, _melodyServices);
            var multiVm = new E2EMultiButtonWarningViewModel(
                _factory.GetFeatureService(),
                _factory.GetFeatureRetrievalService(),
                _factory.GetStringService(),
                _Session);

            var volumeSyncVm = new E2EVolumeSyncViewModel(_Session, _ConfigMan);
           
            manualChildViewModel.AddChildViewModel(MultibuttonStatusViewModelKey, multiVm);
            manualChildViewModel.AddChildViewModel(E2EVolumeSyncViewModelKey, volumeSyncVm);
            mainViewModel.AddChildViewModel("ManualControls", manualChildViewModel);
        }
    }
}
