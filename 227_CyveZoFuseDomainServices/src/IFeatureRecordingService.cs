using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.DomainServices
{
    /// <summary>
    /// Groups feature changes into transactions for undo. Start returns false when no transaction
    /// was started.
    /// </summary>
    public interface IFeatureRecordingService
    {
        /// <summary>
        /// Starts a feature transaction
        /// </summary>
        /// <returns>If false, the transaction was not started: otherwise it was</returns>
        bool Start();

        /// <summary>
        /// Ends a feature transaction
        /// </summary>
        void End();

        /// <summary>
        /// Records features.
        /// </summary>
        /// <param name="records">The records to record - must be non-null / valid, or an exception will be thrown.</param>
        void Record(params DomainServices.Common.FeatureRecord[] records);
    }
}
