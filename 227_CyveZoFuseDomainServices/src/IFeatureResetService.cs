using System;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainServices
{
    /// <summary>
    /// Resets features to default or factory default values on one side, and reports mismatches and
    /// saves through events.
    /// </summary>
    public interface IFeatureResetService
    {
        /// <summary>
        /// Register a delegate call to detect detected mismatches. To unregister, detach the delegate call.
        /// </summary>
        event Action MismatchDetected;

        /// <summary>
        /// Register a delegate call to detect saved events. To unregister, detach the delegate call.
        /// </summary>
        event Action SaveDetected;

        /// <summary>
        /// Resets all features or the supplied features only if they exist.
        /// </summary>
        /// <param name="featureIds">Contains optional feature information. If none specified, reset all.</param>
        void ResetFeaturesToDefault(EarSide side, params string[] featureIds);

        /// <summary>
        /// Resets a specified set of features to factory default values
        /// </summary>
        /// <param name="featureIds">Specifies what features to reset to FDF</param>
        void ResetFeaturesToFactoryDefault(EarSide side, params string[] featureIds);

        /// <summary>
        /// Registers when there has been a save.
        /// </summary>
        void RegisterSave();
    }
}
