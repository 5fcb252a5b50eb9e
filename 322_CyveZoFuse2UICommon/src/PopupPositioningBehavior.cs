namespace CyveZo.Fuse2.UICommon
{
    using Microsoft.Xaml.Behaviors;

    using CyveZo.Fuse2.Controls.Support;
	using CyveZo.Fuse2.StringService.Interfaces;
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Data;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Xaml;

	/// <summary>
	/// Keeps a popup placed on its target while the window moves or resizes and the scroller lays
	/// out, and closes it when the target scrolls away, focus leaves the window or the window
	/// closes.
	/// </summary>
	public class PopupPositioningBehavior : Behavior<Popup>
	{
		#region Dependency Properties

		/// <summary>
		/// Turning this on sets Placement to Bottom at once; turning it off leaves Placement as it
		/// is.
		/// </summary>
		public static readonly DependencyProperty RightAlignmentProperty = DependencyProperty.Register("RightAlignment", typeof(bool), typeof(PopupPositioningBehavior), new FrameworkPropertyMetadata(false, OnRightAlignmentChanged));

		/// <summary>
		/// Typed as object so any element can be bound; only UIElements get their LayoutUpdated
		/// hooked.
		/// </summary>
		public static readonly DependencyProperty ScrollerControlProperty = DependencyProperty.Register("ScrollerControl", typeof(object), typeof(PopupPositioningBehavior), new FrameworkPropertyMetadata(null, OnScrollerControlChanged));

		#endregion Dependency Properties

		#region Properties

		/// <summary>
		/// Whether the popup is right aligned with its placement target.
		/// </summary>
		public bool RightAlignment
		{
			get { return (bool)GetValue( RightAlignmentProperty ); }
			set { SetValue( RightAlignmentProperty, value ); }
		}

		private static void OnRightAlignmentChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e )
		{
			if ( (bool)e.NewValue )
			{
				var popupPositioningBehavior = obj as PopupPositioningBehavior;
				if ( popupPositioningBehavior != null && popupPositioningBehavior.AssociatedObject != null )
				{
					popupPositioningBehavior.AssociatedObject.Placement = PlacementMode.Bottom;
				}
			}
		}

		/// <summary>
		/// This is the scroller control for the popup
		/// </summary>
		public object ScrollerControl
		{
			get { return GetValue( ScrollerControlProperty ); }
			set { SetValue( ScrollerControlProperty, value ); }
		}

		private static void OnScrollerControlChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e )
		{
			var popupPositioningBehavior = obj as PopupPositioningBehavior;
			if ( popupPositioningBehavior == null )
				return;

			// The handler moves from the old scroller to the new one so only one scroller drives
			// repositioning.
			var oldControlAsUIElement = e.OldValue as UIElement;
			if ( oldControlAsUIElement != null )
				oldControlAsUIElement.LayoutUpdated -= popupPositioningBehavior.ScrollerLayoutChanged;

			var newControlAsUIElement = e.NewValue as FrameworkElement;
			if ( newControlAsUIElement != null )
				newControlAsUIElement.LayoutUpdated += popupPositioningBehavior.ScrollerLayoutChanged;
		}

		/// <summary>
		/// Called when the layout of the scroller changes.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The arguments.</param>
		public void ScrollerLayoutChanged( object sender, EventArgs args )
		{
			// LayoutUpdated fires very often, so the work is skipped while the popup is closed.
			if ( AssociatedObject.IsOpen )
			{
				if ( IsControlWithinScroller( AssociatedObject.PlacementTarget as FrameworkElement ) )
				{
					RepositionPopup();
				}
				else
				{
					// The target has scrolled fully outside the scroller, so the popup closes
					// instead of floating over other content.
					AssociatedObject.IsOpen = false;
				}
			}
		}

		#endregion Properties

		#region Methods

		#region Overrides of Behavior

		/// <summary>
		/// Called just after the behavior is attached to an AssociatedObject.
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.Loaded += AssociatedObjectLoaded;
			AssociatedObject.Unloaded += AssociatedObjectUnloaded;
			AssociatedObject.TargetUpdated += AssociatedObjectTargetUpdated;
		}

		/// <summary>
		/// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
		/// </summary>
		protected override void OnDetaching()
		{
			AssociatedObject.Loaded -= AssociatedObjectLoaded;
			AssociatedObject.Unloaded -= AssociatedObjectUnloaded;
			AssociatedObject.TargetUpdated -= AssociatedObjectTargetUpdated;
			// Clearing the property runs the change callback, which unhooks the scroller's
			// LayoutUpdated.
			ScrollerControl = null;
			base.OnDetaching();
		}

		#endregion Overrides of Behavior

		#region Methods

		/// <summary>
		/// Determines whether the specified element is within Scroller control.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <returns>
		///   <c>true</c> if the specified element is within scroller control; otherwise, <c>false</c>.
		/// </returns>
		private bool IsControlWithinScroller( FrameworkElement element )
		{
			if ( element == null || !element.IsVisible )
			{
				return true;
			}

			var scrollerControlAsFrameworkElement = ScrollerControl as FrameworkElement;
			if ( scrollerControlAsFrameworkElement == null )
			{
				return true;
			}

			// TransformToAncestor throws when the scroller is not an ancestor of the element.
			Rect bounds = element.TransformToAncestor( scrollerControlAsFrameworkElement ).TransformBounds( new Rect( 0.0, 0.0, element.ActualWidth, element.ActualHeight ) );
			var ancestorBounds = new Rect( 0.0, 0.0, scrollerControlAsFrameworkElement.ActualWidth, scrollerControlAsFrameworkElement.ActualHeight );
			return bounds.IntersectsWith( ancestorBounds );
		}

		/// <summary>
		/// Called when [associated object loaded].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void AssociatedObjectLoaded( object sender, RoutedEventArgs args )
		{
			// Hooked at Loaded because the owning window is known only once the popup is in the
			// tree.
			AssociatedObject.Opened += AssociatedObjectOpened;

			var scrollerReference = ScrollerControl as UIElement;
			if ( scrollerReference != null )
				scrollerReference.LayoutUpdated += ScrollerLayoutChanged;

			var window = Window.GetWindow( AssociatedObject );
			if ( window != null )
			{
				// Weak handlers keep the window from holding this behavior alive.
				WeakEventManager<Window, EventArgs>.AddHandler( window, "LocationChanged", LocationChanged );
				WeakEventManager<Window, SizeChangedEventArgs>.AddHandler( window, "SizeChanged", SizeChanged );
				WeakEventManager<Window, KeyboardFocusChangedEventArgs>.AddHandler( window, "LostKeyboardFocus", LostKeyboardFocus );
				WeakEventManager<Window, System.ComponentModel.CancelEventArgs>.AddHandler( window, "Closing", WindowClosing );
			}
		}

		/// <summary>
		/// Called when the window is closing.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
		private void WindowClosing( object sender, System.ComponentModel.CancelEventArgs e )
		{
			AssociatedObject.IsOpen = false;
		}

		/// <summary>
		/// Called when [associated object unloaded].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void AssociatedObjectUnloaded( object sender, RoutedEventArgs e )
		{
			var scrollerReference = ScrollerControl as UIElement;
			if ( scrollerReference != null )
				scrollerReference.LayoutUpdated -= ScrollerLayoutChanged;

			// If the popup has already left its window, GetWindow returns null and the window
			// handlers stay registered.
			var window = Window.GetWindow( AssociatedObject );
			if ( window != null )
			{
				WeakEventManager<Window, EventArgs>.RemoveHandler( window, "LocationChanged", LocationChanged );
				WeakEventManager<Window, SizeChangedEventArgs>.RemoveHandler( window, "SizeChanged", SizeChanged );
				WeakEventManager<Window, KeyboardFocusChangedEventArgs>.RemoveHandler( window, "LostKeyboardFocus", LostKeyboardFocus );
				WeakEventManager<Window, System.ComponentModel.CancelEventArgs>.RemoveHandler( window, "Closing", WindowClosing );
			}

			AssociatedObject.Opened -= AssociatedObjectOpened;
		}

		/// <summary>
		/// Called when the popup is newly opened. This is the scenario where the associated popup property was null and suddenly opens.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void AssociatedObjectOpened( object sender, EventArgs e )
		{
			// Set the stays open property to true to prevent the popup from closing while left/right arrow keys are used to navigate through the items in the collection.
			AssociatedObject.StaysOpen = true;

			// Move focus to the popup from the controller because the popup decides to show based on the location of the associated object and if the popup is not focused, it will close.
			SetKeyboardFocus();
		}

		/// <summary>
		/// Called when the associated binding target has been updated.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.Data.DataTransferEventArgs"/> instance containing the event data.</param>
		private void AssociatedObjectTargetUpdated( object sender, DataTransferEventArgs e )
		{
			// A new placement target binding updates when shortcut keys are used to change focus between components. Causing the popup to change its position.
			// Once updated, the popup will re-position itself according to the positioning behavior. The popup would already be open but it might need to set focus to itself.
			if ( e.Property == Popup.PlacementTargetProperty && AssociatedObject.IsOpen )
			{
				RepositionPopup();
				// Reposition first so focus moves into the popup at its new place.
				SetKeyboardFocus();
			}
		}

		/// <summary>
		/// Repositions the popup relative to its placement target.
		/// </summary>
		private void RepositionPopup()
		{
			if ( AssociatedObject == null || !AssociatedObject.IsOpen )
			{
				return;
			}

			// Nudge the horizontal offset to force the popup to reposition itself based on the room available on the screen.
			AssociatedObject.HorizontalOffset -= 1;
			AssociatedObject.HorizontalOffset += 1;

			if ( RightAlignment )
			{
				if ( AssociatedObject.Placement != PlacementMode.Bottom )
				{
					AssociatedObject.Placement = PlacementMode.Bottom;
				}

				// Adjust the position of the popup so that it is right aligned with its placement target
				var targetAsFramework = AssociatedObject.PlacementTarget as FrameworkElement;
				var childAsFrameworkElement = AssociatedObject.Child as FrameworkElement;
				if ( targetAsFramework != null && childAsFrameworkElement != null )
				{
					// Right edges match: a target 200 wide and a child 150 wide give an offset of
					// 50; a child wider than the target gives a negative offset.
					AssociatedObject.HorizontalOffset = targetAsFramework.ActualWidth - childAsFrameworkElement.ActualWidth;
					AssociatedObject.VerticalOffset = 0;
				}
			}
		}

		/// <summary>
		/// Determines whether the specified element is effectively visible.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <returns>
		///   <c>true</c> if the specified element is effectively visible; otherwise, <c>false</c>.
		/// </returns>
		private bool IsEffectivelyVisible( FrameworkElement element )
		{
			if ( element == null || !element.IsVisible )
				return false;

			var parent = VisualTreeHelper.GetParent( element ) as FrameworkElement;
			if ( parent == null )
				return true;

			Rect bounds = element.TransformToAncestor( parent ).TransformBounds( new Rect( 0.0, 0.0, element.ActualWidth, element.ActualHeight ) );
			var ancestorBounds = new Rect( 0.0, 0.0, parent.ActualWidth, parent.ActualHeight );
			if ( !ancestorBounds.IntersectsWith( bounds ) )
				return false;

			return IsEffectivelyVisible( parent );
		}

		/// <summary>
		/// Locations the changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void LocationChanged( object sender, EventArgs args )
		{
			RepositionPopup();
		}

		/// <summary>
		/// Sizes the has changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The instance containing the event data.</param>
		private void SizeChanged( object sender, SizeChangedEventArgs args )
		{
			var placementTargetAsFramework = AssociatedObject.PlacementTarget as FrameworkElement;
			if ( placementTargetAsFramework != null )
			{
				// Keeps the target on screen after a resize before repositioning against it.
				placementTargetAsFramework.BringIntoView();
			}
			RepositionPopup();
		}

		/// <summary>
		/// Losts the keyboard focus.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The instance containing the event data.</param>
		private void LostKeyboardFocus( object sender, KeyboardFocusChangedEventArgs e )
		{
			if ( AssociatedObject.IsOpen )
			{
				var sendingWindow = sender as Window;
				// A null sender counts as focus lost, so the popup closes.
				if ( !( sendingWindow?.IsKeyboardFocusWithin ?? false) )
				{
					AssociatedObject.IsOpen = false;
				}
			}
		}

		/// <summary>
		/// Sets the keyboard focus.
		/// </summary>
		private void SetKeyboardFocus()
		{
			if ( AssociatedObject.IsKeyboardFocusWithin )
			{
				return;
			}

			// move focus to first focusable item in the popup stackPanel
			AssociatedObject.Child.MoveFocus( new TraversalRequest( FocusNavigationDirection.Next ) );

			// if we didn't actually move the focus to the popup, move it to the popup element
			if ( !AssociatedObject.IsKeyboardFocusWithin )
			{
				// Fallback when the child has nothing focusable for MoveFocus to reach.
				Keyboard.Focus( AssociatedObject.Child );
			}
		}

		#endregion Methods

		#endregion Methods
	}
}
