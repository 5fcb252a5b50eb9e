/*
 * Drives a per-ear chart showing the TSG output curve of the active product's current program as a
 * filled region, with the audiogram's air conduction curve and a feedback calculation curve built
 * from it. Two view modes swap the y axis between an SPL scale drawn upward and an HL scale drawn
 * downward, toggling which region and series show. Load rebuilds both regions and the series from
 * the session; UpdateSubscriptions attaches listeners to four TSG features of the current program,
 * and each change they report calls Load again. Dispose releases the desaturation bindings and
 * those listeners before the base cleanup.
 */
namespace CyveZo.Fuse.UI.Support.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Data;
	using System.Windows.Media;

	using CyveZo.Fuse.Charting;
	using CyveZo.Fuse.Common;
	using CyveZo.Fuse.DomainServices;
	using CyveZo.Fuse.Domain.DomainSupport.ObjectCommunication;
	using CyveZo.Fuse.FrameWorkController.Interfaces;
	using CyveZo.Fuse.Library.StringService;

	public class TSGChartViewModel : ChartViewModelBase
	{
		#region Constants

		/// <summary>
		/// String-service ids for the tooltip and the two y-axis titles, resolved through
		/// _StringService.
		/// </summary>
		private static class LocalStrings
		{
			public const string TsgToolTip = "5842";
			public const string DbSpl = "1889";
			public const string HL = "6386";
		}

		/// <summary>
		/// Keys under which the two curves are registered with AddSeries and later looked up in
		/// Series.
		/// </summary>
		private static class SeriesNames
		{
			public const string FeedbackCalculationCurve = "FeedbackCalculationCurve";
			public const string AirConduction = "AirConduction";
		}

		/// <summary>
		/// Chooses the y scale applied by SetChartViewMode; the constructor starts in SPLMode.
		/// </summary>
		public enum TSGViewMode
		{
			HLMode,
			SPLMode
		}

		#endregion

		#region Member Variables

		/// <summary>
		/// Listeners on the program's TSG features; UpdateSubscriptions creates them only after
		/// CleanupPreviousSubscriptions has disposed and nulled the old ones, so each field holds
		/// at most one live listener.
		/// </summary>
		private FeatureListener<object> _TSGVolumeListener;
		private FeatureListener<object> _TSGEnabledListener;
		private FeatureListener<object> _TSGHighFreqListener;
		private FeatureListener<object> _TSGLowFreqListener;

		/// <summary>
		/// Index into DomainConstants.FeedbackCalculationCurve of the point appended to the cloned
		/// air conduction curve.
		/// </summary>
		private const int FeedbackCalcIndex = 0;

		/// <summary>
		/// Floor of the HL region polygon; BuildTSGHLRegion closes the shape down to this y.
		/// </summary>
		private const int HLRegionMinY = -10;

		/// <summary>
		/// Floor of the SPL region polygon; SPL intensities below it are raised to it before
		/// plotting.
		/// </summary>
		private const int SPLRegionMinY = 0;

		/// <summary>
		/// SPL-mode major gridlines, every 10 from 0 to 140, matching _DBSPLVerticalAxisLabels
		/// point for point.
		/// </summary>
		private readonly DoubleCollection _DBSPLMajorGridLinesY = new DoubleCollection(new List<double>
		{
			0,
			10,
			20,
			30,
			40,
			50,
			60,
			70,
			80,
			90,
			100,
			110,
			120,
			130,
			140
		});

		/// <summary>
		/// HL-mode gridlines from -10 to 120, matching _HLVerticalAxisLabels point for point.
		/// </summary>
		private readonly DoubleCollection _HLMajorGridLinesY = new DoubleCollection(new List<double>
		{
			-10,
			0,
			10,
			20,
			30,
			40,
			50,
			60,
			70,
			80,
			90,
			100,
			110,
			120
		});

		private readonly List<AxisLabel> _DBSPLVerticalAxisLabels
			= new List<AxisLabel>
		{
			new AxisLabel { Y = 0, Content = "0" },
			new AxisLabel { Y = 10, Content = "10" },
			new AxisLabel { Y = 20, Content = "20" },
			new AxisLabel { Y = 30, Content = "30" },
			new AxisLabel { Y = 40, Content = "40" },
			new AxisLabel { Y = 50, Content = "50" },
			new AxisLabel { Y = 60, Content = "60" },
			new AxisLabel { Y = 70, Content = "70" },
			new AxisLabel { Y = 80, Content = "80" },
			new AxisLabel { Y = 90, Content = "90" },
			new AxisLabel { Y = 100, Content = "100" },
			new AxisLabel { Y = 110, Content = "110" },
			new AxisLabel { Y = 120, Content = "120" },
			new AxisLabel { Y = 130, Content = "130" },
			new AxisLabel { Y = 140, Content = "140" }
		};

		private readonly List<AxisLabel> _HLVerticalAxisLabels = new List<AxisLabel>
		{
			new AxisLabel { Y = -10, Content = "-10" },
			new AxisLabel { Y = 0, Content = "0" },
			new AxisLabel { Y = 10, Content = "10" },
			new AxisLabel { Y = 20, Content = "20" },
			new AxisLabel { Y = 30, Content = "30" },
			new AxisLabel { Y = 40, Content = "40" },
			new AxisLabel { Y = 50, Content = "50" },
			new AxisLabel { Y = 60, Content = "60" },
			new AxisLabel { Y = 70, Content = "70" },
			new AxisLabel { Y = 80, Content = "80" },
			new AxisLabel { Y = 90, Content = "90" },
			new AxisLabel { Y = 100, Content = "100" },
			new AxisLabel { Y = 110, Content = "110" },
			new AxisLabel { Y = 120, Content = "120" }
		};

		/// <summary>
		/// Frequency labels shared by both modes; values of 1000 and above carry a K suffix.
		/// </summary>
		private readonly List<AxisLabel> _AllXAxisLabels = new List<AxisLabel>
		{
			new AxisLabel { X = 125, Content = "125"},
			new AxisLabel { X = 250, Content = "250"},
			new AxisLabel { X = 500, Content = "500" },
			new AxisLabel { X = 1000, Content = "1K" },
			new AxisLabel { X = 2000, Content = "2K" },
			new AxisLabel { X = 4000, Content = "4K" },
			new AxisLabel { X = 8000, Content = "8K" }
		};

		/// <summary>
		/// Closed SPL-mode polygon built by BuildTSGRegion; empty when the program has no SPL
		/// curve.
		/// </summary>
		private PointCollection _TSGRegion;

		/// <summary>
		/// Closed HL-mode polygon built by BuildTSGHLRegion; empty when the program has no HL
		/// curve.
		/// </summary>
		private PointCollection _TSGHLRegion;

		private ObjectName _TSGTooltip;

		private ObjectName _YAxisTitle;

		private AxisOrientation _YOrientation;

		private DoubleCollection _MajorYGridlines;

		private bool _IsAirConductionVisible;
		private bool _IsFeedbackVisible;
		private bool _IsTSGRegionVisible;
		private bool _IsTSGHLRegionVisible;

		private DesaturationEffect _DesaturationEffectAC;
		private DesaturationEffect _DesaturationEffectFeedback;

		/// <summary>
		/// Built once and reused by every setter below, which raises its change on each assignment
		/// even when the value is the same.
		/// </summary>
		private static readonly PropertyChangedEventArgs _TSGRegionEventArgs = new PropertyChangedEventArgs("TSGRegion");
		private static readonly PropertyChangedEventArgs _TSGHLRegionEventArgs = new PropertyChangedEventArgs("TSGHLRegion");
		private static readonly PropertyChangedEventArgs _TSGTooltipEventArgs = new PropertyChangedEventArgs("TSGTooltip");
		private static readonly PropertyChangedEventArgs _YAxisTitleEventArgs =
			new PropertyChangedEventArgs("YAxisTitle");
		private static readonly PropertyChangedEventArgs _YOrientationEventArgs =
			new PropertyChangedEventArgs("YOrientation");
		private static readonly PropertyChangedEventArgs _MajorYGridlinesEventArgs =
			new PropertyChangedEventArgs("MajorYGridlines");
		private static readonly PropertyChangedEventArgs _IsAirConductionVisibleEventArgs =
			new PropertyChangedEventArgs("IsAirConductionVisible");
		private static readonly PropertyChangedEventArgs _IsFeedbackVisibleEventArgs =
			new PropertyChangedEventArgs("IsFeedbackVisible");
		private static readonly PropertyChangedEventArgs _IsTSGRegionVisibleEventArgs =
			new PropertyChangedEventArgs("IsTSGRegionVisible");
		private static readonly PropertyChangedEventArgs _IsTSGHLRegionVisibleEventArgs =
			new PropertyChangedEventArgs("IsTSGHLRegionVisible");
		private static readonly PropertyChangedEventArgs _DesaturationEffectACEventArgs =
			new PropertyChangedEventArgs("DesaturationEffectAC");
		private static readonly PropertyChangedEventArgs _DesaturationEffectFeedbackEventArgs =
			new PropertyChangedEventArgs("DesaturationEffectFeedback");
		#endregion

		#region Constructors

		/// <summary>
		/// Throws for a null session or for any side other than left or right ear, then sets up
		/// bounds, series, the SPL view and the two desaturation effects.
		/// </summary>
		public TSGChartViewModel(CyveZo.Fuse.Domain.Interfaces.ISession session, IStringServiceManager stringService,
			IFrameWorkController frameworkController, EarSide side)
			: base(frameworkController, session, stringService, side)
		{
			if (session == null)
			{
				throw new ArgumentNullException("session");
			}

			if (side != EarSide.RIGHT_EAR && side != EarSide.LEFT_EAR)
			{
				throw new ArgumentOutOfRangeException("side", "Earside must be either Left or Right");
			}

			// Starting bounds match SPL mode; SetChartViewMode below assigns the same y range
			// again.
			YMinimum = -5;
			YMaximum = 145;
			XMinimum = 100;
			XMaximum = 10000;

			// Series must exist before the bindings below index Series by name, or the lookups
			// would fail.
			InitSeries();
			ChartVisibility = false;
			SetChartViewMode(TSGViewMode.SPLMode);
			XAxisLabels = _AllXAxisLabels;
			MajorYGridlines = _DBSPLMajorGridLinesY;
			TSGTooltip = _StringService.GetString(LocalStrings.TsgToolTip);

			DesaturationEffect desaturationEffectAC = new DesaturationEffect();
			// The binding names a Source and no Path, so Factor takes the DesaturationFactor value
			// read at this point; Dispose clears it.
			BindingOperations.SetBinding(desaturationEffectAC, DesaturationEffect.FactorProperty, new Binding{ Source = Series[SeriesNames.AirConduction].DesaturationFactor});
			DesaturationEffectAC = desaturationEffectAC;

			DesaturationEffect desaturationEffectFeedback = new DesaturationEffect();
			BindingOperations.SetBinding(desaturationEffectFeedback, DesaturationEffect.FactorProperty, new Binding { Source = Series[SeriesNames.FeedbackCalculationCurve].DesaturationFactor });
			DesaturationEffectFeedback = desaturationEffectFeedback;
		}
		#endregion

		#region Properties

		public PointCollection TSGRegion
		{
			get { return _TSGRegion; }
			set
			{
				_TSGRegion = value;
				OnPropertyChanged(_TSGRegionEventArgs);
			}
		}

		public PointCollection TSGHLRegion
		{
			get { return _TSGHLRegion; }
			set
			{
				_TSGHLRegion = value;
				OnPropertyChanged(_TSGHLRegionEventArgs);
			}
		}

		public ObjectName TSGTooltip
		{
			get
			{
				return _TSGTooltip;
			}
			set
			{
				_TSGTooltip = value;
				OnPropertyChanged(_TSGTooltipEventArgs);
			}
		}

		public ObjectName YAxisTitle
		{
			get
			{
				return _YAxisTitle;
			}
			set
			{
				_YAxisTitle = value;
				OnPropertyChanged(_YAxisTitleEventArgs);
			}
		}

		public AxisOrientation YOrientation
		{
			get
			{
				return _YOrientation;
			}
			set
			{
				_YOrientation = value;
				OnPropertyChanged(_YOrientationEventArgs);
			}
		}

		public DoubleCollection MajorYGridlines
		{
			get
			{
				return _MajorYGridlines;
			}
			set
			{
				_MajorYGridlines = value;
				OnPropertyChanged(_MajorYGridlinesEventArgs);
			}
		}

		public bool IsAirConductionVisible
		{
			get { return _IsAirConductionVisible; }
			set
			{
				_IsAirConductionVisible = value;
				OnPropertyChanged(_IsAirConductionVisibleEventArgs);
			}
		}

		public bool IsFeedbackVisible
		{
			get { return _IsFeedbackVisible; }
			set
			{
				_IsFeedbackVisible = value;
				OnPropertyChanged(_IsFeedbackVisibleEventArgs);
			}
		}

		public bool IsTSGRegionVisible
		{
			get { return _IsTSGRegionVisible; }
			set
			{
				_IsTSGRegionVisible = value;
				OnPropertyChanged(_IsTSGRegionVisibleEventArgs);
			}
		}

		public bool IsTSGHLRegionVisible
		{
			get { return _IsTSGHLRegionVisible; }
			set
			{
				_IsTSGHLRegionVisible = value;
				OnPropertyChanged(_IsTSGHLRegionVisibleEventArgs);
			}
		}

		public DesaturationEffect DesaturationEffectAC
		{
			get {  return _DesaturationEffectAC; }
			set
			{
				_DesaturationEffectAC = value;
				OnPropertyChanged(_DesaturationEffectACEventArgs);
			}
		}

		public DesaturationEffect DesaturationEffectFeedback
		{
			get { return _DesaturationEffectFeedback; }
			set
			{
				_DesaturationEffectFeedback = value;
				OnPropertyChanged(_DesaturationEffectFeedbackEventArgs);
			}
		}
		#endregion
	
		#region Methods

		private void InitSeries()
		{
			AddSeries(SeriesNames.AirConduction, new SeriesPoints());
			AddSeries(SeriesNames.FeedbackCalculationCurve, new SeriesPoints());
		}

		/// <summary>
		/// Regions are rebuilt first, even with no active product; base.Load runs only when an
		/// active product exists, and the series load only when it has TSG and its ear's audiogram
		/// has air conduction.
		/// </summary>
		public override void Load()
		{
			BuildTSGRegions();
			CyveZo.Fuse.Domain.ActiveProduct activeProduct = _Session.GetActiveProduct(_Side);
			if (activeProduct == null)
			{
				return;
			}

			if (activeProduct.HasTsg)
			{
				// The audiogram follows the product's own EarSide; any value other than LEFT_EAR
				// reads the right-ear entry.
				CyveZo.Fuse.DomainSupport.Audiogram audiogram = activeProduct.EarSide == EarSide.LEFT_EAR ? _Session.Audiograms[EarSide.LEFT_EAR] : _Session.Audiograms[EarSide.RIGHT_EAR];
				if (audiogram != null && audiogram.AirConduction != null)
				{
					AddAirConduction(audiogram.AirConduction);
					// AddFeedBackCurve appends a point to whatever curve it gets, so it is handed
					// the result of Clone() rather than audiogram.AirConduction itself.
					AddFeedBackCurve(audiogram.AirConduction.Clone());
				}
			}

			base.Load();
		}

		/// <summary>
		/// Clears each effect's bindings and nulls the property, raising its change, then disposes
		/// the feature listeners before base teardown.
		/// </summary>
		public override void Dispose()
		{
			if (DesaturationEffectAC != null)
			{
				BindingOperations.ClearAllBindings(DesaturationEffectAC);
				DesaturationEffectAC = null;
			}
			if (DesaturationEffectFeedback != null)
			{
				BindingOperations.ClearAllBindings(DesaturationEffectFeedback);
				DesaturationEffectFeedback = null;
			}
			CleanupPreviousSubscriptions();
			base.Dispose();
		}

		private void AddAirConduction(SysCurve curveAudiogram)
		{
			if (curveAudiogram == null)
			{
				return;
			}
			LoadSeries(curveAudiogram, SeriesNames.AirConduction);
		}

		/// <summary>
		/// The caller must pass a non-null curve; Load only calls this after checking
		/// AirConduction.
		/// </summary>
		private void AddFeedBackCurve(SysCurve curveAudiogram)
		{
			curveAudiogram.Add(DomainConstants.FeedbackCalculationCurve[FeedbackCalcIndex]);
			LoadSeries(curveAudiogram, SeriesNames.FeedbackCalculationCurve);
		}

		/// <summary>
		/// With no active product or no current program both regions keep their previous values,
		/// since neither builder runs.
		/// </summary>
		private void BuildTSGRegions()
		{
			CyveZo.Fuse.Domain.ActiveProduct activeProduct = _Session.GetActiveProduct(_Side);
			if (activeProduct == null)
			{
				return;
			}
			CyveZo.Fuse.Domain.Interfaces.IProgram currentProgram = activeProduct.CurrentProgram;
			if (currentProgram == null)
			{
				return;
			}

			SysCurve dbSPLModeTSGCurve = currentProgram.TsgOutPutCurveInDBSPL;
			SysCurve hearingLossModeTSGCurve = currentProgram.TsgOutputCurveInHL ;

			// Build Displayed TSG Region
			BuildTSGRegion(dbSPLModeTSGCurve);

			BuildTSGHLRegion(hearingLossModeTSGCurve);
		}

		/// <summary>
		/// Builds a closed polygon: the curve points in Pairs order, then down to HLRegionMinY at
		/// the highest frequency seen, then to x 0 on that floor. For points (250,40) and (1000,60)
		/// the result is (250,40), (1000,60), (1000,-10), (0,-10). A null curve gives an empty
		/// collection.
		/// </summary>
		private void BuildTSGHLRegion(SysCurve hearingLossModeTSGCurve)
		{
			PointCollection tsgHLRegion = new PointCollection();

			if (hearingLossModeTSGCurve != null)
			{
				// Keeps the maximum frequency rather than the last one visited, so the drop to the
				// floor lands at the rightmost x even if Pairs is unordered.
				var lastFrequency = double.MinValue;
				foreach (KeyValuePair<double,SysCurvePoint> curvePair in hearingLossModeTSGCurve.Pairs)
				{
					if (curvePair.Value.Frequency > lastFrequency)
						lastFrequency = curvePair.Value.Frequency;

					tsgHLRegion.Add(new Point(curvePair.Value.Frequency, curvePair.Value.Intensity));
				}

				tsgHLRegion.Add(new Point(lastFrequency,HLRegionMinY));
				tsgHLRegion.Add(new Point(0,HLRegionMinY));
			}

			TSGHLRegion = tsgHLRegion;
		}

		/// <summary>
		/// Same shape as the HL region but closed on SPLRegionMinY, with each intensity clamped to
		/// at least 0; a point at (500,-3) is plotted at (500,0).
		/// </summary>
		private void BuildTSGRegion(SysCurve dbSPLModeTSGCurve)
		{
			PointCollection tsgSPLRegion = new PointCollection();

			if (dbSPLModeTSGCurve != null)
			{
				var lastFrequency = double.MinValue;
				foreach (KeyValuePair<double, SysCurvePoint> curvePair in dbSPLModeTSGCurve.Pairs)
				{
					if (curvePair.Value.Frequency > lastFrequency)
						lastFrequency = curvePair.Value.Frequency;

					double intensity = Math.Max(curvePair.Value.Intensity,SPLRegionMinY);
					tsgSPLRegion.Add(new Point(curvePair.Value.Frequency, intensity));
				}

				tsgSPLRegion.Add(new Point(lastFrequency, SPLRegionMinY));
				tsgSPLRegion.Add(new Point(0, SPLRegionMinY));
			}

			TSGRegion = tsgSPLRegion;
		}

		/// <summary>
		/// HL mode turns the y axis top-to-bottom and shows air conduction with the HL region; SPL
		/// mode shows the feedback curve with the SPL region upright. Each y range pads its
		/// gridline span by 5 at both ends: -15 to 125 around -10 to 120, and -5 to 145 around 0 to
		/// 140.
		/// </summary>
		public void SetChartViewMode(TSGViewMode mode)
		{
			switch (mode)
			{
				case TSGViewMode.HLMode:
					YOrientation = AxisOrientation.TopToBottom;
					MajorYGridlines = _HLMajorGridLinesY;
					YAxisTitle = _StringService.GetString(LocalStrings.HL);
					YAxisLabels = _HLVerticalAxisLabels;
					IsAirConductionVisible = true;
					IsFeedbackVisible = false;
					IsTSGRegionVisible = false;
					IsTSGHLRegionVisible = true;
					YMinimum = -15;
					YMaximum = 125;
					break;
				case TSGViewMode.SPLMode:
					YOrientation = AxisOrientation.BottomToTop;
					MajorYGridlines = _DBSPLMajorGridLinesY;
					YAxisTitle = _StringService.GetString(LocalStrings.DbSpl);
					YAxisLabels = _DBSPLVerticalAxisLabels;
					IsAirConductionVisible = false;
					IsFeedbackVisible = true;
					IsTSGRegionVisible = true;
					IsTSGHLRegionVisible = false;
					YMinimum = -5;
					YMaximum = 145;
					break;
				default:
					// An integer cast to TSGViewMode outside the two named values lands here and
					// throws.
					throw new ArgumentOutOfRangeException("mode");
			}
		}

		/// <summary>
		/// Old listeners are disposed first, even when no program is found, so listeners from an
		/// earlier call are released before new ones are made. Each of the four feature IDs is
		/// matched exactly and skipped if absent; every listener routes changes to OnTsgChanged
		/// through ConversionStrategy.
		/// </summary>
		protected override void UpdateSubscriptions()
		{
			CyveZo.Fuse.Domain.Interfaces.IProgram program = null;

			// Get the program
			CyveZo.Fuse.Domain.Interfaces.IActiveProduct activeProduct = _Session.GetActiveProduct(_Side);

			CleanupPreviousSubscriptions();

			if (activeProduct != null)
			{
				program = activeProduct.CurrentProgram;
			}

			if (program != null && program.Environment != null)
			{
				// Subscribing to TSG Volume changes
				CyveZo.Fuse.DomainFeature.Interfaces.IFeature feature = program.Environment.Features.Values.FirstOrDefault(x => x.ID == "TSG.NoiseLevel");
				if (feature != null)
				{
					_TSGVolumeListener = new FeatureListener<object>(feature, OnTsgChanged, ConversionStrategy);
				}

				// Subscribing to TSG Filter High Freq changes
				feature = program.Environment.Features.Values.FirstOrDefault(x => x.ID == "TSG.HighPassFilterFreq");
				if (feature != null)
				{
					_TSGHighFreqListener = new FeatureListener<object>(feature, OnTsgChanged, ConversionStrategy);
				}

				// Subscribing to TSG Filter Low Freq changes
				feature = program.Environment.Features.Values.FirstOrDefault(x => x.ID == "TSG.LowPassFilterFreq");
				if (feature != null)
				{
					_TSGLowFreqListener = new FeatureListener<object>(feature, OnTsgChanged, ConversionStrategy);
				}

				// Subscribing to TSG Enabled changes
				feature = program.Environment.Features.Values.FirstOrDefault(x => x.ID == "TSG.Enabled");
				if (feature != null)
				{
					_TSGEnabledListener = new FeatureListener<object>(feature, OnTsgChanged, ConversionStrategy);
				}
			}

			base.UpdateSubscriptions();
		}

		private void CleanupPreviousSubscriptions()
		{
			if (_TSGVolumeListener != null)
			{
				_TSGVolumeListener.Dispose();
				_TSGVolumeListener = null;
			}
			if (_TSGHighFreqListener != null)
			{
				_TSGHighFreqListener.Dispose();
				_TSGHighFreqListener = null;
			}
			if (_TSGLowFreqListener != null)
			{
				_TSGLowFreqListener.Dispose();
				_TSGLowFreqListener = null;
			}
			if (_TSGEnabledListener != null)
			{
				_TSGEnabledListener.Dispose();
				_TSGEnabledListener = null;
			}
		}

		/// <summary>
		/// Hands the feature value through unchanged; OnTsgChanged does not read it.
		/// </summary>
		private object ConversionStrategy(object o)
		{
			return o;
		}

		/// <summary>
		/// A change in any of the four TSG features reloads the whole chart from the session;
		/// base.Load runs once more after Load, which itself ends in base.Load when an active
		/// product exists.
		/// </summary>
		private void OnTsgChanged(object o)
		{
			Load();
			base.Load();
		}

		#endregion
	}
}
