/*
 * A WPF TextBlock that mirrors a bindable ObservableCollection<Inline> into its own Inlines and
 * forwards drag-and-drop events to bindable ICommands. The displayed inlines are rebuilt
 * wholesale, by clearing and re-adding every item, whenever the collection is replaced or changes,
 * the style changes, the control loads or its DataContext changes. CollectionChanged subscription
 * follows the load and unload cycle, and a DataContext implementing IBindableSubscription is told
 * to subscribe or unsubscribe at the same points. A drag can start from a DataGrid set as
 * DragSource, packing its selection and Tag into a DragDropData under the "DRAG_AND_DROP_DATA"
 * format. Each drag event reads that data back and passes it to the matching command, whose result
 * decides whether the event is handled.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable.WPF
	{
	public class BindableTextBlock : TextBlock
		{
		/// <summary>
		/// Mouse position relative to the root, recorded on each left-button press; OnMouseMove
		/// measures drag distance from it. Before any press it is (0,0).
		/// </summary>
		private Point _StartLeftButtonPoint;
		/// <summary>
		/// Time of the last drop that reached DropCommand. Its default, DateTime.MinValue, lets the
		/// first drop always pass the two-second check in OnDrop.
		/// </summary>
		private DateTime _LastDrop;

		static BindableTextBlock()
			{
			// Makes the control look up a default style keyed by BindableTextBlock rather than by
			// TextBlock.
			DefaultStyleKeyProperty.OverrideMetadata( typeof( BindableTextBlock ), new FrameworkPropertyMetadata( typeof( BindableTextBlock ) ) );
			}

		/// <summary>
		/// Wires the lifecycle handlers that keep the collection subscription, the view-model
		/// subscription and the displayed inlines in step.
		/// </summary>
		public BindableTextBlock()
			{
			Loaded += BindableTextBlock_Loaded;
			Unloaded += BindableTextBlock_Unloaded;

			DataContextChanged += BindableTextBlock_DataContextChanged;
			}


		#region Dependency Properties
		public static readonly DependencyProperty InlineCollectionProperty = 
			DependencyProperty.Register( "InlineCollection",
											 typeof( ObservableCollection<Inline> ),
											 typeof( BindableTextBlock ),
											 new PropertyMetadata( null, OnInlineCollectionChanged ) );

		public ObservableCollection<Inline> InlineCollection
			{
			get { return (ObservableCollection<Inline>)GetValue( InlineCollectionProperty ); }
			set { SetValue( InlineCollectionProperty, value ); }
			}

		/// <summary>
		/// Moves the CollectionChanged subscription from the old collection to the new one and
		/// clears the displayed inlines when an old collection is dropped. Removing the handler
		/// before adding it means a collection already subscribed through Loaded is not subscribed
		/// twice. The forced Reset then copies the new items in. If the new value is null, the
		/// inlines stay cleared.
		/// </summary>
		private static void OnInlineCollectionChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
			{
			var textBlock = sender as BindableTextBlock;

			if( textBlock != null )
				{
				if( e.OldValue is ObservableCollection<Inline> oldCollection )
					{
					oldCollection.CollectionChanged -= textBlock.OnInlineCollectionCollectionChanged;
					textBlock.OnOldInlineCollectionCollectionChanged();
					}

				if( e.NewValue is ObservableCollection<Inline> newCollection )
					{
					newCollection.CollectionChanged -= textBlock.OnInlineCollectionCollectionChanged;
					newCollection.CollectionChanged += textBlock.OnInlineCollectionCollectionChanged;

					textBlock.OnInlineCollectionCollectionChanged( textBlock, new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
					}
				}
			}


		/// <summary>
		/// Each drag event has a command and a parameter property, all defaulting to null. With a
		/// null command the event's Handled flag is set to false.
		/// </summary>
		public static readonly DependencyProperty PreviewDragEnterCommandProperty =
			DependencyProperty.Register( "PreviewDragEnterCommand",
				typeof( ICommand ),
				typeof( BindableTextBlock ),
				new PropertyMetadata( null ) );

		public ICommand PreviewDragEnterCommand
			{
			get { return (ICommand)GetValue( PreviewDragEnterCommandProperty ); }
			set { SetValue( PreviewDragEnterCommandProperty, value ); }
			}


		public static readonly DependencyProperty PreviewDragEnterCommandParameterProperty =
			DependencyProperty.Register( "PreviewDragEnterCommandParameter",
				typeof( object ),
				typeof( BindableTextBlock ),
				new PropertyMetadata( null ) );

		public object PreviewDragEnterCommandParameter
			{
			get { return GetValue( PreviewDragEnterCommandParameterProperty ); }
			set { SetValue( PreviewDragEnterCommandParameterProperty, value ); }
			}


		public static readonly DependencyProperty PreviewDragLeaveCommandProperty =
			DependencyProperty.Register( "PreviewDragLeaveCommand",
				typeof( ICommand ),
				typeof( BindableTextBlock ),
				new PropertyMetadata( null ) );

		public ICommand PreviewDragLeaveCommand
			{
			get { return (ICommand)GetValue( PreviewDragLeaveCommandProperty ); }
			set { SetValue( PreviewDragLeaveCommandProperty, value ); }
			}


		public static readonly DependencyProperty PreviewDragLeaveCommandParameterProperty =
			DependencyProperty.Register( "PreviewDragLeaveCommandParameter",
				typeof( object ),
				typeof( BindableTextBlock ),
				new PropertyMetadata( null ) );

		public object PreviewDragLeaveCommandParameter
			{
			get { return GetValue( PreviewDragLeaveCommandParameterProperty ); }
			set { SetValue( PreviewDragLeaveCommandParameterProperty, value ); }
			}


		public static readonly DependencyProperty PreviewDragOverCommandProperty =
			DependencyProperty.Register( "PreviewDragOverCommand",
				typeof( ICommand ),
				typeof( BindableTextBlock ),
				new PropertyMetadata( null ) );

		public ICommand PreviewDragOverCommand
			{
			get { return (ICommand)GetValue( PreviewDragOverCommandProperty ); }
			set { SetValue( PreviewDragOverCommandProperty, value ); }
			}


		public static readonly DependencyProperty PreviewDragOverCommandParameterProperty =
			DependencyProperty.Register( "PreviewDragOverCommandParameter",
				typeof( object ),
				typeof( BindableTextBlock ),
				new PropertyMetadata( null ) );

		public object PreviewDragOverCommandParameter
			{
			get { return GetValue( PreviewDragOverCommandParameterProperty ); }
			set { SetValue( PreviewDragOverCommandParameterProperty, value ); }
			}


		public static readonly DependencyProperty PreviewDropCommandProperty =
			DependencyProperty.Register( "PreviewDropCommand",
				typeof( ICommand ),
				typeof( BindableTextBlock ),
				new PropertyMetadata( null ) );

		public ICommand PreviewDropCommand
			{
			get { return (ICommand)GetValue( PreviewDropCommandProperty ); }
			set { SetValue( PreviewDropCommandProperty, value ); }
			}


		public static readonly DependencyProperty PreviewDropCommandParameterProperty =
			DependencyProperty.Register( "PreviewDropCommandParameter",
				typeof( object ),
				typeof( BindableTextBlock ),
				new PropertyMetadata( null ) );

		public object PreviewDropCommandParameter
			{
			get { return GetValue( PreviewDropCommandParameterProperty ); }
			set { SetValue( PreviewDropCommandParameterProperty, value ); }
			}


		public static readonly DependencyProperty DragEnterCommandProperty =
			DependencyProperty.Register( "DragEnterCommand",
				typeof( ICommand ),
				typeof( BindableTextBlock ),
				new PropertyMetadata( null ) );

		public ICommand DragEnterCommand
			{
			get { return (ICommand)GetValue( DragEnterCommandProperty ); }
			set { SetValue( DragEnterCommandProperty, value ); }
			}


		public static readonly DependencyProperty DragEnterCommandParameterProperty =
			DependencyProperty.Register( "DragEnterCommandParameter",
				typeof( object ),
				typeof( BindableTextBlock ),
				new PropertyMetadata( null ) );

		public object DragEnterCommandParameter
			{
			get { return GetValue( DragEnterCommandParameterProperty ); }
			set { SetValue( DragEnterCommandParameterProperty, value ); }
			}


		public static readonly DependencyProperty DragLeaveCommandProperty =
			DependencyProperty.Register( "DragLeaveCommand",
				typeof( ICommand ),
				typeof( BindableTextBlock ),
				new PropertyMetadata( null ) );

		public ICommand DragLeaveCommand
			{
			get { return (ICommand)GetValue( DragLeaveCommandProperty ); }
			set { SetValue( DragLeaveCommandProperty, value ); }
			}


		public static readonly DependencyProperty DragLeaveCommandParameterProperty =
			DependencyProperty.Register( "DragLeaveCommandParameter",
				typeof( object ),
				typeof( BindableTextBlock ),
				new PropertyMetadata( null ) );

		public object DragLeaveCommandParameter
			{
			get { return GetValue( DragLeaveCommandParameterProperty ); }
			set { SetValue( DragLeaveCommandParameterProperty, value ); }
			}


		public static readonly DependencyProperty DragOverCommandProperty =
			DependencyProperty.Register( "DragOverCommand",
				typeof( ICommand ),
				typeof( BindableTextBlock ),
				new PropertyMetadata( null ) );

		public ICommand DragOverCommand
			{
			get { return (ICommand)GetValue( DragOverCommandProperty ); }
			set { SetValue( DragOverCommandProperty, value ); }
			}


		public static readonly DependencyProperty DragOverCommandParameterProperty =
			DependencyProperty.Register( "DragOverCommandParameter",
				typeof( object ),
				typeof( BindableTextBlock ),
				new PropertyMetadata( null ) );

		public object DragOverCommandParameter
			{
			get { return GetValue( DragOverCommandParameterProperty ); }
			set { SetValue( DragOverCommandParameterProperty, value ); }
			}


		public static readonly DependencyProperty DropCommandProperty =
			DependencyProperty.Register( "DropCommand",
				typeof( ICommand ),
				typeof( BindableTextBlock ),
				new PropertyMetadata( null ) );

		public ICommand DropCommand
			{
			get { return (ICommand)GetValue( DropCommandProperty ); }
			set { SetValue( DropCommandProperty, value ); }
			}


		public static readonly DependencyProperty DropCommandParameterProperty =
			DependencyProperty.Register( "DropCommandParameter",
				typeof( object ),
				typeof( BindableTextBlock ),
				new PropertyMetadata( null ) );

		public object DropCommandParameter
			{
			get { return GetValue( DropCommandParameterProperty ); }
			set { SetValue( DropCommandParameterProperty, value ); }
			}


		/// <summary>
		/// Only a DataGrid here ever starts a drag from OnMouseMove; any other element type is
		/// ignored.
		/// </summary>
		public static readonly DependencyProperty DragSourceProperty =
			DependencyProperty.Register( "DragSource",
				typeof( FrameworkElement ),
				typeof( BindableTextBlock ),
				new PropertyMetadata( null ) );

		public FrameworkElement DragSource
			{
			get { return (FrameworkElement)GetValue( DragSourceProperty ); }
			set { SetValue( DragSourceProperty, value ); }
			}
		#endregion


		#region Event Handlers
		protected override void OnStyleChanged( Style oldStyle, Style newStyle )
			{
			// Calling base first lets the new style apply before the inlines are rebuilt from
			// InlineCollection.
			base.OnStyleChanged( oldStyle, newStyle );

			OnInlineCollectionCollectionChanged( this, new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
			}


		#region Drag & Drop Events
		#region "Mouse Events"
		protected override void OnPreviewMouseLeftButtonDown( MouseButtonEventArgs e )
			{
			base.OnPreviewMouseLeftButtonDown( e );

			if( e != null )
				_StartLeftButtonPoint = e.GetPosition( null );
			}

		/// <summary>
		/// A drag starts only when AllowDrop is true, the left button is held, and the pointer has
		/// moved past the system drag threshold on either axis.
		/// </summary>
		protected override void OnMouseMove( MouseEventArgs e )
			{
			base.OnMouseMove( e );

			if( e != null && AllowDrop == true )
				{
				Point currentPosition = e.GetPosition( null );
				// Example: a press at (100,50) and a move to (103,58) give diff (-3,-8). With a
				// vertical threshold of 4, |-8| exceeds it and a drag begins even though |-3| does
				// not.
				Vector diff = _StartLeftButtonPoint - currentPosition;

				if( e.LeftButton == System.Windows.Input.MouseButtonState.Pressed )
					{
					if( Math.Abs( diff.X ) > SystemParameters.MinimumHorizontalDragDistance ||
						 Math.Abs( diff.Y ) > SystemParameters.MinimumVerticalDragDistance )
						{
						if( DragSource is System.Windows.Controls.DataGrid dg )
							{
							// In single-selection mode SelectedItem, a lone object or null, is
							// sent. Otherwise the SelectedItems list is sent, so receivers must
							// handle both shapes. The grid's Tag travels as the second argument.
							var dragData = new DragDropData( dg.SelectionMode == DataGridSelectionMode.Single ? dg.SelectedItem : dg.SelectedItems, dg.Tag );

							var dataObject = new DataObject( "DRAG_AND_DROP_DATA", dragData );
							// DragDrop.DoDragDrop blocks until the drag ends and offers only the
							// Copy effect.
							DragDrop.DoDragDrop( DragSource, dataObject, DragDropEffects.Copy );
							}
						}
					}
				}
			}
		#endregion


		protected override void OnPreviewDragEnter( DragEventArgs e )
			{
			base.OnPreviewDragEnter( e );

			// Handled is assigned the command's result rather than combined with it, so the result
			// replaces any earlier value. GetDataObject yields null when the drag carries no
			// DragDropData.
			if( e != null )
				e.Handled = PreviewDragEnterCommand?.ExecuteIfCanExecuteIsExecuted( new DragDropCommandParameter( e.Source,
																												  GetDataObject( e.Data, "DRAG_AND_DROP_DATA" ),
																												  PreviewDragEnterCommandParameter ) ) ?? false;
			}


		protected override void OnDragEnter( DragEventArgs e )
			{
			base.OnDragEnter( e );

			// Same pattern as the preview handler, using the bubbling event's command and
			// parameter.
			if( e != null )
				e.Handled = DragEnterCommand?.ExecuteIfCanExecuteIsExecuted( new DragDropCommandParameter( e.Source,
																											  GetDataObject( e.Data, "DRAG_AND_DROP_DATA" ),
																											  DragEnterCommandParameter ) ) ?? false;
			}


		protected override void OnPreviewDragLeave( DragEventArgs e )
			{
			base.OnPreviewDragLeave( e );

			// Same pattern as the other drag handlers, for the preview leave event.
			if( e != null )
				e.Handled = PreviewDragLeaveCommand?.ExecuteIfCanExecuteIsExecuted( new DragDropCommandParameter( e.Source,
																												  GetDataObject( e.Data, "DRAG_AND_DROP_DATA" ),
																												  PreviewDragLeaveCommandParameter ) ) ?? false;
			}


		protected override void OnDragLeave( DragEventArgs e )
			{
			base.OnDragLeave( e );

			// Same pattern as the other drag handlers, for the bubbling leave event.
			if( e != null )
				e.Handled = DragLeaveCommand?.ExecuteIfCanExecuteIsExecuted( new DragDropCommandParameter( e.Source,
																												  GetDataObject( e.Data, "DRAG_AND_DROP_DATA" ),
																												  DragLeaveCommandParameter ) ) ?? false;
			}


		protected override void OnPreviewDragOver( DragEventArgs e )
			{
			base.OnPreviewDragOver( e );

			// Same pattern as the other drag handlers; this event repeats while the pointer moves
			// over the control.
			if( e != null )
				e.Handled = PreviewDragOverCommand?.ExecuteIfCanExecuteIsExecuted( new DragDropCommandParameter( e.Source,
																												  GetDataObject( e.Data, "DRAG_AND_DROP_DATA" ),
																												  PreviewDragOverCommandParameter ) ) ?? false;
			}


		protected override void OnDragOver( DragEventArgs e )
			{
			base.OnDragOver( e );

			// Same pattern as the other drag handlers, for the bubbling drag-over event.
			if( e != null )
				e.Handled = DragOverCommand?.ExecuteIfCanExecuteIsExecuted( new DragDropCommandParameter( e.Source,
																											  GetDataObject( e.Data, "DRAG_AND_DROP_DATA" ),
																											  DragOverCommandParameter ) ) ?? false;
			}


		protected override void OnPreviewDrop( DragEventArgs e )
			{
			base.OnPreviewDrop( e );

			// Same pattern as the other drag handlers. A preview result of true stops OnDrop from
			// being reached through normal routing.
			if( e != null )
				e.Handled = PreviewDropCommand?.ExecuteIfCanExecuteIsExecuted( new DragDropCommandParameter( e.Source,
																											  GetDataObject( e.Data, "DRAG_AND_DROP_DATA" ),
																											  PreviewDropCommandParameter ) ) ?? false;
			}


		protected override void OnDrop( DragEventArgs e )
			{
			// The timestamp is taken before base.OnDrop so the base handler's time does not count
			// toward the interval.
			DateTime curTime = DateTime.Now;

			base.OnDrop( e );

			// Drops within two seconds of the last executed one are skipped and leave Handled
			// untouched. With executed drops at t=0 s, a drop at t=1.5 s is skipped, and one at
			// t=2.5 s runs. Exactly 2 s is skipped because the comparison is strict.
			if( e != null && curTime.Subtract( _LastDrop ) > TimeSpan.FromSeconds( 2 ) )
				{
				e.Handled = DropCommand?.ExecuteIfCanExecuteIsExecuted( new DragDropCommandParameter( e.Source,
																											 GetDataObject( e.Data, "DRAG_AND_DROP_DATA" ),
																											 DropCommandParameter ) ) ?? false;

				// Updated only when the command path runs, so skipped drops do not extend the
				// quiet window.
				_LastDrop = curTime;
				}
			}
		#endregion


		#region Subscription Events
		/// <summary>
		/// Restores what Unloaded removed. Removing before adding keeps a single subscription even
		/// if Loaded fires more than once or OnInlineCollectionChanged already attached the
		/// handler.
		/// </summary>
		private void BindableTextBlock_Loaded( object sender, RoutedEventArgs e )
			{
			if( InlineCollection != null )
				{
				InlineCollection.CollectionChanged -= OnInlineCollectionCollectionChanged;
				InlineCollection.CollectionChanged += OnInlineCollectionCollectionChanged;
				}

			if( DataContext is IBindableSubscription viewModel )
				viewModel.SubscribeToEvents();

			// Rebuilds the inlines that Unloaded cleared.
			OnInlineCollectionCollectionChanged( this, new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
			}


		/// <summary>
		/// Detaches from the collection and the view model, then empties the display; a later
		/// Loaded reverses all three steps.
		/// </summary>
		private void BindableTextBlock_Unloaded( object sender, RoutedEventArgs e )
			{
			if( InlineCollection != null )
				InlineCollection.CollectionChanged -= OnInlineCollectionCollectionChanged;

			if( DataContext is IBindableSubscription viewModel )
				viewModel.UnsubscribeToEvents();

			ClearInlines();
			}


		/// <summary>
		/// The old view model is unsubscribed and the display cleared before the new one
		/// subscribes. The final Reset then refills the inlines from InlineCollection, which a
		/// binding may already point at the new context's collection.
		/// </summary>
		private void BindableTextBlock_DataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
			{
			if( e.OldValue is IBindableSubscription oldViewModel )
				{
				oldViewModel.UnsubscribeToEvents();
				ClearInlines();
				}

			if( e.NewValue is IBindableSubscription newViewModel )
				newViewModel.SubscribeToEvents();

			OnInlineCollectionCollectionChanged( this, new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
			}
		#endregion
		#endregion


		#region Helper functions
		/// <summary>
		/// The event arguments are ignored: any add, remove, move or reset rebuilds the full list.
		/// Example: adding one Run to a three-item collection clears all three and adds four. With
		/// no collection bound, the existing inlines are left as they are.
		/// </summary>
		private void OnInlineCollectionCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
			{
			if( InlineCollection != null )
				{
				Inlines.Clear();
				Inlines.AddRange( InlineCollection );
				}
			}


		/// <summary>
		/// Clears only when a collection is bound, so inlines set directly on the TextBlock survive
		/// when InlineCollection is null.
		/// </summary>
		private void ClearInlines()
			{
			if( InlineCollection != null )
				Inlines.Clear();
			}


		/// <summary>
		/// Clears without checking InlineCollection, because the property has already moved to its
		/// new value when the old collection is detached.
		/// </summary>
		private void OnOldInlineCollectionCollectionChanged()
			{
			Inlines.Clear();
			}


		/// <summary>
		/// Returns null when the data object is null or has no entry under the format. It also
		/// returns null for an entry of another type, or when GetData throws, since that exception
		/// is swallowed.
		/// </summary>
		private DragDropData GetDataObject( IDataObject dataObject, string format )
			{
			DragDropData result = null;

			try
				{
				result = dataObject?.GetData( format ) as DragDropData;
				}
			catch
				{
				}

			return result;
			}
		#endregion
		}
	}
