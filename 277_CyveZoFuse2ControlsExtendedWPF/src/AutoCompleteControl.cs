/*
 * Gives a text box a drop-down list of suggestions. Typing in the templated editor restarts a
 * debounce timer. When the timer fires, the current text becomes Filter and is passed to an
 * AutoCompleteDataAdapter, which gets matches for the control from Provider. OnApplyTemplate looks
 * up the template parts by name, and their handlers stay attached only while the control is
 * loaded. An AutoCompleteSelectionAdapter reports SelectionChanged, Commit and Cancel from the
 * list; those callbacks rewrite the editor text, record the chosen item and run
 * ItemSelectedCommand. All these paths share the _IsUpdatingText flag, so text the control writes
 * itself doesn't start a new search.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Prism.Commands;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    public class AutoCompleteControl : Control
	{
        /// <summary>
        /// Registers every dependency property. TextBoxHeight is registered read-only through a
        /// key, so only this class and derived classes can set it.
        /// </summary>
        static AutoCompleteControl()
		{
            TextBoxHeightKey = DependencyProperty.RegisterReadOnly("TextBoxHeight", typeof(double), typeof(AutoCompleteControl), new PropertyMetadata(0.0));
            TextBoxHeightProperty = TextBoxHeightKey.DependencyProperty;

            DelayProperty = DependencyProperty.Register("Delay", typeof(int), typeof(AutoCompleteControl), new FrameworkPropertyMetadata(200));
            DisplayMemberProperty = DependencyProperty.Register("DisplayMember", typeof(string), typeof(AutoCompleteControl), new FrameworkPropertyMetadata(string.Empty));
            IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(AutoCompleteControl), new FrameworkPropertyMetadata(false));
            IsLoadingProperty = DependencyProperty.Register("IsLoading", typeof(bool), typeof(AutoCompleteControl), new FrameworkPropertyMetadata(false));
            IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(AutoCompleteControl), new FrameworkPropertyMetadata(false));
            ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(AutoCompleteControl), new FrameworkPropertyMetadata(null));
            LoadingContentProperty = DependencyProperty.Register("LoadingContent", typeof(FrameworkElement), typeof(AutoCompleteControl), new FrameworkPropertyMetadata(null));
            ProviderProperty = DependencyProperty.Register("Provider", typeof(IAutoCompleteDataProvider), typeof(AutoCompleteControl), new FrameworkPropertyMetadata(null));
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteControl), new FrameworkPropertyMetadata(string.Empty));
            WatermarkProperty = DependencyProperty.Register("Watermark", typeof(string), typeof(AutoCompleteControl), new FrameworkPropertyMetadata(string.Empty));
            IgnoreCharactersCountProperty = DependencyProperty.Register("IgnoreCharactersCount", typeof(int), typeof(AutoCompleteControl), new PropertyMetadata(0));
            FilterChangedCommandProperty = DependencyProperty.Register("FilterChangedCommand", typeof(ICommand), typeof(AutoCompleteControl));
            ItemSelectedCommandProperty = DependencyProperty.Register("ItemSelectedCommand", typeof(ICommand), typeof(AutoCompleteControl));
            IsSearchFieldEmptyProperty = DependencyProperty.Register("IsSearchFieldEmpty", typeof(bool), typeof(AutoCompleteControl));
            ListBoxStyleProperty = DependencyProperty.Register("ListBoxStyle", typeof(Style), typeof(AutoCompleteControl));

			// Without this override WPF would apply the Control style, and the template with the
			// PART_ elements would never be loaded.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoCompleteControl), new FrameworkPropertyMetadata(typeof(AutoCompleteControl)));
		}

        public AutoCompleteControl()
		{
            // Clears the editor while _IsUpdatingText is set, so OnEditorTextChanged returns early
            // and no fetch is scheduled. It then closes the popup and marks the search field empty
            // directly.
            _CancelSearchCommand = new DelegateCommand(() =>
            {
                _IsUpdatingText = true;
                Editor.Text = Editor.Text = string.Empty;
                _IsUpdatingText = false;
                IsDropDownOpen = false;
                IsSearchFieldEmpty = true;
            });

			Loaded += AutoCompleteControl_Loaded;
			Unloaded += AutoCompleteControl_Unloaded;
        }

        /// <summary>
        /// Runs each time a template is applied, including after the control is loaded. The
        /// handlers are therefore moved from the old parts to the new ones.
        /// </summary>
        public override void OnApplyTemplate()
		{
            base.OnApplyTemplate();
            
            // Rebuilt from the current DisplayMember on each template application, so a
            // DisplayMember set before this point is honoured.
            BindingEvaluator = new BindingEvaluator(new Binding(DisplayMember));

            if (IsLoaded)
            {
                // Detaches from the previous template's parts before the fields are overwritten;
                // otherwise the old parts would keep calling into this control.
                UnsubscribeToEvents();
            }
            Editor = Template.FindName(PART_EDITOR, this) as TextBox;
			if(Editor != null && _SelectedItem != null)
			{
                // Restores the committed item's text into a freshly templated editor.
                Editor.Text = BindingEvaluator.Evaluate(_SelectedItem);
			}
            Popup = Template.FindName(PART_POPUP, this) as Popup;
			if (Popup != null)
			{
				// With StaysOpen false, a click outside closes the popup, which runs OnPopupClosed
				// and may commit the current selection.
				Popup.StaysOpen = false; 
			}
            ItemsSelector = Template.FindName(PART_SELECTOR, this) as Selector;
			if (ItemsSelector != null)
			{
                SelectionAdapter = new AutoCompleteSelectionAdapter(ItemsSelector);
			}
            Button cancelSearchButton = Template.FindName(PART_CANCEL_SEARCH_BTN, this) as Button;
			if(cancelSearchButton != null)
			{
                cancelSearchButton.Command = _CancelSearchCommand;
			}
            if (IsLoaded)
            {
                SubscribeToEvents();
            }
        }

		/// <summary>
		/// Copies the editor's ActualHeight into the read-only TextBoxHeight on each arrange pass,
		/// so bindings in the template can use it.
		/// </summary>
		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			Size size = base.ArrangeOverride(arrangeBounds);
			if (Editor != null)
			{
				TextBoxHeight = Editor.ActualHeight;
			}
			return size; 
		}

		/// <summary>
		/// Subscribes and creates the fetch timer once. The interval is read from Delay only here,
		/// so a later change to Delay takes effect only after an unload and reload.
		/// </summary>
		private void AutoCompleteControl_Loaded(object sender, RoutedEventArgs e)
		{
			SubscribeToEvents();
			if (_FetchTimer == null)
			{
				_FetchTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(Delay) };
				_FetchTimer.Tick += OnFetchTimerTick;
			}
		}

		/// <summary>
		/// Stops and drops the timer so a pending tick can't fire on an unloaded control.
		/// </summary>
		private void AutoCompleteControl_Unloaded(object sender, RoutedEventArgs e)
		{
			UnsubscribeToEvents();
			if (_FetchTimer != null)
			{
				_FetchTimer.Stop();
				_FetchTimer.Tick -= OnFetchTimerTick;
				_FetchTimer = null;
			}
		}

		/// <summary>
		/// Must be paired with UnsubscribeToEvents; subscribing twice without unsubscribing would
		/// run each handler twice.
		/// </summary>
		private void SubscribeToEvents()
		{
			if (Editor != null)
			{
				Editor.TextChanged += OnEditorTextChanged;
				Editor.PreviewKeyDown += OnEditorKeyDown;
				Editor.LostFocus += OnEditorLostFocus;
			}
			if (Popup != null)
			{
				Popup.Opened += OnPopupOpened;
				Popup.Closed += OnPopupClosed;
			}
			if (SelectionAdapter != null)
			{
				SelectionAdapter.SubscribeToEvents();
				SelectionAdapter.Commit += OnSelectionAdapterCommit;
				SelectionAdapter.Cancel += OnSelectionAdapterCancel;
				SelectionAdapter.SelectionChanged += OnSelectionAdapterSelectionChanged;
			}
		}

		private void UnsubscribeToEvents()
		{
			if (Editor != null)
			{
				Editor.TextChanged -= OnEditorTextChanged;
				Editor.PreviewKeyDown -= OnEditorKeyDown;
				Editor.LostFocus -= OnEditorLostFocus;
			}
			if (Popup != null)
			{
				Popup.Opened -= OnPopupOpened;
				Popup.Closed -= OnPopupClosed;
			}
			if (SelectionAdapter != null)
			{
				SelectionAdapter.UnsubscribeToEvents();
				SelectionAdapter.Commit -= OnSelectionAdapterCommit;
				SelectionAdapter.Cancel -= OnSelectionAdapterCancel;
				SelectionAdapter.SelectionChanged -= OnSelectionAdapterSelectionChanged;
			}
		}

		private void ScrollToSelectedItem()
		{
			ListBox listBox = ItemsSelector as ListBox;
			if (listBox != null && listBox.SelectedItem != null)
			{
				listBox.ScrollIntoView(listBox.SelectedItem);
			}
		}

		/// <summary>
		/// Lazily creates the evaluator if no template has been applied yet. A null item gives "",
		/// and an empty DisplayMember falls back to ToString().
		/// </summary>
		private string GetDisplayText(object dataItem)
		{
			if (BindingEvaluator == null)
			{
				BindingEvaluator = new BindingEvaluator(new Binding(DisplayMember));
			}
			if (dataItem == null)
			{
				return string.Empty;
			}
			if (string.IsNullOrEmpty(DisplayMember))
			{
				return dataItem.ToString();
			}
			return BindingEvaluator.Evaluate(dataItem);
		}

		/// <summary>
		/// While the popup is open, every key goes to the selection adapter. While it is closed,
		/// Down or Up opens it and any other key sets it to closed.
		/// </summary>
		private void OnEditorKeyDown(object sender, KeyEventArgs e)
		{
			if (SelectionAdapter != null)
			{
				if (IsDropDownOpen)
				{
					SelectionAdapter.HandleKeyDown(e);
					return;
				}
				IsDropDownOpen = e.Key == Key.Down || e.Key == Key.Up;
			}
		}

		private void OnEditorLostFocus(object sender, RoutedEventArgs e)
		{
			// Focus moving into another element inside this control, such as the list, keeps the
			// popup open.
			if (!IsKeyboardFocusWithin)
			{
				IsDropDownOpen = false;
			}
		}

		/// <summary>
		/// Each user edit clears the selected item and restarts the timer. With Delay 200,
		/// keystrokes less than 200 ms apart keep postponing the fetch until typing pauses.
		/// </summary>
		private void OnEditorTextChanged(object sender, TextChangedEventArgs e)
		{
			if (_IsUpdatingText)
			{
				return;
			}
			_FetchTimer.IsEnabled = false;
			_FetchTimer.Stop();
			SetSelectedItem(null);
			// With IgnoreCharactersCount 3, "ab" (length 2) counts as empty and closes the popup,
			// while "abc" schedules a fetch. The cancelled flag stops the resulting popup close
			// from committing.
			if (string.IsNullOrEmpty(Editor.Text) || Editor.Text.Length < IgnoreCharactersCount)
			{
				IsSearchFieldEmpty = true;
				_SelectionCancelled = true;
				IsDropDownOpen = false;
				return;
			}
			IsSearchFieldEmpty = false;
			// The popup opens with IsLoading set before any results exist.
			IsLoading = true;
			IsDropDownOpen = true;
			_FetchTimer.IsEnabled = true;
			_FetchTimer.Start();
		}

		/// <summary>
		/// Fires once per pause in typing. Filter is taken from the editor at this moment, not from
		/// when the edit happened. The data adapter is created on first use and reused afterwards.
		/// </summary>
		private void OnFetchTimerTick(object sender, EventArgs e)
		{
			_FetchTimer.IsEnabled = false;
			_FetchTimer.Stop();
			if (Provider != null && ItemsSelector != null)
			{
				Filter = Editor.Text;
				if (_DataAdapter == null)
				{
					_DataAdapter = new AutoCompleteDataAdapter(this);
				}
				_DataAdapter.GetMatches(Filter);
			}
		}

		/// <summary>
		/// A popup close that wasn't an explicit cancel or commit, such as a click outside, commits
		/// whatever item is selected in the list.
		/// </summary>
		private void OnPopupClosed(object sender, EventArgs e)
		{
			if (!_SelectionCancelled)
			{
				OnSelectionAdapterCommit();
			}
		}

		/// <summary>
		/// Reselects the last committed item so list navigation starts from it, and re-arms
		/// commit-on-close.
		/// </summary>
		private void OnPopupOpened(object sender, EventArgs e)
		{
			_SelectionCancelled = false;
			ItemsSelector.SelectedItem = _SelectedItem;
		}

		/// <summary>
		/// Puts back the committed item's text, or the typed Filter if nothing was committed, with
		/// the caret at the end. The flag is set so this close doesn't commit.
		/// </summary>
		private void OnSelectionAdapterCancel()
		{
			_IsUpdatingText = true;
			Editor.Text = _SelectedItem == null ? Filter : GetDisplayText(_SelectedItem);
			Editor.SelectionStart = Editor.Text.Length;
			Editor.SelectionLength = 0;
			_IsUpdatingText = false;
			IsDropDownOpen = false;
			_SelectionCancelled = true;
		}

		/// <summary>
		/// Does nothing when no list item is selected. Otherwise it records the item, writes its
		/// display text without starting a search, and notifies FilterChangedCommand. It then
		/// closes the popup, setting the cancelled flag first so that OnPopupClosed doesn't commit
		/// a second time. ItemSelectedCommand runs last.
		/// </summary>
		private void OnSelectionAdapterCommit()
		{
			if (ItemsSelector.SelectedItem != null)
			{
				_SelectedItem = ItemsSelector.SelectedItem;
				_IsUpdatingText = true;
				Editor.Text = GetDisplayText(ItemsSelector.SelectedItem);
				SetSelectedItem(ItemsSelector.SelectedItem);
				_IsUpdatingText = false;
				IsDropDownOpen = false;
				_SelectionCancelled = true;
				ItemSelectedCommand?.Execute(_SelectedItem);
			}
		}

		/// <summary>
		/// Previews the highlighted item's text in the editor during navigation, or the typed
		/// Filter when the highlight is cleared. The text is written under _IsUpdatingText, so it
		/// doesn't change the selected item or start a fetch.
		/// </summary>
		private void OnSelectionAdapterSelectionChanged()
		{
			_IsUpdatingText = true;
			if (ItemsSelector.SelectedItem == null)
			{
				Editor.Text = Filter;
			}
			else
			{
				Editor.Text = GetDisplayText(ItemsSelector.SelectedItem);
			}
			Editor.SelectionStart = Editor.Text.Length;
			Editor.SelectionLength = 0;
			ScrollToSelectedItem();
			_IsUpdatingText = false;
		}

		/// <summary>
		/// Single point where the selected item changes. FilterChangedCommand receives the new
		/// item, which is null after each user edit.
		/// </summary>
		private void SetSelectedItem(object item)
		{
			_IsUpdatingText = true;
			_SelectedItem = item;
			_IsUpdatingText = false;
			FilterChangedCommand?.Execute(_SelectedItem);
		}

		public BindingEvaluator BindingEvaluator { get; set; }

		public TextBox Editor { get; set; }

		/// <summary>
		/// Null until Loaded and again after Unloaded.
		/// </summary>
		public DispatcherTimer _FetchTimer { get; set; }

		/// <summary>
		/// The text last handed to the data adapter; cancel and selection changes fall back to it.
		/// </summary>
		public string Filter { get; set; } 

		public Selector ItemsSelector { get; set; }

		public Popup Popup { get; set; }

		public AutoCompleteSelectionAdapter SelectionAdapter { get; set; }

        public static readonly DependencyProperty TextBoxHeightProperty;

        public static readonly DependencyProperty DelayProperty;
        public static readonly DependencyProperty DisplayMemberProperty;
        public static readonly DependencyProperty IsDropDownOpenProperty;
        public static readonly DependencyProperty IsLoadingProperty;
        public static readonly DependencyProperty IsReadOnlyProperty;
        public static readonly DependencyProperty ItemTemplateProperty;
        public static readonly DependencyProperty LoadingContentProperty;
        public static readonly DependencyProperty ProviderProperty;
        public static readonly DependencyProperty TextProperty;
        public static readonly DependencyProperty WatermarkProperty;
        public static readonly DependencyProperty IgnoreCharactersCountProperty;
        public static readonly DependencyProperty FilterChangedCommandProperty;
        public static readonly DependencyProperty ItemSelectedCommandProperty;
        public static readonly DependencyProperty IsSearchFieldEmptyProperty;
        public static readonly DependencyProperty ListBoxStyleProperty;

        public double TextBoxHeight
		{
			get { return (double)GetValue(TextBoxHeightProperty); }
			protected set { SetValue(TextBoxHeightKey, value); }
		}

        public int Delay 
		{
			get { return (int)GetValue(DelayProperty); }
			set { SetValue(DelayProperty, value); }
		}

        public string DisplayMember
		{
			get { return (string)GetValue(DisplayMemberProperty); }
			set { SetValue(DisplayMemberProperty, value); }
		}

        public bool IsDropDownOpen
		{
			get { return (bool)GetValue(IsDropDownOpenProperty); }
			set { SetValue(IsDropDownOpenProperty, value); }
		}

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        public bool IsReadOnly
		{
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}

        public DataTemplate ItemTemplate
		{
			get { return (DataTemplate)GetValue(ItemTemplateProperty); }
			set { SetValue(ItemTemplateProperty, value); }
		}

        public FrameworkElement LoadingContent
		{
            get { return (FrameworkElement)GetValue(LoadingContentProperty); }
            set { SetValue(LoadingContentProperty, value); }
		}

        public IAutoCompleteDataProvider Provider
		{
			get { return (IAutoCompleteDataProvider)GetValue(ProviderProperty); }
			set { SetValue(ProviderProperty, value); }
		}

        public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

        public string Watermark
		{
			get { return (string)GetValue(WatermarkProperty); }
			set { SetValue(WatermarkProperty, value); }
		}

        public int IgnoreCharactersCount
        {
            get { return (int)GetValue(IgnoreCharactersCountProperty); }
            set { SetValue(IgnoreCharactersCountProperty, value); }
        }

        public ICommand FilterChangedCommand
        {
            get { return (ICommand)GetValue(FilterChangedCommandProperty); }
            set { SetValue(FilterChangedCommandProperty, value); }
        }

        public ICommand ItemSelectedCommand
        {
            get { return (ICommand)GetValue(ItemSelectedCommandProperty); }
            set { SetValue(ItemSelectedCommandProperty, value); }
        }

        public bool IsSearchFieldEmpty
        {
            get { return (bool)GetValue(IsSearchFieldEmptyProperty); }
            set { SetValue(IsSearchFieldEmptyProperty, value); }
        }

        public Style ListBoxStyle
        {
            get { return (Style)GetValue(ListBoxStyleProperty); }
            set { SetValue(ListBoxStyleProperty, value); }
        }

        /// <summary>
        /// True while the control writes Editor.Text itself; OnEditorTextChanged ignores changes
        /// made then.
        /// </summary>
        private bool _IsUpdatingText;

		/// <summary>
		/// When true, the next popup close doesn't commit. OnPopupOpened resets it to false, and
		/// cancel, commit and emptying the text set it to true.
		/// </summary>
		private bool _SelectionCancelled;

        protected static readonly DependencyPropertyKey TextBoxHeightKey;

        /// <summary>
        /// Template element names looked up in OnApplyTemplate; a part with a different name or
        /// type is treated as absent.
        /// </summary>
        public const string PART_EDITOR = "PART_Editor";
		public const string PART_POPUP = "PART_Popup";
		public const string PART_SELECTOR = "PART_Selector";
        public const string PART_CANCEL_SEARCH_BTN = "PART_CancelSearchBtn";
		
        private AutoCompleteDataAdapter _DataAdapter;

		/// <summary>
		/// The last committed item, kept separately from the list's current selection so that
		/// cancel and reopen can restore it.
		/// </summary>
		private object _SelectedItem;

        private ICommand _CancelSearchCommand;
    }
}
