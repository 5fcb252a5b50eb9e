/*
 * Wraps an IRemHost to run one REM measurement module at a time and to clean up its server
 * processes. StartRemModuleAsync stops whatever ran before, records the new module and keeps the
 * IMC wrapper the host returns. CreateRemBridge and Save then use that stored wrapper, so they
 * depend on a prior successful start. StopRemModule asks the host to stop an open module, then
 * stops the IMC server and kills the module's process by name. The remaining queries forward to
 * the host or read the recorded module.
 */
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.Noah4Host;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using SharedLib.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Module = SharedLib.Models.Module;

namespace CyveZo.Fuse2.AutoREM2.Backend
{
    public class RemHostNoah : IRemHostNoah
    {
        /// <summary>
        /// Milliseconds each killed process is given to exit before the code moves on.
        /// </summary>
        private const int TIMEOUT_PERIOD = 5000;
        private readonly IRemHost? _RemHost;
        private readonly IPreferenceService _PreferenceService;
        private readonly ICyveZoLogger _Logger;
        private ImcWrapper? _ImcWrapper;
        /// <summary>
        /// The module most recently started; StopRemModule clears it after its process is killed.
        /// </summary>
        private Module? _CurrentModule;

        #region Constructor
        public RemHostNoah(IRemHost host, IPreferenceService preferenceService, ICyveZoLogger logger)
        {
            _PreferenceService = preferenceService;
            _Logger = logger;
            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }
            _RemHost = host;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns null for EarSide.None, or when the RemBridge constructor throws, in which case
        /// the exception is logged. The bridge receives whatever wrapper the last start stored,
        /// which is null before any start.
        /// </summary>
        public RemBridge? CreateRemBridge(EarSide earSide, IFittingAPIREMHandler remProgramHandler)
        {
            RemBridge? result = null;
            if (earSide != EarSide.None)
            {
                try
                {
                    result = new RemBridge(_ImcWrapper, this, earSide, remProgramHandler, _PreferenceService, _Logger);
                }
                catch (Exception ex)
                {
                    _Logger.LogException(ex);
                }
            }
            return result;
        }

        public async Task<bool> StartRemModuleAsync(Module module)
        {
            if (_RemHost != null)
            {
                // Any earlier module is stopped and killed before the new one is launched.
                await this.StopRemModule();
                // Recorded before the start so that, if the start fails, StopRemModule can still
                // kill this module's process.
                _CurrentModule = module;
                _Logger.Log("Starting rem module " + module.Name + ".");
                var wrapper = await _RemHost.StartAutoREMModuleAsync(module);
                // A wrapper of any other type, or null, counts as a failed start.
                _ImcWrapper = wrapper as ImcWrapper;
                if (_ImcWrapper == null)
                {
                    _Logger.Log("Couldn`t start rem module. Stopping rem module.");
                    await this.StopRemModule();
                }
            }
            else
            {
                _Logger.Log("Rem Host is null. Skipping REMStart.", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
            }
            bool started = _ImcWrapper != null;
            return started;
        }

        public async Task<bool> StopRemModule()
        {
            _Logger.Log("Stopping Rem Module.", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
            bool isStopped = true;
            // Asks the host whether the recorded module is open; with no host, this reads as
            // closed.
            var isOpen = await (_RemHost?.IsModuleOpen(_CurrentModule) ?? Task.FromResult<bool>(false));
            // A module that is not open is reported as stopped, so isStopped stays true.
            if (isOpen)
            {
                isStopped = await _RemHost.StopRemModuleAsync();
            }
            // Cleanup runs whether or not the host stop succeeded. The IMC server is stopped if a
            // wrapper exists, then the process is killed and the module is forgotten.
            if (_CurrentModule != null)
            {
                _Logger.Log($"{_CurrentModule.Name} is not null. Killing this module", CyveZo.XPlatform.Logging.Interfaces.Category.Warning);
                await (_ImcWrapper?.StopIMCServer() ?? Task.CompletedTask);
                this.KillModule(_CurrentModule);
                _CurrentModule = null;
            }
            return isStopped;
        }

        public Task<IList<Module>> GetImc2Modules()
        {
            return _RemHost?.GetImc2Modules();
        }

        public Task<IList<int>> GetRunningModules()
        {
            return _RemHost?.GetRunningModules();
        }

        public Task<bool> IsMeasurmentModuleOpen()
        {
            return _RemHost?.IsMeasurmentModuleOpen() ?? Task.FromResult<bool>(false);
        }

        /// <summary>
        /// Sends a fixed IMC command through the current wrapper and reports success when the
        /// reply's Result is zero.
        /// </summary>
        public async Task<bool> Save(CyveZo.XPlatform.Curves.CurveCollection remCurves, CyveZo.XPlatform.Common.EarSide side)
        {
            var command = new IMCServerCommand
            {
                CommandID = 51,
                Result = 8
            };
            var result = await _ImcWrapper.IMCCommand(command);
            return result.Result == 0;
        }

        public void KillCurrentModule()
        {
            KillModule(_CurrentModule);
        }

        /// <summary>
        /// Kills the first running process whose name equals the server file name without its
        /// extension; for example, Server.exe matches process Server. Does nothing for a null
        /// module or a blank IMCServer.
        /// </summary>
        public void KillModule(Module module)
        {
            if (!string.IsNullOrWhiteSpace(module?.IMCServer))
            {
                string name = Path.GetFileNameWithoutExtension(module.IMCServer);
                var processes = Process.GetProcesses();
                foreach (var process in processes)
                {
                    if (process != null)
                    {
                        if (name == process.ProcessName)
                        {
                            // Kill or wait failures are swallowed, and the search stops after the
                            // first match either way.
                            try
                            {
                                _Logger.Log($"Process found. Killing {process.ProcessName}");
                                process.Kill();
                                process.WaitForExit(TIMEOUT_PERIOD);
                            }
                            catch { }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects process names from every module that has a server path, then kills each running
        /// process that carries one of those names.
        /// </summary>
        public void KillAllModules(IList<Module> modules)
        {
            if (modules != null)
            {
                IList<string> processNames = new List<string>();
                foreach (Module module in modules)
                {
                    if (!string.IsNullOrWhiteSpace(module?.IMCServer))
                    {
                        processNames.Add(Path.GetFileNameWithoutExtension(module.IMCServer));
                    }
                }
                if (processNames.Count > 0)
                {
                    // Counts matches, including ones whose kill failed. When the count reaches the
                    // number of names, the process scan stops; for example, with names A and B it
                    // ends after the second matching process.
                    int numOfKilledProcess = 0;
                    var processes = Process.GetProcesses();
                    foreach (var process in processes)
                    {
                        if (process != null)
                        {
                            foreach (var processName in processNames)
                            {
                                if (processName == process.ProcessName)
                                {
                                    try
                                    {
                                        process.Kill();
                                        process.WaitForExit(TIMEOUT_PERIOD);
                                    }
                                    catch { }
                                    numOfKilledProcess++;
                                }
                            }
                        }
                        if (numOfKilledProcess >= processNames.Count)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both this and GetModuleIMCServer return null when no module is recorded.
        /// </summary>
        public string GetModuleName()
        {
            return _CurrentModule?.Name;
        }

        public string GetModuleIMCServer()
        {
            return _CurrentModule?.IMCServer;
        }

        /// <summary>
        /// Checks the recorded module through the host; with none recorded, the host receives null.
        /// </summary>
        public Task<bool> IsCurrentModuleOpen()
        {
            return IsModuleOpen(_CurrentModule);
        }

        public Task<bool> IsModuleOpen(Module module)
        {
            return _RemHost?.IsModuleOpen(module) ?? Task.FromResult<bool>(false);
        }
        #endregion

    }
}
