/*
 * Internal disposable contract that fetches a T per ear side and raises Changed with an EarSide.
 */
using System;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainServices.Repositories
{
    internal interface IDomainRepository<T> : IDisposable
    {
        event Action<EarSide> Changed;
        T Fetch(EarSide side);
    }
}
