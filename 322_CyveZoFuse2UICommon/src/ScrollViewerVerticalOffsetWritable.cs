/*
 * Supplies a VerticalOffset attached property that can be set or bound, unlike ScrollViewer's
 * read-only VerticalOffset, and forwards each new value to ScrollToVerticalOffset.
 */
namespace CyveZo.Fuse2.UICommon
{
    using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// The scroll viewer extension exposes a writable VerticalOffset property value.
	/// </summary>
	public class ScrollViewerVerticalOffsetWritable
	{
		#region Attached Dependency Properties

		public static void SetVerticalOffset( FrameworkElement target, double value )
		{
			target.SetValue( VerticalOffsetProperty, value );
		}

		public static double GetVerticalOffset( FrameworkElement target )
		{
			return (double)target.GetValue( VerticalOffsetProperty );
		}

		public static DependencyProperty VerticalOffsetProperty =
			DependencyProperty.RegisterAttached( "VerticalOffset", typeof( double ), typeof( ScrollViewerVerticalOffsetWritable ), new UIPropertyMetadata( 0.0, OnVerticalOffsetChanged ) );

		private static void OnVerticalOffsetChanged( DependencyObject target, DependencyPropertyChangedEventArgs e )
		{
			var scrollViewer = target as ScrollViewer;
			// On any other element the value is stored with no effect; the callback fires only
			// when the value changes, so setting the same value twice scrolls once.
			if ( scrollViewer != null )
				scrollViewer.ScrollToVerticalOffset( (double)e.NewValue );
		}

		#endregion Attached Dependency Properties
	}
}
