/*
 * Disposable discovery contract: Discover returns a DiscoverResult directly, while DiscoverAsync
 * returns nothing and StopDiscover returns a result.
 */
using JetBrains.Annotations;
using CyveZo.Nibelung.GAP;
using System;

namespace Nibelung.CPD.Internal
{
    [PublicAPI]
    public interface ICPDExtender : IDisposable
    {
        void DiscoverAsync(DiscoverConfig discoverConfig);
        DiscoverResult Discover(DiscoverConfig discoverConfig);
        DiscoverResult StopDiscover();
    }
}
