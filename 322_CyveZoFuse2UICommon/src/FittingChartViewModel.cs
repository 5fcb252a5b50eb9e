/*
 * Chart view model with nine bindable visibility flags, one for each curve kind (response, target,
 * satisfy) at each level (soft, medium, loud). Each flag raises its change through SetProperty.
 * InitializeAsync runs the base initialization first and then turns all nine on. The synchronous
 * Initialize is inherited unchanged, so after only that call the flags keep their default of
 * false. Dispose forwards to the base only once either initialization flag is set.
 */
namespace CyveZo.Fuse2.UICommon
{
    using System.Threading.Tasks;

    using CyveZo.Fuse2.StringService.Interfaces;

    public class FittingChartViewModel : ChartViewModel, IFittingChartViewModel
    {
        #region Private Fields
        /// <summary>
        /// All nine backing fields start false and are set to true only by InitializeAsync.
        /// </summary>
        private bool _IsResponseSoftCurveVisible;
        private bool _IsResponseMediumCurveVisible;
        private bool _IsResponseLoudCurveVisible;
        private bool _IsTargetSoftCurveVisible;
        private bool _IsTargetMediumCurveVisible;
        private bool _IsTargetLoudCurveVisible;
        private bool _IsSatisfySoftCurveVisible;
        private bool _IsSatisfyMediumCurveVisible;
        private bool _IsSatisfyLoudCurveVisible;
        #endregion

        #region Public Properties

        /// <summary>
        /// The public setter lets the view or an owner hide a single curve at any time after
        /// initialization.
        /// </summary>
        public bool IsResponseSoftCurveVisible
        {
            get { return _IsResponseSoftCurveVisible; }
            set { SetProperty(ref _IsResponseSoftCurveVisible, value); }
        }

        public bool IsResponseMediumCurveVisible
        {
            get { return _IsResponseMediumCurveVisible; }
            set { SetProperty(ref _IsResponseMediumCurveVisible, value); }
        }

        public bool IsResponseLoudCurveVisible
        {
            get { return _IsResponseLoudCurveVisible; }
            set { SetProperty(ref _IsResponseLoudCurveVisible, value); }
        }

        public bool IsTargetSoftCurveVisible
        {
            get { return _IsTargetSoftCurveVisible; }
            set { SetProperty(ref _IsTargetSoftCurveVisible, value); }
        }

        public bool IsTargetMediumCurveVisible
        {
            get { return _IsTargetMediumCurveVisible; }
            set { SetProperty(ref _IsTargetMediumCurveVisible, value); }
        }

        public bool IsTargetLoudCurveVisible
        {
            get { return _IsTargetLoudCurveVisible; }
            set { SetProperty(ref _IsTargetLoudCurveVisible, value); }
        }

        public bool IsSatisfySoftCurveVisible
        {
            get { return _IsSatisfySoftCurveVisible; }
            set { SetProperty(ref _IsSatisfySoftCurveVisible, value); }
        }

        public bool IsSatisfyMediumCurveVisible
        {
            get { return _IsSatisfyMediumCurveVisible; }
            set { SetProperty(ref _IsSatisfyMediumCurveVisible, value); }
        }

        public bool IsSatisfyLoudCurveVisible
        {
            get { return _IsSatisfyLoudCurveVisible; }
            set { SetProperty(ref _IsSatisfyLoudCurveVisible, value); }
        }
        #endregion Public Properties

        #region Constructors
        /// <summary>
        /// Chains to the main constructor with a null string service manager.
        /// </summary>
        public FittingChartViewModel()
            : this(null)
        {
        }

        public FittingChartViewModel(IStringServiceManager stringServiceManager)
            : base(stringServiceManager)
        {
        }
        #endregion Constructors

        #region Overrides Methods

        public override async Task InitializeAsync()
        {
            if (!IsInitializedAsync)
            {
                await base.InitializeAsync();
                // Runs after the awaited base call, so the base setup is complete before any flag
                // changes and notifies.
                IsResponseSoftCurveVisible = true;
                IsResponseMediumCurveVisible = true;
                IsResponseLoudCurveVisible = true;
                IsTargetSoftCurveVisible = true;
                IsTargetMediumCurveVisible = true;
                IsTargetLoudCurveVisible = true;
                IsSatisfySoftCurveVisible = true;
                IsSatisfyMediumCurveVisible = true;
                IsSatisfyLoudCurveVisible = true;
            }
        }

        public override void Dispose()
        {
            // If neither flag is set, base.Dispose is never reached from this override.
            if (IsInitialized || IsInitializedAsync)
            {
                base.Dispose();
            }
        }

        #endregion Overrides Methods
    }
}
