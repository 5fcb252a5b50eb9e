using System.Threading.Tasks;

namespace DRANOZA.Web.Interfaces
{
    /// <summary>
    /// Interface used when some critical operation is happening, which we want to notify the user beforehand.
    /// E.g. when updating a patient database, we might want to prevent closing the software prematurely.
    /// </summary>
    public interface ICriticalOperationsHandler
    {
        /// <summary>
        /// When the handler is going to apply changes to the database,
        /// we want to prevent closing the software, temporarily.
        /// E.g. when editing a patient, and not hitting OK/cancel, and just closing the software/hanging up a call,
        /// we want to prevent the software from stopping before the database adjustments are completed.
        /// </summary>
        /// <param name="inProgress">Indicates whether critical operations are in progress.</param>
        void InvokeCriticalOperationStatusEvent(bool inProgress);

        /// <summary>
        /// Requests the software to be closed. This will prompt the user with a save prompt first (if status OK), and then close.
        /// </summary>
        Task RequestShutDown(bool standaloneToo = false, bool showSavePrompt = true);

        /// <summary>
        /// Shuts down only the standalone part, without the save prompt path of RequestShutDown.
        /// </summary>
        void RequestStandAloneShutDown();
    }
}
