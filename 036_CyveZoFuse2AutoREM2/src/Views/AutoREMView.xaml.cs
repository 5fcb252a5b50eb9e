/*
 * A WPF view that keeps its AutoREMViewModel's list of connected USB devices current. When loaded,
 * it hooks the main window's message procedure and passes each message to a USB helper. It also
 * subscribes to that helper's attach, detach and change events, and each event refreshes the view
 * model from the helper's current device. On unload, Dispose removes the hook and handlers and
 * disposes the helper. The view also exposes one Prism region name for its navigation content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;

using CyveZo.Fuse2.AutoREM2.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.AutoREM2.Views
{
    /// <summary>
    /// Interaction logic for AutoREMView.xaml
    /// </summary>
    public partial class AutoREMView : ContentPresenter, IRegionsContainer, Prism.Regions.IRegionMemberLifetime, IDisposable
    {
        /// <summary>
        /// Created once in the constructor and disposed only by Dispose(true).
        /// </summary>
        private readonly USB _USB;

        /// <summary>
        /// Lets XAML create the view without a view model; UpdateViewModelOnUSB then does nothing
        /// until an AutoREMViewModel becomes the DataContext.
        /// </summary>
        public AutoREMView() : this(null) { }

        public AutoREMView(AutoREMViewModel viewModel)
        {
            _USB = new USB();

            // The null check keeps a DataContext inherited from the parent from being overwritten
            // with null.
            if (viewModel != null)
                this.DataContext = viewModel;

            this.InitializeComponent();
        }   

        private void ContentControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Attach to messages from the main window which receives the WM_DEVICECHANGE message
            if (PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow) is HwndSource hwnd)
                hwnd.AddHook(new HwndSourceHook(WndProc));

            // Advise of when the USB device change event occurs
            if (_USB != null)
            {
                // One handler serves all three events because each one just reloads the connected
                // device into the view model.
                _USB.USBDeviceAttached += OnUSBDevice;
                _USB.USBDeviceDetatched += OnUSBDevice;
                _USB.USBDeviceChanged += OnUSBDevice;
            }

            // The REM25 may have been connect before the control was created
            UpdateViewModelOnUSB().Await();
        }

        private void ContentControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Dispose();
        }

        // USB event handler
        private void OnUSBDevice(object sender, EventArgs e)
        {
            UpdateViewModelOnUSB().Await();
        }

        // IRegionsContainer properties
        public bool KeepAlive
        {
            // False lets Prism drop this view from its region when navigation moves away from it.
            get { return false; }
        }

        public bool NotAutoPopulate { get; set; }
        public bool IsPopulated { get; set; }

        public IList<string> Regions
        {
            get
            {
                // A new list is built on each read, so callers that change it don't affect later
                // reads.
                var regions = new List<string>();
                regions.Add("AutoREMNavigationContentRegion");
                return regions;
            }
        }

        private Task UpdateViewModelOnUSB()
        {
            // If the DataContext isn't an AutoREMViewModel, ?. yields null and ?? supplies a
            // completed task, so callers always get a task to await.
            return (this.DataContext as AutoREMViewModel)?.
                UpdateUSBDevices(_USB?.GetConnectedUSBDevice()) ?? Task.CompletedTask;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            _USB?.ProcessWindowsMessage(msg, wParam, lParam, ref handled);
            // Zero is returned whatever the message is; whether later hooks still see the message
            // depends on how the helper sets handled.
            return IntPtr.Zero;
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The new HwndSourceHook equals the one added on load because delegates with the same
            // target and method compare equal, so RemoveHook finds it.
            if (disposing)
            {
                // Remove hook to process Windows messages
                if (PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow) is HwndSource hwnd)
                    hwnd.RemoveHook(new HwndSourceHook(WndProc));

                // Unsubscribe from USB device events
                if (_USB != null)
                {
                    _USB.USBDeviceAttached -= OnUSBDevice;
                    _USB.USBDeviceDetatched -= OnUSBDevice;
                    _USB.USBDeviceChanged -= OnUSBDevice;

                    _USB.Dispose();
                }
            }
        }
    }
}
