/*
 * Contract for handling one property of a feature given a session and a delegate that fetches
 * other features by id.
 */
using System;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.Domain.Interfaces;

namespace CyveZo.Fuse.Domain
{
    public interface IFeatureManager
    {
        void Process(IFeature feature, String property, OnFeatureRequestDelegate onFeatureRequest, ISession session);
        String RatatoskId { get; }
        OnFeatureRequestDelegate OnFeatureRequest { get; }
     }
}
