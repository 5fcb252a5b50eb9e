/*
 * Extends the audiogram chart with a second curve collection, Curves2, and folds it into IsEnabled
 * through a CollectionChanged handler. Every Curves2 method checks whether it is on the WPF
 * application dispatcher thread. If it is not, it queues itself there with BeginInvoke and returns
 * before the work runs. On the dispatcher thread, the _IsUpdatingCurves2 flag turns a nested call
 * made during an update into a no-op. UpdateCurves2 swaps in a caller-owned collection and moves
 * the handler from the old collection to the new one. Dispose unhooks and empties Curves2 before
 * the base cleanup.
 */
namespace CyveZo.Fuse2.UICommon
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Threading.Tasks;

    using CyveZo.Fuse2.StringService.Interfaces;
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Curves;

    public class DualAudiogramChartViewModel : AudiogramChartViewModel, IDualAudiogramChartViewModel
    {
        #region Private Fields
        /// <summary>
        /// This flag is read and written only on the dispatcher thread, so it needs no lock. A
        /// nested call made while it is set is dropped, not queued.
        /// </summary>
        private bool _IsUpdatingCurves2;
        private ObservableCollection<ICurve> _Curves2;
        #endregion Private Fields

        #region Public Properties

        public ObservableCollection<ICurve> Curves2
        {
            get { return _Curves2; }
            private set { SetProperty(ref _Curves2, value); }
        }

        #endregion Public Properties
        #region Constructors
        public DualAudiogramChartViewModel(IStringServiceManager stringServiceManager)
            : base(stringServiceManager)
        {
        }
        #endregion Constructors

        #region Public Methods
        public override async Task InitializeAsync()
        {
            if (!IsInitializedAsync)
            {
                await base.InitializeAsync();
                // Curves2 is created only here. If only the synchronous Initialize has run, it
                // stays null and the Curves2 methods do nothing through their null checks.
                Curves2 = new ObservableCollection<ICurve>();
                Curves2.CollectionChanged += Curves_CollectionChanged;
                IsInitializedAsync = true;
            }
        }

        public override void Dispose()
        {
            if (IsInitialized || IsInitializedAsync)
            {
                // The handler is unhooked first, so no CollectionChanged raised while clearing
                // reaches UpdateIsEnabled during teardown.
                if (Curves2 != null)
                {
                    Curves2.CollectionChanged -= Curves_CollectionChanged;
                    Curves2.ClearCurves();
                }
                Curves2 = null;
                base.Dispose();
            }
        }

        #region Curves2
        public void ClearCurve2(CurveType curveType, InputLevel level)
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                // The queued call re-enters this method on the dispatcher, passes CheckAccess and
                // then does the work. The original caller does not wait for it.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => ClearCurve2( curveType, level)), null);
            }
            else if (!_IsUpdatingCurves2)
            {
                _IsUpdatingCurves2 = true;
                Curves2?.ClearCurve(curveType, level);
                _IsUpdatingCurves2 = false;
            }
        }

        public void ClearCurves2(CurveType curveType)
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => ClearCurves2( curveType)), null);
            }
            else if (!_IsUpdatingCurves2)
            {
                _IsUpdatingCurves2 = true;
                Curves2?.ClearCurves(curveType);
                _IsUpdatingCurves2 = false;
            }
        }

        public void ClearCurves2()
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => ClearCurves2()), null);
            }
            else if (!_IsUpdatingCurves2)
            {
                _IsUpdatingCurves2 = true;
                Curves2?.ClearCurves();
                _IsUpdatingCurves2 = false;
            }
        }

        public void UpdateCurve2(IDomainCurve curve)
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => UpdateCurve2(curve)), null);
            }
            else if (!_IsUpdatingCurves2)
            {
                _IsUpdatingCurves2 = true;
                Curves2?.UpdateCurve(curve);
                _IsUpdatingCurves2 = false;
            }
        }

        public void UpdateCurves2(ObservableCollection<ICurve> curves)
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => UpdateCurves2(curves)), null);
            }
            else if (!_IsUpdatingCurves2 && curves != null)
            {
                _IsUpdatingCurves2 = true;
                if (Curves2 != null)
                {
                    // The old collection is detached so that later edits to it no longer change
                    // IsEnabled.
                    Curves2.CollectionChanged -= Curves_CollectionChanged;
                }
                Curves2 = curves;
                // IsEnabled is recomputed right away because the new collection may already hold
                // curves before any change event fires.
                UpdateIsEnabled();
                Curves2.CollectionChanged += Curves_CollectionChanged;
                _IsUpdatingCurves2 = false;
            }
        }

        #endregion

        #endregion Public Methods

        #region Overrides Methods
        protected override void UpdateIsEnabled()
        {
            base.UpdateIsEnabled();
            // For example, if only Curves2 holds a valid curve and both range lists are null,
            // IsEnabled is true.
            IsEnabled = IsValidCurve(Curves2) || IsValidFittingRangeValues(ClosedFittingRange) || IsValidFittingRangeValues(OpenFittingRange) || IsValidCurve(Curves);
        }

        /// <summary>
        /// Only Curves2 is hooked to this handler in this file. It is attached in InitializeAsync
        /// and UpdateCurves2 and detached in Dispose.
        /// </summary>
        private void Curves_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateIsEnabled();
        }
        #endregion Overrides Methods

    }
}
