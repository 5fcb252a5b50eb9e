using System.Windows;

namespace CyveZo.Fuse.UI.CustomChartBase
{
	/// <summary>
	/// An abstract class that provides a base for canvases 
	/// that make up the fit chart display. Inherits from System.Windows.Controls.Canvas.
	/// </summary>
	public abstract class ChartBaseCanvas : System.Windows.Controls.Canvas
	{
		#region Property IsDisplayed

		/// <summary>
		/// Defaults to true, so a canvas draws unless IsDisplayed is set or bound to false.
		/// </summary>
		public static readonly DependencyProperty IsDisplayedProperty = DependencyProperty.Register("IsDisplayed",
		typeof(bool), typeof(ChartBaseCanvas), new FrameworkPropertyMetadata(true));

		public bool IsDisplayed
		{
			get { return (bool)GetValue(IsDisplayedProperty); }
			set { SetValue(IsDisplayedProperty, value); }
		}

		#endregion

		#region Constructor
		/// <summary>
		/// Initialies a new instance of the ChartBaseCanvas 
		/// class.
		/// </summary>
		protected ChartBaseCanvas()
		{
			// The Canvas background is cleared only at run time, so stacked chart canvases let the
			// ones beneath show through and do not catch mouse input meant for them.
			if(!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
				this.Background = null;	
		}
		#endregion

		#region Method OkayToDraw()
		/// <summary>
		/// Determines whether the Draw method of a derived canvas can
		/// execute. Should be called at the beginning of the Draw methods of
		/// all derived classes.  The UIChartCtrl is enabled/disabled by setting
		/// its IsDisplayed property to true/false.  The advantage of doing it this
		/// way is that the flag can be used to display or hide a chart's controlling
		/// UI elements--radio buttons, checkbox, etc--as well.
		/// </summary>
		/// <returns>true if derived is enabled to
		/// execute its Draw function.
		/// 
		/// </returns>
		protected virtual bool OkayToDraw()
		{
			// Refreshing a bound IsDisplayed from its source first means the flag is current even
			// if the binding has not yet pushed a change.
			if(this.GetBindingExpression(ChartBaseCanvas.IsDisplayedProperty) != null)
				this.GetBindingExpression(ChartBaseCanvas.IsDisplayedProperty).UpdateTarget();
			if(!this.IsDisplayed)
				return false;
			return true;
		}
		#endregion

		#region Method Draw()
		/// <summary>
		/// Draws one part of a multi-part chart control.
		/// </summary>
		/// <param name="props">Display properties that affect the drawing.</param>
		public abstract void Draw(ChartCtrlProperties props);
		#endregion
	}
}
