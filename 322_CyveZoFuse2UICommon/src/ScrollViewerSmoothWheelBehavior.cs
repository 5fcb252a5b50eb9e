/*
 * Replaces a ScrollViewer's mouse wheel scrolling with fixed steps of Delta units per wheel event,
 * handling the preview event so the viewer's own wheel scrolling does not run.
 */
namespace CyveZo.Fuse2.UICommon
{
    using Microsoft.Xaml.Behaviors;

    using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	public class ScrollViewerSmoothWheelBehavior : Behavior<ScrollViewer>
	{
		#region Properties

		public static readonly DependencyProperty DeltaProperty = DependencyProperty.Register( "Delta", typeof( double ), typeof( ScrollViewerSmoothWheelBehavior ), new PropertyMetadata( 10.0 ) );
		public double Delta
		{
			get
			{
				return (double)GetValue( DeltaProperty );
			}
			set
			{
				SetValue( DeltaProperty, value );
			}
		}

		#region base-override

		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.PreviewMouseWheel += OnPreviewMouseWheel;
		}

		protected override void OnDetaching()
		{
			AssociatedObject.PreviewMouseWheel -= OnPreviewMouseWheel;
			base.OnDetaching();
		}

		#endregion

		#endregion Properties

		#region Methods

		private void OnPreviewMouseWheel( object sender, MouseWheelEventArgs e )
		{
			var scrollViewer = (ScrollViewer)sender;

			// Only the sign of the wheel delta counts: +120 scrolls up by Delta (10 by default),
			// -120 scrolls down by Delta, and 0 does not move.
			var delta = e.Delta < 0 ? -Delta : e.Delta > 0 ? Delta : 0;

			scrollViewer.ScrollToVerticalOffset( scrollViewer.VerticalOffset - delta );

			// Marking the event handled keeps the ScrollViewer's own wheel handling from adding a
			// second scroll step.
			e.Handled = true;
		}

		#endregion Methods
	}
}
