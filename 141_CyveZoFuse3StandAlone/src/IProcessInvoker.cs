/*
 * Names the legacy and main processes and says whether a new fitting process can start, then
 * starts it.
 */
using System.Threading.Tasks;

namespace CyveZo.Fuse3.StandAlone
{
    public interface IProcessInvoker
    {
        string LegacyProcessName { get; }
        string MainProcessName { get; }
        bool CanStartProcess();
        Task StartProcess(FittingProcessInfo processInfo);
    }
}
