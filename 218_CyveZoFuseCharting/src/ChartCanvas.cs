using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.Charting
{
	/// <summary>
	/// Represents a <see cref="Panel"/> that arranges its children by proportionally relative to the specified <see cref="Axis"/>.
	/// </summary>
	public class ChartCanvas : Panel, IPlottable
	{
		private readonly IRangeAxis _LinearXAxis;
		private readonly IRangeAxis _LinearYAxis;

		private readonly IRangeAxis _LogarithmicXAxis;
		private readonly IRangeAxis _LogarithmicYAxis;

		/// <summary>
		/// Gets or sets the minimum value that will be evaluated by the axis.
		/// </summary>
		public double YMinimum
		{
			get { return (double)GetValue(YMinimumProperty); }
			set { SetValue(YMinimumProperty, value); }
		}

		/// <summary>
		/// Gets or sets the maximum value that will be evaluated by the axis.
		/// </summary>
		public double YMaximum
		{
			get { return (double)GetValue(YMaximumProperty); }
			set { SetValue(YMaximumProperty, value); }
		}

		/// <summary>
		/// Gets or sets how data will be mapped to a numeric line.
		/// </summary>
		public MappingMode YMappingMode
		{
			get { return (MappingMode)GetValue(YMappingModeProperty); }
			set { SetValue(YMappingModeProperty, value); }
		}

		/// <summary>
		/// Gets or sets how data will be oriented.
		/// </summary>
		public AxisOrientation YOrientation
		{
			get { return (AxisOrientation)GetValue(YOrientationProperty); }
			set { SetValue(YOrientationProperty, value); }
		}

		/// <summary>
		/// Gets or sets the minimum value that will be evaluated by the axis.
		/// </summary>
		public double XMinimum
		{
			get { return (double)GetValue(XMinimumProperty); }
			set { SetValue(XMinimumProperty, value); }
		}

		/// <summary>
		/// Gets or sets the maximum value that will be evaluated by the axis.
		/// </summary>
		public double XMaximum
		{
			get { return (double)GetValue(XMaximumProperty); }
			set { SetValue(XMaximumProperty, value); }
		}

		/// <summary>
		/// Gets or sets how data will be mapped to a numeric line.
		/// </summary>
		public MappingMode XMappingMode
		{
			get { return (MappingMode)GetValue(XMappingModeProperty); }
			set { SetValue(XMappingModeProperty, value); }
		}

		/// <summary>
		/// Gets or sets how data will be oriented.
		/// </summary>
		public AxisOrientation XOrientation
		{
			get { return (AxisOrientation)GetValue(XOrientationProperty); }
			set { SetValue(XOrientationProperty, value); }
		}

		/// <summary>
		/// Identifies the YMinimum property.
		/// </summary>
		public static readonly DependencyProperty YMinimumProperty =
			Chart.AddPropertyOwner(
				typeof(ChartCanvas),
				Chart.YMinimumProperty,
				FrameworkPropertyMetadataOptions.AffectsArrange);

		/// <summary>
		/// Identifies the YMaximum dependency property.
		/// </summary>
		public static readonly DependencyProperty YMaximumProperty =
			Chart.AddPropertyOwner(
				typeof(ChartCanvas),
				Chart.YMaximumProperty,
				FrameworkPropertyMetadataOptions.AffectsArrange);

		/// <summary>
		/// Identifies the YMappingMode dependency property.
		/// </summary>
		public static readonly DependencyProperty YMappingModeProperty =
			Chart.AddPropertyOwner(
				typeof(ChartCanvas),
				Chart.YMappingModeProperty,
				FrameworkPropertyMetadataOptions.AffectsArrange);

		/// <summary>
		/// Identifies the YOrientation dependency property.
		/// </summary>
		public static readonly DependencyProperty YOrientationProperty =
			Chart.AddPropertyOwner(
				typeof(ChartCanvas),
				Chart.YOrientationProperty,
				FrameworkPropertyMetadataOptions.AffectsArrange);

		/// <summary>
		/// Identifies the XMinimum property.
		/// </summary>
		public static readonly DependencyProperty XMinimumProperty =
			Chart.AddPropertyOwner(
				typeof(ChartCanvas),
				Chart.XMinimumProperty,
				FrameworkPropertyMetadataOptions.AffectsArrange);

		/// <summary>
		/// Identifies the XMaximum dependency property.
		/// </summary>
		public static readonly DependencyProperty XMaximumProperty =
			Chart.AddPropertyOwner(
				typeof(ChartCanvas),
				Chart.XMaximumProperty,
				FrameworkPropertyMetadataOptions.AffectsArrange);

		/// <summary>
		/// Identifies the XMappingMode dependency property.
		/// </summary>
		public static readonly DependencyProperty XMappingModeProperty =
			Chart.AddPropertyOwner(
				typeof(ChartCanvas),
				Chart.XMappingModeProperty,
				FrameworkPropertyMetadataOptions.AffectsArrange);

		/// <summary>
		/// Identifies the XOrientation dependency property.
		/// </summary>
		public static readonly DependencyProperty XOrientationProperty =
			Chart.AddPropertyOwner(
				typeof(ChartCanvas),
				Chart.XOrientationProperty,
				FrameworkPropertyMetadataOptions.AffectsArrange);

		/// <summary>
		/// Identifies the X dependency property.
		/// </summary>
		public static readonly DependencyProperty XProperty =
			DependencyProperty.RegisterAttached("X",
				typeof(double),
				typeof(ChartCanvas),
				new FrameworkPropertyMetadata(Double.NaN, FrameworkPropertyMetadataOptions.AffectsParentArrange));

		/// <summary>
		/// Identifies the Y dependency property.
		/// </summary>
		public static readonly DependencyProperty YProperty =
			DependencyProperty.RegisterAttached("Y",
				typeof(double),
				typeof(ChartCanvas),
				new FrameworkPropertyMetadata(Double.NaN, FrameworkPropertyMetadataOptions.AffectsParentArrange));

		/// <summary>
		/// Identifies the DrawingAlignment dependency property.
		/// </summary>
		public static readonly DependencyProperty DrawingAlignmentProperty =
			DependencyProperty.RegisterAttached("DrawingAlignment",
				typeof(DrawingAlignment),
				typeof(ChartCanvas),
				new FrameworkPropertyMetadata(DrawingAlignment.Center, FrameworkPropertyMetadataOptions.AffectsParentArrange));

		/// <summary>
		/// Identifies the <see cref="ChildrenArranged"/> routed event.
		/// </summary>
		public static readonly RoutedEvent ChildrenArrangedEvent = EventManager.RegisterRoutedEvent(
			"ChildrenArranged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChartCanvas));

		/// <summary>
		/// Occurs when all children have been arranged.
		/// </summary>
		public event RoutedEventHandler ChildrenArranged
		{
			add { AddHandler(ChildrenArrangedEvent, value); }
			remove { RemoveHandler(ChildrenArrangedEvent, value); }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ChartCanvas" /> class.
		/// </summary>
		public ChartCanvas()
		{
			_LinearXAxis = new LinearAxis();
			_LinearYAxis = new LinearAxis();

			_LogarithmicXAxis = new LogarithmicAxis();
			_LogarithmicYAxis = new LogarithmicAxis();

			// Clipping is off so elements aligned past the panel edges, such as markers near the
			// axis extremes, stay visible.
			this.ClipToBounds = false;
		}

		static ChartCanvas()
		{
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(ChartCanvas),
				new FrameworkPropertyMetadata(typeof(ChartCanvas)));
		}

		/// <summary>
		/// Returns the X coordinate of the given object.
		/// </summary>
		/// <param name="d">the object for which to retrieve the configuration</param>
		/// <returns>the X coordinate of the given object.</returns>
		[AttachedPropertyBrowsableForChildren]
		[TypeConverter(typeof(LengthConverter))]
		public static double GetX(DependencyObject d)
		{
			return (double)d.GetValue(XProperty);
		}

		/// <summary>
		/// Sets the X coordinate of the given object.
		/// </summary>
		/// <param name="d">the object for which to update the configuration</param>
		/// <param name="value">the X coordinate</param>
		[AttachedPropertyBrowsableForChildren]
		[TypeConverter(typeof(LengthConverter))]
		public static void SetX(DependencyObject d, double value)
		{
			d.SetValue(XProperty, value);
		}

		/// <summary>
		/// Returns the Y coordinate of the given object.
		/// </summary>
		/// <param name="d">the object for which to retrieve the configuration</param>
		/// <returns>the Y coordinate of the given object.</returns>
		[AttachedPropertyBrowsableForChildren]
		[TypeConverter(typeof(LengthConverter))]
		public static double GetY(DependencyObject d)
		{
			return (double)d.GetValue(YProperty);
		}

		/// <summary>
		/// Sets the Y coordinate of the given object.
		/// </summary>
		/// <param name="d">the object for which to update the configuration</param>
		/// <param name="value">the Y coordinate</param>
		[AttachedPropertyBrowsableForChildren]
		[TypeConverter(typeof(LengthConverter))]
		public static void SetY(DependencyObject d, double value)
		{
			d.SetValue(YProperty, value);
		}

		/// <summary>
		/// Returns the drawing alignment of the given object.
		/// </summary>
		/// <param name="d">the object for which to retrieve the alignment</param>
		/// <returns>the drawing alignment of the given object.</returns>
		[AttachedPropertyBrowsableForChildren]
		public static DrawingAlignment GetDrawingAlignment(DependencyObject d)
		{
			return (DrawingAlignment)d.GetValue(DrawingAlignmentProperty);
		}

		/// <summary>
		/// Sets the drawing alignment of the given object.
		/// </summary>
		/// <param name="d">the object for which to update the alignment</param>
		/// <param name="value">the drawing alignment</param>
		[AttachedPropertyBrowsableForChildren]
		public static void SetDrawingAlignment(DependencyObject d, DrawingAlignment value)
		{
			d.SetValue(DrawingAlignmentProperty, value);
		}

		/// <summary>
		/// Registers for the ChildrenArranged event at the specified object.
		/// </summary>
		/// <param name="d">the object to register at</param>
		/// <param name="handler">the event handler</param>
		public static void AddChildrenArrangedHandler(DependencyObject d, RoutedEventHandler handler)
		{
			var element = d as UIElement;
			// Objects that are not UIElements are ignored without an error, because routed event
			// handlers can only be attached to UIElement.
			if (element != null)
				element.AddHandler(ChildrenArrangedEvent, handler);
		}

		/// <summary>
		/// Unregisters for the ChildrenArranged event at the specified object.
		/// </summary>
		/// <param name="d">the object to unregister from</param>
		/// <param name="handler">the event handler</param>
		public static void RemoveChildrenArrangedHandler(
			DependencyObject d, RoutedEventHandler handler)
		{
			var element = d as UIElement;
			if (element != null)
				element.RemoveHandler(ChildrenArrangedEvent, handler);
		}

		#region Panel Members

		/// <summary>
		/// Measures the child elements of a <see cref="T:System.Windows.Controls.Panel" /> in anticipation of arranging
		/// them during the <see cref="M:System.Windows.FrameworkElement.ArrangeOverride(System.Windows.Size)" /> pass.
		/// </summary>
		/// <param name="availableSize">
		/// The size that has been made available to the children of
		/// the <see cref="T:System.Windows.Controls.Panel" />.
		/// </param>
		/// <returns>
		/// The desired size of the <see cref="T:System.Windows.Controls.Panel" />, based on re-measuring its
		/// children.
		/// </returns>
		protected override Size MeasureOverride(Size availableSize)
		{
			// Children are measured with infinite space so each reports its natural size. Null
			// entries in the collection are skipped.
			foreach (UIElement child in Children)
			{
				if (child != null)
					child.Measure(new Size(
						Double.PositiveInfinity,
						Double.PositiveInfinity));
			}

			// The panel asks for no space of its own, so its size comes entirely from the parent
			// or from an explicit Width and Height.
			return default(Size);
		}

		/// <summary>
		/// Arranges the content of a <see cref="T:System.Windows.Controls.Panel" />.
		/// </summary>
		/// <param name="arrangeBounds">The final area within the parent that this object should use to arrange itself and its children.</param>
		/// <returns>
		/// The actual size that is used after the <see cref="T:System.Windows.Controls.Panel" /> is arranged according to
		/// the
		/// size of its content.
		/// </returns>
		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			// Only the two axes picked here are given values on this pass, so the unused linear or
			// logarithmic pair keeps whatever it held last time and is never read. Any mode other
			// than Linear picks the logarithmic axis.
			var linearXAxis = (XMappingMode == MappingMode.Linear)
				? _LinearXAxis : _LogarithmicXAxis;
			var linearYAxis = (YMappingMode == MappingMode.Linear)
				? _LinearYAxis : _LogarithmicYAxis;

			//// Initialize the axis
			linearXAxis.LogicalMinimum = this.XMinimum;
			// The logical range comes straight from the dependency properties. Inverted, equal or
			// non-positive bounds are passed to the axis without any checks here.
			linearXAxis.LogicalMaximum = this.XMaximum;
			linearXAxis.Orientation = this.XOrientation;
			linearYAxis.LogicalMinimum = this.YMinimum;
			linearYAxis.LogicalMaximum = this.YMaximum;
			linearYAxis.Orientation = this.YOrientation;

			// The physical range runs from zero to the panel's own extent, so data coordinates map
			// into pixels relative to the panel's top-left corner.
			linearXAxis.PhysicalMinimum = 0.0;
			// An explicit Width wins over ActualWidth, so a panel with a set Width maps against
			// that value even when layout gives it a different size.
			linearXAxis.PhysicalMaximum = Extensions.IsNaN(this.Width) ? this.ActualWidth : this.Width;
			linearYAxis.PhysicalMinimum = 0.0;
			// Height follows the same rule as Width, with an explicit Height taking priority over
			// ActualHeight.
			linearYAxis.PhysicalMaximum = Extensions.IsNaN(this.Height) ? this.ActualHeight : this.Height;

			foreach (UIElement child in Children)
			{
				if (child != null)
				{
					var x = ChartCanvas.GetX(child);
					var y = ChartCanvas.GetY(child);
					// A child whose X or Y was never set keeps the NaN default and is placed at
					// logical zero rather than skipped.
					var logicalX = (!Double.IsNaN(x)) ? x : 0.0;
					var logicalY = (!Double.IsNaN(y)) ? y : 0.0;

					var physicalX = linearXAxis.LogicalToPhysical(logicalX);
					var physicalY = linearYAxis.LogicalToPhysical(logicalY);
					var alignment = ChartCanvas.GetDrawingAlignment(child);
                    // DesiredSize comes from the unbounded measure pass, so each child is arranged
                    // at its natural size no matter how small the panel is.
                    var rect = GetBoundingRectangle(physicalX, physicalY, child.DesiredSize, alignment);
					// The rectangle can extend past the panel's bounds or start at negative
					// coordinates. ClipToBounds is false, so such children still show outside the
					// panel.
					child.Arrange(rect);
				}
			}

			//// Raise the ChildrenArranged event
			this.RaiseEvent(new RoutedEventArgs(ChartCanvas.ChildrenArrangedEvent, this));

			// The event is raised only after every child has been arranged, so handlers see final
			// child positions. It fires on every arrange pass, not just once.
			return arrangeBounds;
		}

		/// <summary>
		/// Called when the <see cref="E:System.Windows.FrameworkElement.SizeChanged"/> event occurs.
		/// </summary>
		/// <param name="sizeInfo">Details of the old and new size involved in the change.</param>
		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);

			//// Force arrange
			this.InvalidateArrange();
		}

		#endregion

		/// <summary>
		/// The alignment names the side of the data point where the element sits. For example, Top
		/// with x=100, y=50 and size 20x10 gives a rectangle at (90,40) whose bottom edge is
		/// centred on the point. Unknown values fall back to Center.
		/// </summary>
		private Rect GetBoundingRectangle(double x, double y, Size size, DrawingAlignment alignment)
		{
			switch (alignment)
			{
				case DrawingAlignment.Center:
					return GetCenterRect(x, y, size);
				case DrawingAlignment.Top:
					return GetTopRect(x, y, size);
				case DrawingAlignment.Left:
					return GetLeftRect(x, y, size);
				case DrawingAlignment.Right:
					return GetRightRect(x, y, size);
				case DrawingAlignment.Bottom:
					return GetBottomRect(x, y, size);
				case DrawingAlignment.TopLeft:
					return GetTopLeftRect(x, y, size);
				case DrawingAlignment.TopRight:
					return GetTopRightRect(x, y, size);
				case DrawingAlignment.BottomLeft:
					return GetBottomLeftRect(x, y, size);
				case DrawingAlignment.BottomRight:
					return GetBottomRightRect(x, y, size);
				default:
					return GetCenterRect(x, y, size);
			}
		}

		private Rect GetTopRect(double x, double y, Size size)
		{
			// The element is centred horizontally and sits entirely above the point.
			return new Rect(new Point(x - (size.Width /2), y - size.Height), size);
		}

		private Rect GetLeftRect(double x, double y, Size size)
		{
			// The element lies entirely to the left of the point and is centred vertically.
			return new Rect(new Point(x - size.Width, y - (size.Height /2)), size);
		}

		private Rect GetRightRect(double x, double y, Size size)
		{
			// The element's left edge is on the point and it is centred vertically.
			return new Rect(new Point(x, y - (size.Height /2)), size);
		}

		private Rect GetBottomRect(double x, double y, Size size)
		{
			// The element hangs below the point and is centred horizontally.
			return new Rect(new Point(x - (size.Width / 2), y), size);
		}

		private Rect GetCenterRect(double x, double y, Size size)
		{
			// For example, x=100, y=50 and size 20x10 give a rectangle at (90,45), so the point
			// sits at its centre.
			return new Rect(new Point(x - (size.Width/2), y - (size.Height / 2)), size);
		}

		private Rect GetTopLeftRect(double x, double y, Size size)
		{
			// The element's bottom-right corner touches the point.
			return new Rect(new Point(x - size.Width, y - size.Height), size);
		}

		private Rect GetTopRightRect(double x, double y, Size size)
		{
			// The element's bottom-left corner touches the point.
			return new Rect(new Point(x, y - size.Height), size);
		}

		private Rect GetBottomLeftRect(double x, double y, Size size)
		{
			// The element's top-right corner touches the point.
			return new Rect(new Point(x - size.Width, y), size);
		}

		private Rect GetBottomRightRect(double x, double y, Size size)
		{
			// The element's top-left corner touches the point.
			return new Rect(new Point(x, y), size);
		}
	}
}
