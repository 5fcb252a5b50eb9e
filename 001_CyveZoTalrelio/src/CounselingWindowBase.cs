/*
 * A base WPF window that centers itself over its owner, keeps its title in step with the active
 * language, and limits maximize and resize bounds through a Win32 message hook. The constructor
 * subscribes to closing and key events, and SetTitle subscribes to the string service manager; the
 * closing handler detaches all three. Once the native handle exists, OnSourceInitialized installs
 * the hook, which rewrites the size limits for each WM_GETMINMAXINFO message. Ctrl+Alt+X toggles
 * translation mode, and Dispose runs a virtual cleanup that clears the owner.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// The base Counseling window,
    /// contains all required functionality for standard counseling windows.
    /// Supports string service, sizing, locating, and title properties
    /// </summary>
    public class CounselingWindowBase : Window, IDisposable
    {
        /// <summary>
        /// Assigned in OnSourceInitialized, so members that read its Handle only work after the
        /// native window has been created.
        /// </summary>
        private HwndSource _CurrentHwndSource;
        private const string TranslationTool = "TranslationTool";
        private readonly IStringServiceManager _StringServiceManager;

        public CounselingWindowBase()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Taken from the configuration singleton once and kept, so the language event is
            // always subscribed to and removed from the same manager.
            _StringServiceManager = ConfigMan.Instance.StrServiceManager;
            AddEventHandlers();
        }

        public ObjectName TitleString { get; private set; }

        private void AddEventHandlers()
        {
            Closing += CounselingWindowBase_Closing;
            PreviewKeyDown += CounselingWindowBase_PreviewKeyDown;
        }

        /// <summary>
        /// Use this method to set window's title. Each counseling window should use this method rather than set the Title property
        /// This method is using string service to modify the title when the language changed
        /// </summary>
        public void SetTitle(ObjectName title)
        {
            TitleString = title;
            Title = title.ToString();
            // Removing before adding keeps one subscription when SetTitle is called more than
            // once, so a language change never sets the title twice.
            _StringServiceManager.AfterLanguageChange -= IStrServiceManager_AfterLanguageChange;
            _StringServiceManager.AfterLanguageChange += IStrServiceManager_AfterLanguageChange;
        }

        #region Sizing

        [System.Security.SecurityCritical]
        private IntPtr WinProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            IntPtr ret = IntPtr.Zero;

            // Handle the WM_GETMINMAXINFO message
            if (msg == 0x0024)
            {
                // WmGetMinMaxInfo always returns true, so this message is marked handled, and the
                // return value stays zero for every message.
                handled = WmGetMinMaxInfo(lParam);
            }
            return ret;
        }


        [System.Security.SecurityCritical]
        private bool WmGetMinMaxInfo(IntPtr lParam)
        {
            NativeWindowMethods.MINMAXINFO mmi =
                (NativeWindowMethods.MINMAXINFO)NativeWindowMethods.PtrToStructure(lParam, typeof(NativeWindowMethods.MINMAXINFO));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            IntPtr currentScreen = NativeWindowMethods.MonitorFromWindow(_CurrentHwndSource.Handle,
                                                                         NativeWindowMethods.MONITOR_DEFAULTTONEAREST);

            NativeWindowMethods.MONITORINFO monitorInfo = new NativeWindowMethods.MONITORINFO();
            NativeWindowMethods.GetMonitorInfo(currentScreen, monitorInfo);
            // The maximize position is the work area's offset within its monitor. With
            // rcMonitor.top 0 and rcWork.top 40 (a taskbar on top), y becomes 40.
            mmi.ptMaxPosition.x = Math.Abs(monitorInfo.rcMonitor.left - monitorInfo.rcWork.left);
            mmi.ptMaxPosition.y = Math.Abs(monitorInfo.rcMonitor.top - monitorInfo.rcWork.top);
            // The maximize size is the work area's size. With the same monitor 1920x1080 tall and
            // 40 pixels taken on top, the size becomes 1920x1040.
            mmi.ptMaxSize.x = Math.Abs(monitorInfo.rcWork.left - monitorInfo.rcWork.right);
            mmi.ptMaxSize.y = Math.Abs(monitorInfo.rcWork.top - monitorInfo.rcWork.bottom);
            // MinWidth and MinHeight are truncated to whole pixels to set the smallest size a user
            // can drag the window to.
            mmi.ptMinTrackSize.x = (int)MinWidth;
            mmi.ptMinTrackSize.y = (int)MinHeight;

            // The edited struct is written back into the buffer the message points to, which is
            // how the new limits reach the window.
            Marshal.StructureToPtr(mmi, lParam, true);
            return true;
        }
        #endregion Sizing

        [System.Security.SecurityCritical]
        public bool IsDisposed()
        {
            // Must not be called before OnSourceInitialized has assigned _CurrentHwndSource.
            return
                _CurrentHwndSource.Handle == IntPtr.Zero;
        }

        [System.Security.SecurityCritical]
        private NativeWindowMethods.POINT GetWindowScreenLocation(FlowDirection flowDirection)
        {
            NativeWindowMethods.POINT pt = new NativeWindowMethods.POINT(0, 0);

            // For right-to-left layout, the reference corner is the client area's top-right rather
            // than its (0,0) origin.
            if (flowDirection == FlowDirection.RightToLeft)
            {
                NativeWindowMethods.RECT clientRect = new NativeWindowMethods.RECT(0, 0, 0, 0);
                NativeWindowMethods.GetClientRect(new HandleRef(this, _CurrentHwndSource.Handle), ref clientRect);
                pt.x = clientRect.right;
                pt.y = clientRect.top;
            }

            NativeWindowMethods.ClientToScreen(new HandleRef(this, _CurrentHwndSource.Handle), pt);
            return pt;
        }

        [System.Security.SecurityCritical]
        private NativeWindowMethods.RECT GetWindowRectangle(Window window)
        {
            NativeWindowMethods.RECT clientRect = new NativeWindowMethods.RECT(0, 0, 0, 0);
            // A null window yields an all-zero rectangle.
            if (window != null)
            {
                HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
                NativeWindowMethods.GetClientRect(new HandleRef(window, source.Handle), ref clientRect);
            }
            return clientRect;
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {

            // Position window accordingly
            if (Owner != null)
            {
                double left = Owner.Left;
                double top = Owner.Top;

                // For a maximized owner, the corner comes from its client rectangle rather than
                // its Left and Top properties.
                if (Owner.WindowState == WindowState.Maximized)
                {
                    NativeWindowMethods.RECT rect = GetWindowRectangle(Owner);
                    top = rect.top;
                    left = rect.left;
                }

                // Centers on the owner. With owner left 100, ActualWidth 800 and Width 400, Left =
                // 100 + 200 = 300.
                Left = left + (Owner.ActualWidth - Width) / 2;
                Top = top + (Owner.ActualHeight - Height) / 2;
            }

            // Sizing stuff
            IntPtr mainWindowPtr = new WindowInteropHelper(this).Handle;
            _CurrentHwndSource = HwndSource.FromHwnd(mainWindowPtr);
            // The hook must be added here, since the native handle does not exist until the source
            // is initialized.
            _CurrentHwndSource.AddHook(WinProc);

            base.OnSourceInitialized(e);
        }

        private void IStrServiceManager_AfterLanguageChange(object sender, System.EventArgs e)
        {
            // Rebuilds the title from the stored ObjectName. It only runs after SetTitle has
            // subscribed it, so TitleString is set by then.
            Title = TitleString.ToString();
        }

        private void CounselingWindowBase_Closing(object sender, CancelEventArgs e)
        {
            Closing -= CounselingWindowBase_Closing;
            // Unsubscribing stops the longer-lived manager from keeping this closed window
            // referenced and updating its title.
            _StringServiceManager.AfterLanguageChange -= IStrServiceManager_AfterLanguageChange;
            PreviewKeyDown -= CounselingWindowBase_PreviewKeyDown;

            if (Owner != null)
            {
                Owner.Focus();
            }
        }

        #region Translation

        private void CounselingWindowBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The mask keeps only Ctrl and Alt, so Ctrl+Alt+X matches even when Shift is also
            // held.
            if (e.Key == Key.X && (((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Alt)) == (ModifierKeys.Control | ModifierKeys.Alt))))
            {
                // The new mode is the opposite of the current session state. It is applied through
                // WinSession, which also handles editing.
                var mode = !Session.Instance.IsTranslationModeEnabled;
                WinSession.Instance.SetTranslationModeAndHandleEditing(mode);

            }
        }

        #endregion


        #region IDisposable Members

        public void Dispose()
        {
            OnDispose();
        }

        /// <summary>
        /// Derived windows override this to add their own cleanup. The base version only detaches
        /// the owner.
        /// </summary>
        protected virtual void OnDispose()
        {
            Owner = null;
        }
        #endregion
    }
}
