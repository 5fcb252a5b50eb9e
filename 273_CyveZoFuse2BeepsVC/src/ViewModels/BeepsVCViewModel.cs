/*
 * Hosts the beeps and device-controls screen: Initialize requests the standard beeps view in the
 * device-controls region, and Navigate loads any view by name into a separate main-content region.
 * The connection properties hold no state of their own and reflect the session handler each time
 * they are read. For each side that has an active product, the session handler and the feature
 * handler together decide whether a manual-controls page has anything to offer.
 */
using System;
using System.Linq;

using Prism.Events;
using Prism.Regions;

using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

namespace CyveZo.Fuse2.BeepsVC.ViewModels
{
    public class BeepsVCViewModel : BaseViewModel
    {
        #region StringServiceDefines
        /// <summary>
        /// String IDs handed to the base as a type through AddStrings in the constructor; the
        /// constants are IDs, not display text.
        /// </summary>
        private static class RuntimeStringIDs
        {
            public const string StandardBeeps = "4041";
            public const string ManualControls = "7835";
            public const string VisualLeds = "6802";
            public const string Copy = "5488";
            public const string LeftInstrument = "3761";
            public const string RightInstrument = "3760";
        }
        #endregion

        private readonly IRegionManager _RegionManager;
        private readonly ICyveZoLogger _Logger;
        private readonly IEventAggregator _Events;
        private readonly IFittingAPISessionPropertiesHandler _Session;
        private IFittingAPIFeaturesHandler _Features;

        public EarSide LeftSide => EarSide.Left;
        public EarSide RightSide => EarSide.Right;

        public bool IsRightSideConnected => _Session?.RightActiveProduct is not null;
        public bool IsLeftSideConnected => _Session?.LeftActiveProduct is not null;
        /// <summary>
        /// Copy needs an active product on both sides; a null session makes all three connection
        /// properties false.
        /// </summary>
        public bool IsCopyAvailable => _Session?.LeftActiveProduct is not null && _Session?.RightActiveProduct is not null;

        public BeepsVCViewModel(IRegionManager regionManager, 
                                ICyveZoLogger logger, 
                                IFittingAPISessionPropertiesHandler session, 
                                IFittingAPIFeaturesHandler features,
                                IStringServiceManager stringService, 
                                IEventAggregator events) : base(stringService)
        {
            _RegionManager = regionManager;
            _Logger = logger;
            _Session = session;
            _Events = events;
            _Features = features;

            // Registration happens in the constructor, before Initialize runs.
            AddStrings(typeof(RuntimeStringIDs));
        }

        public override void Initialize()
        {
            // Navigation is requested before base initialization runs, so the standard beeps view
            // is asked for first.
            NavigateStandardBeeps();
            base.Initialize();
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// target is used as a relative view name, e.g. "LEDView", and goes to the
        /// BeepsVCMainContent region, not to the DeviceControlsMainContentRegion that the private
        /// helpers below use.
        /// </summary>
        public void Navigate(string target) =>
            _RegionManager.RequestNavigate("BeepsVCMainContent", new Uri(target, UriKind.Relative));

        #region navigation methods

        private void NavigateStandardBeeps()   => _RegionManager.RequestNavigate("DeviceControlsMainContentRegion", new Uri("StandardBeepsView", UriKind.Relative));
        private void NavigateManualControls()  => _RegionManager.RequestNavigate("DeviceControlsMainContentRegion", new Uri("ManualControlsView", UriKind.Relative));
        private void NavigateVisualLEDs()      => _RegionManager.RequestNavigate("DeviceControlsMainContentRegion", new Uri("LEDView", UriKind.Relative));

        #endregion

        /// <summary>
        /// Returns true if either side's active product has melody features, supports LEDs, has at
        /// least one multi-button feature other than Os.WirelessMode, or is wireless; a side with
        /// no active product adds nothing.
        /// </summary>
        private bool NeedToShowManualControls()
        {
            bool showManualControls = false;
            if (_Session.RightActiveProduct is not null)
            {
                // A null melody list compares as not true, so it counts the same as an empty one.
                var needBuzzer = _Features.GetMelodyFeatures(EarSide.Right)?.Any() == true;
                var needReceiverLed = _Session.RightActiveProduct.ProductStore.IsLedSupported;

                var buttons = _Features.GetMultiButtonFeatures(EarSide.Right);
                // Os.WirelessMode is left out of the count, so a product whose only button feature
                // is that one needs another reason to show manual controls.
                var buttonsCount = buttons.Where(x => x.FeatureID != "Os.WirelessMode").Count();
                showManualControls = needBuzzer || needReceiverLed || buttonsCount > 0 || _Session.RightActiveProduct.IsWireless;
            }

            if (_Session.LeftActiveProduct is not null)
            {
                var needBuzzer = _Features.GetMelodyFeatures(EarSide.Left)?.Any() == true;
                var needReceiverLed = _Session.LeftActiveProduct.ProductStore.IsLedSupported;

                var buttons = _Features.GetMultiButtonFeatures(EarSide.Left);
                var buttonsCount = buttons.Where(x => x.FeatureID != "Os.WirelessMode").Count();
                // The |= keeps a true result from the right side; e.g. a right product with no
                // melodies, no LED, only Os.WirelessMode and no wireless gives false, and a
                // wireless left product then turns the result true.
                showManualControls |= needBuzzer || needReceiverLed || buttonsCount > 0 || _Session.LeftActiveProduct.IsWireless;
            }

            return showManualControls;
        }
    }
}
