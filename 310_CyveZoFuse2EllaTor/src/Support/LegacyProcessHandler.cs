/*
 * Starts an external fitting program with arguments drawn from the system context and the current
 * session, then ends the current process. `Initialize` must run before `LaunchLegacy`, because the
 * context it stores supplies both the argument values and the id of the window message broadcast
 * after start-up. `LaunchLegacy` runs on a thread-pool task: it kills the first process found
 * under the configured name, builds a semicolon-separated argument string, starts the program
 * through the shell, broadcasts the message and calls `Environment.Exit(0)`.
 * `SignalLegacySystemShutdown` posts `WM_CLOSE` to the stored legacy window handle, but only when
 * that handle is nonzero.
 */
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

namespace CyveZo.Fuse2.EllaTor.Support
{
    public class LegacyProcessHandler
    {
        /// <summary>
        /// Posting to handle 0xffff (`HWND_BROADCAST` in Win32) delivers the message to every
        /// top-level window, not to one process.
        /// </summary>
        private IntPtr HWND_BROADCAST = new IntPtr(0xffff);

        private ICyveZoWindow _CyvezoWindow;
        private ICyveZoLogger _Logger;
        private ISystemContext _SystemContext;

        private IntPtr _LegacyWindowHandle = IntPtr.Zero;
        private volatile IntPtr _CyveZoWindowHandle = (IntPtr)0;

        private IFittingAPISessionPropertiesHandler _SessionHandler;
        private IFittingAPIHostHandler _HostHandler;
        private IFittingAPIConnectionHandler _ConnectionHandler;
        private CyveZo.Fuse3.Configuration.Interfaces.IConfigMan _ConfigMan;
        private bool _IsInitialized;
        private string _LegacyProcessName = string.Empty;

        private const string LEGACY_RETURN = "LEGACY_RETURN";
        private const string LEGACY_EXIT_DECLINED = "LEGACY_EXIT_DECLINED";
        private const string LEGACY_MODAL_SHOWN = "LEGACY_MODAL_SHOWN";
        private const string LEGACY_MODAL_CLOSED = "LEGACY_MODAL_CLOSED";
        private const string LEGACY_SAVE_PERFORMED = "LEGACY_SAVE_PERFORMED";
        private const double LEGACY_MIN_WIDTH = 1200;
        private int _L_RETURN;
        private int _L_EXIT_DECLINED;
        private int _L_MODAL_SHOWN;
        private int _L_MODAL_CLOSED;
        private int _L_SAVE_PERFORMED;
        private bool _IsLegacyReturned;
        private System.Windows.Threading.DispatcherTimer _ResizeTimer;
        private double _CacheWidth;
        private bool _IsNoahAction;

        public LegacyProcessHandler(ICyveZoWindow cyvezoWindow,
                                    ICyveZoLogger logger,
                                    IFittingAPISessionPropertiesHandler sessionHandler,
                                    IFittingAPIHostHandler hostHandler,
                                    IFittingAPIConnectionHandler connectionHandler,
                                    CyveZo.Fuse3.Configuration.Interfaces.IConfigMan configMan)
        {
            _CyvezoWindow = cyvezoWindow;
            _Logger = logger;
            // Both the executable path used for start-up and the name used to find running copies
            // come from here; the value is null when no window was passed.
            _LegacyProcessName = cyvezoWindow?.LegacyProcessName;
            _SessionHandler = sessionHandler;
            _HostHandler = hostHandler;
            _ConnectionHandler = connectionHandler;
            _ConfigMan = configMan;
        }

        public void Initialize(ISystemContext context)
        {
            _IsInitialized = true;
            _SystemContext = context;            
        }

        public Task LaunchLegacy()
        {
            // `Initialize` must have been called first, since argument building and the start-up
            // broadcast both read `_SystemContext`.
            if (!_IsInitialized) throw new InvalidOperationException("LegacyProcessHandler is uninitialized");

            // `LaunchLegacyProcess` ends in `Environment.Exit`, so the returned task does not
            // complete in the normal way; the process terminates instead.
            return Task.Run(LaunchLegacyProcess);
        }

        public void SignalLegacySystemShutdown()
        {
            if (_LegacyWindowHandle != IntPtr.Zero)
            {
                WinAPI.PostMessage(_LegacyWindowHandle, (uint)WinAPI.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        void LaunchLegacyProcess()
        {
            KillExistingLegacyProcessIfAny();
            var ignored = StartLegacyProcess(GenerateLegacyProcessArgs());
            // Reached whether or not the start succeeded, because `StartLegacyProcess` catches its
            // own exceptions and returns null on failure.
            Environment.Exit(0);
        }

        private Process StartLegacyProcess(string processArguments)
        {
            _Logger.Log("legacyProcessArguments:" + processArguments, Category.Info);
            Process process = null;
            try
            {
                var startInfo = new ProcessStartInfo(_LegacyProcessName) { Arguments = processArguments };
                // The working directory is set to the executable's own folder, so relative paths
                // inside the started program resolve next to it.
                startInfo.WorkingDirectory = Path.GetDirectoryName(_LegacyProcessName);
                startInfo.UseShellExecute = true;
                _Logger.Log($"Starting Legacy fitting software: {_LegacyProcessName}", Category.Info);
                process = Process.Start(startInfo);
                _Logger.Log("Legacy fitting software started", Category.Info);

                // Lets the `Process` object raise `Exited` when the started program ends.
                process.EnableRaisingEvents = true;

                //Send windows message indicating the Fitting Software (JALLERIX) is started
                uint wM_JALLERIX_STARTING = (uint)_SystemContext.Parameters["JALLERIXStarted"].GetValueAs<uint>();
                // The message id is read from the `JALLERIXStarted` parameter and posted with zero
                // `wParam` and `lParam` to all top-level windows.
                WinAPI.PostMessage(HWND_BROADCAST, wM_JALLERIX_STARTING, IntPtr.Zero, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                // Any failure in start-up or the broadcast is logged through the singleton logger,
                // and null is returned.
                CyveZoLogger.Instance.LogException(ex);
            }
            return process;
        }

        void KillExistingLegacyProcessIfAny()
        {
            var legacyProcesses = Process.GetProcessesByName(_LegacyProcessName);
            if (legacyProcesses == null) return;
            // Only the first matching process is killed; any further copies keep running.
            var legacyProcess = legacyProcesses.FirstOrDefault();
            legacyProcess?.Kill();
        }

        private string GenerateLegacyProcessArgs()
        {
            ParameterCollection parameters = _SystemContext?.Parameters;

            // Only the presence of these keys is checked, not their values; the same holds for
            // `IsExpressFit` below.
            bool hasNoah = parameters.Has("LaunchedFromNoah");
            var leftProduct = parameters["LeftProduct"]?.GetValueAs<IProduct>();
            var rightProduct = parameters["RightProduct"]?.GetValueAs<IProduct>();
            var connectionRequested = parameters["ConnectionRequested"]?.GetValueAs<bool>() ?? false;
            // The host is asked for an action id only in the launched-from case; otherwise -1 is
            // passed on.
            var noahLaunchActionID = hasNoah ? _HostHandler.GetNoahLaunchActionID() : -1;

            // List order is the order of the final string, and entries with an empty name
            // contribute only their value. For example, with no launch key, no patient and no
            // connection: ";PatientID=-1;Simulate;Products=;…".
            var legacyArgs = new List<LegacyArg>
            {
                new LegacyArg() { Name = "", Value = hasNoah ? "-noah" : string.Empty },
                new LegacyArg() { Name = "PatientID", Value = $"{_SessionHandler?.Patient?.PatientId ?? -1}" },
                new LegacyArg() { Name = "", Value =  connectionRequested ?  "Connect" : "Simulate"},
                new LegacyArg() { Name = "Products", Value = string.Empty},
                new LegacyArg() { Name = EarSide.Left.ToString(), Value = leftProduct?.ProductID },
                new LegacyArg() { Name = EarSide.Right.ToString(), Value = rightProduct?.ProductID },
                                
                new LegacyArg() { Name = "LeftSerialNumber", Value = parameters["LeftSerialNumber"]?.GetValueAs<string>() },
                new LegacyArg() { Name = "RightSerialNumber", Value = parameters["RightSerialNumber"]?.GetValueAs<string>()},
                new LegacyArg() { Name = "IsExpressFit", Value = $"{parameters.Has("IsExpressFit")}"},
                new LegacyArg() { Name = "NoahLaunchActionID", Value = $"{noahLaunchActionID}" },
                new LegacyArg() { Name = "MainJALLERIX", Value = '\"' + Process.GetCurrentProcess().MainModule.FileName + '\"' }
            };
            // Only a positive id counts, so the default -1 leaves the flag false.
            _IsNoahAction = noahLaunchActionID > 0;

            return GenerateArgsString(legacyArgs);
        }

        /// <summary>
        /// Each entry becomes "Name=Value;", or "Value;" when the name is empty. For example,
        /// `{PatientID, 7}` gives "PatientID=7;" and `{"", Connect}` gives "Connect;". A null value
        /// interpolates as empty, so it gives "Name=;".
        /// </summary>
        private string GenerateArgsString(List<LegacyArg> legacyArgs)
        {
            StringBuilder builder = new StringBuilder();
            foreach (LegacyArg arg in legacyArgs)
            {
                bool hasName = !string.IsNullOrEmpty(arg.Name);
                builder.Append($"{arg.Name}{(hasName ? "=" : string.Empty)}{arg.Value}{';'}");
            }

            return builder.ToString();
        }

        /// <summary>
        /// `ToString` renders "Name = Value" with spaces, which is not the form
        /// `GenerateArgsString` writes into the argument string.
        /// </summary>
        struct LegacyArg
        {
            public string Name {get; set; }
            public string Value {get; set; }

            public override string ToString()
            {
                return $"{Name} {'='} {Value}";
            }
        }
    }

}
