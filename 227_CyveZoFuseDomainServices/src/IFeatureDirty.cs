using System;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainServices
{
    /// <summary>
    /// This interface provides the framework for dirty marking features
    /// when they are changed.
    /// </summary>
    public interface IFeatureDirty : IDisposable
    {
        /// <summary>
        /// Fired when all features on the specified side are marked dirty.
        /// </summary>
        event Action<EarSide> AllDirty;

        /// <summary>
        /// Fired when a feature on the specific side has been marked dirty.
        /// </summary>
        event Action<EarSide, string> FeatureDirty;

        /// <summary>
        /// Used to subscribe to features.  MUST BE CALLED to make the service useful.
        /// </summary>
        /// <param name="featureIds">The features to subscribe to</param>
        void SubscribeToFeatures(params string[] featureIds);
    }
}
