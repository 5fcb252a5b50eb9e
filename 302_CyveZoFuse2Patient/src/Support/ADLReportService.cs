/*
 * Produces a PDF of an ADL report in two steps. It first shows the "ADLReportView" dialog with the
 * view model as its "DialogContext" and waits until the dialog's close callback hands back a
 * FixedDocument under the Report key. Only if a document comes back is it turned into XPS bytes
 * and passed to the PDF service, which opens a save-file dialog set up by a callback. A null
 * document or null XPS bytes ends the flow without a file or an error.
 */
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Patient.Interfaces;
using CyveZo.Fuse2.Patient.ViewModels.DataLogging;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Globalization;
using System.Windows.Documents;

namespace CyveZo.Fuse2.Patient.Support
{
    public class ADLReportService : IADLReportService
    {
        private readonly ICyveZoDialogService _DialogService;
        private readonly IXpsToPdfService _XpsToPdfService;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        private readonly ICyveZoLogger _Logger;

        public ADLReportService(IFittingAPISessionPropertiesHandler sessionProperties, ICyveZoDialogService dialogSevice, IXpsToPdfService xpsToPdfService, ICyveZoLogger logger)
        {
            _SessionProperties = sessionProperties;
            _DialogService = dialogSevice;
            _XpsToPdfService = xpsToPdfService;
            _Logger = logger;
        }

        public async Task GenerateReportAndSaveAsPdf(ADLViewModel adlViewModel, string reportTitle)
        {
            FixedDocument adlReport = await GenerateReportToXps(adlViewModel);
            if (adlReport != null)
            {
                await SaveReportAsPdfFile(adlReport, reportTitle);
            }

            return;
        }

        private async Task SaveReportAsPdfFile(FixedDocument adlReport, string reportTitle)
        {
            string saveReportDirectory = string.Empty;

            // This action runs later, inside Run, and captures saveReportDirectory as a variable,
            // so the initial directory it sets is still empty on this call. The name uses local
            // time with the invariant culture, so title "ADL" and patient id 42 give
            // "ADL_PatientId42_yyyy-MM-dd-HH-mm-ss" with the digits filled in.
            Action<Microsoft.Win32.SaveFileDialog> saveFileAction = s =>
            {
                s.Title = reportTitle;
                s.InitialDirectory = saveReportDirectory;

                s.FileName = $"{reportTitle}_PatientId{_SessionProperties.Patient.PatientId}_{DateTime.UtcNow.ToLocalTime().ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture)}".Trim();
            };

            var reportXpsBytes = _XpsToPdfService.FixedDocumentToXpsBytes(adlReport, _Logger);
            if (reportXpsBytes != null)
            {
                string directory = await _XpsToPdfService.Run(reportXpsBytes, saveFileAction);
                saveReportDirectory = directory;
            }
            return;
        }

        private async Task<FixedDocument> GenerateReportToXps(ADLViewModel adlViewModel, string windowName = null)
        {
            FixedDocument adlReport = null;
            // The returned task completes only once the dialog callback has run; TrySetResult
            // ignores any later callbacks instead of throwing.
            TaskCompletionSource<FixedDocument> tcs = new TaskCompletionSource<FixedDocument>();
            Func<IDialogResult, Task> callBack = (p) =>
            {
                adlReport = p?.Parameters?.SafeTryGetValue<FixedDocument>(ADLReportParameters.Report);
                tcs.TrySetResult(adlReport);
                return Task.CompletedTask;
            };

            var dialogParameters = new DialogParameters { { "DialogContext", adlViewModel } };
            await _DialogService?.ShowAsync("ADLReportView", dialogParameters, callBack, true, windowName);
            adlReport = await tcs.Task;

            return adlReport;
        }
    }
}
