/*
 * Declares a WPF content control that holds a position (X, Y), axis range, mapping and orientation
 * settings taken over from Chart, a point radius, and a set of stroke settings like those on a
 * Shape. The class draws nothing in code: every value is a dependency property, so the default
 * style looked up for this type can bind to them. The axis properties are assigned in the static
 * constructor from Chart's matching properties. Static field initializers run before that
 * constructor body, so the X, Y, radius and stroke properties are already registered when the axis
 * properties are assigned. The control is kept out of hit testing and tab navigation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace CyveZo.Fuse.Charting
{
/// <summary>
/// Implements IPlottable; the members that interface needs are not declared here beyond the axis
/// and position properties below.
/// </summary>
public class Crosshairs : ContentControl, IPlottable
{
	/// <summary>
	/// This field and the seven axis fields after it are left unassigned at declaration and filled
	/// by the static constructor through Chart.AddPropertyOwner.
	/// </summary>
	public static readonly DependencyProperty YMinimumProperty;

	public static readonly DependencyProperty YMaximumProperty;

	public static readonly DependencyProperty YMappingModeProperty;

	public static readonly DependencyProperty YOrientationProperty;

	public static readonly DependencyProperty XMinimumProperty;

	public static readonly DependencyProperty XMaximumProperty;

	public static readonly DependencyProperty XMappingModeProperty;

	public static readonly DependencyProperty XOrientationProperty;

	/// <summary>
	/// X and Y default to NaN until a value is set, and each registers a coerce callback that reads
	/// the axis minimum and maximum.
	/// </summary>
	public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(Crosshairs), new FrameworkPropertyMetadata(double.NaN, null, CoerceXValue));

	public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(Crosshairs), new FrameworkPropertyMetadata(double.NaN, null, CoerceYValue));

	/// <summary>
	/// AffectsMeasure and AffectsArrange make a radius change queue a new layout pass, so the
	/// control's size can follow the radius.
	/// </summary>
	public static readonly DependencyProperty PointRadiusProperty = DependencyProperty.Register("PointRadius", typeof(double), typeof(Crosshairs), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange, null, CoercePointRadiusValue));

	public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(Crosshairs), new FrameworkPropertyMetadata((object)null));

	/// <summary>
	/// The stroke properties carry no layout or render flags; a change reaches the screen only
	/// through bindings in the template. Defaults follow Shape: thickness 1, flat caps, miter join,
	/// miter limit 10, offset 0.
	/// </summary>
	public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(Crosshairs), new FrameworkPropertyMetadata(1.0));

	/// <summary>
	/// Each cap property passes IsPenLineCapValid as its validate callback, so SetValue throws
	/// ArgumentException for an integer cast to PenLineCap that is not one of the four checked
	/// members.
	/// </summary>
	public static readonly DependencyProperty StrokeStartLineCapProperty = DependencyProperty.Register("StrokeStartLineCap", typeof(PenLineCap), typeof(Crosshairs), new FrameworkPropertyMetadata(PenLineCap.Flat), IsPenLineCapValid);

	public static readonly DependencyProperty StrokeEndLineCapProperty = DependencyProperty.Register("StrokeEndLineCap", typeof(PenLineCap), typeof(Crosshairs), new FrameworkPropertyMetadata(PenLineCap.Flat), IsPenLineCapValid);

	public static readonly DependencyProperty StrokeDashCapProperty = DependencyProperty.Register("StrokeDashCap", typeof(PenLineCap), typeof(Crosshairs), new FrameworkPropertyMetadata(PenLineCap.Flat), IsPenLineCapValid);

	public static readonly DependencyProperty StrokeLineJoinProperty = DependencyProperty.Register("StrokeLineJoin", typeof(PenLineJoin), typeof(Crosshairs), new FrameworkPropertyMetadata(PenLineJoin.Miter), IsPenLineJoinValid);

	public static readonly DependencyProperty StrokeMiterLimitProperty = DependencyProperty.Register("StrokeMiterLimit", typeof(double), typeof(Crosshairs), new FrameworkPropertyMetadata(10.0));

	public static readonly DependencyProperty StrokeDashOffsetProperty = DependencyProperty.Register("StrokeDashOffset", typeof(double), typeof(Crosshairs), new FrameworkPropertyMetadata(0.0));

	/// <summary>
	/// The default is built once and shared by every instance, which is why
	/// GetFrozenDoubleCollection freezes it.
	/// </summary>
	public static readonly DependencyProperty StrokeDashArrayProperty = DependencyProperty.Register("StrokeDashArray", typeof(DoubleCollection), typeof(Crosshairs), new FrameworkPropertyMetadata((object)GetFrozenDoubleCollection()));

	public double YMinimum
	{
		get
		{
			return (double)GetValue(YMinimumProperty);
		}
		set
		{
			SetValue(YMinimumProperty, value);
		}
	}

	public double YMaximum
	{
		get
		{
			return (double)GetValue(YMaximumProperty);
		}
		set
		{
			SetValue(YMaximumProperty, value);
		}
	}

	public MappingMode YMappingMode
	{
		get
		{
			return (MappingMode)GetValue(YMappingModeProperty);
		}
		set
		{
			SetValue(YMappingModeProperty, value);
		}
	}

	public AxisOrientation YOrientation
	{
		get
		{
			return (AxisOrientation)GetValue(YOrientationProperty);
		}
		set
		{
			SetValue(YOrientationProperty, value);
		}
	}

	public double XMinimum
	{
		get
		{
			return (double)GetValue(XMinimumProperty);
		}
		set
		{
			SetValue(XMinimumProperty, value);
		}
	}

	public double XMaximum
	{
		get
		{
			return (double)GetValue(XMaximumProperty);
		}
		set
		{
			SetValue(XMaximumProperty, value);
		}
	}

	public MappingMode XMappingMode
	{
		get
		{
			return (MappingMode)GetValue(XMappingModeProperty);
		}
		set
		{
			SetValue(XMappingModeProperty, value);
		}
	}

	public AxisOrientation XOrientation
	{
		get
		{
			return (AxisOrientation)GetValue(XOrientationProperty);
		}
		set
		{
			SetValue(XOrientationProperty, value);
		}
	}

	public double X
	{
		get
		{
			return (double)GetValue(XProperty);
		}
		set
		{
			SetValue(XProperty, value);
		}
	}

	private static object CoerceXValue(DependencyObject d, object value)
	{
		Crosshairs crosshairs = (Crosshairs)d;
		double num = (double)value;
		double xMaximum = crosshairs.XMaximum;
		double xMinimum = crosshairs.XMinimum;
		if (!num.IsNaN() && num >= xMinimum && num <= xMaximum)
		{
			return value;
		}
		return num;
	}

	public double Y
	{
		get
		{
			return (double)GetValue(YProperty);
		}
		set
		{
			SetValue(YProperty, value);
		}
	}

	private static object CoerceYValue(DependencyObject d, object value)
	{
		Crosshairs crosshairs = (Crosshairs)d;
		double num = (double)value;
		double yMaximum = crosshairs.YMaximum;
		double yMinimum = crosshairs.YMinimum;
		if (!num.IsNaN() && num >= yMinimum && num <= yMaximum)
		{
			return value;
		}
		return num;
	}

	public double PointRadius
	{
		get
		{
			return (double)GetValue(PointRadiusProperty);
		}
		set
		{
			SetValue(PointRadiusProperty, value);
		}
	}

	/// <summary>
	/// A value that fails the IsValid check becomes 0. A negative value becomes its magnitude, e.g.
	/// -3 is coerced to 3. Any other value is returned unchanged, so the stored radius is never
	/// negative.
	/// </summary>
	private static object CoercePointRadiusValue(DependencyObject d, object value)
	{
		double num = (double)value;
		if (!num.IsValid())
		{
			return 0.0;
		}
		if (num < 0.0)
		{
			return Math.Abs(num);
		}
		return value;
	}

	public Brush Stroke
	{
		get
		{
			return (Brush)GetValue(StrokeProperty);
		}
		set
		{
			SetValue(StrokeProperty, value);
		}
	}

	public double StrokeThickness
	{
		get
		{
			return (double)GetValue(StrokeThicknessProperty);
		}
		set
		{
			SetValue(StrokeThicknessProperty, value);
		}
	}

	public PenLineCap StrokeStartLineCap
	{
		get
		{
			return (PenLineCap)GetValue(StrokeStartLineCapProperty);
		}
		set
		{
			SetValue(StrokeStartLineCapProperty, value);
		}
	}

	private static bool IsPenLineCapValid(object value)
	{
		PenLineCap penLineCap = (PenLineCap)value;
		// Only Flat, Square, Round and Triangle pass. A PenLineCap value outside these four fails
		// validation.
		return penLineCap == PenLineCap.Flat || penLineCap == PenLineCap.Square || penLineCap == PenLineCap.Round || penLineCap == PenLineCap.Triangle;
	}

	public PenLineCap StrokeEndLineCap
	{
		get
		{
			return (PenLineCap)GetValue(StrokeEndLineCapProperty);
		}
		set
		{
			SetValue(StrokeEndLineCapProperty, value);
		}
	}

	public PenLineCap StrokeDashCap
	{
		get
		{
			return (PenLineCap)GetValue(StrokeDashCapProperty);
		}
		set
		{
			SetValue(StrokeDashCapProperty, value);
		}
	}

	public PenLineJoin StrokeLineJoin
	{
		get
		{
			return (PenLineJoin)GetValue(StrokeLineJoinProperty);
		}
		set
		{
			SetValue(StrokeLineJoinProperty, value);
		}
	}

	/// <summary>
	/// Public, unlike the cap check, so it can be passed as a validate callback from outside this
	/// class. Accepts only Miter, Bevel and Round.
	/// </summary>
	public static bool IsPenLineJoinValid(object value)
	{
		PenLineJoin penLineJoin = (PenLineJoin)value;
		return penLineJoin == PenLineJoin.Miter || penLineJoin == PenLineJoin.Bevel || penLineJoin == PenLineJoin.Round;
	}

	public double StrokeMiterLimit
	{
		get
		{
			return (double)GetValue(StrokeMiterLimitProperty);
		}
		set
		{
			SetValue(StrokeMiterLimitProperty, value);
		}
	}

	public double StrokeDashOffset
	{
		get
		{
			return (double)GetValue(StrokeDashOffsetProperty);
		}
		set
		{
			SetValue(StrokeDashOffsetProperty, value);
		}
	}

	public DoubleCollection StrokeDashArray
	{
		get
		{
			return (DoubleCollection)GetValue(StrokeDashArrayProperty);
		}
		set
		{
			SetValue(StrokeDashArrayProperty, value);
		}
	}

	static Crosshairs()
	{
		// The Y and X minimum, maximum, mapping mode and orientation properties are each obtained
		// from the matching Chart property with no extra metadata options. The getters and setters
		// above depend on these fields, so they must be assigned before any instance reads them.
		YMinimumProperty = Chart.AddPropertyOwner(typeof(Crosshairs), Chart.YMinimumProperty, FrameworkPropertyMetadataOptions.None);
		YMaximumProperty = Chart.AddPropertyOwner(typeof(Crosshairs), Chart.YMaximumProperty, FrameworkPropertyMetadataOptions.None);
		YMappingModeProperty = Chart.AddPropertyOwner(typeof(Crosshairs), Chart.YMappingModeProperty, FrameworkPropertyMetadataOptions.None);
		YOrientationProperty = Chart.AddPropertyOwner(typeof(Crosshairs), Chart.YOrientationProperty, FrameworkPropertyMetadataOptions.None);
		XMinimumProperty = Chart.AddPropertyOwner(typeof(Crosshairs), Chart.XMinimumProperty, FrameworkPropertyMetadataOptions.None);
		XMaximumProperty = Chart.AddPropertyOwner(typeof(Crosshairs), Chart.XMaximumProperty, FrameworkPropertyMetadataOptions.None);
		XMappingModeProperty = Chart.AddPropertyOwner(typeof(Crosshairs), Chart.XMappingModeProperty, FrameworkPropertyMetadataOptions.None);
		XOrientationProperty = Chart.AddPropertyOwner(typeof(Crosshairs), Chart.XOrientationProperty, FrameworkPropertyMetadataOptions.None);
		// Overriding DefaultStyleKey makes WPF look for a style keyed by the Crosshairs type
		// rather than ContentControl. Without that style the control shows only its content and no
		// stroke.
		FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Crosshairs), new FrameworkPropertyMetadata(typeof(Crosshairs)));
		// With hit testing off, mouse input passes through the control to whatever lies beneath it
		// in the chart.
		UIElement.IsHitTestVisibleProperty.OverrideMetadata(typeof(Crosshairs), new FrameworkPropertyMetadata(false));
		// Keeps the control out of keyboard Tab order, since it takes no input.
		Control.IsTabStopProperty.OverrideMetadata(typeof(Crosshairs), new FrameworkPropertyMetadata(false));
	}

	/// <summary>
	/// Returns an empty collection frozen before use. A default value for a dependency property is
	/// shared across every instance and thread. WPF rejects default values tied to a thread, and an
	/// unfrozen collection would be one. Freezing also means a caller wanting dashes must assign a
	/// new collection rather than add to this one.
	/// </summary>
	private static DoubleCollection GetFrozenDoubleCollection()
	{
		DoubleCollection doubleCollection = new DoubleCollection();
		doubleCollection.Freeze();
		return doubleCollection;
	}
}
}
