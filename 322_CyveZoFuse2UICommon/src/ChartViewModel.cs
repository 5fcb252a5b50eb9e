/*
 * Holds the state a frequency-versus-decibel chart binds to: axis labels, axis limits, flags and
 * the collection of curves. InitializeAsync sets up the labels, the step size and an empty curve
 * collection. Every public method that changes the curves first moves itself onto the
 * application's UI dispatcher thread. It then runs under a shared flag that drops any overlapping
 * change. A handler on the collection's change event keeps IsEnabled true only while at least one
 * curve is present.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Windows;

using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.UICommon
{
	public class ChartViewModel : BaseViewModel, IChartViewModel
	{
		/// <summary>
		/// String IDs registered with AddStrings during initialization and then passed to GetString
		/// for the horizontal and vertical axis labels.
		/// </summary>
		internal static class RunTimeStringIDs
		{
			// FREQUENCY
			public const string Frequency = "2836";
			// Decibel
			public const string Decibel = "3801";
		};

		private const int DECIBLE_AXIS_STEP_SIZE = 10;

		/// <summary>
		/// Guard shared by all curve-changing methods: while it is set, any further change request
		/// is ignored rather than queued.
		/// </summary>
		private bool _IsUpdatingCurves;

		private EarSide _Side;
		public EarSide Side
		{
			get { return _Side; }
			set { SetProperty(ref _Side, value); }
		}

		private int _DecibleAxisStepSize;
		public int DecibleAxisStepSize
		{
			get { return _DecibleAxisStepSize; }
			set { SetProperty(ref _DecibleAxisStepSize, value); }
		}

		private string _VerticalAxisText;
		public string VerticalAxisText
		{
			get { return _VerticalAxisText; }
			set { SetProperty(ref _VerticalAxisText, value); }
		}

		private string _HorizontalAxisText;
		public string HorizontalAxisText
		{
			get { return _HorizontalAxisText; }
			set { SetProperty(ref _HorizontalAxisText, value); }
		}

		private bool _IsEnabled;                                 
		public bool IsEnabled
		{
			get { return _IsEnabled; }
			set { SetProperty(ref _IsEnabled, value); }
		}

		private bool _IsNordic;
		public bool IsNordic
		{
			get { return _IsNordic; }
			set { SetProperty(ref _IsNordic, value); }
		}

		private double _MinimumYAxis;
		public double MinimumYAxis
		{
			get { return _MinimumYAxis; }
			set { SetProperty(ref _MinimumYAxis, value); }
		}

		private double _MaximumYAxis;
		public double MaximumYAxis
		{
			get { return _MaximumYAxis; }
			set { SetProperty(ref _MaximumYAxis, value); }
		}

		private ObservableCollection<ICurve> _Curves;
		public ObservableCollection<ICurve> Curves
		{
			get { return _Curves; }
			private set { SetProperty(ref _Curves, value); }
		}

		private bool _IsEditable;
		public bool IsEditable
		{
			get { return _IsEditable; }
			set { SetProperty(ref _IsEditable, value); }
		}

		public ChartViewModel()
			: this((IStringServiceManager)null)
		{
		}

		/// <summary>
		/// The constructor of this view model
		/// </summary>
		public ChartViewModel(IStringServiceManager stringServiceManager)
			: base(stringServiceManager, null)
		{
		}

		/// <summary>
		/// Base initialization runs first, and the IDs are registered before GetString looks them
		/// up; the handler is attached only after the new collection exists.
		/// </summary>
		public override async Task InitializeAsync()
		{
			if (IsInitializedAsync)
				return;

			await base.InitializeAsync();

			AddStrings(typeof(RunTimeStringIDs));

			DecibleAxisStepSize = DECIBLE_AXIS_STEP_SIZE;
			HorizontalAxisText = GetString(RunTimeStringIDs.Frequency)?.ToString();
			VerticalAxisText = GetString(RunTimeStringIDs.Decibel)?.ToString();
			Curves = new ObservableCollection<ICurve>();
			Curves.CollectionChanged += Curves_CollectionChanged;
			IsInitializedAsync = true;
		}

		/// <summary>
		/// Cleanup only happens if either initialization path completed. The handler is detached
		/// before clearing, so clearing cannot call UpdateIsEnabled on a collection that is about
		/// to be set to null.
		/// </summary>
		public override void Dispose()
		{
			if (IsInitialized || IsInitializedAsync)
			{
				Curves.CollectionChanged -= Curves_CollectionChanged;
				Curves.ClearCurves();
				Curves = null;
				base.Dispose();
				GC.SuppressFinalize(this);
			}
		}

		public void ClearCurve(CurveType curveType, InputLevel level)
		{
			// When called from a background thread, the same call is posted to the UI dispatcher
			// and this call returns at once; the clearing happens later on the UI thread.
			if (!Application.Current.Dispatcher.CheckAccess())
			{
				Application.Current.Dispatcher.BeginInvoke(() => { ClearCurve(curveType, level); });
				return;
			}

			// If another curve change is already running, this request is dropped.
			if (!_IsUpdatingCurves)
			{
				_IsUpdatingCurves = true;

				Curves?.ClearCurve(curveType, level);

				_IsUpdatingCurves = false;
			}
		}

		public void ClearCurves(CurveType curveType)
		{
			if (!Application.Current.Dispatcher.CheckAccess())
			{
				Application.Current.Dispatcher.BeginInvoke(() => { ClearCurves(curveType); });
				return;
			}

			if (!_IsUpdatingCurves)
			{
				_IsUpdatingCurves = true;

				Curves?.ClearCurves(curveType);

				_IsUpdatingCurves = false;
			}
		}

		/// <summary>
		/// Clears the existing curves, then swaps in a fresh empty collection, moving the change
		/// handler from the old collection to the new one.
		/// </summary>
		public void ClearCurves()
		{
			if (!Application.Current.Dispatcher.CheckAccess())
			{
				Application.Current.Dispatcher.BeginInvoke(() => { ClearCurves(); });
				return;
			}

			if (!_IsUpdatingCurves)
			{
				_IsUpdatingCurves = true;

				Curves?.ClearCurves();

				if (Curves != null)
					Curves.CollectionChanged -= Curves_CollectionChanged;
				Curves = new ObservableCollection<ICurve>();
				Curves.CollectionChanged += Curves_CollectionChanged;

				_IsUpdatingCurves = false;
			}
		}

		/// <summary>
		/// A null curve is ignored before any thread check, so nothing is posted to the dispatcher
		/// for it.
		/// </summary>
		public void UpdateCurve(IDomainCurve curve)
		{
			if (curve != null)
			{
				if (!Application.Current.Dispatcher.CheckAccess())
				{
					Application.Current.Dispatcher.BeginInvoke(() => { UpdateCurve(curve); });
					return;
				}

				if (!_IsUpdatingCurves)
				{
					_IsUpdatingCurves = true;

					Curves?.UpdateCurve(curve);

					_IsUpdatingCurves = false;
				}
			}
		}

		/// <summary>
		/// Adopts the caller's collection object itself rather than copying its items. A null
		/// argument leaves the current curves in place. IsEnabled is recomputed at once, so an
		/// empty collection gives false.
		/// </summary>
		public void UpdateCurves(ObservableCollection<ICurve> curves)
		{
			if (!Application.Current.Dispatcher.CheckAccess())
			{
				Application.Current.Dispatcher.BeginInvoke(() => { UpdateCurves(curves); });
				return;
			}

			if (!_IsUpdatingCurves)
			{
				if (curves != null)
				{
					_IsUpdatingCurves = true;

					if (Curves != null)
						Curves.CollectionChanged -= Curves_CollectionChanged;

					Curves = curves;
					UpdateIsEnabled();
					Curves.CollectionChanged += Curves_CollectionChanged;

					_IsUpdatingCurves = false;
				}
			}
		}

		/// <summary>
		/// True only when the collection is non-null and holds at least one curve; for example, a
		/// Count of 0 gives false.
		/// </summary>
		protected bool IsValidCurve(ObservableCollection<ICurve> curves)
		{
			return (curves != null) && (curves.Count > 0);
		}

		protected virtual void UpdateIsEnabled()
		{
			IsEnabled = IsValidCurve(Curves);
		}

		/// <summary>
		/// Re-evaluates IsEnabled after any add, remove or reset on the current collection.
		/// </summary>
		private void Curves_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateIsEnabled();
		}
	}
}
