/*
 * Contract for hosting a REM module: starting and stopping it, killing module server processes,
 * querying which modules exist or run, creating per-ear RemBridge objects and saving curves for
 * one ear. CreateRemBridge returns the concrete RemBridge type rather than IRemBridge.
 */
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using SharedLib.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.Noah4Host;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using Module = SharedLib.Models.Module;

namespace CyveZo.Fuse2.AutoREM2.Backend
{
    public interface IRemHostNoah
    {
        RemBridge CreateRemBridge(EarSide earSide, IFittingAPIREMHandler remProgramHandler);
        Task<bool> StartRemModuleAsync(Module module);
        Task<bool> StopRemModule();
        Task<IList<Module>> GetImc2Modules();
        Task<bool> Save(CurveCollection remCurves, CyveZo.XPlatform.Common.EarSide side);
        void KillCurrentModule();
        void KillModule(Module module);
        void KillAllModules(IList<Module> modules);
        string GetModuleName();
        string GetModuleIMCServer();
        Task<bool> IsCurrentModuleOpen();
        Task<bool> IsModuleOpen(Module module);
        Task<IList<int>> GetRunningModules();
        Task<bool> IsMeasurmentModuleOpen();
    }
}
