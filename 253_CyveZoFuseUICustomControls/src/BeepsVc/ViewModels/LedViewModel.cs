using System.Diagnostics.CodeAnalysis;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.Support.Interfaces;
using CyveZo.Fuse.UI.Support.ViewModelSupport;

namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels
{
    /// <summary>
    /// LED player features.
    /// </summary>
    public class LedViewModel : ViewModelBase, ITakeSnapshots
    {
        /// <summary>
        /// Keys passed to AddStrings; each value is an ID looked up in the string service, not
        /// display text.
        /// </summary>
        public static class LocalStringIDs
        {
            public static readonly string VisualIndicator = "6804";
            public static readonly string StatusIndicator = "6805";
            public static readonly string Demo = "6806";

            // Explanations
            public static readonly string StartupSignal = "6783";
            public static readonly string NormalStart = "6784";
            public static readonly string FlightMode = "3663";
            public static readonly string ChangeProgram = "6785";
            public static readonly string Program1 = "6786";
            public static readonly string Program2 = "6787";
            public static readonly string Program3 = "6788";
            public static readonly string Program4 = "6789";
            public static readonly string FmStreamer = "6793";
            public static readonly string ChangeVolume = "6790";
            public static readonly string VolumeUpDown = "6791";
            public static readonly string VolumeLimit = "319";
            public static readonly string LowBattery = "6792";
        }

        /// <summary>
        /// Feature names read and written through the feature service for this view model's ear
        /// only.
        /// </summary>
        private const string LedPlayerEnabledFeature = "Os.IsLedPlayerEnabled";
        private const string LedPlayerStatusEnabledFeature = "Os.IsLedPlayerStatusEnabled";

        private readonly IFeatureService _FeatureService;
        private readonly ILedDemoService _DemoService;
        private readonly EarSide _Side;

        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        private bool _IsVisualIndicatorOn;
        private bool _IsStatusIndicatorOn;

        /// <summary>
        /// Initializes a new instance of the <see cref="LedViewModel" /> class.
        /// </summary>
        /// <param name="featureService">The feature service.</param>
        /// <param name="demoService">The demo service.</param>
        /// <param name="stringService">The string service.</param>
        /// <param name="side">The side.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "AddStrings"), SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Necessary dependencies")]
        public LedViewModel(
            IFeatureService featureService,
            ILedDemoService demoService,
            IStringServiceManager stringService,
            EarSide side)
            : base(stringService)
        {
            // Fails fast on a null dependency or a side that is not a single ear; the snapshot and
            // event hookup below rely on both.
            _Validator.VerifyParamsNonNull(featureService, demoService, stringService);
            _Validator.VerifySingleEarSide(side);

            _FeatureService = featureService;
            _DemoService = demoService;
            _Side = side;

            AddStrings(typeof(LocalStringIDs));

            // Captures the state the device had when the screen opened, so RevertToSnapshot can
            // restore it even if the user never triggers a snapshot.
            TakeSnapshot();

            // Keeps bindings current when the feature service reports that all values changed;
            // HandleAllDirty filters to this ear.
            _FeatureService.AllDirty += HandleAllDirty;

            DemoCommand = new DelegateCommand<string>(
                s => ExecuteLedDemo(s),
                s => CanExecuteLedDemo());
        }

        /// <summary>
        /// Gets a value indicating whether this instance has features.
        /// </summary>
        /// <value><c>true</c> if this instance has features; otherwise, <c>false</c>.</value>
        public bool HasFeatures
        {
            get { return _FeatureService.IsFeatureAvailable(LedPlayerEnabledFeature, _Side); }
        }

        public bool UseProgramStreamingParamenter
        {
            get
            {
                ActiveProduct product = Session.Instance.GetActiveProduct(_Side);
                // True only when a product is active on this side, it has a product store, and its
                // algo package is "P3"; any null along the way yields false.
                return product != null && product.ProductStore != null && product.ProductStore.AlgoPackage == "P3";
            }
        } 

        /// <summary>
        /// Gets or sets a value indicating whether [is visual indicator on].
        /// </summary>
        /// <value><c>true</c> if [is visual indicator on]; otherwise, <c>false</c>.</value>
        public bool IsVisualIndicatorOn
        {
            get { return _FeatureService.GetFeatureValue<bool>(LedPlayerEnabledFeature, _Side); }
            // Writes only on a real change, so rebinding the same value neither touches the device
            // nor raises change events.
            set { if (value != IsVisualIndicatorOn) SetIsVisualIndicatorOn(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is status indicator on].
        /// </summary>
        /// <value><c>true</c> if [is status indicator on]; otherwise, <c>false</c>.</value>
        public bool IsStatusIndicatorOn
        {
            get { return _FeatureService.GetFeatureValue<bool>(LedPlayerStatusEnabledFeature, _Side); }
            set
            {
                if (value != IsStatusIndicatorOn)
                {
                    _FeatureService.SetFeatureValue(LedPlayerStatusEnabledFeature, _Side, value);
                    RaisePropertyChanged(() => IsStatusIndicatorOn);
                }
            }
        }

        /// <summary>
        /// Gets the demo command.
        /// </summary>
        /// <value>
        /// The demo command.
        /// </value>
        public DelegateCommand<string> DemoCommand { get; private set; }

        /// <summary>
        /// Executes the led demo.
        /// </summary>
        /// <param name="ledParameter">The LED parameter.</param>
        public void ExecuteLedDemo(string ledParameter)
        {
            // Re-checks demo availability because the method is public and may be called without
            // going through the command's CanExecute; null or empty parameters are ignored.
            if (CanExecuteLedDemo() && !string.IsNullOrEmpty(ledParameter))
            {
                _DemoService.DemoLed(ledParameter);
            }
        }

        /// <summary>
        /// Determines whether this instance [can execute led demo].
        /// </summary>
        /// <returns><c>true</c> if this instance can execute; otherwise, <c>false</c>.</returns>
        public bool CanExecuteLedDemo()
        {
            return _DemoService.IsDemoPossible();
        }

        /// <summary>
        /// Reverts to snapshot state.
        /// </summary>
        public void RevertToSnapshot()
        {
            // Visual is restored before status; both writes go straight to the feature service
            // without change notifications, and the AllDirty event is what refreshes the bindings.
            _FeatureService.SetFeatureValue(LedPlayerEnabledFeature, _Side, _IsVisualIndicatorOn);
            _FeatureService.SetFeatureValue(LedPlayerStatusEnabledFeature, _Side, _IsStatusIndicatorOn);
        }

        /// <summary>
        /// Takes the snapshot.
        /// </summary>
        public void TakeSnapshot()
        {
            _IsVisualIndicatorOn = IsVisualIndicatorOn;
            _IsStatusIndicatorOn = IsStatusIndicatorOn;
        }

        private void HandleAllDirty(EarSide side)
        {
            // The service is shared by both ears, so events for the other side are ignored.
            if (side == _Side)
            {
                RaiseAllPropertiesChanged();
            }
        }

        protected override void ReleaseManagedResources()
        {
            _FeatureService.AllDirty -= HandleAllDirty;
            base.ReleaseManagedResources();
        }

        private void SetIsVisualIndicatorOn(bool value)
        {
            _FeatureService.SetFeatureValue(LedPlayerEnabledFeature, _Side, value);
            // Status indication depends on the visual indicator: turning visual off also forces
            // status off. Turning visual on leaves status as it was.
            if (!value) IsStatusIndicatorOn = false;
            RaisePropertyChanged(() => IsVisualIndicatorOn);
        }
    }
}
