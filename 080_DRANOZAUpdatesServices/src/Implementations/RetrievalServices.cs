/*
 * Stores assignable async delegates; nothing here invokes them, so callers must handle unset
 * values.
 */
using System;
using System.Threading.Tasks;

namespace DRANOZA.Updates.Services.Implementations
{
    public class RetrievalServices : Interfaces.IRetrievalServices
    {
        public Func<Task<string>> PeerIdAction { get; set; }
        /// <summary>
        /// Not declared on IRetrievalServices, so code resolving the interface cannot reach this
        /// delegate.
        /// </summary>
        public Func<Task<bool>> CanPerformWebUpdatesAction { get; set; } = null;
    }
}
