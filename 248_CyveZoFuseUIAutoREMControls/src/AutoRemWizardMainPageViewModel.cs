using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.AutoREMControls
{
    /// <summary>
    /// The AutoREM wizard's main page (used by the express fit): the
    /// session and controller its pages measure with, the three input levels it measures at, the
    /// pages by the navigation controller, and the REM equipment's USB arrivals and removals heard
    /// through the hosting window's messages. The wizard's close command ends it.
    /// </summary>
    public class AutoRemWizardMainPageViewModel : BaseViewModel
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        private static readonly Guid GUID_DEVINTERFACE_USB_DEVICE = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");

        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public short dbcc_name;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);

        private IntPtr _UsbNotification = IntPtr.Zero;

        public ISession Session { get; }
        public IFrameWorkController FrameworkController { get; }
        public IConfigMan ConfigMan { get; }
        public InputLevels[] InputLevels { get; }
        public NavigationController NavigationController { get; } = new NavigationController();

        /// <summary>
        /// Raised on a USB device's arrival (true) or removal (false) while the hook is set.
        /// </summary>
        public event Action<bool> UsbDeviceChanged;

        public AutoRemWizardMainPageViewModel(ISession session, IFrameWorkController frameworkController, IConfigMan configMan,
                                              InputLevels soft, InputLevels moderate, InputLevels loud, DelegateCommand closeCommand)
            : base(configMan != null ? configMan.StrServiceManager : null, closeCommand)
        {
            Session = session;
            FrameworkController = frameworkController;
            ConfigMan = configMan;
            InputLevels = new[] { soft, moderate, loud };
        }

        public void RegisterUsbNotification(Window window)
        {
            IntPtr handle = new WindowInteropHelper(window).EnsureHandle();
            var filter = new DEV_BROADCAST_DEVICEINTERFACE
            {
                dbcc_size = Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE)),
                dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE,
                dbcc_classguid = GUID_DEVINTERFACE_USB_DEVICE
            };
            IntPtr buffer = Marshal.AllocHGlobal(filter.dbcc_size);
            try
            {
                Marshal.StructureToPtr(filter, buffer, false);
                _UsbNotification = RegisterDeviceNotification(handle, buffer, DEVICE_NOTIFY_WINDOW_HANDLE);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public void SetHook(Window window, bool set)
        {
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(window).EnsureHandle());
            if (source == null)
            {
                return;
            }

            if (set)
            {
                source.AddHook(WndProc);
            }
            else
            {
                source.RemoveHook(WndProc);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE && (wParam.ToInt32() == DBT_DEVICEARRIVAL || wParam.ToInt32() == DBT_DEVICEREMOVECOMPLETE))
            {
                UsbDeviceChanged?.Invoke(wParam.ToInt32() == DBT_DEVICEARRIVAL);
            }

            return IntPtr.Zero;
        }

        public void Dispose(Window window)
        {
            SetHook(window, false);
            if (_UsbNotification != IntPtr.Zero)
            {
                UnregisterDeviceNotification(_UsbNotification);
                _UsbNotification = IntPtr.Zero;
            }

            Dispose();
        }
    }
}
