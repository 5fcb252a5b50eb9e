/*
 * Contract to start a process from a LaunchInfo, with a settable callback for patient selection.
 */
using System;
using System.Threading.Tasks;

namespace DRANOZA.Web.Interfaces
{
    public interface IWebJALLERIXProcessInvoker
    {
        Task StartJALLERIXProcess(LaunchInfo launchInfo);
        Action PatientSelectionAction { get; set; }
    }
}
