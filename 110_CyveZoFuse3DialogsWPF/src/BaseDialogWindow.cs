/*
 * Hosts a Prism dialog in a WPF window. Once loaded, the window wraps its content in a grid beside
 * a cached blur border, then sizes and positions itself from dialog parameters read off an
 * ICyveZoDialogAware view model. The Loaded handler queues LoadedInitialize on the dispatcher.
 * LoadedInitialize restructures the content, applies blur, size, position and taskbar visibility,
 * and hooks a completion step. That step runs on the first layout pass or after a 250 ms timer,
 * whichever comes first; it restores the content's own sizing mode and raises the actually-loaded
 * event. Closing asks the view model whether it may close, then clears the parent's blur and
 * disposes the children; Closed detaches the handlers and the region manager.
 */
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Dialogs.WPF.Extensions;
using CyveZo.Fuse3.Native;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme.WPF.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace CyveZo.Fuse3.Dialogs.WPF
{
    public class BaseDialogWindow : FlatWindow, IDialogWindow
    {
        #region Member Variables
        /// <summary>
        /// Set only when the content fixes exactly one of Width or Height, so that after the first
        /// layout the window resumes sizing to the free dimension; otherwise it stays null.
        /// </summary>
        private SizeToContent? _OriginalSizeToContent;
        #endregion Member Variables
        #region Bool Declarations
        /// <summary>
        /// Makes the body of FlatWindow_LayoutUpdated run once, whether it is reached by the
        /// LayoutUpdated event or by the delayed fallback call.
        /// </summary>
        private bool _IsUpdateLayout;
        /// <summary>
        /// True between the content's Loaded and Unloaded events; FlatWindow_SizeChanged only
        /// re-centres while it is true.
        /// </summary>
        private bool _IsChildLoaded;
        #endregion Bool Declarations
        #region Constructor
        public BaseDialogWindow()
        {
            // Loaded, Closing, Closed and SizeChanged are observed from construction on;
            // UnsubscribeFromEvents removes them again in the Closed handler.
            SubscribeToEvents();
            // Gives the dialog the main window's region manager, so regions declared in the dialog
            // content register with it.
            SetRegionManager();
        }
        #endregion Constructor
        #region Public Functions
        /// <summary>
        /// Detaches the current content and keeps it as the blur border. RemoveLogicalChild runs
        /// before Content is cleared so the element can be re-parented later, when
        /// RecreateWindowWithBlurBackgroundBorder adds it to the grid.
        /// </summary>
        public void CacheBlur()
        {
            BlurBackgroundBorderCache = Content as FrameworkElement;
            RemoveLogicalChild(BlurBackgroundBorderCache);
            Content = null;
        }
        #endregion Public Functions
        #region Private Functions
        /// <summary>
        /// Order matters: the grid must exist before blur and sizes are applied, and the size is
        /// set before the location, because the location is centred using ActualWidth and
        /// ActualHeight.
        /// </summary>
        private Task LoadedInitialize()
        {
            RecreateWindowWithBlurBackgroundBorder();
            UpdateBlur();
            UpdateWindowSize();
            UpdateWindowLocation();
            UpdateShowInTaskbar();
            return LoadedComplete();
        }
        #endregion Private Functions
        #region Event Functions
        private void FlatWindow_Closing(object sender, CancelEventArgs e)
        {
            var aware = DataContext as ICyveZoDialogAware;
            // Without an ICyveZoDialogAware view model, closing is always allowed.
            Task<bool> canClose = aware?.CanCloseDialog() ?? Task.FromResult(true);
            // The view model decides; when the result is false, the close is cancelled through
            // e.Cancel.
            canClose.Await(p =>
            {
                if (p)
                {
                    // The unloading event is raised before the parent's blur is cleared and the
                    // unloaded event after it. The children are disposed last, while the grid
                    // still holds them.
                    GetDialogContentControl()?.RaiseActuallyUnloadingEvent(this);
                    SetBlurBackgroundVisibility(false);
                    GetDialogContentControl()?.RaiseActuallyUnloadedEvent(this);
                    DisposeChildren();
                }
                else
                {
                    e.Cancel = true;
                }
            }, null, true);
        }
        private void FlatWindow_Closed(object sender, EventArgs e)
        {
            UnsubscribeFromEvents();
            // Detaching the region manager and refreshing the regions drops this window's regions
            // from the shared manager.
            RegionManager.SetRegionManager(this, null);
            RegionManager.UpdateRegions();
            // Only transparent windows trigger a forced collection of all generations after close.
            if (AllowsTransparency)
            {
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            }
        }
        #endregion Event Functions
        #region Private Functions
        /// <summary>
        /// Any failure to resolve the disposer is swallowed and leaves it null; then only the
        /// content is removed. With a disposer and the grid built at load, each child first loses
        /// the Loaded and Unloaded handlers added in RecreateWindowWithBlurBackgroundBorder and is
        /// then disposed. The window itself is disposed last.
        /// </summary>
        private void DisposeChildren()
        {
            DialogDisposer disposer = null;
            try
            { disposer = ContainerLocator.Container.Resolve<DialogDisposer>(); }
            catch { }
            if (disposer != null)
            {
                if (Content is System.Windows.Controls.Grid grid && grid.Children != null)
                {
                    for (int i = 0; i < grid.Children.Count; i++)
                    {
                        if (grid.Children[i] is FrameworkElement fe)
                        {
                            fe.Loaded -= Content_Loaded;
                            fe.Unloaded -= Content_Unloaded;
                        }
                        disposer.Dispose(grid.Children[i]);
                    }
                    disposer.Dispose(this);
                }
            }
            // Runs whether or not a disposer was found, so Content is always cleared on close.
            RemoveLogicalChild(Content);
            Content = null;
        }
        private void UpdateShowInTaskbar()
        {
            // ShowInTaskbar keeps its current value when the parameter lookup fails.
            var showInTaskbar = this.GetParameter<bool>("ShowInTaskbar", out var isShowInTaskbarSuccessful);
            if (isShowInTaskbarSuccessful)
            { ShowInTaskbar = showInTaskbar; }
        }
        /// <summary>
        /// Moves the content into a new grid and adds the cached blur border after it, so the
        /// border is layered above the content. The window takes over the content's Width, Height
        /// and minimum sizes. It takes the content's maximum sizes only where its own are still
        /// unbounded. The content's limits are then reset so it fills the grid.
        /// </summary>
        private void RecreateWindowWithBlurBackgroundBorder()
        {
            FrameworkElement content = Content as FrameworkElement;
            Content = null;
            System.Windows.Controls.Grid grid = new System.Windows.Controls.Grid();
            if (content != null)
            {
                grid.Children.Add(content);
                content.Loaded += Content_Loaded;
                content.Unloaded += Content_Unloaded;
            }
            grid.Children.Add(BlurBackgroundBorderCache);
            AddChild(grid);
            if (content != null)
            {
                Width = content.Width;
                Height = content.Height;
                if (double.IsInfinity(MaxWidth))
                { MaxWidth = content.MaxWidth; }
                if (double.IsInfinity(MaxHeight))
                { MaxHeight = content.MaxHeight; }
                MinWidth = content.MinWidth;
                MinHeight = content.MinHeight;
                // Example: content Width NaN and Height 400 store SizeToContent.Width, so the
                // width follows the content once layout settles; when both sizes are fixed or both
                // are NaN, nothing is stored.
                if (double.IsNaN(content.Width) && !double.IsNaN(content.Height))
                { _OriginalSizeToContent = SizeToContent.Width; }
                else if (double.IsNaN(content.Height) && !double.IsNaN(content.Width))
                { _OriginalSizeToContent = SizeToContent.Height; }
                // The reset comes after the copy, so from here on the window, not the content,
                // holds the fixed size.
                content.Width = content.Height = double.NaN;
                content.MaxWidth = content.MaxHeight = double.PositiveInfinity;
                content.MinWidth = content.MinHeight = 0;
            }
        }
        private void Content_Loaded(object sender, RoutedEventArgs e)
        {
            _IsChildLoaded = true;
        }
        private void Content_Unloaded(object sender, RoutedEventArgs e)
        {
            _IsChildLoaded = false;
        }
        private void UpdateBlur()
        {
            // IgnoreBlur true skips blur entirely. Otherwise the parent's blur follows
            // BlurParentDialog, which reads as false when it is absent.
            var ignoreBlur = this.GetParameter<bool>("IgnoreBlur");
            if (!ignoreBlur)
            {
                var blurParentDialog = this.GetParameter<bool>("BlurParentDialog");
                SetBlurBackgroundVisibility(blurParentDialog);
            }
        }
        private void UpdateWindowSize()
        {
            // Falls back to the application's main window when no owner is set; nothing changes if
            // neither exists.
            System.Windows.Window owner = (Owner != null) ? Owner : System.Windows.Application.Current.MainWindow;
            if (owner != null)
            {
                IntPtr handle = new WindowInteropHelper(owner).Handle;
                DpiScale dpiSettings = VisualTreeHelper.GetDpi(this);
                Rectangle screenBounds = Screen.FromHandle(handle).ToDpiBounds(dpiSettings);
                bool isHeightSet = false, isWidthSet = false, isLimitWidthSet = false, isLimitHeightSet = false;
                // A Width parameter fixes the width. Without one, a window already at least as
                // wide as the DPI-scaled screen of the owner is clamped to the screen width; a
                // zero screen width skips the clamp.
                double param = this.GetParameter<double>("Width", out var isParameterUsed);
                if (isParameterUsed)
                {
                    SizeToContent = SizeToContent.Manual;
                    Width = param;
                    isWidthSet = true;
                }
                else if (ActualWidth >= screenBounds.Width && screenBounds.Width > 0)
                {
                    SizeToContent = SizeToContent.Manual;
                    Width = screenBounds.Width;
                    isLimitWidthSet = true;
                }
                param = this.GetParameter<double>("Height", out isParameterUsed);
                if (isParameterUsed)
                {
                    SizeToContent = SizeToContent.Manual;
                    Height = param;
                    isHeightSet = true;
                }
                else if (ActualHeight >= screenBounds.Height && screenBounds.Height > 0)
                {
                    SizeToContent = SizeToContent.Manual;
                    Height = screenBounds.Height;
                    isLimitHeightSet = true;
                }
                // A maximized window keeps its SizeToContent. Otherwise the mode is derived from
                // the flags, and a NaN Width counts as height-set while a NaN Height counts as
                // width-set. Example: a Width parameter of 500 with a window Height of NaN leaves
                // only isWidthSet true, which gives SizeToContent.Height.
                if (WindowState != WindowState.Maximized)
                {
                    if (double.IsNaN(Width))
                    {
                        isHeightSet = true;
                    }
                    if (double.IsNaN(Height))
                    {
                        isWidthSet = true;
                    }
                    // When both dimensions were clamped to the screen, the window goes back to
                    // sizing to its content in both directions.
                    if (isLimitWidthSet && isLimitHeightSet)
                    {
                        SizeToContent = SizeToContent.WidthAndHeight;
                    }
                    else if (isWidthSet && isHeightSet)
                    {
                        SizeToContent = SizeToContent.Manual;
                    }
                    else if (isWidthSet)
                    {
                        SizeToContent = SizeToContent.Height;
                    }
                    else if (isHeightSet)
                    {
                        SizeToContent = SizeToContent.Width;
                    }
                    else
                    {
                        SizeToContent = SizeToContent.WidthAndHeight;
                    }
                }
                handle = IntPtr.Zero;
            }
        }
        /// <summary>
        /// Acts only for CenterOwner. It centres on the owner's window rectangle, read in device
        /// pixels and converted to DIPs with this window's DPI. When the owner is hidden, or has no
        /// position and no size yet, it centres on the owner's whole screen instead.
        /// </summary>
        private void UpdateWindowLocation()
        {
            if (WindowStartupLocation == WindowStartupLocation.CenterOwner)
            {
                System.Windows.Window owner = (Owner != null) ? Owner : System.Windows.Application.Current.MainWindow;
                if (owner != null)
                {
                    IntPtr handle = new WindowInteropHelper(owner).Handle;
                    DpiScale ownerDpiSettings = VisualTreeHelper.GetDpi(owner);
                    DpiScale dpiSettings = VisualTreeHelper.GetDpi(this);
                    System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(handle);
                    CyveZo.Fuse3.Native.Common.RECT ownerWindowBounds;
                    bool useScreenBounds = (double.IsNaN(owner.Left) && double.IsNaN(owner.Top) && owner.ActualWidth <= 0 && owner.ActualHeight <= 0) || (owner.IsVisible == false);
                    if (useScreenBounds)
                    {
                        ownerWindowBounds = new CyveZo.Fuse3.Native.Common.RECT(screen.Bounds.Left, screen.Bounds.Top, screen.Bounds.Width + screen.Bounds.Left, screen.Bounds.Height + screen.Bounds.Top);
                    }
                    else
                    {
                        NativeMethods.GetWindowRect(handle, out ownerWindowBounds);
                    }
                    // Example: at 144 DPI, x = 96/144 ≈ 0.667. An owner at 300 px, 1200 px wide,
                    // with a 400-DIP dialog gives left = 200 + (800 − 400) × 0.5 = 400.
                    double x = 96d / dpiSettings.PixelsPerInchX, y = 96d / dpiSettings.PixelsPerInchY;
                    double left = ownerWindowBounds.Left * x + ((ownerWindowBounds.Width * x - ActualWidth) * 0.5), top = ownerWindowBounds.Top * y + ((ownerWindowBounds.Height * y - ActualHeight) * 0.5);
                    Rectangle screenBounds = screen.ToDpiBounds(dpiSettings);
                    // A Left parameter wins. Otherwise the dialog is kept on screen: pinned to the
                    // left edge if wider than the screen, moved left if it overruns the right
                    // edge, or moved right if it starts left of the screen.
                    var param = this.GetParameter<double>("Left", out var isParameterUsed);
                    if (isParameterUsed)
                    { left = param; }
                    else if (ActualWidth >= screenBounds.Width)
                    { left = screenBounds.X; }
                    else if (left + ActualWidth >= screenBounds.Right)
                    { left = screenBounds.Right - ActualWidth; }
                    else if (left < screenBounds.X)
                    { left = screenBounds.X; }
                    // Top follows the same rules as Left, using the screen's height, top and
                    // bottom.
                    param = this.GetParameter<double>("Top", out isParameterUsed);
                    if (isParameterUsed)
                    { top = param; }
                    else if (ActualHeight >= screenBounds.Height)
                    { top = screenBounds.Y; }
                    else if (top + ActualHeight >= screenBounds.Bottom)
                    { top = screenBounds.Bottom - ActualHeight; }
                    else if (top < screenBounds.Y)
                    { top = screenBounds.Y; }
                    // Values outside the Int32 range, and NaN, which fails both comparisons, leave
                    // Left and Top unchanged.
                    if (left >= Int32.MinValue && left <= Int32.MaxValue)
                    { Left = left; }
                    if (top >= Int32.MinValue && top <= Int32.MaxValue)
                    { Top = top; }
                    handle = IntPtr.Zero;
                }
            }
        }
        private void SetRegionManager()
        {
            IRegionManager regionManager = RegionManager.GetRegionManager(System.Windows.Application.Current.MainWindow);
            RegionManager.SetRegionManager(this, regionManager);
        }
        /// <summary>
        /// Walks the windows from last to first. After this dialog is found, the next earlier
        /// window with an ICyveZoDialogAware view model gets the flag, and only if it is the main
        /// window or BlurParentDialog is set. At most one window is changed.
        /// </summary>
        private void SetBlurBackgroundVisibility(bool isVisible)
        {
            bool foundThisDialog = false;
            var windows = System.Windows.Application.Current.Windows;
            for (int index = windows.Count - 1; index >= 0; index--)
            {
                if (foundThisDialog)
                {
                    var window = windows[index];
                    if (window != null)
                    {
                        if (window.DataContext is ICyveZoDialogAware aware)
                        {
                            if (windows[index].IsMainWindow() || this.GetParameter<bool>("BlurParentDialog"))
                            {
                                aware.IsBlurBackgroundVisible = isVisible;
                                return;
                            }
                        }
                    }
                }
                // Windows later in the collection than this dialog are passed over until the
                // dialog itself is reached.
                if (!foundThisDialog && windows[index] == this)
                {
                    foundThisDialog = true;
                    continue;
                }
            }
        }
        #endregion Private Functions
        #region Window Override Functions
        /// <summary>
        /// Hooks LayoutUpdated before forcing a layout pass. It also schedules a direct call after
        /// 250 ms, so the completion step still runs if no LayoutUpdated event arrives.
        /// </summary>
        private Task LoadedComplete()
        {
            LayoutUpdated += FlatWindow_LayoutUpdated;
            UpdateLayout();
            return VerifyUpdateLayoutAsync();
        }
        private async Task VerifyUpdateLayoutAsync()
        {
            await Task.Delay(250).ConfigureAwait(true);
            FlatWindow_LayoutUpdated(this, EventArgs.Empty);
        }
        /// <summary>
        /// The handler removes itself, and the flag limits the body to one run. That run restores
        /// the stored sizing mode and raises the actually-loaded event. It then waits for the view
        /// model's OnDialogShown, or skips that wait when the DataContext is not
        /// ICyveZoDialogAware, and reapplies the blur 250 ms later.
        /// </summary>
        private void FlatWindow_LayoutUpdated(object sender, EventArgs e)
        {
            LayoutUpdated -= FlatWindow_LayoutUpdated;
            if (!_IsUpdateLayout)
            {
                _IsUpdateLayout = true;
                if (_OriginalSizeToContent is not null)
                {
                    SizeToContent = _OriginalSizeToContent.Value;
                }
                GetDialogContentControl()?.RaiseActuallyLoadedEvent(this);
                Func<Task> task = async () =>
                {
                    await Task.Delay(250).ConfigureAwait(true);
                    UpdateBlur();
                };
                if (DataContext is ICyveZoDialogAware aware)
                {
                    aware.OnDialogShown().Await(() => task().Await());
                }
                else
                {
                    task().Await();
                }
            }
        }
        /// <summary>
        /// Raises the loading event at once and queues the rest at Send priority on the application
        /// dispatcher, so it runs after this handler returns.
        /// </summary>
        protected virtual void FlatWindow_Loaded(object sender, RoutedEventArgs e)
        {
            GetDialogContentControl()?.RaiseActuallyLoadingEvent(this);
            System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
            {
                LoadedInitialize().Await();
            }, System.Windows.Threading.DispatcherPriority.Send);
        }
        #endregion Window Override Functions
        #region Utility Functions
        private T GetParameter<T>(string key)
        {
            return this.GetParameter<T>(key, out var isSuccess);
        }
        /// <summary>
        /// Returns default(T) with isSuccess false when the DataContext is not ICyveZoDialogAware,
        /// has no parameters, or the lookup fails; for example, a bool for an absent key reads as
        /// false.
        /// </summary>
        private T GetParameter<T>(string key, out bool isSuccess)
        {
            var param = default(T);
            isSuccess = false;
            if (DataContext is ICyveZoDialogAware dataAware && dataAware?.DialogParameters != null)
            {
                var value = dataAware.DialogParameters.SafeTryGetValue<T>(key, out isSuccess);
                if (isSuccess)
                { param = value; }
            }
            return param;
        }
        /// <summary>
        /// Finds the DialogContentControl whether it is the direct content or, after the grid is
        /// built, the first such child of the grid; returns null otherwise.
        /// </summary>
        private DialogContentControl GetDialogContentControl()
        {
            var control = Content as DialogContentControl;
            if (control == null)
            {
                if (Content is System.Windows.Controls.Grid grid && grid.Children != null && grid.Children.Count > 0)
                {
                    for (int i = 0; i < grid.Children.Count; i++)
                    {
                        control = grid.Children[i] as DialogContentControl;
                        if (control != null)
                        { break; }
                    }
                }
            }
            return control;
        }
        #endregion Utility Functions
        #region Bindable Properties
        public Prism.Services.Dialogs.IDialogResult Result { get; set; }
        /// <summary>
        /// Set by CacheBlur and added to the content grid when the window loads.
        /// </summary>
        public FrameworkElement BlurBackgroundBorderCache { get; private set; }
        #endregion Bindable Properties
        #region IDialogWindow Application Members
        /// <summary>
        /// These explicit IDialogWindow members forward to the base window's members and events.
        /// </summary>
        object IDialogWindow.Content { get => base.Content; set => base.Content = value; }
        void IDialogWindow.Close() => base.Close();
        Window IDialogWindow.Owner { get => base.Owner; set => base.Owner = value; }
        void IDialogWindow.Show() => base.Show();
        bool? IDialogWindow.ShowDialog() => base.ShowDialog();
        object IDialogWindow.DataContext { get => DataContext; set => DataContext = value; }
        event EventHandler IDialogWindow.Closed { add => Closed += value; remove => Closed -= value; }
        event CancelEventHandler IDialogWindow.Closing { add => Closing += value; remove => Closing -= value; }
        event RoutedEventHandler IDialogWindow.Loaded { add => Loaded += value; remove => Loaded -= value; }
        Style IDialogWindow.Style { get => base.Style; set => base.Style = value; }
        #endregion IDialogWindow Application Members
        #region Event Subscription
        private void FlatWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Re-centres only when the content is loaded, the window still sizes to its content,
            // and the user cannot resize it.
            if (_IsChildLoaded && SizeToContent != SizeToContent.Manual && ResizeMode == ResizeMode.NoResize)
            { UpdateWindowLocation(); }
        }
        private void SubscribeToEvents()
        {
            Loaded += FlatWindow_Loaded;
            Closing += FlatWindow_Closing;
            Closed += FlatWindow_Closed;
            SizeChanged += FlatWindow_SizeChanged;
        }
        private void UnsubscribeFromEvents()
        {
            Loaded -= FlatWindow_Loaded;
            Closing -= FlatWindow_Closing;
            Closed -= FlatWindow_Closed;
            // LayoutUpdated is also removed here, which covers a close before
            // FlatWindow_LayoutUpdated has run.
            LayoutUpdated -= FlatWindow_LayoutUpdated;
            SizeChanged -= FlatWindow_SizeChanged;
        }
        #endregion Event Subscription
    }
}
