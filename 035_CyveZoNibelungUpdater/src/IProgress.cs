/*
 * Progress sink for the updater. BleControllerImpl, HidControllerImpl and NrfBleControllerImpl use
 * only the UpdateReportProgress(format, args) overload.
 */
using NLog;

namespace CyveZo.Nibelung.Updater
{
    internal interface IProgress
    {
        void ReportProgress(string operation, LogLevel logLevel, int percentComplete, string format, params object[] args);

        void UpdateReportProgress(string operation, string format, params object[] args);
        void UpdateReportProgress(string format, params object[] args);

        void UpdateReportProgressSetMax();
    }
}
