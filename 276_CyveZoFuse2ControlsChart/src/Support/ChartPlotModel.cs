using CyveZo.Fuse2.Common;
using CyveZo.Fuse2.Controls.Chart.Series;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace CyveZo.Fuse2.Controls.Chart.Support {
	public class ChartPlotModel : PlotModel {
		#region Constants

		private const double MinFontSize = 8;
		/// <summary>
		/// Refreshes wait 50 ms so that a burst of mouse events leads to one redraw.
		/// </summary>
		private const int REFRESH_DEBOUNCE_TIMEOUT = 50;

		#endregion

		#region Events

		/// <summary>
		/// The function that determines if the point is to be plotted based on custom conditional logic.
		/// </summary>
		internal Func<DataPoint, bool> CanPlotPoint { get; set; } = new Func<DataPoint, bool> (x => { return true; });

		/// <summary>
		/// Function that determines iF the chart is in edit mode.
		/// </summary>
		internal Func<bool> CanHandleClick { get; set; } = new Func<bool>(() => { return false; });

		/// <summary>
		/// The function that updates a series with the new plotted point.
		/// This can be applied to a single or all series in the plot.
		/// </summary>
		internal Func<LineSeries, DataPoint, DataPoint?> PreviewAddPoint { get; set; } = new Func<LineSeries, DataPoint, DataPoint?>((s, d) => { return d; }) ;

		/// <summary>
		/// The amount of milliseconds to wait before the plot is actually refreshed.
		/// This is on by default, but the value can be set to 0 to disable it.
		/// </summary>
		internal int RefreshDebounceTimeout { get; set; } = REFRESH_DEBOUNCE_TIMEOUT;

		#endregion

		#region Fields

		//Debounce actions are great for events which are called multiple times, allowing you to wait for the user to finish the action before executing the code.
		//In this case, any mouse actions that would force redrawing the chart.
		private readonly ActionHelper _RefreshHelper = new ActionHelper();
		private readonly ActionHelper _RefreshWithUpdateActionHelper = new ActionHelper();

		private bool _IsPlottable;
		private Action _UpdatedAction;
		private double _MaxFontSize;

		#endregion

		#region Constructor

		internal ChartPlotModel(bool isPlottable = false, Action updatedAction = null) {
			_IsPlottable = isPlottable;
			_UpdatedAction = updatedAction;
			// The Y limits start unbounded, so GetPointInBounds clamps nothing until a caller
			// narrows them.
			MinimumYPlotPoint = double.MinValue;
			MaximumYPlotPoint = double.MaxValue;
			IsLegendVisible = false;
			// The left and bottom margins leave room for the axis labels.
			PlotMargins = new OxyThickness(32, 0, 0, 32);
		}

		#endregion

		#region Properties

		private double MaxFontSize {
			get {
				// The first call records the font size as it was at that point. Later calls return
				// that value even after UpdateFontAndMarkerSize has shrunk DefaultFontSize, so the
				// font can scale back up.
				if (_MaxFontSize == 0) {
					_MaxFontSize = DefaultFontSize;
				}

				return _MaxFontSize;
			}
		}

		internal LineSeries CurrentSeries { get; set; }
		internal double MinimumYPlotPoint { get; set; }
		internal double MaximumYPlotPoint { get; set; }
		internal bool CanExecuteUpdateAction { get; set; }

		/// <summary>
		/// Left mouse button event handling.
		/// </summary>
		internal Action<OxyMouseDownEventArgs> MouseDownAction { get; set; }

		/// <summary>
		/// Frequency Axis object.
		/// </summary>
		internal FrequencyAxis XAxis => GetAxis(typeof(FrequencyAxis)) as FrequencyAxis;

		/// <summary>
		/// Unit Axis (ie DecibelAxis) object.
		/// </summary>
		internal DecibelAxis YAxis => GetAxis(typeof(DecibelAxis)) as DecibelAxis;

		/// <summary>
		/// Plot Updating event handler.
		/// </summary>
		internal Action UpdatingAction { get; set; }

		/// <summary>
		/// Plot Rendered event handler.
		/// </summary>
		internal Action RenderedAction { get; set; }

		/// <summary>
		/// Mouse move event handling.
		/// </summary>
		internal Action<DataPoint> MouseMoveAction { get; set; }

		/// <summary>
		/// Right mouse button event handling.
		/// </summary>
		internal Action<DataPoint> RightClickAction { get; set; }

		/// <summary>
		/// For Plotting Chart, notifies that the line series was appropriately plotted.
		/// </summary>
		internal Action<LineSeries, DataPoint> PointAddedForSeriesAction { get; set; }

		#endregion                      

		#region Ovewridable methods

		/// <summary>
		/// Pseudo-override method that is executed when mouse button is pressed down.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected override void OnMouseDown(object sender, OxyMouseDownEventArgs e) {
			base.OnMouseDown(sender, e);
			MouseDownAction?.Invoke(e);
		}

		/// <summary>
		/// Mouse moves event handling
		/// </summary>
		protected override void OnMouseMove(object sender, OxyMouseEventArgs e) {
			base.OnMouseMove(sender, e);

			DataPoint dataPoint = GetAdjustedPoint(e.Position.X, e.Position.Y);
			MouseMoveAction?.Invoke(dataPoint);

			// Mouse moves only add or edit points while the chart is in edit mode. Dragging with
			// the left button held adds a point at every snapped position passed over.
			if (CanHandleClick.Invoke()) {
				CanExecuteUpdateAction = true;

				//Left Mouse button event handling.
				if (Mouse.LeftButton == MouseButtonState.Pressed) {
					DrawPoint(e.Position.X, e.Position.Y);
				} else if (Mouse.RightButton == MouseButtonState.Pressed) {    //Ctrl+Click will also register as Mouse.RightButton == MouseButtonState.Pressed.
					RightClickAction?.Invoke(dataPoint);
				}
			}
		}

		/// <summary>
		/// Fires when the Plot is updated.
		/// </summary>
		protected override void OnUpdating() {
			base.OnUpdating();
			UpdatingAction?.Invoke();
		}

		/// <summary>
		/// Implement this to perform updates when the plot has been rendered.
		/// </summary>
		protected override void OnUpdated() {
			base.OnUpdated();

			// The updated callback runs only after a mouse edit, or a refresh asked for it, has
			// set CanExecuteUpdateAction.
			if (CanExecuteUpdateAction) {
				_UpdatedAction?.Invoke();
			}
		}

		/// <summary>
		/// Renders the override.
		/// </summary>
		/// <param name="rc">The rc.</param>
		/// <param name="rect">The rect.</param>
		protected override void RenderOverride(IRenderContext rc, OxyRect rect) {
			base.RenderOverride(rc, rect);
			RenderedAction?.Invoke();
		}

		#endregion

		#region internal methods
		
		/// <summary>
		/// Refreshes the plot model.
		/// </summary>
		/// <param name="executeUpdateAction">if set to <c>true</c> [execute update action].</param>
		internal void Refresh(bool executeUpdateAction = false) {
			//This is required because the events that call this method can occur on a different thread, usually TCP, causing exceptions when calling.
			Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

			// Refreshes with and without the update action use separate debouncers. A burst of one
			// kind never swallows a pending refresh of the other kind.
			if (executeUpdateAction) {
				_RefreshWithUpdateActionHelper.Debounce(RefreshDebounceTimeout, p => {
					dispatcher.BeginInvoke(new Action(() => {
						CanExecuteUpdateAction = executeUpdateAction;
						//Invalidates the plot and sets it to update the data
						InvalidatePlot(true);
					}));
				}, null);
			} else {
				_RefreshHelper.Debounce(RefreshDebounceTimeout, p => {
					dispatcher.BeginInvoke(new Action(() => {
						CanExecuteUpdateAction = executeUpdateAction;
						//Invalidates the plot and sets it to update the data
						InvalidatePlot(true);
					}));
				}, null);
			}
		}

		/// <summary>
		/// Based on raw x, y coordinates, return an adjusted point.
		/// </summary>
		/// <param name="screenX"></param>
		/// <param name="screenY"></param>
		/// <returns></returns>
		internal DataPoint GenerateNewDataPoint(double screenX, double screenY) {
			// If either axis is missing, the result is (0, 0).
			double x = 0, newY = 0;

			if (XAxis != null && YAxis != null) {
				DataPoint plotPoint = XAxis.InverseTransform(screenX, screenY, YAxis);

				//Calculate Y value
				double y = Math.Round(plotPoint.Y / 5, MidpointRounding.AwayFromZero) * 5d;
				newY = y > YAxis.Maximum ? YAxis.Maximum : y < YAxis.Minimum ? YAxis.Minimum : y;

				//Get X
				//Determine how to snap to a point. This will also affect the data that gets persisted for plottable charts.
				if (plotPoint.X < 1000) {
					x = Math.Round(plotPoint.X / 125, MidpointRounding.AwayFromZero) * 125;
				} else {
					x = Math.Round(plotPoint.X / 100, MidpointRounding.AwayFromZero) * 100;
				}
			}

			return new DataPoint(x, newY);
		}

		/// <summary>
		/// Includes the point in the specified series and updates both the series and plot for the new data.
		/// Returns true if a point is added to the series.
		/// </summary>
		/// <param name="series"></param>
		/// <param name="dataPoint"></param>
		/// <returns></returns>
		internal bool IncludePointInSeries(LineSeries series, DataPoint dataPoint) {
			bool addedPoint = false;

			// Without a series, or if PreviewAddPoint returns null, nothing is added and the
			// result is false. PreviewAddPoint may also replace the point.
			DataPoint? newPoint = series != null ? PreviewAddPoint.Invoke(series, dataPoint) : null;

			if (newPoint.HasValue) {
				dataPoint = newPoint.Value;

				int index = series?.Points.FindIndex(p => p.X.Equals(dataPoint.X)) ?? -1;

				// A point at an existing frequency replaces the old one instead of adding a
				// duplicate.
				if (index >= 0) {
					series.Points[index] = dataPoint;
					addedPoint = true;
				} else {
					// The new point goes after the last point with a smaller X, which keeps Points
					// sorted by X. If every point lies to its right, the index is -1 and the point
					// goes first.
					int indexBefore = series?.Points.FindLastIndex(p => p.X < dataPoint.X) ?? -1;

					series?.Points.Insert(indexBefore + 1, dataPoint);

					addedPoint = true;
				}
			}

			return addedPoint;
		}

		/// <summary>
		/// Get the axis of the specified axis type.
		/// </summary>
		/// <param name="axisType"></param>
		/// <returns></returns>
		internal Axis GetAxis(Type axisType) {
			// The type must match exactly, so subclasses of the requested axis type are not found.
			return Axes.FirstOrDefault(x => x.GetType().Equals(axisType));
		}

		/// <summary>
		/// Returns a point that is based on chart minimum and maximum y values.
		/// </summary>
		/// <param name="dataPoint"></param>
		/// <returns></returns>
		private DataPoint GetPointInBounds(DataPoint dataPoint) {
			double y = dataPoint.Y;

			// Y is clamped to MinimumYPlotPoint and MaximumYPlotPoint. X is left as it is.
			if (dataPoint.Y < MinimumYPlotPoint) {
				y = MinimumYPlotPoint;
			}

			if (dataPoint.Y > MaximumYPlotPoint) {
				y = MaximumYPlotPoint;
			}

			return new DataPoint(dataPoint.X, y);
		}

		/// <summary>
		/// Based on x,y coordinates, return an adjusted point.
		/// </summary>
		/// <param name="mouseX"></param>
		/// <param name="mouseY"></param>
		/// <returns></returns>
		private DataPoint GetAdjustedPoint(double mouseX, double mouseY) {
			return GetAdjustedPoint(GenerateNewDataPoint(mouseX, mouseY));
		}

		/// <summary>
		/// Draws the point. The drawing process includes adjusting the point both on the viewport where it was clicked
		/// as well as within constraints for plotting.
		/// </summary>
		/// <param name="mouseX"></param>
		/// <param name="mouseY"></param>
		private void DrawPoint(double mouseX, double mouseY) {
			//This is 'unadjusted'. There may not be a point where the mouse click is, so we need to do the snapping on our own.
			DataPoint dataPoint = GetAdjustedPoint(mouseX, mouseY);

			if (CanPlotPoint(dataPoint)) {
				//Get just the 'current series', which would be, for instance, left audiogram or right audiogram
				LineSeries series = Series.FirstOrDefault(x => x.Equals(CurrentSeries)) as LineSeries;
				bool pointWasAdded = IncludePointInSeries(series, dataPoint);

				//Notify - the event will handle what happens next.
				if (pointWasAdded) {
					PointAddedForSeriesAction?.Invoke(series, dataPoint);
					InvalidatePlot(true);
				}
			}
		}

		/// <summary>
		/// Based on the scree space (as independent variables), return an adjusted (snapped) point.
		/// Applications of this method include showing edit indicators on the screen that are based on the
		/// adjusted values.
		/// </summary>
		/// <param name="screenX"></param>
		/// <param name="screenY"></param>
		/// <returns></returns>
		public DataPoint GenerateAdjustedPoint(double screenX, double screenY) {
			DataPoint point = GetAdjustedPoint(GenerateNewDataPoint(screenX, screenY));
			return point;
		}

		/// <summary>
		/// Gets an adjusted point.
		/// If the point represents a touchscreen audiogram and a frequency along the X axis, snap to a frequency if close enough.
		/// Also, if the point is close to the max or min Frequency or to the max or min Decibel value exceeding those values,
		/// snap to the extreme value.
		/// Lastly, if the y value is outside the range of what the facade curves can support, snap to that.  Exception: the orientation curve's y point
		/// does not get snapped, because it represents a Direction.
		/// </summary>
		/// <param name="dataPoint">The data point.</param>
		private DataPoint GetAdjustedPoint(DataPoint dataPoint) {
			DataPoint point = dataPoint;

			if (XAxis != null) {
				double leftBound, rightBound;

				if (dataPoint.X > XAxis.Maximum) {
					// Points beyond either end of the axis collapse to that end.
					leftBound = rightBound = XAxis.Maximum;
				} else if (dataPoint.X < XAxis.Minimum) {
					leftBound = rightBound = XAxis.Minimum;
				} else {
					//Find exact matches below and above the datapoint's X value. Note that these can be null, hence the need for 'Or Default' in the function. If they are null or equal, the data will not get snapped.
					leftBound = XAxis.MergedPlotFrequencies.LastOrDefault(x => x <= dataPoint.X);
					rightBound = XAxis.MergedPlotFrequencies.FirstOrDefault(x => x >= dataPoint.X);
				}

				//At this point, we logically determine the closest point out of the two boundaries. If the datapoint X Value is the same as one of the bounds, then no change to the point occurs.
				double x = dataPoint.X - leftBound < rightBound - dataPoint.X ? leftBound : rightBound;

				//If the datapoint X value does not exactly match what is in the dictionary, update the point to the closest value.
				if (x != dataPoint.X) {
					point = new DataPoint(x, dataPoint.Y);
				}
			}

			point = GetPointInBounds(point);

			return point;
		}

		/// <summary>
		/// Updates the font and marker size.
		/// </summary>
		/// <param name="rc">The rc.</param>
		/// <param name="chartHeight">Height of the chart.</param>
		/// <param name="stepHeight">Height of the step.</param>
		internal void UpdateFontAndMarkerSize(IRenderContext rc, double chartHeight, double stepHeight) {
			// The font is reset to its largest size first, so the scale is measured from the same
			// starting point each time and does not compound.
			DefaultFontSize = MaxFontSize;
			double fontSize = DefaultFontSize;
			double scale = 1;

			if (YAxis != null) {
				//Calculates number of steps
				double height = 0d;
				// Each axis label from Minimum to Maximum is measured, plus 1 pixel per label. The
				// font then scales by chartHeight divided by that total, bounded to the range from
				// 8 to MaxFontSize. A MajorStep of zero or less would never end this loop.
				for (double d = YAxis.Minimum; d <= YAxis.Maximum; d += YAxis.MajorStep) {
					height += rc.MeasureText(d.ToString(), null, 10d, 500d).Height + 1;
				}

				if (height > 0) {
					scale = chartHeight / height;
				}
			}

			fontSize = Math.Max(MinFontSize, Math.Min(MaxFontSize, scale * DefaultFontSize));
			DefaultFontSize = fontSize;

			var lineSeries = Series.OfType<CyveZoLineSeries>().ToList();

			if(lineSeries != null && lineSeries.Any()) {
				// Marker sizes follow the height of one step.
				lineSeries.ForEach(s => s.UpdateMarkerSize(stepHeight));
			}
		}

		#endregion
	}
}
