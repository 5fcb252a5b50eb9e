/*
 * Hosts the TSG control as a fitting sub-page and reacts to the "TSG.Enabled" feature. The
 * constructor gets a feature service from a factory built over the session. It wires the
 * natural-sound callback only when an owner page is given. While the page is loaded it listens for
 * feature changes and runs the TSG error check when the feature is enabled for a side. Dispose
 * releases the control, the callback and the feature service.
 */
using System;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.DomainServices.Assembly;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.TSG;

namespace CyveZo.Talrelio
{
    public partial class TSGPage : FittingSubPage
    {
        private ISession _Session;

        private IFeatureService _FeatureService;

        public FitPage OwnerPage { get; set; }

        /// <summary>
        /// Takes the string manager and session from their singletons.
        /// </summary>
        public TSGPage(FitPage owner = null)
            : this(ConfigMan.Instance.StrServiceManager, Session.Instance, owner)
        {
        }

        public TSGPage(IStringServiceManager stringService, ISession session, FitPage owner)
        {
            // Only the session is checked, because the feature service factory is built from it.
            if (session == null)
            {
                throw new ArgumentNullException("session", "Constructor parameters to TSGPage cannot be null.");
            }

            _Session = session;
            ServiceFactoryBasicImpl serviceFactory = new ServiceFactoryBasicImpl(_Session);
            _FeatureService = serviceFactory.GetFeatureService();

            OwnerPage = owner;
            if (owner != null)
            {
                // Wired only with an owner, since the handler acts on the owner's audiogram
                // charts.
                TsgTool.NatSaundSelectedAction = OnNatSoundSelected;
            }

            InitializeComponent();

            // Loaded and Unloaded can fire more than once, so listening follows the page being
            // shown rather than its lifetime.
            Loaded += (s, e) => AttachListeners();
            Unloaded += (s, e) => DetachListeners();
        }

        internal void InForceCorrelationLogic()
        {
            MainTsg.InForceCorrelationLogic(EarSide.BOTH_EARS);
        }

        private void AttachListeners()
        {
            // Removing the handler first keeps repeated loads from subscribing it twice.
            DetachListeners();
            _FeatureService.SubscribeToFeatures("TSG.Enabled");
            _FeatureService.FeatureDirty += PropertyChanged;
        }

        private void DetachListeners()
        {
            if (_FeatureService != null)
            {
                _FeatureService.FeatureDirty -= PropertyChanged;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            DetachListeners();
            MainTsg.Dispose();
            _Session = null;
            OwnerPage = null;

            TsgTool.NatSaundSelectedAction = null;

            if (_FeatureService != null)
            {
                _FeatureService.FeatureDirty -= PropertyChanged;
                _FeatureService.Dispose();
                _FeatureService = null;
            }
        }

        private void OnNatSoundSelected(bool bSelected, EarSide side)
        {
            if (OwnerPage == null || OwnerPage.FP_AGs == null)
            {
                return;
            }

            // RIGHT_EAR picks the right chart; any other side value, BOTH_EARS included, picks the
            // left one.
            CyveZo.Fuse.Charting.Chart chartTsg = side == EarSide.RIGHT_EAR ? OwnerPage.FP_AGs.rtAGTSGCtrl : OwnerPage.FP_AGs.ltAGTSGCtrl;
            if (chartTsg != null)
            {
                // The chart is disabled while natural sound is selected and enabled again when it
                // is cleared.
                chartTsg.IsEnabled = !bSelected;
            }
        }

        private void PropertyChanged(EarSide side, string featureId)
        {
            // Reads the feature for the side that raised the event; the error check runs only when
            // it is true.
            var tsgEnabled = _FeatureService.GetFeatureValue<bool>(featureId, side);
            if (tsgEnabled)
            {
                WNRAndTSGManager.CheckForErrorInTSG(_Session, side);
            }
        }
    }
}
