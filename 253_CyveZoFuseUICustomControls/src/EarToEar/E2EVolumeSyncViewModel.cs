/*
 * Backs a switch for synchronised volume between the ears, building its own feature, retrieval and
 * string services from the session and configuration. The control is shown only when
 * E2E.IsMSPBEnabled is available and on for both ears, E2E.IsMSVCEnabled exists on both ears and
 * is available, and the session is binaural. This is rechecked whenever the session reports a left
 * or right product activation. IsVolumeSyncOn reads and writes E2E.IsMSVCEnabled on both ears, and
 * the snapshot methods store and restore that value. ReleaseManagedResources unsubscribes and
 * disposes the services this class created.
 */
using System;
using System.ComponentModel;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.UI.Support.Interfaces;
using CyveZo.Fuse.UI.Support.ViewModelSupport;
using IFeatureService = CyveZo.Fuse.DomainServices.IFeatureService;
using CyveZo.Fuse.DomainServices.Assembly;

namespace CyveZo.Fuse.UI.CustomControls.EarToEar
{
    public class E2EVolumeSyncViewModel : ViewModelBase, ITakeSnapshots
    {
        private ISession _Session;
        private readonly IConfigMan _ConfigMan;
        private ServiceFactoryBasicImpl _ServiceFactory;

        private IFeatureService _FeatureService;
        private IFeatureRetrievalService _FeatureRetrievalService;
        private BooleanFeatureRetriever _BoolRetriever;

        /// <summary>
        /// String ids registered with AddStrings in the constructor.
        /// </summary>
        public class LocalStringIDs
        {
            public const string SyncVolume = "6416";
        }

        /// <summary>
        /// Session property names that trigger EvaluateProperties.
        /// </summary>
        public class PropertyNames
        {
            public const string LeftProductActivated = "LeftProductActivated";
            public const string RightProductActivated = "RightProductActivated";
        }
        private bool _IsVolumeSyncOnSnapshot;

        public E2EVolumeSyncViewModel(ISession session, IConfigMan configMan)
        {
            if (session == null)
                throw new ArgumentNullException(nameof(session));
            if (configMan == null)
                throw new ArgumentNullException(nameof(configMan));

            _Session = session;
            _ConfigMan = configMan;

            // Must run first, because DisplayControl and TakeSnapshot below read features through
            // the retriever it creates.
            BuildServiceFactories();
            AddStrings(typeof(LocalStringIDs));
            DisplayControl = IsVolumeSyncAvailable();
            // The snapshot holds the volume-sync value from creation time until TakeSnapshot is
            // called again.
            TakeSnapshot();
            SubscribeToDomainEvents();
        }

        private void BuildServiceFactories()
        {
            _ServiceFactory = new ServiceFactoryBasicImpl(_Session, _ConfigMan);
            _FeatureService = _ServiceFactory.GetFeatureService(false, null);
            _FeatureRetrievalService = _ServiceFactory.GetFeatureRetrievalService();
            StringService = _ServiceFactory.GetStringService();

            _BoolRetriever = new BooleanFeatureRetriever(_FeatureService);
        }

        public bool IsVolumeSyncOn
        {
            get
            {
                // Example: a binaural session with the feature available and true gives true,
                // while the same feature values in a monaural session give false.
                var result = _BoolRetriever.IsFeatureAvailable("E2E.IsMSVCEnabled", EarSide.BOTH_EARS)
                    && _BoolRetriever.GetFeatureValue("E2E.IsMSVCEnabled", EarSide.BOTH_EARS);
                return result && _Session.IsBinaural;
            }
            set
            {
                // Writes to both ears and passes the new value to the session's
                // ShowSinglePushButtonFeatureValuesBasedOnE2E. PropertyChanged is raised on every
                // set, even when the value did not change.
                _BoolRetriever.SetFeatureValue("E2E.IsMSVCEnabled", value, EarSide.BOTH_EARS);
                _Session.ShowSinglePushButtonFeatureValuesBasedOnE2E(value);
                RaisePropertyChanged(() => IsVolumeSyncOn);
            }
        }

        private bool _DisplayControl;
        public bool DisplayControl
        {
            get { return _DisplayControl; }
            set
            {
                if (value != _DisplayControl)
                {
                    _DisplayControl = value;
                    RaisePropertyChanged(() => DisplayControl);
                }
            }
        }

        private void SubscribeToDomainEvents()
        {
            // Removing before adding keeps exactly one subscription, even if this method runs more
            // than once.
            _Session.PropertyChanged -= HandleDomainFeatureValueChanged;
            _Session.PropertyChanged += HandleDomainFeatureValueChanged;
        }

        private void EvaluateProperties()
        {
            // Checks IsBinaural first, so a monaural session hides the control without querying
            // features.
            DisplayControl = _Session.IsBinaural && IsVolumeSyncAvailable();
        }

        private bool IsVolumeSyncAvailable()
        {
            // Volume sync is offered only when program sync is both available and switched on.
            if (!IsProgramSyncFeatureEnabled())
                return false;
            return IsVolumeSyncFeatureAvailable();
        }

        private bool IsProgramSyncFeatureEnabled()
        {
            if (!DoesFeatureExistBinaurally("E2E.IsMSPBEnabled"))
                return false;
            var isFeatureAvailable = _BoolRetriever.IsFeatureAvailable("E2E.IsMSPBEnabled", EarSide.BOTH_EARS);
            var isFeatureEnabled = _BoolRetriever.GetFeatureValue("E2E.IsMSPBEnabled", EarSide.BOTH_EARS);
            return isFeatureAvailable && isFeatureEnabled;
        }

        private bool IsVolumeSyncFeatureAvailable()
        {
            if (!DoesFeatureExistBinaurally("E2E.IsMSVCEnabled"))
                return false;
            var isFeatureAvailable = _BoolRetriever.IsFeatureAvailable("E2E.IsMSVCEnabled", EarSide.BOTH_EARS);
            return isFeatureAvailable && _Session.IsBinaural;
        }

        private bool DoesFeatureExistBinaurally(string featureID)
        {
            if (string.IsNullOrEmpty(featureID))
                return false;
            // A feature counts as present only if both ears return a DomainFeatures.Feature. A
            // null result or a different type on either side gives false.
            var feature = _FeatureRetrievalService.GetById(EarSide.RIGHT_EAR, featureID) as DomainFeatures.Feature;
            var feature2 = _FeatureRetrievalService.GetById(EarSide.LEFT_EAR, featureID) as DomainFeatures.Feature;
            if (feature == null || feature2 == null)
                return false;
            return true;
        }

        private void HandleDomainFeatureValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only product activation changes re-evaluate, whether the control is shown or not, so
            // a control hidden while one ear was active is shown once the other ear is activated.
            if (e.PropertyName == PropertyNames.LeftProductActivated || e.PropertyName == PropertyNames.RightProductActivated)
                EvaluateProperties();
        }

        protected override void ReleaseManagedResources()
        {
            // Unsubscribing stops the session from calling EvaluateProperties, which would reach
            // the services disposed below.
            if (_Session != null)
                _Session.PropertyChanged -= HandleDomainFeatureValueChanged;
            _BoolRetriever = null;
            _FeatureRetrievalService.Dispose();
            _FeatureRetrievalService = null;
            // The services are disposed before the factory that created them, and all references
            // are nulled, so this must be the last call on the view model.
            _FeatureService.Dispose();
            _FeatureService = null;
            _ServiceFactory.Dispose();
            _ServiceFactory = null;
            _Session = null;
            base.ReleaseManagedResources();
        }

        public void RevertToSnapshot()
        {
            // Goes through the setter, so restoring writes the feature on both ears and updates
            // the session even when the value is unchanged.
            IsVolumeSyncOn = _IsVolumeSyncOnSnapshot;
        }

        public void TakeSnapshot()
        {
            _IsVolumeSyncOnSnapshot = IsVolumeSyncOn;
        }
    }
}
