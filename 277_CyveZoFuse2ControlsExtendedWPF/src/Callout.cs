/*
 * Callout is a templated control that places a pointer grid beside a content border. After the
 * template supplies a Border and a Grid, UpdateCalloutNeeded sizes the pointer grid from
 * SizeRatio, slides it along one edge by PositionRatio and insets the border so the pointer sits
 * outside it. The layout is recomputed on load, on each size change and whenever a dependency
 * property with a callback changes; before Loaded it does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CyveZo.Fuse2.Controls.Extended.WPF.Common;

// ReSharper disable once CheckNamespace
namespace CyveZo.Fuse2.Controls.Extended.WPF
{
	[TemplatePart(Name = PART_RootPanel, Type = typeof(Border))]
	[TemplatePart(Name = PART_PathPanel, Type = typeof(Grid))]
	public partial class Callout : Control
	{
		#region constructor:
		static Callout()
		{
			// Makes WPF look up the default style keyed by Callout's type rather than Control's.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Callout), new FrameworkPropertyMetadata(typeof(Callout)));
		}

		public Callout()
		{
			// These fix the pointer's aspect: the short side is 30/100 of the long side, whatever
			// length SizeRatio gives.
			_PathLong = 100;
			_PathShort = 30;
			Loaded += Callout_Loaded;
		}

		#endregion
		#region private fields

		private const string PART_RootPanel = "PART_RootPanel";
		private const string PART_PathPanel = "PART_PathPanel";

		private readonly double _PathLong;
		private readonly double _PathShort;

		private Border _RootPanel;
		private Grid _PathPanel;

		private void Callout_Loaded(object sender, RoutedEventArgs e)
		{
			this.UpdateCalloutNeeded();
		}

		#endregion
		#region protected methods:


		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The as-casts leave a field null when the part is missing or has another type, and
			// UpdateCalloutNeeded uses both, so the template has to supply them.
			this._RootPanel = this.Template.FindName(PART_RootPanel, this) as Border;
			this._PathPanel = this.Template.FindName(PART_PathPanel, this) as Grid;
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);

			// Pointer size and offset are fractions of ActualWidth and ActualHeight, so every
			// resize has to recompute them.
			this.UpdateCalloutNeeded();
		}

		#endregion

		private void UpdateCalloutNeeded()
		{
			// Skipped until loaded; Callout_Loaded runs it once at that point.
			if (this.IsLoaded)
			{
				var hAlignment = HorizontalAlignment.Stretch;
				var vAlignment = VerticalAlignment.Stretch;
				var translate = new TranslateTransform();
				var borderMargin = new Thickness();
				var pathMargin = new Thickness();

				// For a direction other than the four handled below, everything keeps these
				// defaults: zero size, zero margins, stretched alignment and no offset.
				var pathSize = new Size();

				if (this.CalloutDirection == CalloutDirections.Left || this.CalloutDirection == CalloutDirections.Right)
				{
					var height = this.ActualHeight * this.SizeRatio;
					// Example: ActualHeight 200 and SizeRatio 0.25 give height 50 and width 50 /
					// 100 * 30 = 15.
					pathSize = new Size(height / _PathLong * _PathShort, height);
					// The free run leaves room for the pointer plus a quarter of its length: (200
					// - 50 - 12.5) * 0.5 = 68.75 at the default PositionRatio.
					translate.Y = (this.ActualHeight - height - height * 0.25) * this.PositionRatio;

					vAlignment = VerticalAlignment.Top;
					if (this.CalloutDirection == CalloutDirections.Left)
					{
						hAlignment = HorizontalAlignment.Left;
						// The corner radii keep the pointer grid clear of the border's rounded
						// corners on that side.
						pathMargin.Top = _RootPanel.CornerRadius.TopLeft;
						pathMargin.Bottom = _RootPanel.CornerRadius.BottomLeft;

						// Insets the border by the pointer's width less the border thickness, so
						// the pointer overlaps the border line: 15 - 1 = 14.
						borderMargin.Left = pathSize.Width - _RootPanel.BorderThickness.Left;
					}
					else
					{
						hAlignment = HorizontalAlignment.Right;
						pathMargin.Top = _RootPanel.CornerRadius.TopRight;
						pathMargin.Bottom = _RootPanel.CornerRadius.BottomRight;

						borderMargin.Right = pathSize.Width - _RootPanel.BorderThickness.Right;
					}
				}
				else if (this.CalloutDirection == CalloutDirections.Top || this.CalloutDirection == CalloutDirections.Bottom)
				{
					var width = this.ActualWidth * this.SizeRatio;
					pathSize = new Size(width, width / _PathLong * _PathShort);
					// Same scheme as the vertical case, with width running along the edge; the
					// grid is left-aligned and moved right by the translate.
					translate.X = (this.ActualWidth - width - width * 0.25) * this.PositionRatio;

					hAlignment = HorizontalAlignment.Left;
					if (this.CalloutDirection == CalloutDirections.Top)
					{
						vAlignment = VerticalAlignment.Top;
						pathMargin.Left = _RootPanel.CornerRadius.TopLeft;
						pathMargin.Right = _RootPanel.CornerRadius.TopRight;

						borderMargin.Top = pathSize.Height - _RootPanel.BorderThickness.Top;
					}
					else
					{
						vAlignment = VerticalAlignment.Bottom;
						pathMargin.Left = _RootPanel.CornerRadius.BottomLeft;
						pathMargin.Right = _RootPanel.CornerRadius.BottomRight;

						borderMargin.Bottom = pathSize.Height - _RootPanel.BorderThickness.Bottom;
					}
				}

				// Each call rebuilds every margin from zero, so switching direction clears the
				// inset left on the previous side.
				this._RootPanel.Margin = borderMargin;

				this._PathPanel.Margin = pathMargin;
				this._PathPanel.Width = pathSize.Width;
				this._PathPanel.Height = pathSize.Height;
				this._PathPanel.HorizontalAlignment = hAlignment;
				this._PathPanel.VerticalAlignment = vAlignment;
				this._PathPanel.RenderTransform = translate;
			}
		}
	}
}
