using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace CyveZo.Fuse2.Controls.Extended.WPF
	{    
	#region TickBarTimeline
		/// <summary>
		/// Renders a timeline based on the TickBar.
		/// Can be used, just like any other FrameworkElement,  also in XAML.
		/// </summary>
		public class TickBarTimeline : TickBar
		{  
		#region public dependency properties
		/// <summary>
		/// The frequency of the major count ticks <see cref="MajorTickFrequencyProperty"/>
		/// </summary>
		public static readonly DependencyProperty MajorTickFrequencyProperty = 
         DependencyProperty.Register( 
            "MajorTickFrequency", 
            typeof( double ), 
            typeof( TickBarTimeline ), 
            new PropertyMetadata( 
               (double)7d, 
               null, 
               new CoerceValueCallback( CoerceMajorTickFrequency) ) );

		/// <summary>
		/// Gets or sets the major tick frequency.
		/// </summary>
		public double MajorTickFrequency
			{
			get
				{
				return (double)GetValue(MajorTickFrequencyProperty);
				}
			set
				{
				SetValue(MajorTickFrequencyProperty, value);
				}
			}

		/// <summary>
		/// Accepts a positive major tick frequency, otherwise keeps the current one.
		/// </summary>
		/// <param name="d">Dependency object to be coerced</param>
		/// <param name="value">boxed Value</param>
		/// <returns>boxed Major tick frequency to be used.</returns>
		public static object CoerceMajorTickFrequency(DependencyObject d, object value)
			{
			TickBarTimeline s = (TickBarTimeline)d;
			double newvalue = (double)value;

			// Zero, negative and NaN values all fail this test, so the previous value is kept and
			// a non-positive frequency is never stored.
			return newvalue > 0 ? newvalue : s.MajorTickFrequency;
			}
		
		/// <summary>
		/// The length of the major count ticks <see cref="MajorTickLengthProperty"/>
		/// </summary>
		public static readonly DependencyProperty MajorTickLengthProperty = 
			DependencyProperty.Register( 
			"MajorTickLength", 
			typeof( double ), 
			typeof( TickBarTimeline ), 
			new PropertyMetadata( 
			8.0, 
			null, 
			new CoerceValueCallback(CoerceMajorTickLength)));
		/// <summary>
		/// Gets or sets the length of the major ticks.
		/// </summary>
		public double MajorTickLength
			{
			get
				{
				return (double)GetValue(MajorTickLengthProperty);
				}
			set
				{
				SetValue(MajorTickLengthProperty, value);
				}
			}

		/// <summary>
		/// Accepts a positive major tick length, otherwise keeps the current one.
		/// </summary>
		/// <param name="d">Dependency object to be coerced</param>
		/// <param name="value">boxed Value</param>
		/// <returns>boxed Major tick length to be used.</returns>
		public static object CoerceMajorTickLength(DependencyObject d, object value)
			{
			TickBarTimeline s = (TickBarTimeline)d;
			double newvalue = (double)value;

			// As with the frequency, zero, negative and NaN lengths leave the current length in
			// place.
			return newvalue > 0 ? newvalue : s.MajorTickLength;
			}
		
		/// <summary>
		/// Length of the smaller (minor) ticks <see cref="MinorTickLengthProperty"/>
		/// </summary>
		public static readonly DependencyProperty MinorTickLengthProperty = 
			DependencyProperty.Register( 
			"MinorTickLength", 
			typeof( double ), 
			typeof( TickBarTimeline ), 
			new PropertyMetadata(
			4.0,
			null,
			new CoerceValueCallback(CoerceMinorTickLength)));
		
		/// <summary>
		/// Gets or sets the length of the smaller ticks.
		/// </summary>
		public double MinorTickLength
			{
			get
				{
				return (double)GetValue(MinorTickLengthProperty);
				}
			set
				{
				SetValue(MinorTickLengthProperty, value);
				}
			}

		/// <summary>
		/// Accepts a positive minor tick length, otherwise keeps the current one.
		/// </summary>
		/// <param name="d">Dependency object to be coerced</param>
		/// <param name="value">boxed Value</param>
		/// <returns>boxed Minor tick length to be used.</returns>
		public static object CoerceMinorTickLength(DependencyObject d, object value)
			{
			TickBarTimeline s = (TickBarTimeline)d;
			double newvalue = (double)value;

			// Zero, negative and NaN lengths keep the current minor length.
			return newvalue > 0 ? newvalue : s.MinorTickLength;
			}

		/// <summary>
		/// major tick brush <see cref="MajorTickBrushProperty"/>
		/// </summary>
		public static readonly DependencyProperty MajorTickBrushProperty = 
			DependencyProperty.Register(
			"MajorTickBrush", 
			typeof( SolidColorBrush ), 
			typeof(TickBarTimeline), 
			new UIPropertyMetadata( 
			new SolidColorBrush(Color.FromArgb(255,128, 128, 128))));

		/// <summary>
		/// Gets the brush of the major tick.
		/// </summary>
		public SolidColorBrush MajorTickBrush
			{
			get
				{
				return (SolidColorBrush)GetValue(MajorTickBrushProperty);
				}
			set
				{
				SetValue(MajorTickBrushProperty, value);
				}
			}
		/// <summary>
		/// minor tick brush <see cref="MinorTickBrushProperty"/>
		/// </summary>
		public static readonly DependencyProperty MinorTickBrushProperty = DependencyProperty.Register(
			"MinorTickBrush", 
			typeof( SolidColorBrush ), 
			typeof(TickBarTimeline), 
			new UIPropertyMetadata( 
			new SolidColorBrush(Color.FromArgb(255,221, 221, 221))));

		/// <summary>
		/// Gets the brush of the minor tick.
		/// </summary>
		public SolidColorBrush MinorTickBrush
			{
			get
				{
				return (SolidColorBrush)GetValue(MinorTickBrushProperty);
				}
			set
				{
				SetValue(MinorTickBrushProperty, value);
				}
			}
		#endregion public dependency properties

		/// <summary>
		/// This is how the DefaultStyleKey property is initialized.
		/// </summary>
		static TickBarTimeline()
			{     
			//This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TickBarTimeline), new FrameworkPropertyMetadata(typeof(TickBarTimeline)));
			}

		/// <summary>
		/// Simple Constructor.
		/// </summary>
		public TickBarTimeline()
			{
			}

		/// <summary>
		/// Renders Timeline
		/// </summary>
		/// <param name="dc">DrawingContext object</param>
		/// <remarks>
		/// Directs the drawing of the Timeline and its elements. <para/>
		/// Edge markers are drawn at both ends, and major ticks are drawn wherever the tick offset is a multiple of "MajorTickFrequency".<para/>
		/// The tick density is taken into account, by the timeline, so that not too many ticks are displayed.<para/>
		/// </remarks>
		protected override void OnRender(DrawingContext dc)
			{
      // This is a working copy of the size. One dimension is reduced by ReservedSpace below, while
      // ActualWidth and ActualHeight are still used for the final guidelines.
      System.Windows.Size s = new Size(ActualWidth, ActualHeight);           

			// Ticks are placed by their offset from Minimum, not by their absolute value.
			double range = Maximum - Minimum;
			// various screen and layout measurements
			double tickY = 0.0;           // Start of ticks
			double logicalToPhysical = 1.0;  // logical unit length to physical scale
			double dlogicalToPhysical = 1.0; // same scale in device independent units
			Point startPoint = new Point(0, 0);
			Point paletteStartPoint = new Point(0, 0);
			// Half the reserved space goes before the first edge marker and half after the last.
			// For example, width 200 and ReservedSpace 20 put the markers at 10 and 190.
			double offset = ReservedSpace * 0.5;
			switch (Placement)
				{
				case TickBarPlacement.Top:
					s.Width = s.Width - ReservedSpace;
					tickY = -s.Height;
					startPoint = new Point(offset, 0);
					paletteStartPoint = new Point(offset + s.Width, s.Height);
					// This is pixels per logical unit. For example, 180 units of width over a
					// range of 60 gives 3.
					logicalToPhysical = s.Width / range;
					dlogicalToPhysical = 1.0;
					break;
				case TickBarPlacement.Bottom:
					s.Width = s.Width - ReservedSpace;
					tickY = (s.Height);
					startPoint = new Point(offset, 0);
					paletteStartPoint = new Point(offset + s.Width, 0);
					logicalToPhysical = s.Width / range;
					dlogicalToPhysical = 1.0;
					break;
				case TickBarPlacement.Left:
					s.Height = s.Height - ReservedSpace;
					tickY = -s.Width;
					startPoint = new Point(0, s.Height + ReservedSpace*.5);
					paletteStartPoint = new Point(s.Width, ReservedSpace*.5);
					// Vertical placements use a negative scale, so offsets step upward from
					// startPoint.Y.
					logicalToPhysical = s.Height / range * (-1.0);
					dlogicalToPhysical = -1.0;
					break;
				case TickBarPlacement.Right:
					s.Height = s.Height - ReservedSpace;
					tickY = (s.Width);
          startPoint = new Point(0, s.Height + offset);
          paletteStartPoint = new Point(0, offset);
					logicalToPhysical = s.Height / range * (-1.0);
					dlogicalToPhysical = -1.0;
					break;
				default:
					break;
				}
			// Reverse the layout?
			if (IsDirectionReversed)
				{
				// Reversing flips the sign of the scale and swaps the start and end points, so
				// offsets are measured from the opposite end.
				dlogicalToPhysical = -dlogicalToPhysical;
				logicalToPhysical *= -1.0;
				Point temp = startPoint;
				startPoint = paletteStartPoint;
				paletteStartPoint = temp;
				}

			// Create pens
			Pen majorPen = new Pen(MajorTickBrush, 1.0);
			Pen minorPen = new Pen(MinorTickBrush, 1.0);

			// If we're snapping to pixels
			bool snapping = SnapsToDevicePixels;
			// Guidelines are only collected when snapping. Otherwise both collections stay null
			// and are never touched.
			DoubleCollection xGuide = (snapping) ? new DoubleCollection() : null;
			DoubleCollection yGuide = (snapping) ? new DoubleCollection() : null;

			int majorTickStep = Math.Max(1, (Int32)MajorTickFrequency);
			if (Placement == TickBarPlacement.Left || Placement == TickBarPlacement.Right)
				{
				double tickFrequency = TickFrequency;

				// Limit the tick density if tick spacing is positive
				if (tickFrequency > 0)
					{
					// This is the smallest step that keeps ticks at least one device-independent
					// unit apart. For example, a range of 1000 over a height of 200 raises a
					// TickFrequency of 1 to 5.
					double densityFrequency = (Maximum - Minimum) / s.Height;

					if (tickFrequency < densityFrequency)
						tickFrequency = densityFrequency;
					}

				// Draw left edge and right edge vertical tick markers
				dc.DrawLine(majorPen, startPoint, new Point(startPoint.X + MajorTickLength, startPoint.Y));
				dc.DrawLine(majorPen, new Point(startPoint.X, paletteStartPoint.Y), new Point(startPoint.X + MajorTickLength, paletteStartPoint.Y));
				if (snapping)
					{
					xGuide.Add(startPoint.X);
					// The half-unit shift puts the guideline on the edge of the 1-unit pen, so the
					// line fills exactly one device pixel instead of blurring across two.
					yGuide.Add(startPoint.Y - 0.5);

					xGuide.Add(startPoint.X + ( MajorTickLength ));
					yGuide.Add(paletteStartPoint.Y - 0.5);

					xGuide.Add(startPoint.X + ( MinorTickLength ));
					}

				// Generate tick geometry if tick spacing is positive
				if (tickFrequency > 0)
					{
					// The loop starts one step in and stops before range, so the edge markers
					// drawn above are not drawn again.
					for (double tickOffset = tickFrequency; tickOffset < range; tickOffset += tickFrequency)
						{
						double physicalOffset = tickOffset * logicalToPhysical + startPoint.Y;

						Int32 quotient;
						// Both operands are truncated to integers. With TickFrequency 1 and
						// MajorTickFrequency 7, major ticks fall at offsets 7, 14 and 21. A
						// frequency of 7.9 acts as 7, and an offset of 7.5 counts as 7.
						quotient = (Int32)tickOffset % majorTickStep;
						if (quotient == 0)
							{
              dc.DrawLine(majorPen, new Point(startPoint.X, physicalOffset), new Point(startPoint.X + MajorTickLength, physicalOffset));
							}

						if (snapping)
							{
							// Every tick offset gets a guideline, including offsets that draw no
							// major line.
							yGuide.Add(physicalOffset - 0.5);
							}
						}
					}
				}
			else // placement == top or bottom
				{
				double tickFrequency = TickFrequency;

				// Limit the tick density if tick spacing is positive.
				if (tickFrequency > 0)
					{
					// This is the same density limit as the vertical case, measured against the
					// reduced width.
					double densityFrequency = (Maximum - Minimum) / s.Width;

					if (tickFrequency < densityFrequency)
						tickFrequency = densityFrequency;
					}

				// Draw left edge and right edge vertical tick markers
				dc.DrawLine(majorPen, startPoint, new Point(startPoint.X, startPoint.Y + MajorTickLength));
				dc.DrawLine(majorPen, new Point(paletteStartPoint.X, startPoint.Y), new Point(paletteStartPoint.X, startPoint.Y + MajorTickLength));

				if (snapping)
					{
					xGuide.Add(startPoint.X - 0.5);
					yGuide.Add(startPoint.Y);

					xGuide.Add(startPoint.X - 0.5);
					yGuide.Add(paletteStartPoint.Y + MajorTickLength);

					yGuide.Add(paletteStartPoint.Y + ( MinorTickLength));
					}

				// Generate tick geometry if tick spacing is positive
				if (tickFrequency > 0)
					{
					for (double tickOffset = tickFrequency; tickOffset < range; tickOffset += tickFrequency)
						{
						double physicalOffset = tickOffset * logicalToPhysical + startPoint.X;

						Int32 quotient;
						// The same integer truncation applies here as in the vertical loop.
						quotient = (Int32)tickOffset % majorTickStep;
						if (quotient == 0)
							{
							dc.DrawLine(majorPen, new Point(physicalOffset, startPoint.Y), new Point(physicalOffset, startPoint.Y + MajorTickLength));
							}

						if (snapping)
							{
							xGuide.Add(physicalOffset - 0.5);
							}
						}
					}
				}
			if (snapping)
				{
				// The full control bounds close both guideline sets.
				xGuide.Add(ActualWidth);
				yGuide.Add(ActualHeight);

				// These are assigned after all drawing, so the guidelines match the ticks just
				// emitted.
				VisualXSnappingGuidelines = xGuide;
				VisualYSnappingGuidelines = yGuide;
				}

			// This is called last, so anything the base TickBar draws lands on top of these ticks.
			base.OnRender(dc);
			}
		

		}
	#endregion
	}
