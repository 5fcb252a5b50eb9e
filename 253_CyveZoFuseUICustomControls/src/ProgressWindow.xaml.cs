/*
 * A WPF progress dialog that shows a text, a message, a value, an image and a cancel button. Its
 * content binds to the window's own dependency properties. Each Show* flag toggles a matching
 * Visibility property. Showing sets a wait cursor and IsShown; hiding or closing clears both.
 * Close marks the window as closed so later Show or ShowDialog calls do nothing, and the cancel
 * button forwards to a caller-supplied handler.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.CustomControls
{
    public partial class ProgressWindow : RoundedWindow, IProgressView
    {
        /// <summary>
        /// Used only to look up the cancel button's label.
        /// </summary>
        private readonly IStringServiceManager _StringServiceManager;

        /// <summary>
        /// Set only by the Close override below, so a window closed another way, such as from the
        /// title bar, keeps this false.
        /// </summary>
        public bool IsClosed { get; private set; }
      
        /// <summary>
        /// Registered as object, but the getter converts with "as string", so a non-string value
        /// reads back as null.
        /// </summary>
        public static DependencyProperty ProgressTextProperty = DependencyProperty.Register("ProgressText", typeof(object), typeof(ProgressWindow));
        public object ProgressText { get { return GetValue(ProgressTextProperty) as string; } set { SetValue(ProgressTextProperty, value); } }
      
        public static DependencyProperty ProgressValueProperty = DependencyProperty.Register("ProgressValue", typeof(int), typeof(ProgressWindow));
        public int ProgressValue { get { return (int)GetValue(ProgressValueProperty); } set { SetValue(ProgressValueProperty, value); } }
        
        public static DependencyProperty ProgressTextFontSizeProperty = DependencyProperty.Register("ProgressTextFontSize", typeof(int), typeof(ProgressWindow));
        public int ProgressTextFontSize { get { return (int)GetValue(ProgressTextFontSizeProperty); } set { SetValue(ProgressTextFontSizeProperty, value); } }
     
        public ObjectName CancelText { get { return _StringServiceManager.GetString("2190"); } }

        /// <summary>
        /// Defaults to Visible, so the cancel button shows unless ShowCancel is set false.
        /// </summary>
        public static DependencyProperty CancelVisibilityProperty = DependencyProperty.Register("CancelVisibility", typeof(Visibility), typeof(ProgressWindow), new PropertyMetadata(Visibility.Visible)); 
        /// <summary>
        /// The bool maps true to Visible and false to Collapsed, which frees the button's layout
        /// space. A Hidden value reads back as false.
        /// </summary>
        public bool ShowCancel { get { return CancelVisibility == Visibility.Visible; } set { CancelVisibility = value ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility CancelVisibility { get { return (Visibility)GetValue(CancelVisibilityProperty); } set { SetValue(CancelVisibilityProperty, value); } }

        /// <summary>
        /// Defaults to true when no caller sets it.
        /// </summary>
        public static DependencyProperty CanCancelProperty = DependencyProperty.Register("CanCancel", typeof(bool), typeof(ProgressWindow), new PropertyMetadata(true));
        public bool CanCancel { get { return (bool)GetValue(CanCancelProperty); } set { SetValue(CanCancelProperty, value); } }

        public static DependencyProperty ProgressMessageProperty = DependencyProperty.Register("ProgressMessage", typeof(object), typeof(ProgressWindow));
        public object ProgressMessage { get { return GetValue(ProgressMessageProperty) as string; } set { SetValue(ProgressMessageProperty, value); } }

        public static DependencyProperty ProgressMessageVisibilityProperty = DependencyProperty.Register("ProgressMessageVisibility", typeof(Visibility), typeof(ProgressWindow), new PropertyMetadata(Visibility.Visible));
        public bool ShowProgressMessage { get { return ProgressMessageVisibility == Visibility.Visible; } set { ProgressMessageVisibility = value ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility ProgressMessageVisibility { get { return (Visibility)GetValue(ProgressMessageVisibilityProperty); } set { SetValue(ProgressMessageVisibilityProperty, value); } }

        public static DependencyProperty ProgressImageVisibilityProperty = DependencyProperty.Register("ProgressImageVisibility", typeof(Visibility), typeof(ProgressWindow), new PropertyMetadata(Visibility.Visible));
        public bool ShowProgressImage {get { return ProgressImageVisibility == Visibility.Visible; } set { ProgressImageVisibility = value ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility ProgressImageVisibility { get { return (Visibility)GetValue(ProgressImageVisibilityProperty); } set { SetValue(ProgressImageVisibilityProperty, value); } }

        public static DependencyProperty ProgressBarVisibilityProperty = DependencyProperty.Register("ProgressBarVisibility", typeof(Visibility), typeof(ProgressWindow), new PropertyMetadata(Visibility.Visible));
        public bool ShowProgressBar { get { return ProgressBarVisibility == Visibility.Visible; } set { ProgressBarVisibility = value ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility ProgressBarVisibility { get { return (Visibility)GetValue(ProgressBarVisibilityProperty); } set { SetValue(ProgressBarVisibilityProperty, value); } }

        /// <summary>
        /// Set by PreShow and cleared by PreHide, so it follows the show and hide calls rather than
        /// the window's actual state.
        /// </summary>
        public bool IsShown { get; set; }

        /// <summary>
        /// Reads and writes the Window's own Title property, so the title bar text and this value
        /// stay the same.
        /// </summary>
        public object ProgressTitle { get { return GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }

        /// <summary>
        /// Defaults to 0.0 when unset.
        /// </summary>
        public static DependencyProperty ProgressImageColumnWidthProperty = DependencyProperty.Register("ProgressImageColumnWidth", typeof(double), typeof(ProgressWindow), new PropertyMetadata(0.0));
        public double ProgressImageColumnWidth { get { return (double)GetValue(ProgressImageColumnWidthProperty); } set { SetValue(ProgressImageColumnWidthProperty, value); } }

        /// <summary>
        /// Invoked by the cancel button with this window as sender and null event args.
        /// </summary>
        public EventHandler OnProcessCancelledHandler { get; set; }

        public ProgressWindow(IStringServiceManager strManager)
        {
            _StringServiceManager = strManager;
            InitializeComponent();
            // Bindings inside mainGrid resolve against this window's properties.
            mainGrid.DataContext = this;
            // Closing clears IsShown and the wait cursor however the window is closed.
            Closing += OnClosing;
        }

        private void PreShow()
        {
            IsShown = true;
            // The override applies across the whole application until PreHide sets it back to
            // null.
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public new void Show()
        {
            if (!IsClosed)
            {
                // Show also ends up modal, but only later, through a posted call.
                ShowDialogInContext(this);
            }
        }

        public new bool? ShowDialog()
        {
            if (!IsClosed)
            {
                PreShow();
                // Blocks until the window closes.
                return base.ShowDialog();
            }
            else
            {
                // A closed window cannot be shown again, so this reports false without opening
                // anything.
                return false;
            }
        }

        private void PreHide()
        {
            IsShown = false;
            Mouse.OverrideCursor = null;
        }

        public new void Hide()
        {
            // The cursor is reset before hiding, so the application stops showing busy as the
            // dialog disappears.
            PreHide();
            base.Hide();
        }

        /// <summary>
        /// Reopens a hidden window modelessly through base.Show and does not check IsClosed.
        /// </summary>
        public void ReShow()
        {
            PreShow();
            base.Show();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Swallows Alt+F4 so the keyboard cannot close the dialog. All other keys go on to the
            // base handler.
            if ((Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) && Keyboard.IsKeyDown(Key.F4))
            {
                e.Handled = true;
                return;
            }

            base.OnPreviewKeyDown(e);
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            PreHide();
            Mouse.OverrideCursor = null;
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            if (OnProcessCancelledHandler != null)
            {
                OnProcessCancelledHandler(this, null);
            }
        }

        public void ShowDialogInContext(CyveZo.Fuse.Common.IWindow window)
        {
            if (window == null) return;

            var syncContext = SynchronizationContext.Current;
            // Post queues the call on the current context, so this method returns at once. The
            // dialog opens when that context runs the queued work.
            syncContext.Post(_ =>
            {
                window.ShowDialog();
            }, null);
        }

        public new void Close()
        {
            // The flag is set before the base close runs, so any show attempt after this point is
            // ignored.
            IsClosed = true;
            base.Close();
        }
    }
}
