/*
 * Wraps the module API's IMC calls and remembers which module's IMC server was launched. LaunchIMC
 * records the module only on success, and StopIMCServer calls the stop only while one is recorded.
 * Command, result and data calls pass straight through.
 */
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using SharedLib.Models;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Noah4Host
{
    public class ImcWrapper : ModuleApiWrapperBase, IImcWrapper
    {
        ILogger _Logger;

        public Module ImcModule { get; private set; }

        public ImcWrapper(ILogger logger = null) : base(null)
        {
            _Logger = logger;
        }

        public async Task<bool> LaunchIMC(Module module)
        {
            bool res = await ModuleAPI.LaunchIMC(module);
            if (res)
                ImcModule = module;

            return res;

        }

        public Task<IMCServerCommand> IMCCommand(IMCServerCommand cmd)
        {
            return ModuleAPI.IMCCommand(cmd);
        }

        public Task SetIMCCommandResult(IMCServerCommand cmd)
        {
            return ModuleAPI.SetIMCCommandResult(cmd);
        }

        public async Task StopIMCServer()
        {
            if (ImcModule != null)
            {
                try
                {
                    await ModuleAPI.StopIMCServer();
                }
                catch (Exception ex)
                {
                    // A failed stop is logged, not rethrown; with no logger it is silently
                    // dropped.
                    _Logger?.LogException(ex);
                }
            }
            // Cleared even after a failed stop, so a second StopIMCServer call does nothing.
            ImcModule = null;
        }

        public Task IMCDataReady(object data)
        {
            return ModuleAPI.IMCDataReady(data);
        }

    }
}
