/*
 * Holds the bindable state of a slider: snapping, tooltip, tick, selection-range, direction and
 * orientation settings, plus an ICommand and a parameter object for each step, jump-to-end and
 * thumb-drag action. Every property is a plain backing field whose setter hands the new value to
 * the inherited SetProperty, with no validation or cross-property checks in this class. The
 * constructor only overrides TickFrequency; everything else starts at its type default.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable
{
	public class BindableSliderViewModel : BindableRangeBaseViewModel, IBindableSliderViewModel
    {
		/// <summary>
		/// Backing fields start at their type defaults: false for flags, 0 for numbers, null for
		/// commands and parameters, and the zero-valued member for each enum type.
		/// </summary>
		private bool _IsSnapToTickEnabled;
		private int _AutoToolTipPrecision;
		private AutoToolTipPlacement _AutoToolTipPlacement;
		private int _Interval;
		private int _Delay;
		private bool _IsDirectionReversed;
		private Orientation _Orientation;
		private double _TickFrequency;
		private double _SelectionStart;
		private TickPlacement _TickPlacement;
		private bool _IsSelectionRangeEnabled;
		private bool _IsMoveToPointEnabled;
		private double _SelectionEnd;
		private ICommand _DecreaseLargeCommand;
		private object _DecreaseLargeCommandParameter;
		private ICommand _DecreaseSmallCommand;
		private object _DecreaseSmallCommandParameter;
		private ICommand _IncreaseLargeCommand;
		private object _IncreaseLargeCommandParameter;
		private ICommand _IncreaseSmallCommand;
		private object _IncreaseSmallCommandParameter;
		private ICommand _MaximizeValueCommand;
		private object _MaximizeValueCommandParameter;
		private ICommand _MinimizeValueCommand;
		private object _MinimizeValueCommandParameter;
		private ICommand _ThumbDragCompletedCommand;
		private object _ThumbDragCompletedCommandParameter;
		private ICommand _ThumbDragDeltaCommand;
		private object _ThumbDragDeltaCommandParameter;
		private ICommand _ThumbDragStartedCommand;
		private object _ThumbDragStartedCommandParameter;

		public bool IsSnapToTickEnabled
		{
			get { return _IsSnapToTickEnabled; }
			set { SetProperty(ref _IsSnapToTickEnabled, value); }
		}
		/// <summary>
		/// Any int is accepted here, including negative values; this setter enforces no range.
		/// </summary>
		public int AutoToolTipPrecision
		{
			get { return _AutoToolTipPrecision; }
			set { SetProperty(ref _AutoToolTipPrecision, value); }
		}
		public AutoToolTipPlacement AutoToolTipPlacement
		{
			get { return _AutoToolTipPlacement; }
			set { SetProperty(ref _AutoToolTipPlacement, value); }
		}
		/// <summary>
		/// Interval and Delay are raw ints with no lower bound checked in this class; both start at
		/// 0.
		/// </summary>
		public int Interval
		{
			get { return _Interval; }
			set { SetProperty(ref _Interval, value); }
		}
		public int Delay
		{
			get { return _Delay; }
			set { SetProperty(ref _Delay, value); }
		}
		public bool IsDirectionReversed
		{
			get { return _IsDirectionReversed; }
			set { SetProperty(ref _IsDirectionReversed, value); }
		}
		public Orientation Orientation
		{
			get { return _Orientation; }
			set { SetProperty(ref _Orientation, value); }
		}
		/// <summary>
		/// Starts at 1.0 from the constructor rather than 0; the setter accepts any double,
		/// including 0 or negative values.
		/// </summary>
		public double TickFrequency
		{
			get { return _TickFrequency; }
			set { SetProperty(ref _TickFrequency, value); }
		}
		/// <summary>
		/// SelectionStart and SelectionEnd are stored independently: nothing here keeps
		/// SelectionStart at or below SelectionEnd or within any range limits, so callers have to
		/// assign them in a consistent order themselves.
		/// </summary>
		public double SelectionStart
		{
			get { return _SelectionStart; }
			set { SetProperty(ref _SelectionStart, value); }
		}
		public TickPlacement TickPlacement
		{
			get { return _TickPlacement; }
			set { SetProperty(ref _TickPlacement, value); }
		}
		public bool IsSelectionRangeEnabled
		{
			get { return _IsSelectionRangeEnabled; }
			set { SetProperty(ref _IsSelectionRangeEnabled, value); }
		}
		public bool IsMoveToPointEnabled
		{
			get { return _IsMoveToPointEnabled; }
			set { SetProperty(ref _IsMoveToPointEnabled, value); }
		}
		public double SelectionEnd
		{
			get { return _SelectionEnd; }
			set { SetProperty(ref _SelectionEnd, value); }
		}

		/// <summary>
		/// Each action below is a pair of an ICommand and its parameter object; the two setters are
		/// independent, so replacing a command leaves its previously set parameter in place, and
		/// both start as null.
		/// </summary>
		public ICommand DecreaseLargeCommand
		{
			get { return _DecreaseLargeCommand; }
			set { SetProperty(ref _DecreaseLargeCommand, value); }
		}
		public object DecreaseLargeCommandParameter
		{
			get { return _DecreaseLargeCommandParameter; }
			set { SetProperty(ref _DecreaseLargeCommandParameter, value); }
		}
		public ICommand DecreaseSmallCommand
		{
			get { return _DecreaseSmallCommand; }
			set { SetProperty(ref _DecreaseSmallCommand, value); }
		}
		public object DecreaseSmallCommandParameter
		{
			get { return _DecreaseSmallCommandParameter; }
			set { SetProperty(ref _DecreaseSmallCommandParameter, value); }
		}
		public ICommand IncreaseLargeCommand
		{
			get { return _IncreaseLargeCommand; }
			set { SetProperty(ref _IncreaseLargeCommand, value); }
		}
		public object IncreaseLargeCommandParameter
		{
			get { return _IncreaseLargeCommandParameter; }
			set { SetProperty(ref _IncreaseLargeCommandParameter, value); }
		}
		public ICommand IncreaseSmallCommand
		{
			get { return _IncreaseSmallCommand; }
			set { SetProperty(ref _IncreaseSmallCommand, value); }
		}
		public object IncreaseSmallCommandParameter
		{
			get { return _IncreaseSmallCommandParameter; }
			set { SetProperty(ref _IncreaseSmallCommandParameter, value); }
		}
		public ICommand MaximizeValueCommand
		{
			get { return _MaximizeValueCommand; }
			set { SetProperty(ref _MaximizeValueCommand, value); }
		}
		public object MaximizeValueCommandParameter
		{
			get { return _MaximizeValueCommandParameter; }
			set { SetProperty(ref _MaximizeValueCommandParameter, value); }
		}
		public ICommand MinimizeValueCommand
		{
			get { return _MinimizeValueCommand; }
			set { SetProperty(ref _MinimizeValueCommand, value); }
		}
		public object MinimizeValueCommandParameter
		{
			get { return _MinimizeValueCommandParameter; }
			set { SetProperty(ref _MinimizeValueCommandParameter, value); }
		}
		/// <summary>
		/// The three thumb-drag pairs follow the same pattern as the step commands, with one pair
		/// each for Completed, Delta and Started.
		/// </summary>
		public ICommand ThumbDragCompletedCommand
		{
			get { return _ThumbDragCompletedCommand; }
			set { SetProperty(ref _ThumbDragCompletedCommand, value); }
		}
		public object ThumbDragCompletedCommandParameter
		{
			get { return _ThumbDragCompletedCommandParameter; }
			set { SetProperty(ref _ThumbDragCompletedCommandParameter, value); }
		}
		public ICommand ThumbDragDeltaCommand
		{
			get { return _ThumbDragDeltaCommand; }
			set { SetProperty(ref _ThumbDragDeltaCommand, value); }
		}
		public object ThumbDragDeltaCommandParameter
		{
			get { return _ThumbDragDeltaCommandParameter; }
			set { SetProperty(ref _ThumbDragDeltaCommandParameter, value); }
		}
		public ICommand ThumbDragStartedCommand
		{
			get { return _ThumbDragStartedCommand; }
			set { SetProperty(ref _ThumbDragStartedCommand, value); }
		}
		public object ThumbDragStartedCommandParameter
		{
			get { return _ThumbDragStartedCommandParameter; }
			set { SetProperty(ref _ThumbDragStartedCommandParameter, value); }
		}

		/// <summary>
		/// Runs the base constructor first, then sets TickFrequency to 1.0 through its property
		/// setter rather than the field, so the value goes through SetProperty like any later
		/// assignment.
		/// </summary>
		protected internal BindableSliderViewModel() : base()
		{
			TickFrequency = 1.0d;
		}
	}
}
