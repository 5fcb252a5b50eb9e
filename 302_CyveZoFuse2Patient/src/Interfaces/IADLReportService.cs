/*
 * Declares one awaitable operation taking an ADLViewModel and a report title.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.Patient.ViewModels.DataLogging;

namespace CyveZo.Fuse2.Patient.Interfaces
{
    public interface IADLReportService
    {
        Task GenerateReportAndSaveAsPdf(ADLViewModel adlViewModel, string reportTitle);

    }
}
