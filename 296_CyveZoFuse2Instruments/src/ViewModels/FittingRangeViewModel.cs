/*
 * Provides the fitting-range tab with each ear's fitting-range lists and audiogram curves for
 * display. When instruments change, each side view model gets two lists: one from the product's
 * current calibration and one from the session handler, each passed through Utils.Clone.
 * Initialize registers the tab's strings, builds the curve collections from the session handler's
 * audiograms, and subscribes to audiogram and language changes. Each audiogram change replaces
 * both curve collections with newly built ones. Dispose unsubscribes from those events and then
 * empties the current collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Prism.Events;
using Prism.Mvvm;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Instruments.ViewModels
{
    public class FittingRangeViewModel : TabItemViewModel
    {
        /// <summary>
        /// String IDs that the string service resolves; AddStrings registers every constant of this
        /// class by type.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string FrequencyTitle = "2836";
            public const string DecibleTitle = "9893";
            public const string FittingRange = "9892";
        }
        
        #region Private Members

        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IEventAggregator _EventAggregator;
        private FittingRangeSideViewModel _LeftFittingRange;
        private FittingRangeSideViewModel _RightFittingRange;

        #endregion

        #region Public Members

        /// <summary>
        /// Created on first access and then kept, so bindings to this object stay valid while
        /// OnInstrumentsChanged replaces its lists.
        /// </summary>
        public FittingRangeSideViewModel LeftFittingRange
        {
            get
            {
                if (_LeftFittingRange == null)
                {
                    _LeftFittingRange = new FittingRangeSideViewModel();
                }
                return _LeftFittingRange;
            }
        }

        public FittingRangeSideViewModel RightFittingRange
        {
            get
            {
                if (_RightFittingRange == null)
                {
                    _RightFittingRange = new FittingRangeSideViewModel();
                }
                return _RightFittingRange;
            }
        }

        public ObservableCollection<ICurve> RightCurves
        {
            get => _RightCurves;
            set => SetProperty(ref _RightCurves, value);
        }
        
        public ObservableCollection<ICurve> LeftCurves
        {
            get => _LeftCurves;
            set => SetProperty(ref _LeftCurves, value);
        }

        public string FrequencyTitle
        {
            get => _FrequencyTitle;
            set=>SetProperty(ref _FrequencyTitle, value);
        }
        #endregion

        public FittingRangeViewModel(IConfigMan config, IFittingAPISessionPropertiesHandler sessionHandler, IEventAggregator eventAggregator,
            IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService) : base(config, RunTimeStringIDs.FittingRange, stringServiceManager, cyvezoDialogService)
        {
            _SessionHandler = sessionHandler;
            _EventAggregator = eventAggregator;
        }

        /// <summary>
        /// Refreshes both ears. A side whose product, calibration or returned list is null keeps
        /// the lists it had before.
        /// </summary>
        protected override void OnInstrumentsChanged()
        {
            SetFittingRangesFor(LeftFittingRange, RegionContext.LeftProduct);
            SetFittingRangesFor(RightFittingRange, RegionContext.RightProduct);
        }
        
        public override void Initialize()
        {
            base.Initialize();

            // The guard makes string registration, curve building and event subscription happen
            // once, so repeated Initialize calls do not attach duplicate handlers.
            if (IsInitialized == false)
            {
                base.Initialize();

                AddStrings(typeof(RunTimeStringIDs));
                InitializeAudiogramCurves();
                SubscribeToEvents();
                IsInitialized = true;
            }
        }

        private void SubscribeToEvents()
        {
            // With no event aggregator, audiogram changes are never picked up and the curves stay
            // as first built.
            _EventAggregator?.GetEvent<SessionAudiogramChangedEvent>().Subscribe(OnSessionAudiogramChanged);
            if (StringService != null)
            {
                StringService.AfterLanguageChange += OnAfterLanguageChanged;
                // Called once straight away so FrequencyTitle holds the current language's text
                // before any language change is raised.
                OnAfterLanguageChanged(this, EventArgs.Empty);
            }
            
        }

        /// <summary>
        /// The ear side in the event argument is ignored; both ears' curves are rebuilt on every
        /// change.
        /// </summary>
        private void OnSessionAudiogramChanged(EventArgs<EarSide> e)
        {
            InitializeAudiogramCurves();
        }

        private void OnAfterLanguageChanged(object sender, EventArgs e)
        {
            FrequencyTitle = StringService.GetStringValueByID(RunTimeStringIDs.FrequencyTitle);
        }
        
        /// <summary>
        /// Mirrors SubscribeToEvents, so the aggregator and the string service stop calling this
        /// instance once it is disposed.
        /// </summary>
        private void UnSubscribeFromEvents()
        {
            _EventAggregator?.GetEvent<SessionAudiogramChangedEvent>().Unsubscribe(OnSessionAudiogramChanged);
            if (StringService != null)
            {
                StringService.AfterLanguageChange -= OnAfterLanguageChanged;
            }
        }
        
        /// <summary>
        /// The calibration's OpenFittingRangeValues list goes to ClosedFittingRanges, and the
        /// session handler's list goes to OpenFittingRanges. Each is passed through Utils.Clone and
        /// cast back to List&lt;FittingRangeValue&gt;.
        /// </summary>
        private void SetFittingRangesFor(FittingRangeSideViewModel viewModel, ProductViewmodel productViewModel)
        {
            List<FittingRangeValue> fittingRangeValues = productViewModel?.CurrentCalibration?.OpenFittingRangeValues;
            if (fittingRangeValues != null)
            {
                viewModel.ClosedFittingRanges = (List<FittingRangeValue>)Utils.Clone(fittingRangeValues);
            }

            // The session handler is called even when productViewModel is null, and then gets null
            // for both arguments.
            fittingRangeValues =
                _SessionHandler.GetFittingRangeValues(productViewModel?.Product, productViewModel?.CurrentCalibration);
            if (fittingRangeValues != null)
            {
                viewModel.OpenFittingRanges = (List<FittingRangeValue>)Utils.Clone(fittingRangeValues);
            }
        }
        
        /// <summary>
        /// Builds each ear's curves separately. A null audiogram leaves that ear's collection null.
        /// Otherwise the collection gets one air-conduction curve, chosen by the session's in-situ
        /// flag, followed by the bone-conduction curve. Each curve is added only if it has points.
        /// Example: right in-situ flag true, in-situ curve with 6 points, empty bone conduction:
        /// RightCurves holds one curve.
        /// </summary>
        private void InitializeAudiogramCurves()
        {
            ObservableCollection<ICurve> rightAudiogramCurves = null;
            ObservableCollection<ICurve> leftAudiogramCurves = null;
            // Scratch variable reused by both ears; only the local curve objects are added to the
            // collections.
            IAudiogramCurve audiogramCurve = null;

            IAudiogram rightAudiogram = _SessionHandler?.RightAudiogram;
            if (rightAudiogram != null)
            {
                rightAudiogramCurves = new ObservableCollection<ICurve>();
                // When the in-situ flag is set and the in-situ curve is empty, nothing is added
                // for air conduction. There is no fallback to the conventional curve.
                if (_SessionHandler.InSituAudiogramUsedRight)
                {
                    if (rightAudiogram.GetInSituACCurve()?.CurvePoints?.Count > 0)
                    {
                        // A new AudiogramCurve of the same Type is filled through CopyValues, so
                        // the display collection holds its own curve objects rather than the
                        // audiogram's.
                        IAudiogramCurve curve = new AudiogramCurve(rightAudiogram.GetInSituACCurve().Type);
                        audiogramCurve = rightAudiogram.GetInSituACCurve();
                        curve.CopyValues(audiogramCurve);
                        rightAudiogramCurves.Add(curve);
                    }
                }
                else
                {
                    audiogramCurve = rightAudiogram.GetConventionalACCurve();
                    if (audiogramCurve?.CurvePoints?.Count > 0)
                    {
                        IAudiogramCurve curve = new AudiogramCurve(audiogramCurve.Type);
                        curve.CopyValues(audiogramCurve);
                        rightAudiogramCurves.Add(curve);
                    }
                }

                // Bone conduction is added after air conduction, so the air-conduction curve, when
                // present, is at index 0.
                if (rightAudiogram.BoneConduction?.CurvePoints?.Count > 0)
                {
                    IAudiogramCurve curve = new AudiogramCurve(rightAudiogram.BoneConduction.Type);
                    curve.CopyValues(rightAudiogram.BoneConduction);
                    rightAudiogramCurves.Add(curve);
                }
            }
            
            IAudiogram leftAudiogram = _SessionHandler?.LeftAudiogram;
            if (leftAudiogram != null)
            {
                leftAudiogramCurves = new ObservableCollection<ICurve>();
                if (_SessionHandler.InSituAudiogramUsedLeft)
                {
                    if (leftAudiogram.GetInSituACCurve()?.CurvePoints?.Count > 0)
                    {
                        IAudiogramCurve curve = new AudiogramCurve(leftAudiogram.GetInSituACCurve().Type);
                        audiogramCurve = leftAudiogram.GetInSituACCurve();
                        curve.CopyValues(audiogramCurve);
                        leftAudiogramCurves.Add(curve);
                    }
                }
                else
                {
                    audiogramCurve = leftAudiogram.GetConventionalACCurve();
                    if (audiogramCurve?.CurvePoints?.Count > 0)
                    {
                        IAudiogramCurve curve = new AudiogramCurve(audiogramCurve.Type);
                        curve.CopyValues(audiogramCurve);
                        leftAudiogramCurves.Add(curve);
                    }
                }

                if (leftAudiogram.BoneConduction?.CurvePoints?.Count > 0)
                {
                    IAudiogramCurve curve = new AudiogramCurve(leftAudiogram.BoneConduction.Type);
                    curve.CopyValues(leftAudiogram.BoneConduction);
                    leftAudiogramCurves.Add(curve);
                }
            }

            // Each side is assigned once at the end, so SetProperty raises a single change per
            // side. An ear without an audiogram gets null.
            RightCurves = rightAudiogramCurves;
            LeftCurves = leftAudiogramCurves;
        }

        private ObservableCollection<ICurve> _RightCurves;

        private ObservableCollection<ICurve> _LeftCurves;

        private string _FrequencyTitle;

        /// <summary>
        /// Unsubscribing first keeps a late audiogram event from rebuilding curves while they are
        /// being cleared.
        /// </summary>
        public override void Dispose()
        {
            UnSubscribeFromEvents();
            DisposeCurves(RightCurves);
            DisposeCurves(LeftCurves);
            base.Dispose();
        }

        /// <summary>
        /// Empties each curve's point list and then the collection itself. RightCurves and
        /// LeftCurves still reference the now-empty collections afterwards.
        /// </summary>
        private static void DisposeCurves(IList<ICurve> audiogramCurves)
        {
            if (audiogramCurves != null)
            {
                foreach (ICurve curve in audiogramCurves)
                {
                    curve?.CurvePoints?.Clear();
                }
                audiogramCurves.Clear();
                audiogramCurves = null;
            }
        }
    }

    /// <summary>
    /// Holds one ear's two fitting-range lists. Only assigning a whole new list raises a change
    /// notification; editing items inside a list does not.
    /// </summary>
    public class FittingRangeSideViewModel : BindableBase
    {
        public List<FittingRangeValue> OpenFittingRanges
        {
            get => _OpenFittingRanges;
            set => SetProperty(ref _OpenFittingRanges, value);
        }
        
        public List<FittingRangeValue> ClosedFittingRanges
        {
            get => _ClosedFittingRanges;
            set => SetProperty(ref _ClosedFittingRanges, value);
        }

        private List<FittingRangeValue> _OpenFittingRanges;
        private List<FittingRangeValue> _ClosedFittingRanges;
    }
}
