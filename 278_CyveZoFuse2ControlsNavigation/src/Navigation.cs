/*
 * A WPF templated control that shows navigation items in a horizontally scrolling list box, with
 * an animated selection caret and left/right repeat buttons. OnApplyTemplate finds the named
 * parts, and Loaded then subscribes the scroll viewer, button and timer events, syncs the scroll
 * state, fits the item padding and highlights the current item. Navigate(item), reached through
 * Command, Navigate(int) or ResetNavigation, updates the selection flags, runs the items' commands
 * and slides the caret. Scroll position is kept as a first-visible index and a maximum index,
 * which the code treats as the scroll viewer's horizontal offset and scrollable width cut to int.
 * Scroll changes restart a 100 ms timer, so padding and caret are recomputed only once scrolling
 * settles.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using Prism.Commands;

using CyveZo.Fuse2.Controls.Navigation.Common;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Controls.Navigation
{
	/// <summary>
	/// The template must supply these named parts. OnApplyTemplate looks them up with an "as" cast,
	/// so a missing or wrongly typed part leaves the matching field null.
	/// </summary>
	[TemplatePart(Name = SELECTION_CARET, Type = typeof(ContentControl))]
	[TemplatePart(Name = ITEMS, Type = typeof(ListBox))]
	[TemplatePart(Name = LEFT_BUTTON, Type = typeof(RepeatButton))]
	[TemplatePart(Name = RIGHT_BUTTON, Type = typeof(RepeatButton))]
	public class Navigation : System.Windows.Controls.Control
	{
		private const string SELECTION_CARET = "PART_SelectionCaret";
		private const string ITEMS = "PART_Items";
		private const string LEFT_BUTTON = "PART_LeftButton";
		private const string RIGHT_BUTTON = "PART_RightButton";
		/// <summary>
		/// Used only with IsDynamicCaretSizing, where it shifts the item's popup offset left and
		/// widens its MinWidth by this amount.
		/// </summary>
		private const double POPUP_MARGIN = 10.0;
		/// <summary>
		/// This is the lowest left/right padding AdjustItemsPadding will give an item when it
		/// squeezes items to fit the viewport.
		/// </summary>
		private const int _MinItemMargin = 10;

		/// <summary>
		/// Navigation_PreviewKeyDown marks these keys handled, so arrow, paging, Home and End
		/// presses stop before the list box's own key handling.
		/// </summary>
		private static readonly List<Key> _NavigationKeys = new List<Key>
		{
			Key.Left,
			Key.Up,
			Key.Right,
			Key.Down,
			Key.PageDown,
			Key.PageUp,
			Key.Home,
			Key.End
		};

		/// <summary>
		/// Wraps Navigate(NavigationItem), so templates can bind item clicks to it with the item as
		/// the parameter.
		/// </summary>
		private readonly ICommand _Command;

		private ContentControl _SelectionCarrot;
		private ListBox _Items;
		private RepeatButton _LeftButton;
		private RepeatButton _RightButton;

		/// <summary>
		/// The left padding read from the first item RadioButton found. Zero means it has not been
		/// captured yet, and it also serves as the upper bound for shrunken padding.
		/// </summary>
		private int _OriginalItemMargin;
		/// <summary>
		/// The padding last applied to every item RadioButton. Comparing it with the original tells
		/// AdjustItemsPadding whether padding was ever reduced.
		/// </summary>
		private int _CurrentItemMargin;
		/// <summary>
		/// Created on each Loaded and discarded on Unloaded, so scroll changes outside that window
		/// start no timer.
		/// </summary>
		private DispatcherTimer _DispatcherTimer;

		#region DependencyProperties

		/// <summary>
		/// Read-only to callers. The constructor fills it with ControlUtility.RandomString(),
		/// giving each instance its own value.
		/// </summary>
		private static readonly DependencyPropertyKey NavigationGroupNameKey = DependencyProperty.RegisterReadOnly(nameof(NavigationGroupName), typeof(string), typeof(Navigation), new PropertyMetadata(default(string)));
		public static readonly DependencyProperty NavigationGroupNameProperty = NavigationGroupNameKey.DependencyProperty;

		/// <summary>
		/// SeparatorWidth is counted once per separator item when AdjustItemsPadding totals the
		/// content width.
		/// </summary>
		private static readonly DependencyProperty SeparatorWidthProperty = DependencyProperty.Register(nameof(SeparatorWidth), typeof(double), typeof(Navigation), new PropertyMetadata(0.0));
		private static readonly DependencyProperty SeparatorHeightProperty = DependencyProperty.Register(nameof(SeparatorHeight), typeof(double), typeof(Navigation), new PropertyMetadata(0.0));

		private static readonly DependencyProperty CurrentNavigationItemProperty = DependencyProperty.Register("CurrentNavigationItem", typeof(NavigationItem), typeof(Navigation));
		public static readonly DependencyProperty NavigationItemsProperty = DependencyProperty.Register("NavigationItems", typeof(ObservableCollection<NavigationItem>), typeof(Navigation), new PropertyMetadata(default(ObservableCollection<NavigationItem>)));
		/// <summary>
		/// When false, ResetNavigation still selects the item but suppresses the new item's
		/// NavigateCommand.
		/// </summary>
		public static readonly DependencyProperty InvokeActionOnResetProperty = DependencyProperty.Register("InvokeActionOnReset", typeof(bool), typeof(Navigation), new PropertyMetadata(true));
		/// <summary>
		/// Set for the duration of the inner Navigate, so a navigation triggered from an item
		/// command while one is running is dropped.
		/// </summary>
		public static readonly DependencyProperty IsNavigatingProperty = DependencyProperty.Register("IsNavigating", typeof(bool), typeof(Navigation));
		public static readonly DependencyProperty CaretPlacementProperty = DependencyProperty.Register("CaretPlacement", typeof(CaretPlacements), typeof(Navigation), new PropertyMetadata(CaretPlacements.Bottom));
		public static readonly DependencyProperty ItemsPanelProperty = DependencyProperty.Register("ItemsPanel", typeof(ItemsPanels), typeof(Navigation), new PropertyMetadata(ItemsPanels.StackedHorizontal));
		public static readonly DependencyProperty IsDynamicCaretSizingProperty = DependencyProperty.Register("IsDynamicCaretSizing", typeof(bool), typeof(Navigation));
		public static readonly DependencyProperty NavigationCaretStyleProperty = DependencyProperty.Register("NavigationCaretStyle", typeof(Style), typeof(Navigation));
		public static readonly DependencyProperty NavigationItemStyleProperty = DependencyProperty.Register("NavigationItemStyle", typeof(Style), typeof(Navigation));
		public static readonly DependencyProperty SeparatorNavigationItemStyleProperty = DependencyProperty.Register("SeparatorNavigationItemStyle", typeof(Style), typeof(Navigation));
		public static readonly DependencyProperty ItemsMarginProperty = DependencyProperty.Register("ItemsMargin", typeof(Thickness), typeof(Navigation));

		public static readonly DependencyProperty ItemPaddingProperty = DependencyProperty.Register("ItemPadding", typeof(Thickness), typeof(Navigation));

		public static readonly DependencyProperty CurrentLanguageProperty = DependencyProperty.Register(nameof(CurrentLanguage), typeof(string), typeof(Navigation),
			new PropertyMetadata(null, new PropertyChangedCallback(OnCurrentLanguageChanged)));

		/// <summary>
		/// The 500 ms animation re-slides and resizes the caret to the width of the relocalized
		/// header text.
		/// </summary>
		private static void OnCurrentLanguageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var nav = (Navigation)d;
			// Slight delay to ensure path measurements have time to adjust for localized text.
			nav.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => nav.AnimateCarrot(timeDuration: 500)));
		}

		public static readonly DependencyProperty ScrollButtonStyleProperty = DependencyProperty.Register("ScrollButtonStyle", typeof(Style), typeof(Navigation));

		public static readonly DependencyProperty PreviewMouseRightButtonDownCommandProperty =
			DependencyProperty.Register("PreviewMouseRightButtonDownCommand", typeof(ICommand), typeof(Navigation));
		#endregion

		public ICommand Command => _Command;
		public int NavigationDelayMilliseconds { get; set; }

		/// <summary>
		/// True only when there is at least one item and the template has supplied the list box.
		/// </summary>
		public bool CanNavigate => (NavigationItems?.Count ?? 0) > 0 && _Items != null;

		/// <summary>
		/// Navigate(NavigationItem) reads this after the inner navigation has run the item
		/// commands. When it is set by then, the previous item is restored and the flag is cleared.
		/// </summary>
		public bool IsNavigationVeto { get; set; }

		public string NavigationGroupName
		{
			get { return (string)GetValue(NavigationGroupNameProperty); }
			protected set { SetValue(NavigationGroupNameKey, value); }
		}

		public double SeparatorWidth
		{
			get { return (double)GetValue(SeparatorWidthProperty); }
			set { SetValue(SeparatorWidthProperty, value); }
		}

		public double SeparatorHeight
		{
			get { return (double)GetValue(SeparatorHeightProperty); }
			set { SetValue(SeparatorHeightProperty, value); }
		}

		public NavigationItem CurrentNavigationItem
		{
			get { return (NavigationItem)GetValue(CurrentNavigationItemProperty); }
			set { SetValue(CurrentNavigationItemProperty, value); }
		}

		public ObservableCollection<NavigationItem> NavigationItems
		{
			get { return (ObservableCollection<NavigationItem>)GetValue(NavigationItemsProperty); }
			set { SetValue(NavigationItemsProperty, value); }
		}

		public bool InvokeActionOnReset
		{
			get { return (bool)GetValue(InvokeActionOnResetProperty); }
			set { SetValue(InvokeActionOnResetProperty, value); }
		}

		public bool IsNavigating
		{
			get { return (bool)GetValue(IsNavigatingProperty); }
			set { SetValue(IsNavigatingProperty, value); }
		}

		public CaretPlacements CaretPlacement
		{
			get { return (CaretPlacements)GetValue(CaretPlacementProperty); }
			set { SetValue(CaretPlacementProperty, value); }
		}

		public ItemsPanels ItemsPanel
		{
			get { return (ItemsPanels)GetValue(ItemsPanelProperty); }
			set { SetValue(ItemsPanelProperty, value); }
		}

		public bool IsDynamicCaretSizing
		{
			get { return (bool)GetValue(IsDynamicCaretSizingProperty); }
			set { SetValue(IsDynamicCaretSizingProperty, value); }
		}

		public Style NavigationCaretStyle
		{
			get { return (Style)GetValue(NavigationCaretStyleProperty); }
			set { SetValue(NavigationCaretStyleProperty, value); }
		}

		public Style NavigationItemStyle
		{
			get { return (Style)GetValue(NavigationItemStyleProperty); }
			set { SetValue(NavigationItemStyleProperty, value); }
		}

		public Style SeparatorNavigationItemStyle
		{
			get { return (Style)GetValue(SeparatorNavigationItemStyleProperty); }
			set { SetValue(SeparatorNavigationItemStyleProperty, value); }
		}

		public Thickness ItemsMargin
		{
			get { return (Thickness)GetValue(ItemsMarginProperty); }
			set { SetValue(ItemsMarginProperty, value); }
		}

		public Thickness ItemPadding
		{
			get { return (Thickness)GetValue(ItemPaddingProperty); }
			set { SetValue(ItemPaddingProperty, value); }
		}

		public string CurrentLanguage
		{
			get { return (string)GetValue(CurrentLanguageProperty); }
			set { SetValue(CurrentLanguageProperty, value); }
		}

		public Style ScrollButtonStyle
		{
			get { return (Style)GetValue(ScrollButtonStyleProperty); }
			set { SetValue(ScrollButtonStyleProperty, value); }
		}

		public ICommand PreviewMouseRightButtonDownCommand
		{
			get { return (ICommand)GetValue(PreviewMouseRightButtonDownCommandProperty); }
			set { SetValue(PreviewMouseRightButtonDownCommandProperty, value); }
		}

		static Navigation()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(Navigation), new FrameworkPropertyMetadata(typeof(Navigation)));
		}

		/// <summary>
		/// Cleared only inside ResetNavigation when InvokeActionOnReset is false, and restored at
		/// its end.
		/// </summary>
		private bool _CanInvokeAction = true;

		/// <summary>
		/// Only the control's own events are wired here. The scroll viewer, button and timer
		/// handlers are attached on Loaded and detached on Unloaded.
		/// </summary>
		public Navigation()
		{
			_Command = new DelegateCommand<NavigationItem>(c => { Navigate(c); });

			NavigationGroupName = ControlUtility.RandomString();

			SizeChanged += Navigation_SizeChanged;
			Loaded += Navigation_Loaded;
			Unloaded += Navigation_Unloaded;

			PreviewKeyDown += Navigation_PreviewKeyDown;
		}

		/// <summary>
		/// Runs the inner navigation first, then either commits the new item as current or, on
		/// veto, moves the caret back and restores IsSelected/IsOpened so that only the current
		/// item is selected and open.
		/// </summary>
		private void Navigate(NavigationItem navigationItem)
		{
			// Do nothing if you are navigating to selected item
			if (CurrentNavigationItem != null && CurrentNavigationItem == navigationItem)
			{
				return;
			}

			// CurrentNavigationItem still holds the old item here. It changes only in the non-veto
			// branch below.
			Navigate(CurrentNavigationItem, navigationItem);

			if (IsNavigationVeto)
			{
				AnimateCarrot(CurrentNavigationItem);
				for (int item = 0; item < NavigationItems.Count; item++)
				{
					NavigationItem ni = NavigationItems[item];
					if (ni != CurrentNavigationItem)
					{
						ni.IsSelected = false;
						ni.IsOpened = false;
					}
				}

				CurrentNavigationItem.IsSelected = true;
				CurrentNavigationItem.IsOpened = true;
				IsNavigationVeto = false;
			}
			else
			{
				CurrentNavigationItem = navigationItem;
				NavigationItem current = CurrentNavigationItem;
				// Once a parent becomes current, its first selected and visible sub-item navigates
				// again, so the previously chosen child is reopened.
				NavigationItem nestedItem = current?.SubNavigationItems?.FirstOrDefault(i => i.IsSelected && i.IsVisible);
				nestedItem?.NavigateCommand.Execute(null);
			}
		}

		/// <summary>
		/// Does nothing for a null target or while another navigation is in progress. Otherwise it
		/// updates the selection, starts the caret animation, fires NavigatedCommand on the old
		/// item and NavigateCommand on the new one, and scrolls the item into view.
		/// </summary>
		private void Navigate(NavigationItem oldItem, NavigationItem newItem)
		{
			if (newItem != null && !IsNavigating)
			{
				IsNavigating = true;

				if (oldItem != null)
				{
					// A non-selectable target leaves the old item selected. For example, clicking
					// an action-only item keeps the highlight on the page that was open.
					oldItem.IsSelected = !newItem.IsSelectable;
				}
				else
				{
					// With no previous item the caret starts from X = 0: a fresh TranslateTransform
					// drops any offset an earlier AnimateCarrot call (e.g. from UpdateScroller) left.
					_SelectionCarrot.RenderTransform = new TranslateTransform();
				}

				// Only queues the animation; the caret moves after the current dispatcher work
				// finishes.
				AnimateCarrot(newItem);

				if (newItem.IsSelectable)
				{
					newItem.IsSelected = true;
				}

				if (newItem != oldItem)
				{
					if (oldItem != null && oldItem.IsSelectable)
					{
						oldItem.NavigatedCommand?.Execute(null);
					}

					// FirstClickNavigationID is static on NavigationItem and is overwritten after
					// every navigation, so NavigateCommand is skipped when the new item's ID
					// matches the last navigated ID.
					bool isFirstClickSelected = NavigationItem.FirstClickNavigationID == newItem.NavigationID;

					if (_CanInvokeAction && newItem.IsSelectable && !isFirstClickSelected)
					{
						newItem.NavigateCommand?.Execute(null);
					}
				}

				// Cleared before scrolling, so a navigation caused by the scroll is not blocked.
				IsNavigating = false;

				BringIntoViewItem(newItem);
				NavigationItem.FirstClickNavigationID = newItem.NavigationID;
			}
		}

		#region Helpers

		/// <summary>
		/// Cached first ScrollViewer under the list box. The lookup is retried on each access while
		/// it is still null, and the first successful lookup also attaches the scroll handlers.
		/// </summary>
		private ScrollViewer ScrollViewer
		{
			get
			{
				if (_ScrollViewer == null && _Items != null)
				{
					_ScrollViewer = _Items.FindChild<ScrollViewer>();
					if (_ScrollViewer != null)
					{
						_ScrollViewer.RequestBringIntoView += ScrollViewerRequestBringIntoView;
						_ScrollViewer.ScrollChanged += ScrollViewerScrollChanged;
					}
				}
				return _ScrollViewer;
			}
		}

		/// <summary>
		/// The index is passed straight in as a horizontal offset. When the offset is already
		/// there, no ScrollChanged will fire, so UpdateScroller is called directly to refresh the
		/// buttons and caret.
		/// </summary>
		private void ScrollToIndex(int index)
		{
			if (ScrollViewer != null)
			{
				if (index != (int)ScrollViewer.HorizontalOffset)
				{
					ScrollViewer.ScrollToHorizontalOffset(index);
				}
				else
				{
					UpdateScroller();
				}
			}
		}

		/// <summary>
		/// Tolerance for pixel comparisons, so sub-pixel layout rounding does not count as out of
		/// view.
		/// </summary>
		private const double EPS = 0.00001;

		private ScrollViewer _ScrollViewer;
		private int _FirstVisibleItemIndex;
		private int _MaxFirstVisibleItemIndex;

		/// <summary>
		/// The setter clamps to 0..MaxFirstVisibleItemIndex (with a max of 3, setting 5 stores 3)
		/// and scrolls only when the stored value changes. UpdateScroller writes the backing field
		/// directly to avoid scrolling.
		/// </summary>
		private int FirstVisibleItemIndex
		{
			get
			{
				return _FirstVisibleItemIndex;
			}
			set
			{
				if (value < 0)
				{
					value = 0;
				}
				else if (value > MaxFirstVisibleItemIndex)
				{
					value = MaxFirstVisibleItemIndex;
				}
				if (_FirstVisibleItemIndex != value)
				{
					_FirstVisibleItemIndex = value;
					ScrollToIndex(_FirstVisibleItemIndex);
				}
			}
		}

		/// <summary>
		/// A new maximum pulls the first-visible index down if needed and always re-scrolls, so the
		/// view stays within the new range.
		/// </summary>
		private int MaxFirstVisibleItemIndex
		{
			get
			{
				return _MaxFirstVisibleItemIndex;
			}
			set
			{
				if (_MaxFirstVisibleItemIndex != value)
				{
					_MaxFirstVisibleItemIndex = value;
					if (_FirstVisibleItemIndex > _MaxFirstVisibleItemIndex)
					{
						_FirstVisibleItemIndex = _MaxFirstVisibleItemIndex;
					}
					ScrollToIndex(_FirstVisibleItemIndex);
				}
			}
		}

		/// <summary>
		/// Positions are measured relative to the scroll viewer. The loop simulates scrolling one
		/// item at a time: it subtracts the width of each leading item from left and right until
		/// the target fits, then scrolls by that many items.
		/// </summary>
		private void BringIntoViewItem(NavigationItem item = null)
		{
			if (item == null)
			{
				item = CurrentNavigationItem;
				if (item == null)
				{
					return;
				}
			}
			ListBoxItem elementItem = _Items?.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
			if (elementItem == null)
				return;
			elementItem = _Items.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
			double left;
			double right =
				(left = elementItem.TranslatePoint(new Point(0, 0), ScrollViewer).X) +
				elementItem.ActualWidth;
			// Is it in view already?
			if (left >= -EPS && right <= ScrollViewer.ActualWidth + EPS)
			{
				return;
			}
			// Else, scroll to it (for whole visible items)
			int index = FirstVisibleItemIndex;
			// With a viewport of 300, a target at 250..330 and a first item 60 wide, one step
			// gives 190..270, which fits, so ScrollToIndex(1) runs because index was already
			// incremented.
			while (index <= MaxFirstVisibleItemIndex)
			{
				elementItem = _Items.ItemContainerGenerator.ContainerFromIndex(index++) as ListBoxItem;
				if (elementItem == null)
				{
					break;
				}
				left -= elementItem.ActualWidth;
				right -= elementItem.ActualWidth;

				if (left >= -EPS && right <= ScrollViewer.ActualWidth + EPS)
				{
					ScrollToIndex(index);
					return;
				}
			}
		}

		/// <summary>
		/// All the work is posted at Background priority, so the item containers and layout exist
		/// before they are measured. Passing no item animates to CurrentNavigationItem.
		/// </summary>
		public void AnimateCarrot(NavigationItem navItem = null, int timeDuration = 500)
		{
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
			{
				if (_Items == null || _SelectionCarrot == null)
				{
					return;
				}

				if (_Items?.Items?.Count > 0)
				{
					_SelectionCarrot.Width = 0;
					_SelectionCarrot.Visibility = Visibility.Visible;
				}
				else
				{
					_SelectionCarrot.Visibility = Visibility.Collapsed;
					return;
				}

				if (navItem == null)
				{
					navItem = CurrentNavigationItem;
					if (navItem == null)
					{
						return;
					}
				}

				TimeSpan duration = TimeSpan.FromMilliseconds(timeDuration);

				ListBoxItem elementItem = _Items?.ItemContainerGenerator.ContainerFromItem(navItem) as ListBoxItem;
				if (elementItem == null)
				{
					return;
				}

				DoubleAnimation widthAnimation = null;
				double navItemLeft = elementItem.TranslatePoint(new Point(0, 0), ScrollViewer).X;
				double navItemRight = navItemLeft + elementItem.ActualWidth;
				// Half the container width, which is the center measured from the item's own left
				// edge rather than from the scroll viewer.
				double navItemCenter = (navItemRight - navItemLeft) / 2;

				double leftTo = 0;
				double textLeft = 0;
				double textWidth = 0;
				string header = navItem?.Header?.StringValue ?? string.Empty;
				// The caret tracks the last TextBlock whose text matches the header exactly. For
				// battery items it uses the enclosing Grid's width, so the percentage text is
				// included.
				TextBlock text = elementItem.FindChildren<TextBlock>().LastOrDefault(tb => header.Equals(tb.Text, StringComparison.Ordinal));
				if (text != null)
				{
					textLeft = text.TranslatePoint(new Point(0, 0), ScrollViewer).X;
					textWidth = text.ActualWidth;
					if (navItem.DataType == NavigationDataType.Battery)
					{
						Grid grid = text.FindAncestor<Grid>();
						if (grid != null)
						{
							textWidth = grid.ActualWidth;
						}
					}
				}
				else
				{
					// Without a matching TextBlock, the caret spans half the container starting at
					// its left edge.
					textLeft = navItemLeft;
					textWidth = (navItemRight - navItemLeft) / 2;
				}

				// A caret wholly outside the viewport is hidden. A partly visible one is clipped:
				// text at -20 with width 80 becomes 0 with width 60, and in a 300 viewport, text
				// at 260 with width 80 becomes width 40.
				if (textLeft + textWidth < 0 || textLeft > ScrollViewer.ActualWidth)
				{
					_SelectionCarrot.Visibility = Visibility.Hidden;
					return;
				}
				else
				{
					_SelectionCarrot.Visibility = Visibility.Visible;
					if (textLeft < 0)
					{
						textWidth += textLeft;
						textLeft = 0;
					}
					else if (textLeft + textWidth > ScrollViewer.ActualWidth)
					{
						textWidth = ScrollViewer.ActualWidth - textLeft;
					}
				}

				// With dynamic sizing, the caret's width animates to the text width and its left
				// edge aligns with the text. For a 120-wide item and 80-wide text,
				// HorizontalOffset = 60 - 40 - 10 = 10 and MinWidth = 90.
				if (IsDynamicCaretSizing)
				{
					double half = textWidth / 2;
					navItem.HorizontalOffset = navItemCenter - half - POPUP_MARGIN;
					navItem.VerticalOffset = _SelectionCarrot.ActualHeight + 1;
					navItem.MinWidth = textWidth + POPUP_MARGIN;

					widthAnimation = new DoubleAnimation()
					{
						From = double.IsNaN(_SelectionCarrot.Width) ? 0 : _SelectionCarrot.Width,
						To = textWidth,
						EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut },
						Duration = duration
					};

					leftTo = textLeft;
				}
				else
				{
					// A fixed-size caret is centered under the text. Text at 100 with width 80 and
					// a 20-wide caret gives 100 + (80 - 20) / 2 = 130.
					leftTo = textLeft + (textWidth - _SelectionCarrot.ActualWidth) / 2;
				}

				// Reads the caret's current X before swapping in a fresh transform, so the new
				// slide starts where the caret is rather than jumping.
				double left = (_SelectionCarrot.RenderTransform as TranslateTransform)?.X ?? 0;
				TranslateTransform moveTransform = new TranslateTransform();
				_SelectionCarrot.RenderTransform = moveTransform;

				DoubleAnimation anim = new DoubleAnimation()
				{
					From = left,
					To = leftTo,
					EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut },
					Duration = duration
				};

				moveTransform.BeginAnimation(TranslateTransform.XProperty, anim);
				if (widthAnimation != null)
				{
					_SelectionCarrot.BeginAnimation(FrameworkElement.WidthProperty, widthAnimation);
				}
			}));
		}

		#endregion

		/// <summary>
		/// Copies the viewer's offset and scrollable width into the backing fields without
		/// scrolling, shows both buttons only when there is something to scroll, and enables each
		/// one unless the view is at that end. It then animates the caret to the selected item, or
		/// to the first item.
		/// </summary>
		private void UpdateScroller()
		{
			if (ScrollViewer == null)
			{
				return;
			}

			_FirstVisibleItemIndex = (int)ScrollViewer.HorizontalOffset;
			_MaxFirstVisibleItemIndex = (int)ScrollViewer.ScrollableWidth;

			if (_LeftButton != null)
			{
				_LeftButton.Visibility = MaxFirstVisibleItemIndex > 0 ? Visibility.Visible : Visibility.Collapsed;
				_LeftButton.IsEnabled = FirstVisibleItemIndex > EPS;
			}
			if (_RightButton != null)
			{
				_RightButton.Visibility = MaxFirstVisibleItemIndex > 0 ? Visibility.Visible : Visibility.Collapsed;
				_RightButton.IsEnabled = FirstVisibleItemIndex < MaxFirstVisibleItemIndex;
			}

			if (NavigationItems != null)
			{
				NavigationItem navigationItem = NavigationItems.FirstOrDefault(x => x.IsSelected) ?? NavigationItems.FirstOrDefault();
				AnimateCarrot(navigationItem);
			}
		}

		/// <summary>
		/// Shrinks the item padding so all items fit the viewport when possible. It exits early
		/// when there are no items, or when nothing scrolls and the padding was never reduced.
		/// </summary>
		private void AdjustItemsPadding()
		{
			if (((_Items?.Items?.Count ?? 0) == 0) || (ScrollViewer != null && ScrollViewer.ScrollableWidth == 0 && _OriginalItemMargin == _CurrentItemMargin))
				return;

			// Starts from the width the control uses outside the list box, such as the scroll
			// buttons, and then adds each item's text width.
			double totalTextWidth = ActualWidth - _Items.ActualWidth;
			int itemCount = 0; // Not including the separators.
			int separatorCount = 0;

			foreach (var item in NavigationItems)
			{
				ListBoxItem elementItem = _Items.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
				if (elementItem == null) continue;

				if (item.DataType == NavigationDataType.SeparatorDefault)
				{
					separatorCount++;
					continue;
				}

				itemCount++;
				TextBlock text = elementItem.FindChildren<TextBlock>().FirstOrDefault(tb => item.Header.Equals(tb.Text));
				if (text != null)
				{
					if (item.DataType == NavigationDataType.Battery)
					{
						// Include the percentage text.
						Grid grid = text.FindAncestor<Grid>();
						if (grid != null)
						{
							totalTextWidth += grid.ActualWidth;
						}
						continue;
					}
					totalTextWidth += text.ActualWidth;

					// The original padding is captured once, from the first non-battery item whose
					// text sits inside a RadioButton.
					if (_OriginalItemMargin == 0)
					{
						RadioButton radioButton = text.FindAncestor<RadioButton>();
						if (radioButton != null)
						{
							_OriginalItemMargin = (int)radioButton.Padding.Left;
							_CurrentItemMargin = _OriginalItemMargin;
						}
					}
				}
			}

			if (itemCount == 0) return;

			double totalSeparatorWidth = totalTextWidth + (separatorCount * SeparatorWidth);
			// The padding changes only if the content fits at the minimum padding. Otherwise the
			// current padding stays and scrolling handles the overflow.
			if (totalSeparatorWidth + 2 * itemCount * _MinItemMargin < ScrollViewer.ActualWidth)
			{
				// The padding is the space left over per side, clamped between the minimum and the
				// original. With a viewport of 600, content of 400 and 4 items, 200 / 8 = 25,
				// which an original padding of 20 caps at 20.
				int newPadding = Math.Min(_OriginalItemMargin,
					Math.Max(_MinItemMargin, (int)(ScrollViewer.ActualWidth - totalSeparatorWidth) / (2 * itemCount)));
				if (newPadding == _CurrentItemMargin)
				{
					return;
				}

				_CurrentItemMargin = newPadding;

				foreach (var item in NavigationItems)
				{
					ListBoxItem elementItem = _Items.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
					if (elementItem == null || item.DataType == NavigationDataType.SeparatorDefault)
						continue;

					TextBlock text = elementItem.FindChildren<TextBlock>().FirstOrDefault(tb => item.Header.Equals(tb.Text));
					if (text != null)
					{
						RadioButton radioButton = text.FindAncestor<RadioButton>();
						if (radioButton != null)
						{
							radioButton.Padding = new Thickness(_CurrentItemMargin, 0, _CurrentItemMargin, 0);
						}
					}
				}
			}
		}

		/// <summary>
		/// Ignores indexes at or past the end, and calls made before the template supplies the list
		/// box.
		/// </summary>
		public void Navigate(int index)
		{
			if (_Items != null && index < NavigationItems.Count)
			{
				Navigate(NavigationItems[index]);
			}
		}

		/// <summary>
		/// Returns 0 when nothing is current, which callers cannot tell apart from the first item.
		/// It returns -1 if the current item is not in the list box.
		/// </summary>
		public int CurrentNavigationItemIndex()
		{
			return CurrentNavigationItem == null ? 0 : _Items.Items.IndexOf(CurrentNavigationItem);
		}

		/// <summary>
		/// Sets IsSelected on the items, then navigates to the selected item, or the first item
		/// when none is selected.
		/// </summary>
		public void ResetNavigation(string id = null)
		{
			// The inner Navigate checks this flag before running NavigateCommand, and the last
			// line of this method restores it.
			if (!InvokeActionOnReset)
			{
				_CanInvokeAction = false;
			}

			bool selectById = !string.IsNullOrEmpty(id);
			NavigationItem selectedNavItem = null;
			foreach (NavigationItem navItem in NavigationItems)
			{
				// With an id, every item's IsSelected is rewritten and the loop never breaks, so
				// the last matching item wins. Without an id, the first item already selected
				// wins.
				if (selectById)
				{
					navItem.IsSelected = id.Equals(navItem.NavigationID, StringComparison.Ordinal);
				}

				if (navItem.IsSelected)
				{
					selectedNavItem = navItem;
					if (!selectById)
						break;
				}
			}
			if (selectedNavItem == null && NavigationItems.Count > 0)
			{
				selectedNavItem = NavigationItems[0];
			}

			// Navigate returns early if this item is already current, so resetting to the current
			// item runs no commands.
			if (selectedNavItem != null && CanNavigate)
			{
				Navigate(selectedNavItem);
			}

			_CanInvokeAction = true;
		}

		private void Navigation_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = _NavigationKeys.Contains(e.Key);
		}

		/// <summary>
		/// Changes before Loaded are ignored. Otherwise the maximum index is updated first, because
		/// that may scroll, then padding is refit and the buttons and caret refreshed.
		/// </summary>
		private void Navigation_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (!IsLoaded)
			{
				return;
			}

			MaxFirstVisibleItemIndex = (int)(ScrollViewer?.ScrollableWidth ?? 0);
			AdjustItemsPadding();
			UpdateScroller();
		}

		/// <summary>
		/// Acts as a one-shot: it stops itself, then resyncs the indexes from the viewer before
		/// refitting padding and the caret.
		/// </summary>
		private void ScrollerTimerTick(object sender, EventArgs e)
		{
			_DispatcherTimer?.Stop();

			_MaxFirstVisibleItemIndex = (int)ScrollViewer.ScrollableWidth;
			_FirstVisibleItemIndex = (int)ScrollViewer.HorizontalOffset;

			AdjustItemsPadding();
			UpdateScroller();
		}

		/// <summary>
		/// Each scroll change restarts the 100 ms timer, so a burst of changes leads to one refresh
		/// after the last one.
		/// </summary>
		private void ScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			if (_DispatcherTimer != null)
			{
				if (_DispatcherTimer.IsEnabled)
				{
					_DispatcherTimer.Stop();
				}
				_DispatcherTimer.Start();
			}
		}

		/// <summary>
		/// Subscriptions come first, so the ScrollViewer lookup and timer exist before the scroll
		/// state, padding and caret are set.
		/// </summary>
		private void Navigation_Loaded(object sender, RoutedEventArgs e)
		{
			SubscribeToEvents();

			MaxFirstVisibleItemIndex = (int)(ScrollViewer?.ScrollableWidth ?? 0);
			AdjustItemsPadding();
			UpdateScroller();
			HighlightCurrentItem();
		}

		private void Navigation_Unloaded(object sender, RoutedEventArgs e)
		{
			UnsubscribeToEvents();
		}

		/// <summary>
		/// Falls back to the first item when there is no current item or it is not selectable. It
		/// only sets IsSelected and the caret, without running any command.
		/// </summary>
		private void HighlightCurrentItem()
		{
			if (NavigationItems?.Any() == true)
			{
				if (CurrentNavigationItem == null || !CurrentNavigationItem.IsSelectable)
				{
					CurrentNavigationItem = NavigationItems.First();
				}
				CurrentNavigationItem.IsSelected = true;
				AnimateCarrot(CurrentNavigationItem);
			}
		}

		/// <summary>
		/// The button's Tag must parse to 1 or -1 to give the direction. Any other Tag is ignored,
		/// and the setter clamps the result.
		/// </summary>
		private void ScrollButton_Click(object sender, RoutedEventArgs e)
		{
			if (int.TryParse((sender as RepeatButton)?.Tag?.ToString() ?? "0", out var increment) && Math.Abs(increment) == 1)
			{
				FirstVisibleItemIndex += increment;
			}
		}

		/// <summary>
		/// Handles every bring-into-view request by restoring the offset to FirstVisibleItemIndex,
		/// so focus or selection changes cannot scroll the list; only this control's index does.
		/// </summary>
		private void ScrollViewerRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
		{
			ScrollViewer.ScrollToHorizontalOffset(FirstVisibleItemIndex);
			e.Handled = true;
		}

		/// <summary>
		/// Builds a new timer on every load, matching UnsubscribeToEvents, which stops it and drops
		/// it.
		/// </summary>
		private void SubscribeToEvents()
		{
			if (ScrollViewer != null)
			{
				ScrollViewer.RequestBringIntoView += ScrollViewerRequestBringIntoView;
				ScrollViewer.ScrollChanged += ScrollViewerScrollChanged;
			}

			if (_LeftButton != null)
			{
				_LeftButton.Click += ScrollButton_Click;
			}
			if (_RightButton != null)
			{
				_RightButton.Click += ScrollButton_Click;
			}

			_DispatcherTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, 100) };
			_DispatcherTimer.Tick += ScrollerTimerTick;
		}

		private void UnsubscribeToEvents()
		{
			if (ScrollViewer != null)
			{
				ScrollViewer.RequestBringIntoView -= ScrollViewerRequestBringIntoView;
				ScrollViewer.ScrollChanged -= ScrollViewerScrollChanged;
			}

			if (_LeftButton != null)
			{
				_LeftButton.Click -= ScrollButton_Click;
			}
			if (_RightButton != null)
			{
				_RightButton.Click -= ScrollButton_Click;
			}

			if (_DispatcherTimer != null)
			{
				_DispatcherTimer.Tick -= ScrollerTimerTick;
				_DispatcherTimer.Stop();
				_DispatcherTimer = null;
			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_SelectionCarrot = this.Template.FindName(SELECTION_CARET, this) as ContentControl;
			_Items = this.Template.FindName(ITEMS, this) as ListBox;
			_LeftButton = this.Template.FindName(LEFT_BUTTON, this) as RepeatButton;
			_RightButton = this.Template.FindName(RIGHT_BUTTON, this) as RepeatButton;
		}

		/// <summary>
		/// Caps the desired width at the list box's desired width, and uses it outright when the
		/// available width is infinite. For example, with infinite space and a list wanting 500,
		/// the control asks for 500.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			Size desiredSize = base.MeasureOverride(availableSize);

			_Items.Measure(availableSize);

			if (double.IsPositiveInfinity(availableSize.Width) || _Items.DesiredSize.Width < desiredSize.Width)
			{
				desiredSize.Width = _Items.DesiredSize.Width;
			}

			return desiredSize;
		}

		/// <summary>
		/// Forwards the raw mouse event arguments as the command parameter after the base handling.
		/// </summary>
		protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseRightButtonDown(e);

			PreviewMouseRightButtonDownCommand?.Execute(e);
		}
	}
}
