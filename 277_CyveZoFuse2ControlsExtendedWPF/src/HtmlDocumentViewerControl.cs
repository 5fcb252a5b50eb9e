/*
 * Hosts a WebBrowser inside a templated control that first renders the Document HTML string and
 * then lets the user browse to typed addresses with back and forward buttons. OnApplyTemplate
 * looks up the named template parts and wires the commands to the buttons. Loaded attaches the
 * browser and text box events, which feed the shared UriHistoryHandler. After each load finishes,
 * the control records the address-box text in the history, refreshes the command states and shows
 * the toolbar once there is somewhere to go back or forward. Back and forward replay history
 * entries, where an empty entry means rendering Document again.
 */
using Prism.Commands;
using System.Windows.Input;
using System.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Navigation;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    [TemplatePart(Name = WEB_BROWSER_PART_KEY, Type = typeof(WebBrowser))]
    [TemplatePart(Name = TOOLBAR_PART_KEY, Type = typeof(ToolBar))]
    [TemplatePart(Name = NAVIGATION_BUTTON_PART_KEY, Type = typeof(Button))]
    [TemplatePart(Name = BACK_BUTTON_PART_KEY, Type = typeof(Button))]
    [TemplatePart(Name = FORWARD_BUTTON_PART_KEY, Type = typeof(Button))]
    [TemplatePart(Name = URL_TEXT_PART_KEY, Type = typeof(TextBox))]
    public class HtmlDocumentViewerControl : Control, IDisposable
    {
        private const string WEB_BROWSER_PART_KEY = "PART_WebBrowser";
        private const string TOOLBAR_PART_KEY = "PART_ToolBar";
        private const string NAVIGATION_BUTTON_PART_KEY = "PART_NavigationButton";
        private const string BACK_BUTTON_PART_KEY = "PART_BackButton";
        private const string FORWARD_BUTTON_PART_KEY = "PART_ForwardButton";
        private const string URL_TEXT_PART_KEY = "PART_TextUrl";

        private const string PRINT_COMMAND = "Print";
        private const string BLANK_URL = "about:blank";

        private WebBrowser? _Browser;
        private Button? _NavigationButton;
        private Button? _BackButton;
        private Button? _ForwardButton;
        private TextBox? _TextUrl;
        private ToolBar? _ToolBar;

        private DelegateCommand _BackNavigationCommand;
        private DelegateCommand _ForwardNavigationCommand;
        private DelegateCommand _NavigationCommand;

        /// <summary>
        /// Cursor over the visited addresses. The home entry is the empty string, because
        /// Browser_Navigating blanks about:blank before Browser_LoadCompleted records the box text.
        /// </summary>
        private UriHistoryHandler _HistoryHandler;

        /// <summary>
        /// HTML markup rendered with NavigateToString. It is read only when the template is applied
        /// and when history returns to an empty entry, so later changes are not pushed to the
        /// browser by themselves.
        /// </summary>
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document", typeof(string), typeof(HtmlDocumentViewerControl), new PropertyMetadata(null));

        public string Document
        {
            get => (string)GetValue(DocumentProperty);
            set => SetValue(DocumentProperty, value);
        }

        public static readonly DependencyProperty PrintCommandProperty =
            DependencyProperty.Register(nameof(PrintCommand), typeof(DelegateCommand), typeof(HtmlDocumentViewerControl));
        public DelegateCommand PrintCommand { 
            get => (DelegateCommand)GetValue(PrintCommandProperty);
            set => SetValue(PrintCommandProperty, value);
        }

        static HtmlDocumentViewerControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HtmlDocumentViewerControl), new FrameworkPropertyMetadata(typeof(HtmlDocumentViewerControl)));
        }

        public HtmlDocumentViewerControl()
        {
            _BackNavigationCommand = new DelegateCommand(NavigateBack, CanNavigateBack);
            _ForwardNavigationCommand = new DelegateCommand(NavigateForward, CanNavigateForward);
            _NavigationCommand = new DelegateCommand(Navigate);
            // Kept in a public dependency property so a host outside the template can trigger
            // printing; CanPrint limits it to the home entry.
            PrintCommand = new DelegateCommand(Print, CanPrint);

            _HistoryHandler = new UriHistoryHandler();

            // Events are attached on Loaded because the parts are found only in OnApplyTemplate.
            // Unloaded detaches them, so a control that is loaded again does not subscribe twice.
            Loaded += HtmlDocumentViewerControl_Loaded;
            Unloaded += HtmlDocumentViewerControl_Unloaded;
        }

        private void HtmlDocumentViewerControl_Loaded(object sender, RoutedEventArgs e)
        {
            SubscribeToEvents();
        }

        private void HtmlDocumentViewerControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloading only detaches the events: the control is loaded again when its tab comes
            // back, so the browser is disposed by the control's owner through Dispose.
            UnsubscribeToEvents();
        }

        private void SubscribeToEvents()
        {
            // Every part is optional, so each subscription is guarded against a template that
            // lacks it.
            if(_Browser is not null)
            {
                _Browser.LoadCompleted += Browser_LoadCompleted;
                _Browser.Navigating += Browser_Navigating;
            }

            if (_TextUrl is not null)
            {
                _TextUrl.KeyUp += TextUrl_KeyUp;
            }
        }

        private void UnsubscribeToEvents()
        {
            if (_Browser is not null)
            {
                _Browser.LoadCompleted -= Browser_LoadCompleted;
                _Browser.Navigating -= Browser_Navigating;
            }

            if (_TextUrl is not null)
            {
                _TextUrl.KeyUp -= TextUrl_KeyUp;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // FindName with an as cast yields null for a missing or wrongly typed element, and the
            // matching feature is then left out.
            _ToolBar = Template.FindName(TOOLBAR_PART_KEY, this) as ToolBar;
            if(_ToolBar is not null)
            {
                // Stays hidden until Browser_LoadCompleted finds a back or forward step.
                _ToolBar.Visibility = Visibility.Collapsed;
            }

            _Browser = Template.FindName(WEB_BROWSER_PART_KEY, this) as WebBrowser;
            // A blank Document triggers no navigation, so no load completes and nothing is
            // recorded in the history.
            if (_Browser is not null && !string.IsNullOrWhiteSpace(Document))
            {
                _Browser.NavigateToString(Document);
            }

            _NavigationButton = Template.FindName(NAVIGATION_BUTTON_PART_KEY, this) as Button;
            if (_NavigationButton is not null) {
                _NavigationButton.Command = _NavigationCommand;
            }

            _BackButton = Template.FindName(BACK_BUTTON_PART_KEY, this) as Button;
            if (_BackButton is not null)
            {
                _BackButton.Command = _BackNavigationCommand;
            }

            _ForwardButton = Template.FindName(FORWARD_BUTTON_PART_KEY, this) as Button;
            if (_ForwardButton is not null)
            {
                _ForwardButton.Command = _ForwardNavigationCommand;
            }

            _TextUrl = Template.FindName(URL_TEXT_PART_KEY, this) as TextBox;
        }

        private void Browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if(_TextUrl is not null)
            {
                // The box text set here is what Browser_LoadCompleted records next, so this
                // handler must run before the load finishes; a null Uri leaves the box empty.
                var value = e.Uri?.OriginalString;
                if(value == BLANK_URL)
                {
                    // Go back (or forward) to start doesn't restore the initial Document content anymore
                    value = string.Empty;
                }
                _TextUrl.Text = value;
            }
        }

        private void TextUrl_KeyUp(object sender, KeyEventArgs e)
        {
            // Navigate ignores text that is not an absolute URI, blank text included.
            if(e.Key == Key.Enter)
            {
                Navigate();
            }
        }

        private void Browser_LoadCompleted(object? sender, EventArgs e)
        {
            // Text already anywhere in the history is ignored, so loads caused by back or forward
            // leave the cursor where their command moved it.
            _HistoryHandler.Record(_TextUrl?.Text);
            _BackNavigationCommand.RaiseCanExecuteChanged();
            _ForwardNavigationCommand.RaiseCanExecuteChanged();
            PrintCommand.RaiseCanExecuteChanged();

            // Collapse the toolbar if it is the first page, e.g. no back or forward is possible
            if (_ToolBar is not null)
            {
                // After the initial Document load the history holds one entry, both checks are
                // false and the bar stays collapsed; after the first typed address loads, back
                // becomes possible and the bar appears.
                _ToolBar.Visibility = _BackNavigationCommand.CanExecute() || _ForwardNavigationCommand.CanExecute()
                    ? Visibility.Visible 
                    : Visibility.Collapsed;
            }
        }

        private void Navigate()
        {
            // Text that is not an absolute URI, such as a host name without a scheme, is dropped
            // without any message.
            if (Uri.TryCreate(_TextUrl?.Text, UriKind.Absolute, out var uri))
            {
                _Browser?.Navigate(uri);
            }
        }

        private void Navigate(string source)
        {
            // The history returns null when no step is possible, and empty marks the home entry;
            // both render Document again.
            if (string.IsNullOrWhiteSpace(source))
            {
                _Browser.NavigateToString(Document);
                return;
            }
            _Browser.Navigate(new Uri(source));
        }

        private bool CanNavigateBack()
        {
            return _HistoryHandler?.CanGoBack() ?? false;
        }

        private void NavigateBack()
        {
            Navigate(_HistoryHandler.GetPreviousValue());
        }

        private bool CanNavigateForward()
        {
            return _HistoryHandler?.CanGoForward() ?? false;
        }

        private void NavigateForward()
        {
            Navigate(_HistoryHandler.GetNextValue());
        }

        private bool CanPrint()
        {
            // Printing is allowed only while the cursor is on the first history entry and the
            // browser holds an MSHTML document.
            return _Browser?.Document is mshtml.HTMLDocument && _HistoryHandler.IsHome;
        }

        private void Print()
        {
            var document = (mshtml.HTMLDocument)_Browser?.Document;
            // The second argument asks MSHTML to show its print user interface.
            document?.execCommand(PRINT_COMMAND, true, null);
        }

        public void Dispose()
        {
            // Don't need to call base.Dispose() actually, cf Control class, no base class implementing IDisposable
            _Browser?.Dispose();
            _HistoryHandler?.Dispose();
        }
    }
}
