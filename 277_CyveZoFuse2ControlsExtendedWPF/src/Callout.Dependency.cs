/*
 * Declares the Callout's bindable settings: a border style, the side the pointer sits on, the
 * pointer's size and position as fractions of the control, a visibility and a content element.
 * Changes to the border style, the direction and both ratios call UpdateCalloutNeeded to lay the
 * pointer out again, and both ratios are clamped to 0..1 before that.
 */
using System.Windows;
using CyveZo.Fuse2.Controls.Extended.WPF.Common;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
	public partial class Callout
	{
		public static readonly DependencyProperty BorderStyleProperty = DependencyProperty.Register("BorderStyle", typeof(Style), typeof(Callout), new PropertyMetadata(null, OnUpdateCalloutNeeded));
		public Style BorderStyle
		{
			get { return (Style)GetValue(Callout.BorderStyleProperty); }
			set { SetValue(Callout.BorderStyleProperty, value); }
		}

		public static readonly DependencyProperty CalloutDirectionProperty = DependencyProperty.Register("CalloutDirection", typeof(CalloutDirections), typeof(Callout),
			new FrameworkPropertyMetadata(CalloutDirections.Left, OnUpdateCalloutNeeded));
		public CalloutDirections CalloutDirection
		{
			get { return (CalloutDirections)GetValue(Callout.CalloutDirectionProperty); }
			set { SetValue(Callout.CalloutDirectionProperty, value); }
		}

		/// <summary>
		/// Has no change callback, so setting it does not re-run the pointer layout.
		/// </summary>
		public static readonly DependencyProperty CalloutVisibilityProperty = DependencyProperty.Register("CalloutVisibility", typeof(Visibility), typeof(Callout),
			new FrameworkPropertyMetadata(Visibility.Visible));
		public Visibility CalloutVisibility
		{
			get { return (Visibility)GetValue(Callout.CalloutVisibilityProperty); }
			set { SetValue(Callout.CalloutVisibilityProperty, value); }
		}

		/// <summary>
		/// Fraction of the edge length the pointer spans; the default 0.25 on a Left callout 200
		/// high gives a pointer 50 high.
		/// </summary>
		public static readonly DependencyProperty SizeRatioProperty = DependencyProperty.Register("SizeRatio", typeof(double), typeof(Callout), new FrameworkPropertyMetadata(0.25, OnUpdateCalloutNeeded, CoerceRatio));
		public double SizeRatio
		{
			get { return (double)GetValue(Callout.SizeRatioProperty); }
			set { SetValue(Callout.SizeRatioProperty, value); }
		}

		/// <summary>
		/// Fraction along the free run of the edge where the pointer sits; 0 puts it at the start,
		/// 1 at the far end.
		/// </summary>
		public static readonly DependencyProperty PositionRatioProperty = DependencyProperty.Register("PositionRatio", typeof(double), typeof(Callout), new FrameworkPropertyMetadata(0.5, OnUpdateCalloutNeeded, CoerceRatio));
		public double PositionRatio
		{
			get { return (double)GetValue(Callout.PositionRatioProperty); }
			set { SetValue(Callout.PositionRatioProperty, value); }
		}

		/// <summary>
		/// Shared by four properties; the layout step does nothing until the control is loaded, so
		/// values set earlier are applied by the Loaded handler.
		/// </summary>
		private static void OnUpdateCalloutNeeded(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var callout = (Callout)d;
			callout.UpdateCalloutNeeded();
		}

		/// <summary>
		/// Clamps into [0,1], so -0.3 becomes 0 and 1.7 becomes 1; a NaN fails both tests and comes
		/// back unchanged.
		/// </summary>
		public static object CoerceRatio(DependencyObject d, object value)
		{
			var callout = (Callout)d;
			var ratio = (double)value;
			if (ratio < 0)
			{
				ratio = 0;
			}
			else if (ratio > 1)
			{
				ratio = 1;
			}
			return ratio;
		}

		/// <summary>
		/// No callback here either, so swapping the content does not touch the pointer layout.
		/// </summary>
		public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(FrameworkElement), typeof(Callout), new FrameworkPropertyMetadata(null));

		public FrameworkElement Content
		{
			get { return (FrameworkElement)GetValue(Callout.ContentProperty); }
			set { SetValue(Callout.ContentProperty, value); }
		}
	}
}
