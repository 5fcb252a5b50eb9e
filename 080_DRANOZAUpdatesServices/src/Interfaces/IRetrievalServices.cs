/*
 * Exposes only the peer-id delegate, not the concrete class's bool-returning delegate.
 */
using System;
using System.Threading.Tasks;

namespace DRANOZA.Updates.Services.Interfaces
{
    public interface IRetrievalServices
    {
        Func<Task<string>> PeerIdAction { get; set; }
    }
}
