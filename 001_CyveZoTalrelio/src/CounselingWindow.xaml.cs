/*
 * This code-behind drives a WPF counseling window that shows asset presenters in a navigation
 * frame. It also provides a drawing toolbar, print preview and an explanation panel. Initialize
 * must run after the constructor: it loads localized labels, builds a CounselingManager around
 * mainFrame, selects the parent and child presenters and wires the title-bar navigation. Menu
 * clicks and the initial selection both feed the Get…Visibility helpers, which set bindable flags
 * that raise PropertyChanged through NotifyChange. Drawing commands look up the canvas of
 * whichever page the frame currently shows, so they act on the page on screen.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

using Talrelio.MainNavWins.CyveZo;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.Counseling;
using CyveZo.Fuse.UI.Support;


namespace CyveZo.Talrelio
{
    /// <summary>
    /// Interaction logic for CounselingWindow.xaml
    /// </summary>
    public partial class CounselingWindow : CounselingWindowBase, System.ComponentModel.INotifyPropertyChanged, ICounselingWindow
    {
        /// <summary>
        /// Download address for the media player, read once from session preferences and kept for
        /// later messages.
        /// </summary>
        private string _MediaPlayerAddress;
        /// <summary>
        /// Set on the first media player version report so that the message and the window close
        /// happen only once.
        /// </summary>
        private bool _WmpPlayerError = false;
        /// <summary>
        /// Supplies localized labels and language-change notifications; the constructor rejects
        /// null, so this is never null.
        /// </summary>
        private readonly IStringServiceManager _StringServiceManager;

        private TalrelioUICommand _TopLevelMenu;
        /// <summary>Event to signal UI-property change</summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>Notify UI of property change</summary>
        protected void NotifyChange(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Each constant equals the name of the property it reports, so NotifyChange passes a name
        /// that bindings can match.
        /// </summary>
        [SuppressMessage("UI", "S3218:Inner class members should not shadow outer class \"static\" or type members", Justification = "V2 code - unknown reason")]
        public static class PropertyNames
        {
            public const string MainFrameColumnSpan = "MainFrameColumnSpan";
            public const string ExpanderVisibility = "ExpanderVisibility";
            public const string PrintButtonVisibility = "PrintButtonVisibility";
            public const string ParentAsset = "ParentAsset";
            public const string ImageListVisibility = "ImageListVisibility";
            public const string TopLevelMenu = "TopLevelMenu";
            public const string DrawingToolVisibility = "DrawingToolVisibility";
        }
        /// <summary>
        /// Keys passed to the string service, except MediaPlayerDownloadUrlKey, which is matched
        /// against a session preference ID.
        /// </summary>
        private static class PropertyValues
        {
            public const string Explanations = "2888";
            public const string DrawingTool = "3836";
            public const string Undo = "2939";
            public const string Reset = "2891";
            public const string Close = "2874";
            public const string Print = "2936";
            public const string Tools = "1984";

            public const string MissingMediaPlayerText = "5484";
            public const string MediaPlayerDownloadUrlKey = "mediaPlayerDownloadUrl";
            public const string SoundErrorCaption = "5127";
        }
        /// <summary>
        /// These label properties are filled in Initialize from the string service keys in
        /// PropertyValues.
        /// </summary>
        public ObjectName ExplanationsString { get; private set; }
        public ObjectName DrawingToolString { get; private set; }
        public ObjectName UndoString { get; private set; }
        public ObjectName ResetString { get; private set; }
        public ObjectName CloseString { get; private set; }
        public ObjectName PrintString { get; private set; }
        public ObjectName ToolsString { get; private set; }

        /// <summary>
        /// Created in Initialize around mainFrame; it is null until Initialize runs.
        /// </summary>
        public CounselingManager Manager { get; private set; }

        // Docked top-level menu
        /// <summary>Top-level menu to show</summary>
        public TalrelioUICommand TopLevelMenu
        {
            get { return _TopLevelMenu; }
            set
            {
                _TopLevelMenu = value;
                this.NotifyChange(PropertyNames.TopLevelMenu);
            }
        }

        /// <summary>Proxy of the TitleBars TopLevelNavigation.</summary>
        public TopLevelNavigation TopLevelNavigation
        {
            get { return this.titleControl.TopLevelNavigation; }
            set { this.titleControl.TopLevelNavigation = value; }
        }

        private bool _ImageListVisibility;
        public bool ImageListVisibility
        {
            get { return _ImageListVisibility; }
            set { _ImageListVisibility = value; NotifyChange(PropertyNames.ImageListVisibility); }
        }

        private AssetPresenter _ParentAsset;
        public AssetPresenter ParentAsset
        {
            get { return _ParentAsset; }
            set { _ParentAsset = value; NotifyChange(PropertyNames.ParentAsset); }
        }

        private bool _PrintButtonVisibility;
        public bool PrintButtonVisibility
        {
            get { return _PrintButtonVisibility; }
            set { _PrintButtonVisibility = value; NotifyChange(PropertyNames.PrintButtonVisibility); }
        }

        private bool _DrawingToolVisibility;
        public bool DrawingToolVisibility
        {
            get { return _DrawingToolVisibility; }
            set { _DrawingToolVisibility = value; NotifyChange(PropertyNames.DrawingToolVisibility); }
        }

        private bool _ExpanderVisibility;
        public bool ExpanderVisibility
        {
            get { return _ExpanderVisibility; }
            set
            {
                _ExpanderVisibility = value;
                // Showing the explanation panel shares the row with the frame (span 1); hiding it
                // lets the frame take both columns (span 2). MainFrameColumnSpan raises its own
                // change notification before this one.
                if (!_ExpanderVisibility)
                {
                    MainFrameColumnSpan = 2;
                }
                else
                {
                    MainFrameColumnSpan = 1;
                }

                NotifyChange(PropertyNames.ExpanderVisibility);
            }
        }

        private int _MainFrameColumnSpan;
        public int MainFrameColumnSpan
        {
            get { return _MainFrameColumnSpan; }
            set
            {
                _MainFrameColumnSpan = value;
                NotifyChange(PropertyNames.MainFrameColumnSpan);
            }
        }

        /// <summary>
        /// Returns the parent's selected child when it is an AssetPresenter; otherwise, or with no
        /// parent, it returns null.
        /// </summary>
        public AssetPresenter SelectedChildAsset
        {
            get
            {
                if (ParentAsset != null)
                {
                    return ParentAsset.SelectedChild as AssetPresenter;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Only stores the string service and builds the XAML tree; no content is loaded until
        /// Initialize is called.
        /// </summary>
        public CounselingWindow(IStringServiceManager strManager)
        {
            if (strManager == null)
            {
                throw new ArgumentNullException("strManager", "String Manager cannot be null");
            }

            _StringServiceManager = strManager;

            InitializeComponent();
        }

        /// <summary>
        /// Builds the window for a parent asset ID and a child asset ID, both resolved through the
        /// manager's main navigation.
        /// </summary>
        public void Initialize(string ParentId, string ChildId)
        {
            ExplanationsString = _StringServiceManager.GetString(PropertyValues.Explanations);
            DrawingToolString = _StringServiceManager.GetString(PropertyValues.DrawingTool);
            UndoString = _StringServiceManager.GetString(PropertyValues.Undo);
            ResetString = _StringServiceManager.GetString(PropertyValues.Reset);
            CloseString = _StringServiceManager.GetString(PropertyValues.Close);
            PrintString = _StringServiceManager.GetString(PropertyValues.Print);
            ToolsString = _StringServiceManager.GetString(PropertyValues.Tools);

            // Localized counseling paths are set for the session language before the manager is
            // created.
            ConfigMan.Instance.SetCounselingLocalizedPaths(Session.Instance.Language);

            Manager = new CounselingManager(this.mainFrame);
            // The parent presenter becomes the DataContext, so the window's bindings resolve
            // against it and not against this window.
            ParentAsset = Manager.MainNavigation.SelectPresenter(ParentId);

            // set navbar data context
            this.DataContext = ParentAsset;

            // The child is looked up the same way as the parent; the title and all visibility
            // flags below are derived from it.
            AssetPresenter ChildAsset = Manager.MainNavigation.SelectPresenter(ChildId);

            this.TopLevelNavigation = new TopLevelNavigation(Manager, ParentAsset, ChildAsset);
            this.TopLevelNavigation.MenuItemClickedEvent += new EventHandler<CounselingMenuEventArgs>(TopLevelNavigation_MenuItemClickedEvent);

            // set title
            this.Closing += new System.ComponentModel.CancelEventHandler(CounselingWindow_Closing);
            // When the top-level menu is shown, the title names the parent; otherwise it names the
            // child.
            if (this.TopLevelNavigation.MenuVisible == Visibility.Visible)
            {
                this.SetTitle(ParentAsset.Name);
            }
            else
            {
                this.SetTitle(ChildAsset.Name);
            }

            // The child is selected in the manager before the flags are computed, so the helpers
            // see the presenter that is now selected.
            Manager.SelectPresenter(ChildAsset);

            this.ImageListVisibility = GetImageListVisibility(ChildAsset);
            this.PrintButtonVisibility = GetPrintButtonVisibility(ChildAsset);
            this.ExpanderVisibility = GetExplanationVisibility(ChildAsset);
            this.DrawingToolVisibility = GetDrawingToolVisibility(ChildAsset);

            // Applies the combo box's current tool to the canvas of the page now in the frame.
            SetToolType();


            // Trap the language change event of the attached string service.
            _StringServiceManager.AfterLanguageChange += new EventHandler(IStrServiceManager_AfterLanguageChange);
        }

        /// <summary>
        /// Print is shown by default and hidden only for VIDEO presenters. A null presenter keeps
        /// the default of true.
        /// </summary>
        private bool GetPrintButtonVisibility(AssetPresenter presenter)
        {
            bool visible = true;

            if (presenter != null)
            {
                // A NAV presenter defers to its selected child, recursing until a non-NAV
                // presenter or null is reached. For example, a NAV whose child is VIDEO gives
                // false.
                if (presenter.Type == "NAV")
                {
                    visible = GetPrintButtonVisibility(presenter.SelectedChild as AssetPresenter);
                }
                else if (presenter.Type == "VIDEO")
                {
                    visible = false;
                }
            }

            return visible;
        }

        /// <summary>
        /// The explanation panel stays visible unless the presenter has neither an image path nor
        /// any explanations.
        /// </summary>
        private bool GetExplanationVisibility(AssetPresenter presenter)
        {
            bool visible = true;
            if (presenter != null)
            {
                if (presenter.Type == "NAV")
                {
                    // NAV presenters resolve through their selected child; a NAV with no selected
                    // child stays visible.
                    visible = GetExplanationVisibility(presenter.SelectedChild as AssetPresenter);
                }
                else if (String.IsNullOrEmpty(presenter.ImagePath) &&
                         (presenter.Explanations.Count == 0))
                {
                    visible = false;
                }
            }

            return visible;
        }

        /// <summary>
        /// The drawing tools are hidden for VIDEO and GRID presenters and shown for every other
        /// type, including a null presenter.
        /// </summary>
        private bool GetDrawingToolVisibility(AssetPresenter presenter)
        {
            bool visible = true;
            if (presenter != null)
            {
                if (presenter.Type == "NAV")
                {
                    visible = GetDrawingToolVisibility(presenter.SelectedChild as AssetPresenter);
                }
                else if (presenter.Type == "VIDEO" ||
                    presenter.Type == "GRID")
                {
                    visible = false;
                }
            }

            return visible;
        }

        /// <summary>
        /// Unlike the other helpers, this one defaults to hidden, so a null presenter or a
        /// non-IMAGE type gives false.
        /// </summary>
        private bool GetImageListVisibility(AssetPresenter presenter)
        {
            bool visible = false;
            if (presenter != null)
            {
                if (presenter.Type == "NAV")
                {
                    visible = GetImageListVisibility(presenter.SelectedChild as AssetPresenter);
                }
                else if (presenter.Type == "IMAGE" &&
                         presenter.Parent != null &&
                         presenter.Parent.Children != null &&
                         presenter.Parent.Children.Count > 1)
                {
                    // An image list only appears when there is something to switch to: an IMAGE
                    // whose parent has 3 children gives true, while one with 1 child gives false.
                    visible = true;
                }
            }

            return visible;
        }

        /// <summary>
        /// Returns null when the frame content is not a Page or the page's DataContext is not an
        /// AssetPresenter, so callers must check for null.
        /// </summary>
        private DrawingCanvas GetDrawingCanvas()
        {
            DrawingCanvas drawingCanvas = null;
            if (mainFrame.Content is Page currentPage)
            {
                if (currentPage.DataContext is AssetPresenter presenter)
                {
                    drawingCanvas = presenter.DrawingCanvas;
                }
            }

            return drawingCanvas;
        }

        /// <summary>
        /// Combo index 0 selects Ellipse, and any other index, including -1 when nothing is
        /// selected, selects Pen.
        /// </summary>
        private void SetToolType()
        {
            ToolType toolType = ToolType.None;
            // The initial None value is always replaced by one of the two branches.
            if (this.ToolTypeCombo.SelectedIndex == 0)
            {
                toolType = ToolType.Ellipse;
            }
            else
            {
                toolType = ToolType.Pen;
            }

            DrawingCanvas drawingCanvas = GetDrawingCanvas();
            if (drawingCanvas != null)
            {
                drawingCanvas.ToolType = toolType;
            }
        }

        /// <summary>
        /// Copies the color control's current color to the canvas of the page on screen; it does
        /// nothing when there is no canvas.
        /// </summary>
        private void SetLineColor()
        {
            DrawingCanvas drawingCanvas = GetDrawingCanvas();
            if (drawingCanvas != null)
            {
                drawingCanvas.LineColor = this.colorCtrl.CurrentColor.Color;
            }
        }

        /// <summary>
        /// Null presenters, such as list items that are not AssetPresenters, are ignored rather
        /// than passed to the manager.
        /// </summary>
        private void SelectPresenter(AssetPresenter presenter)
        {
            if (presenter != null)
            {
                Manager.SelectPresenter(presenter);
            }
        }

        /// <summary>
        /// Reports a media player version problem: on the first call it shows the warning and then
        /// closes this window.
        /// </summary>
        public void SignalWmpPlayerVersionProblem()
        {
            // Later calls return at once, so repeated reports from a playing video do not stack
            // dialogs or close the window again.
            if (_WmpPlayerError)
            {
                return;
            }

            _WmpPlayerError = true;
            ShowMissingMediaPlayerMessage();

            this.Close();
        }

        /// <summary>
        /// Builds the warning dialog, with a link to the media player download when an address can
        /// be found.
        /// </summary>
        private void ShowMissingMediaPlayerMessage()
        {
            Uri mediaPlayerUrl = null;

            // The preference is read only while no address is cached; a preference with a null
            // default leaves the address empty.
            if (string.IsNullOrEmpty(_MediaPlayerAddress))
            {
                Preference preference = Session.Instance.Preferences.FirstOrDefault(p => p.ID == PropertyValues.MediaPlayerDownloadUrlKey);
                if (preference != null && preference.DefaultValue != null)
                {
                    _MediaPlayerAddress = preference.DefaultValue.ToString();
                }
            }

            // With no address, mediaPlayerUrl stays null and the dialog is shown without a
            // hyperlink.
            if (!string.IsNullOrEmpty(_MediaPlayerAddress))
            {
                mediaPlayerUrl = new Uri(_MediaPlayerAddress);
            }

            ObjectName caption = _StringServiceManager.GetString(PropertyValues.SoundErrorCaption);
            ObjectName message = _StringServiceManager.GetString(PropertyValues.MissingMediaPlayerText);
            // The localized text is used as a format string, with the line break supplied as
            // argument {0}.
            message.StringValue = string.Format(CultureInfo.CurrentCulture, message.StringValue, System.Environment.NewLine);

            MessageBoxDialog.ShowGeneralMessage(message,
                                                caption,
                                                MessageBoxButtonOptions.OK,
                                                DialogImages.Warning, null, null, null, null,
                                                owner: null,
                                                hyperlink: mediaPlayerUrl);
        }

        /// <summary>
        /// Removes both handlers, disposes the navigation and clears the frame before the base
        /// class disposes.
        /// </summary>
        protected override void OnDispose()
        {
            _StringServiceManager.AfterLanguageChange -= new EventHandler(IStrServiceManager_AfterLanguageChange);
            this.TopLevelNavigation.MenuItemClickedEvent -= new EventHandler<CounselingMenuEventArgs>(TopLevelNavigation_MenuItemClickedEvent);
            this.TopLevelNavigation.Dispose();

            // Clearing the frame content releases the page being shown.
            mainFrame.Content = null;
            base.OnDispose();
        }

        /// <summary>
        /// Re-points the localized counseling paths to the language the string service has just
        /// switched to.
        /// </summary>
        private void IStrServiceManager_AfterLanguageChange(object sender, EventArgs e)
        {
            string language = this._StringServiceManager.Language;
            ConfigMan.Instance.SetCounselingLocalizedPaths(language);
        }
        /// <summary>
        /// Handlers are removed on closing as well as in OnDispose; removing a handler that is not
        /// attached has no effect.
        /// </summary>
        private void CounselingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _StringServiceManager.AfterLanguageChange -= new EventHandler(IStrServiceManager_AfterLanguageChange);
            this.TopLevelNavigation.MenuItemClickedEvent -= new EventHandler<CounselingMenuEventArgs>(TopLevelNavigation_MenuItemClickedEvent);
        }

        /// <summary>
        /// Queued on the dispatcher, so it runs after the current layout and selection work has
        /// finished.
        /// </summary>
        private void PlayFirstFrame()
        {
            this.Dispatcher.BeginInvoke(
                new Action(
                    () =>
                    {
                        VideoPresenter videoPresenter = this.SelectedChildAsset as VideoPresenter;
                        if (videoPresenter != null)
                        {
                            // Setting the flag to false before true makes sure a change is raised
                            // even when it was already true, so the first frame is shown again.
                            if (videoPresenter.ShowFirstFrame)
                                videoPresenter.ShowFirstFrame = false;
                            videoPresenter.ShowFirstFrame = true;
                        }
                    }));
        }

        /// <summary>
        /// A menu click recomputes every toolbar and panel flag for the clicked presenter, then
        /// refreshes a video's first frame.
        /// </summary>
        private void TopLevelNavigation_MenuItemClickedEvent(object sender, CounselingMenuEventArgs e)
        {
            this.ImageListVisibility = GetImageListVisibility(e.Presenter);
            this.PrintButtonVisibility = GetPrintButtonVisibility(e.Presenter);
            this.ExpanderVisibility = GetExplanationVisibility(e.Presenter);
            this.DrawingToolVisibility = GetDrawingToolVisibility(e.Presenter);

            PlayFirstFrame();
        }

        /// <summary>
        /// Navigation the frame did not start is cancelled; a request with null content is still
        /// allowed.
        /// </summary>
        private void mainFrameNavigating(object sender, NavigatingCancelEventArgs e)
        {
            if (!e.IsNavigationInitiator && e.Content != null)
            {
                // navigation not started by this frame is cancelled
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Attached to the frame's Navigated event; it does nothing.
        /// </summary>
        private void mainFrameNavigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
        }

        /// <summary>
        /// Handles the color control's change event, pushing the new color to the canvas on screen.
        /// </summary>
        private void colorCtrl_ColorChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            SetLineColor();
        }

        /// <summary>
        /// Handles a change in the tool combo box, applying the newly selected tool.
        /// </summary>
        private void OnToolTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            SetToolType();
        }

        /// <summary>
        /// Undo and Reset act on the canvas of the page on screen and do nothing when that page has
        /// no canvas.
        /// </summary>
        private void OnUndoClick(object sender, System.Windows.RoutedEventArgs e)
        {
            DrawingCanvas drawingCanvas = GetDrawingCanvas();
            if (drawingCanvas != null)
            {
                drawingCanvas.Undo();
            }
        }

        private void OnResetClick(object sender, System.Windows.RoutedEventArgs e)
        {
            DrawingCanvas drawingCanvas = GetDrawingCanvas();
            if (drawingCanvas != null)
            {
                drawingCanvas.ClearAll();
            }
        }

        /// <summary>
        /// Previews the deepest selected item: it goes from the parent's selected child one further
        /// level down when that child has its own selection.
        /// </summary>
        private void Print_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            AssetPresenter presenter = this.SelectedChildAsset;
            // When that deeper selection is not an AssetPresenter, presenter becomes null and no
            // preview opens.
            if (presenter != null && presenter.SelectedChild != null)
            {
                presenter = presenter.SelectedChild as AssetPresenter;
            }

            if (presenter != null)
            {
                // The preview is owned by this window and shown modally, so this window waits
                // until it closes.
                Window printPreviewWindow = new CounselingPrintPreviewWindow(presenter, "Machine.pref");
                printPreviewWindow.Owner = this;
                printPreviewWindow.ShowDialog();
            }
        }

        private void Close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Only the first newly selected item is used; if several items are added at once,
                // the others are ignored.
                AssetPresenter presenter = e.AddedItems[0] as AssetPresenter;
                SelectPresenter(presenter);
            }
        }

        /// <summary>
        /// Each newly rendered page brings its own canvas, so the selected tool is applied to it
        /// again.
        /// </summary>
        private void mainFrame_ContentRendered(object sender, EventArgs e)
        {
            SetToolType();
        }

        private void ListBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true; // fixes the problem with the scrollviewer reset to the top when images or overlays are selected
        }

        /// <summary>
        /// Once the window's content has rendered, the first frame of a selected video is
        /// requested.
        /// </summary>
        private void CounselingWindow_OnContentRendered(object sender, EventArgs e)
        {
            PlayFirstFrame();
        }
    }
}
