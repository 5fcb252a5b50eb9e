using System;
using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// Retrieves a feature by its id.
    /// </summary>
    public delegate IFeature OnFeatureRequestDelegate(String id);
}
