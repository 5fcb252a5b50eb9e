/*
 * Runs the stand-alone patient window and coordinates it with the legacy and main fitting
 * processes through registered Windows messages. On load it registers the message IDs, hooks
 * WndProc into the message loop and subscribes to two aggregator events. Incoming messages save
 * legacy data, relaunch the main software, collect a new language byte by byte, or disable the
 * window until the watched processes exit. OnProcessExited re-enables the window and patient list
 * once neither process is found, or ends the application when an exit request came first. The
 * window broadcasts patient-selected and closing messages to other top-level windows.
 */
using DRANOZA.Patients.StandAlone;
using DRANOZA.Web.Interfaces;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.StandAlone.ViewModels;
using CyveZo.Fuse3.Theme.WPF.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Unity;

namespace CyveZo.Fuse3.StandAlone
{
    public partial class StandAloneWindow : FlatWindow, CyveZo.Fuse3.Presentation.Interfaces.IRegionsContainer, ICyveZoWindow
    {

        #region Constants & Fields : Private
        /// <summary>
        /// These names are passed to RegisterWindowMessage, and every process that registers the
        /// same string receives the same ID, which is how the processes agree on these
        /// notifications.
        /// </summary>
        private const string LEGACY_SAVE_PERFORMED = "LEGACY_SAVE_PERFORMED";
        private const string LEGACY_RETURN = "LEGACY_RETURN";
        private const string JALLERIX_STARTED = "JALLERIX_STARTED";
        private const string LANGUAGE_CHANGED = "LANGUAGE_CHANGED";
        private const string LANGUAGE_CHANGED_DONE = "LANGUAGE_CHANGED_DONE";
        const string JALLERIX_SA_EXIT_REQUESTED = "JALLERIX_SA_EXIT_REQUESTED";
        const string JALLERIX_SA_PATIENT_SELECTED = "JALLERIX_SA_PATIENT_SELECTED";
        const string SA_CLOSING = "SA_CLOSING";
        /// <summary>
        /// These IDs are filled by RegisterProcessMessages and stay zero until the window loads.
        /// The two uint fields are sent with PostMessage, and the int fields are compared with
        /// incoming message numbers.
        /// </summary>
        private int _L_SAVE_PERFORMED;
        private int _L_RETURN;
        private int _JALLERIX_STARTED;
        private int _LANGUAGE_CHANGED;
        private int _LANGUAGE_CHANGED_DONE;
        private int _JALLERIX_SA_EXIT_REQUESTED;
        private uint _JALLERIX_SA_PATIENT_SELECTED;
        private uint _SA_CLOSING;
        /// <summary>
        /// 0xFFFF is the Win32 HWND_BROADCAST handle, so PostMessage to it reaches every top-level
        /// window.
        /// </summary>
        private IntPtr _HWND_BROADCAST = new IntPtr(0xFFFF);
        private readonly StandAloneMainWindowViewModel _ViewModel;
        private readonly IProcessInvoker _ProcessInvoker;
        private readonly CyveZo.Fuse2.StringService.Interfaces.IStringServiceManager _StringServiceManager;
        private readonly IEventAggregator _EventAggregator;
        private readonly IRegionManager _RegionManager;
        private readonly IUnityContainer _Container;

        /// <summary>
        /// Each flag is set when an Exited handler is attached and cleared in OnProcessExited, so
        /// each running instance gets a single handler.
        /// </summary>
        private bool _IsListeningToLegacyExit;
        private bool _IsListeningToMainJALLERIXExit;
        private HwndSource? _HwndSource;
        /// <summary>
        /// Gathers one byte per LANGUAGE_CHANGED message until LANGUAGE_CHANGED_DONE turns the
        /// bytes into the language name.
        /// </summary>
        private List<byte> _LanguageBytes = new List<byte>();
        /// <summary>
        /// Set by the exit-request message. OnProcessExited then ends the application instead of
        /// re-enabling the patient list.
        /// </summary>
        private bool _ShutdownOnJallerixShutdown;
        #endregion
        #region Properties : IRegionsContainer implementation
        public IList<string> Regions { get; }

        #endregion

        #region Constructors
        public StandAloneWindow(StandAloneMainWindowViewModel viewModel,
            IProcessInvoker processInvoker,
            CyveZo.Fuse2.StringService.Interfaces.IStringServiceManager stringServiceManager,
            IEventAggregator eventAggregator,
            IRegionManager regionManager,
            IUnityContainer container)
        {
            DataContext = _ViewModel = viewModel;
            // The callback goes through the view model to the process invoker, so handing patient
            // data to a running main process triggers the patient-selected broadcast.
            _ViewModel.SetPatientSelectionMessageAction(OnPatientSelected);

            _ProcessInvoker = processInvoker;
            _StringServiceManager = stringServiceManager;
            _EventAggregator = eventAggregator;
            _RegionManager = regionManager;
            _Container = container;
            this.InitializeComponent();
        }

        private void StandAloneWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _ViewModel.Initialize();
            // IDs are registered before the hook is attached, so WndProc never compares messages
            // against unset zero values.
            RegisterProcessMessages();
            // EnsureHandle creates the native window if it does not exist yet, so the hook can be
            // added before the window is shown.
            IntPtr windowHandle = new WindowInteropHelper(this).EnsureHandle();
            _HwndSource = HwndSource.FromHwnd(windowHandle);
            _HwndSource?.AddHook(WndProc);

            _EventAggregator.GetEvent<CriticalOperationInProcess>().Subscribe(HandleCriticalOperationInProcess);
            _EventAggregator.GetEvent<StandAloneCloseEvent>().Subscribe(HandleStandAloneCloseEvent);
        }

        private void HandleStandAloneCloseEvent()
        {
            // The window is enabled first and closed one second later, with Close marshalled
            // through the dispatcher because it runs after the delay.
            Application.Current.Dispatcher.Invoke(() => SetWindowState(true));
            Task.Delay(1000).Await(() => { Application.Current.Dispatcher.Invoke((Action)Close); });                   

          

        }

        private void StandAloneWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Hook and subscriptions are removed only when neither the legacy nor the main process
            // is running; otherwise they stay attached.
            if (!IsAnyJALLERIXProcessLaunched())
            {
                _EventAggregator.GetEvent<CriticalOperationInProcess>().Unsubscribe(HandleCriticalOperationInProcess);
                _EventAggregator.GetEvent<StandAloneCloseEvent>().Unsubscribe(HandleStandAloneCloseEvent);
                _HwndSource?.RemoveHook(WndProc);
            }
        }
        #endregion

        private void RegisterProcessMessages()
        {
            _L_SAVE_PERFORMED = WinAPI.RegisterWindowMessage(LEGACY_SAVE_PERFORMED);
            _L_RETURN = WinAPI.RegisterWindowMessage(LEGACY_RETURN);
            _JALLERIX_STARTED = WinAPI.RegisterWindowMessage(JALLERIX_STARTED);
            _SA_CLOSING = (uint)WinAPI.RegisterWindowMessage(SA_CLOSING);

            // All "_SA" text is removed from the brand; for example, brand ABC_SA registers
            // LANGUAGE_CHANGED_ABC, the same ID as brand ABC.
            var brand = CyveZoLogger.Instance.Brand.Replace("_SA", string.Empty);
            _LANGUAGE_CHANGED = WinAPI.RegisterWindowMessage(LANGUAGE_CHANGED + "_" + brand);
            _LANGUAGE_CHANGED_DONE = WinAPI.RegisterWindowMessage(LANGUAGE_CHANGED_DONE + "_" + brand);

            _JALLERIX_SA_EXIT_REQUESTED = WinAPI.RegisterWindowMessage(JALLERIX_SA_EXIT_REQUESTED);
            _JALLERIX_SA_PATIENT_SELECTED = (uint)WinAPI.RegisterWindowMessage(JALLERIX_SA_PATIENT_SELECTED);
        }

        /// <summary>
        /// Returns zero without setting handled, so every message still gets normal processing. Any
        /// exception is logged and swallowed, so the message loop continues.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                if (message == _JALLERIX_SA_EXIT_REQUESTED)
                {
                    // The window is enabled at once; the exit itself waits for a watched process
                    // to end in OnProcessExited.
                    Application.Current.Dispatcher.Invoke(() => SetWindowState(true));
                    _ShutdownOnJallerixShutdown = true;
                }
                else if (message == _L_SAVE_PERFORMED)
                {
                    _ViewModel.SaveLegacyData().Await();
                }
                else if (message == _L_RETURN)
                {
                    StartMainSoftware().Await();
                }
                else if (message == _JALLERIX_STARTED)
                {
                    DisableContentTillJALLERIXProcessExits();
                }
                else if (message == _LANGUAGE_CHANGED)
                {
                    // Each message carries one byte in the low eight bits of lParam; for example,
                    // lParam 101 then 110 followed by the done message yields "en".
                    _LanguageBytes.Add((byte)lParam.ToInt32());
                }
                else if (message == _LANGUAGE_CHANGED_DONE)
                {
                    var language = Encoding.UTF8.GetString(_LanguageBytes.ToArray());
                    // Zero bytes are removed, so none of them reach the language name handed to
                    // the string service.
                    language = language.Replace('\0'.ToString(), string.Empty);
                    _StringServiceManager.Language = language;

                    var jallerixProcess = Process.GetProcessesByName(_ProcessInvoker.MainProcessName).FirstOrDefault();

                    // The patient list is shown disabled while the main process runs, enabled
                    // otherwise.
                    PerformWebNavigation(jallerixProcess != null ? WebNavigation.PatientListDisabled : WebNavigation.PatientList);

                    // A fresh buffer keeps the next language change from appending to this one.
                    _LanguageBytes = new List<byte>();
                }

            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.Log(ex.Message, CyveZo.XPlatform.Logging.Interfaces.Category.Exception);
            }
            return IntPtr.Zero;
        }

        private void OnPatientSelected()
        {
            WinAPI.PostMessage(_HWND_BROADCAST, _JALLERIX_SA_PATIENT_SELECTED, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Watches each process at most once; the flags stop duplicate Exited handlers when
        /// JALLERIX_STARTED arrives repeatedly.
        /// </summary>
        private void DisableContentTillJALLERIXProcessExits()
        {
            try
            {
                // The window and list are disabled before the lookup, so they stay disabled even
                // if neither process is found and no Exited handler gets attached.
                SetWindowState(false);
                ChangeWebEnabledState(false);
                var legacyProcess = Process.GetProcessesByName(_ProcessInvoker.LegacyProcessName).FirstOrDefault();
                var jallerixProcess = Process.GetProcessesByName(_ProcessInvoker.MainProcessName).FirstOrDefault();

                if (legacyProcess != null && !_IsListeningToLegacyExit)
                {
                    _IsListeningToLegacyExit = true;
                    // Process.Exited is raised only when EnableRaisingEvents is true.
                    legacyProcess.EnableRaisingEvents = true;
                    legacyProcess.Exited += OnProcessExited;
                }
                if (jallerixProcess != null && !_IsListeningToMainJALLERIXExit)
                {
                    _IsListeningToMainJALLERIXExit = true;
                    jallerixProcess.EnableRaisingEvents = true;
                    jallerixProcess.Exited += OnProcessExited;
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.Log(ex.Message, CyveZo.XPlatform.Logging.Interfaces.Category.Exception);
            }
        }

        /// <summary>
        /// Marshalled to the UI thread because process exit handlers call this too.
        /// </summary>
        private void ChangeWebEnabledState(bool enabled)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                PerformWebNavigation(enabled ? WebNavigation.PatientList : WebNavigation.PatientListDisabled);
            });
        }

        private void PerformWebNavigation(WebNavigation page)
        {
            // Resolved on every call; a null resolver skips navigation.
            var webpageActionResolver = _Container.Resolve<IWebpageActionRequest>();
            webpageActionResolver?.NavigateTo(page);
        }

        private void OnProcessExited(object sender, EventArgs e)
        {
            CyveZoLogger.Instance.Log("OnProcessExited....", CyveZo.XPlatform.Logging.Interfaces.Category.Info);

            // Exited is raised off the UI thread, so the state change goes through the dispatcher.
            // For example, if legacy exits while main still runs and no shutdown was requested,
            // the state is false and the list stays disabled.
            Application.Current.Dispatcher.Invoke(() =>
             {
                 SetWindowState(_ShutdownOnJallerixShutdown || !IsAnyJALLERIXProcessLaunched());
             });

            var process = sender as Process;
            // Clearing the flag by process name lets a later JALLERIX_STARTED attach a handler to
            // a new instance.
            if (process?.ProcessName == _ProcessInvoker.LegacyProcessName)
            {
                _IsListeningToLegacyExit = false;
            }
            else if (process?.ProcessName == _ProcessInvoker.MainProcessName)
            {
                _IsListeningToMainJALLERIXExit = false;

            }

            if (_ShutdownOnJallerixShutdown)
            {
                CyveZoLogger.Instance.Log("Shutdown requested. Exiting Standalone....", CyveZo.XPlatform.Logging.Interfaces.Category.Info);
                // Ends the process directly with code 0 at Send priority on the UI thread.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() => Environment.Exit(0)));
            }
            else
            {
                ChangeWebEnabledState(!IsAnyJALLERIXProcessLaunched());
            }

        }

        /// <summary>
        /// Returns the view model's launch task only after no process with the legacy name is
        /// found.
        /// </summary>
        private Task StartMainSoftware()
        {
            while (Process.GetProcessesByName(_ProcessInvoker.LegacyProcessName).FirstOrDefault() is not null);

            return _ViewModel.StartMainFittingSoftware();
        }

        /// <summary>
        /// True when a process with either name is found; this decides whether the window and
        /// patient list may be enabled again.
        /// </summary>
        private bool IsAnyJALLERIXProcessLaunched()
        {
            var legacyProcess = Process.GetProcessesByName(_ProcessInvoker.LegacyProcessName).FirstOrDefault();
            var jallerixProcess = Process.GetProcessesByName(_ProcessInvoker.MainProcessName).FirstOrDefault();

            return legacyProcess != null || jallerixProcess != null;
        }

        #region ICyveZoWindow

        public bool NotAutoPopulate { get; set; } = true;

        public bool IsPopulated { get; set; }

        public bool IsStarting { get; set; }

        public string LegacyProcessName => _ProcessInvoker?.LegacyProcessName;

        /// <summary>
        /// A null or empty name is returned unchanged; otherwise ".exe" is appended, so Legacy
        /// becomes Legacy.exe.
        /// </summary>
        public string LegacyExeName => string.IsNullOrEmpty(LegacyProcessName) ? LegacyProcessName : LegacyProcessName + ".exe";

        /// <summary>
        /// Disabling shows the blurred background and turns off closing. The loading grid appears
        /// only when the window is disabled and neither process runs. The DataContext must be a
        /// BaseViewModel.
        /// </summary>
        private void SetWindowState(bool isEnabled)
        {
            ((DataContext as BaseViewModel)!).IsBlurBackgroundVisible = !isEnabled;
            IsCloseEnabled = isEnabled;
            LoadingGrid.Visibility = isEnabled || IsAnyJALLERIXProcessLaunched() ? Visibility.Collapsed : Visibility.Visible;

        }

        /// <summary>
        /// True means a critical operation is running, so the window stays disabled until false
        /// arrives.
        /// </summary>
        private void HandleCriticalOperationInProcess(bool obj)
        {
            SetWindowState(!obj);
        }



        #endregion

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Posted after the base closing logic, even if a Closing handler cancelled the close.
            WinAPI.PostMessage(_HWND_BROADCAST, _SA_CLOSING, IntPtr.Zero, IntPtr.Zero);
        }

        object ICyveZoWindow.WindowTitle { get => base.WindowTitle; set => base.WindowTitle = value; }
        bool ICyveZoWindow.IsCloseEnabled { get => base.IsCloseEnabled; set => base.IsCloseEnabled = value; }
    }
}
