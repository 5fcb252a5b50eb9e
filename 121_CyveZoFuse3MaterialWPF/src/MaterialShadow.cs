/*
 * Wraps content in a templated control that draws a drop shadow behind it and makes room for that
 * shadow with margins. ShowShadow creates or removes a DropShadowEffect on the template's shadow
 * grid. The blur, opacity, direction, depth and color handlers edit that live effect in place and
 * rebuild it when the new value does not stick. Size and Direction instead set margins on the
 * three named template grids. OnApplyTemplate looks up those grids and replays both paths, since
 * values set earlier had no grids to act on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace CyveZo.Fuse3.Material.WPF
{
	/// <summary>
	/// Templates are expected to provide three grids under these names. Any grid that is missing or
	/// is not a Grid is kept as null, and the code that needs it then does nothing.
	/// </summary>
	[TemplatePart(Name = ROOT_GRID_NAME, Type = typeof(Grid))]
	[TemplatePart(Name = SHADOW_GRID_NAME, Type = typeof(Grid))]
	[TemplatePart(Name = CONTENT_GRID_NAME, Type = typeof(Grid))]
	public class MaterialShadow : ContentControl
	{
		internal const string ROOT_GRID_NAME = "PART_RootGrid";
		internal const string SHADOW_GRID_NAME = "PART_ShadowGrid";
		internal const string CONTENT_GRID_NAME = "PART_ContentGrid";

		Grid _RootGrid;
		Grid _ShadowGrid;
		Grid _ContentGrid;

		/// <summary>
		/// Size picks a pixel width through GetSize and Direction picks which sides get it. Both
		/// share one callback that recomputes all three margins.
		/// </summary>
		public static readonly DependencyProperty SizeProperty = DependencyProperty.Register("Size", typeof(MaterialAllSizes), typeof(MaterialShadow), new PropertyMetadata(MaterialAllSizes.XXSmall, OnSizeOrDirectionChanged));
		public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register("Direction", typeof(Directions), typeof(MaterialShadow), new PropertyMetadata(Directions.All, OnSizeOrDirectionChanged));

		public MaterialAllSizes Size
		{
			get { return (MaterialAllSizes)GetValue(SizeProperty); }
			set { SetValue(SizeProperty, value); }
		}
		public Directions Direction
		{
			get { return (Directions)GetValue(DirectionProperty); }
			set { SetValue(DirectionProperty, value); }
		}

		public static readonly DependencyProperty ShowShadowProperty = DependencyProperty.Register("ShowShadow", typeof(bool), typeof(MaterialShadow), new PropertyMetadata(false, OnShowShadowChanged));
		/// <summary>
		/// Each numeric shadow property runs through a coerce callback before its change handler,
		/// so the handlers always read rounded, range-limited values.
		/// </summary>
		public static readonly DependencyProperty ShadowBlurRadiusProperty = DependencyProperty.Register("ShadowBlurRadius", typeof(double), typeof(MaterialShadow), new PropertyMetadata(0.0, OnShadowBlurRadiusChanged, CoerceNotNegativeDouble));
		public static readonly DependencyProperty ShadowOpacityProperty = DependencyProperty.Register("ShadowOpacity", typeof(double), typeof(MaterialShadow), new PropertyMetadata(0.0, OnShadowOpacityChanged, CoerceShadowOpacity));
		public static readonly DependencyProperty ShadowDirectionProperty = DependencyProperty.Register("ShadowDirection", typeof(double), typeof(MaterialShadow), new PropertyMetadata(0.0, OnShadowDirectionChanged, CoerceShadowDirection));
		public static readonly DependencyProperty ShadowDepthProperty = DependencyProperty.Register("ShadowDepth", typeof(double), typeof(MaterialShadow), new PropertyMetadata(0.0, OnShadowDepthChanged, CoerceNotNegativeDouble));
		public static readonly DependencyProperty ShadowColorProperty = DependencyProperty.Register("ShadowColor", typeof(SolidColorBrush), typeof(MaterialShadow), new PropertyMetadata(null, OnShadowColorChanged));

		public bool ShowShadow
		{
			get { return (bool)GetValue(ShowShadowProperty); }
			set { SetValue(ShowShadowProperty, value); }
		}
		public double ShadowBlurRadius
		{
			get { return (double)GetValue(ShadowBlurRadiusProperty); }
			set { SetValue(ShadowBlurRadiusProperty, value); }
		}
		public double ShadowOpacity
		{
			get { return (double)GetValue(ShadowOpacityProperty); }
			set { SetValue(ShadowOpacityProperty, value); }
		}
		public double ShadowDirection
		{
			get { return (double)GetValue(ShadowDirectionProperty); }
			set { SetValue(ShadowDirectionProperty, value); }
		}
		public double ShadowDepth
		{
			get { return (double)GetValue(ShadowDepthProperty); }
			set { SetValue(ShadowDepthProperty, value); }
		}
		public SolidColorBrush ShadowColor
		{
			get { return (SolidColorBrush)GetValue(ShadowColorProperty); }
			set { SetValue(ShadowColorProperty, value); }
		}

		/// <summary>
		/// The static callbacks forward to the instance handler for the changed property, and the
		/// as-cast keeps them from acting on any other DependencyObject.
		/// </summary>
		static void OnSizeOrDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			MaterialShadow materialShadow = d as MaterialShadow;
			if (null != materialShadow)
			{
				materialShadow.SizeOrDirectionChanged();
			}
		}
		static void OnShowShadowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			MaterialShadow materialShadow = d as MaterialShadow;
			if (null != materialShadow)
			{
				materialShadow.ShowShadowChanged();
			}
		}
		static void OnShadowBlurRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			MaterialShadow materialShadow = d as MaterialShadow;
			if (null != materialShadow)
			{
				materialShadow.ShadowBlurRadiusChanged();
			}
		}
		static void OnShadowOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			MaterialShadow materialShadow = d as MaterialShadow;
			if (null != materialShadow)
			{
				materialShadow.ShadowOpacityChanged();
			}
		}
		static void OnShadowDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			MaterialShadow materialShadow = d as MaterialShadow;
			if (null != materialShadow)
			{
				materialShadow.ShadowDirectionChanged();
			}
		}
		static void OnShadowDepthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			MaterialShadow materialShadow = d as MaterialShadow;
			if (null != materialShadow)
			{
				materialShadow.ShadowDepthChanged();
			}
		}
		static void OnShadowColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			MaterialShadow materialShadow = d as MaterialShadow;
			if (null != materialShadow)
			{
				materialShadow.ShadowColorChanged();
			}
		}

		/// <summary>
		/// Rounds to one decimal, then clamps to 0..1: 0.26 becomes 0.3, 1.44 becomes 1.4 and then
		/// 1.0, and -0.3 becomes 0.0.
		/// </summary>
		static object CoerceShadowOpacity(DependencyObject d, object value)
		{
			double coerced = Math.Round((double)value, 1);
			if (coerced < 0.0)
			{
				coerced = 0.0;
			}
			if (coerced > 1.0)
			{
				coerced = 1.0;
			}
			return coerced;
		}

		/// <summary>
		/// Rounds to whole degrees, then clamps to 0..360: 359.6 becomes 360 and -10 becomes 0.
		/// </summary>
		static object CoerceShadowDirection(DependencyObject d, object value)
		{
			double coerced = Math.Round((double)value, 0);
			if (coerced < 0.0)
			{
				coerced = 0.0;
			}
			if (coerced > 360.0)
			{
				coerced = 360.0;
			}
			return coerced;
		}

		/// <summary>
		/// Shared by blur radius and depth, it rounds to one decimal and raises negatives to zero,
		/// with no upper limit: 2.46 becomes 2.5 and -3 becomes 0.
		/// </summary>
		static object CoerceNotNegativeDouble(DependencyObject d, object value)
		{
			double coerced = Math.Round((double)value, 1);
			if (coerced < 0.0)
			{
				coerced = 0.0;
			}
			return coerced;
		}

		static MaterialShadow()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MaterialShadow), new FrameworkPropertyMetadata(typeof(MaterialShadow)));
		}

		public MaterialShadow()
		{
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// FindName looks the parts up in this control's applied template. The as-casts leave a
			// field null instead of throwing when a part is absent or of another type.
			_RootGrid = (Template.FindName(ROOT_GRID_NAME, this) as Grid);
			_ShadowGrid = (Template.FindName(SHADOW_GRID_NAME, this) as Grid);
			_ContentGrid = (Template.FindName(CONTENT_GRID_NAME, this) as Grid);

			// Replays the shadow and the margins from the current property values, because changes
			// made before the template was applied found no grids and were dropped.
			ShowShadowChanged();
			SizeOrDirectionChanged();
		}

		/// <summary>
		/// A fresh effect is built from all current shadow properties each time, so this also
		/// serves as the full rebuild for the single-property handlers below. Without a shadow grid
		/// nothing happens.
		/// </summary>
		private void ShowShadowChanged()
		{
			if (null != _ShadowGrid)
			{
				if (ShowShadow)
				{
					_ShadowGrid.Effect = CreateShadow();
				}
				else
				{
					_ShadowGrid.Effect = null;
				}
			}
		}

		private void ShadowBlurRadiusChanged()
		{
			// Reads the shadow grid's Effect, which ShowShadowChanged sets. When that is not a
			// DropShadowEffect (no shadow shown, or no template yet), the change is not applied here.
			DropShadowEffect dropShadowEffect = _ShadowGrid?.Effect as DropShadowEffect;
			if (null != dropShadowEffect)
			{
				dropShadowEffect.BlurRadius = ShadowBlurRadius;

				// Compares the value read back from the effect with the coerced property. On a
				// mismatch the effect is discarded and rebuilt through ShowShadowChanged.
				if (dropShadowEffect.BlurRadius != ShadowBlurRadius)
				{
					ShowShadowChanged();
				}
			}
		}

		private void ShadowOpacityChanged()
		{
			DropShadowEffect dropShadowEffect = _ShadowGrid?.Effect as DropShadowEffect;
			if (null != dropShadowEffect)
			{
				dropShadowEffect.Opacity = ShadowOpacity;

				// Uses the same read-back check as the blur radius: a mismatch rebuilds the whole
				// effect.
				if (dropShadowEffect.Opacity != ShadowOpacity)
				{
					ShowShadowChanged();
				}
			}
		}

		private void ShadowDirectionChanged()
		{
			DropShadowEffect dropShadowEffect = _ShadowGrid?.Effect as DropShadowEffect;
			if (null != dropShadowEffect)
			{
				// Direction is in degrees and has already been limited to 0..360 by
				// CoerceShadowDirection.
				dropShadowEffect.Direction = ShadowDirection;

				if (dropShadowEffect.Direction != ShadowDirection)
				{
					ShowShadowChanged();
				}
			}
		}

		private void ShadowDepthChanged()
		{
			DropShadowEffect dropShadowEffect = _ShadowGrid?.Effect as DropShadowEffect;
			if (null != dropShadowEffect)
			{
				// Depth is the shadow's offset from the element and has already been kept
				// non-negative by CoerceNotNegativeDouble.
				dropShadowEffect.ShadowDepth = ShadowDepth;

				if (dropShadowEffect.ShadowDepth != ShadowDepth)
				{
					ShowShadowChanged();
				}
			}
		}

		private void ShadowColorChanged()
		{
			DropShadowEffect dropShadowEffect = _ShadowGrid?.Effect as DropShadowEffect;
			// A null ShadowColor leaves the current effect color untouched. Only CreateShadow
			// falls back to Transparent, and only when it builds a new effect.
			if (null != dropShadowEffect && null != ShadowColor)
			{
				dropShadowEffect.Color = ShadowColor.Color;

				if (dropShadowEffect.Color != ShadowColor.Color)
				{
					ShowShadowChanged();
				}
			}
		}

		private void SizeOrDirectionChanged()
		{
			// All three grids are required because each one gets a margin. Before the template is
			// applied this returns early, and OnApplyTemplate catches up later.
			if (null == _RootGrid || null == _ShadowGrid || null == _ContentGrid)
			{
				return;
			}
			int theSize = GetSize();
			GetDirection(out var isLeft, out var isTop, out var isRight, out var isBottom);
			// The root and content grids are pushed in by the size on each chosen side, while the
			// shadow grid is pulled out by the same amount. With ShowShadow true, Size Small (16)
			// and Direction Left, the root and content grids get Margin (16,0,0,0) and the shadow
			// grid gets (-16,0,0,0). With Direction All, every side gets 16 or -16.
			_RootGrid.Margin = new Thickness((isLeft ? theSize : 0), (isTop ? theSize : 0), (isRight ? theSize : 0), (isBottom ? theSize : 0));
			_ShadowGrid.Margin = new Thickness((isLeft ? (-theSize) : 0), (isTop ? (-theSize) : 0), (isRight ? (-theSize) : 0), (isBottom ? (-theSize) : 0));
			_ContentGrid.Margin = new Thickness((isLeft ? theSize : 0), (isTop ? theSize : 0), (isRight ? theSize : 0), (isBottom ? theSize : 0));
		}

		/// <summary>
		/// Uses RenderingBias.Performance. With no ShadowColor set the color is Transparent, so the
		/// effect exists but shows nothing until a color is given.
		/// </summary>
		private DropShadowEffect CreateShadow()
		{
			return new DropShadowEffect
			{
				BlurRadius = ShadowBlurRadius,
				Opacity = ShadowOpacity,
				ShadowDepth = ShadowDepth,
				Direction = ShadowDirection,
				Color = ((null != ShadowColor) ? ShadowColor.Color : System.Windows.Media.Colors.Transparent),
				RenderingBias = RenderingBias.Performance
			};
		}

		/// <summary>
		/// Turns the Direction enum into four side flags. All flags start false, so a value without
		/// a case gives no margins.
		/// </summary>
		private void GetDirection(out bool isLeft, out bool isTop, out bool isRight, out bool isBottom)
		{
			isLeft = false;
			isTop = false;
			isRight = false;
			isBottom = false;

			switch (Direction)
			{
				case Directions.Left:
					isLeft = true;
					break;
				case Directions.Top:
					isTop = true;
					break;
				case Directions.Right:
					isRight = true;
					break;
				case Directions.Bottom:
					isBottom = true;
					break;
				case Directions.Horizontal:
					isLeft = true;
					isRight = true;
					break;
				case Directions.Vertical:
					isTop = true;
					isBottom = true;
					break;
				case Directions.TopLeft:
					isTop = true;
					isLeft = true;
					break;
				case Directions.TopRight:
					isTop = true;
					isRight = true;
					break;
				case Directions.BottomRight:
					isBottom = true;
					isRight = true;
					break;
				case Directions.BottomLeft:
					isBottom = true;
					isLeft = true;
					break;
				case Directions.AllButBottom:
					isTop = true;
					isRight = true;
					isBottom = true;
					break;
				case Directions.AllButTop:
					isLeft = true;
					isRight = true;
					isBottom = true;
					break;
				case Directions.AllButRight:
					isLeft = true;
					isTop = true;
					isBottom = true;
					break;
				case Directions.AllButLeft:
					isLeft = true;
					isTop = true;
					isRight = true;
					break;
				case Directions.All:
					isLeft = true;
					isTop = true;
					isRight = true;
					isBottom = true;
					break;
			}
		}

		/// <summary>
		/// Maps Size to a pixel width in steps: XXXSmall gives 2, XXSmall 4, XSmall 8, Small 16,
		/// and from Medium on each step adds 8, up to 56 at XXXLarge. Auto, None, unlisted values
		/// and ShowShadow false all give 0, so no margin is reserved when the shadow is hidden.
		/// </summary>
		private int GetSize()
		{
			int size = 0;
			if (ShowShadow)
			{
				switch (Size)
				{
					case MaterialAllSizes.Auto:
					case MaterialAllSizes.None:
						size = 0;
						break;
					case MaterialAllSizes.XXXSmall:
						size = 2;
						break;
					case MaterialAllSizes.XXSmall:
						size = 4;
						break;
					case MaterialAllSizes.XSmall:
						size = 8;
						break;
					case MaterialAllSizes.Small:
						size = 16;
						break;
					case MaterialAllSizes.Medium:
						size = 24;
						break;
					case MaterialAllSizes.Large:
						size = 32;
						break;
					case MaterialAllSizes.XLarge:
						size = 40;
						break;
					case MaterialAllSizes.XXLarge:
						size = 48;
						break;
					case MaterialAllSizes.XXXLarge:
						size = 56;
						break;
				}
			}
			return size;
		}
	}
}
