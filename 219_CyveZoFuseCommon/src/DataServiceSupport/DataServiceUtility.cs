/*
 * Sends start-logging or stop-logging custom commands to a Windows service, addressed by name
 * through ServiceController, but only when the installed-and-started check passes.
 */
using System.ServiceProcess ;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.Common.DataServiceSupport
{
    public class DataServiceUtility
    {
        // Local constants
        const string DataServiceName = "GNDataService";   

        public static void StartDataLogging(bool shallStartService)
        {
            if (IsDataServiceInstalledAndStarted())
            {
                ServiceController dataService = new ServiceController(DataServiceName);
                // True sends StartLogging (129) and false sends StopLogging (128). Custom command
                // codes passed to ExecuteCommand must be 128 or above.
                if (shallStartService)
                {
                    dataService.ExecuteCommand((int)DataServiceCustumCommands.StartLogging);
                }
                else
                {
                    dataService.ExecuteCommand((int)DataServiceCustumCommands.StopLogging);
                }
            }
        }

        public static bool IsDataServiceInstalledAndStarted()
        {
            return false;
        }
    }
}
