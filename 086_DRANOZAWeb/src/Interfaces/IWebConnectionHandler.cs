using DRANOZA.Fitting.Core.Interfaces.Models;
using System;
using System.Threading.Tasks;

namespace DRANOZA.Web.Interfaces
{
    /// <summary>
    /// Handles some of the specific connection options available from within ClientXL
    /// because ClientXL and MFP are hosted in different application domains
    /// but need to be able to communicate to some extent
    /// </summary>
    public interface IWebConnectionHandler
    {
        /// <summary>
        /// Ends the connection started from within ClientXL, so MFP and ClientXL stop sharing it.
        /// </summary>
        Task Terminate();

        Task StartConnection();

        Task ContinueConnection(HearingDevice leftDevice, HearingDevice rightDevice);

        Task AutoFit(HearingDevice leftDevice, HearingDevice rightDevice);

        /// <summary>
        /// Starts a connection without physical devices; continueAction is the callback to run once
        /// that offline setup allows the flow to go on.
        /// </summary>
        Task StartOfflineConnection(Action continueAction);
    }
}
