using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.DomainServices
{
    /// <summary>
    /// This interface which is utilized by the session service for the reading and setting of features on the hearing instrument(s).
    /// </summary>
    public interface IFeatureService : ISetFeatures, IFeatureDirty
    {
        /// <summary>
        /// Determines whether the feature is enabled.
        /// </summary>
        /// <param name="featureId">The feature id.</param>
        /// <param name="side">The side.</param>
        /// <param name="programIndex">Index of the program.</param>
        bool IsFeatureEnabled(string featureId, EarSide side, int? programIndex = null);

        /// <summary>
        /// Returns the value of the feature for one side
        /// </summary>
        /// <param name="featureId">The feature id.</param>
        /// <param name="side">The ear side.</param>
        /// <param name="programIndex">Index of the program.</param>
        T GetFeatureValue<T>(string featureId, EarSide side, int? programIndex = null);

        /// <summary>
        /// Gets the default feature value.
        /// </summary>
        /// <param name="featureId">The feature id.</param>
        /// <param name="side">The CyveZo.Fuse.Common.EarSide.</param>
        /// <param name="programIndex">Index of the program (optional).</param>
        T GetDefaultFeatureValue<T>(string featureId, EarSide side, int? programIndex = null);

        /// <summary>
        /// Determines whether the specified feature is available.  By default, if no sides are passed in,
        /// then both sides are checked.
        /// </summary>
        /// <param name="featureId">The feature.</param>
        /// <param name="sides">The sides to check</param>
        /// <returns>
        ///   <c>true</c> if [is feature available] [the specified feature id]; otherwise, <c>false</c>.
        /// </returns>
        bool IsFeatureAvailable(string featureId, params EarSide[] sides);

        /// <summary>
        /// Determines whether [is feature visibile] [the specified feature id].
        /// </summary>
        /// <param name="featureId">The feature id.</param>
        /// <param name="side">The side.</param>
        /// <param name="programIndex">Index of the program.</param>
        /// <returns>
        ///   <c>true</c> if [is feature visibile] [the specified feature id]; otherwise, <c>false</c>.
        /// </returns>
        bool IsFeatureVisibile(string featureId, EarSide side, int? programIndex = null);

        /// <summary>
        /// Gets the feature value by its id.
        /// </summary>
        /// <param name="featureId">The feature id.</param>
        /// <param name="side">The side.</param>
        /// <param name="featureValueId">The feature value id.</param>
        /// <param name="programIndex">Index of the program.</param>
        IFeatureValue GetFeatureValueById(string featureId, EarSide side, string featureValueId, int? programIndex = null);

        /// <summary>
        /// Determines whether [is feature UI enabled] [the specified feature id].
        /// </summary>
        /// <param name="featureId">The feature id.</param>
        /// <param name="side">The side.</param>
        /// <param name="programIndex">Index of the program.</param>
        /// <returns>
        ///   <c>true</c> if [is feature UI enabled] [the specified feature id].
        /// </returns>
        bool IsFeatureUIEnabled(string featureId, EarSide side, int? programIndex = null);

        /// <summary>
        /// Compares the feature values.
        /// </summary>
        /// <param name="featureIds">The feature ids.</param>
        bool CompareFeatureValues(params string[] featureIds);

        /// <summary>
        /// Ends the recording transaction and stops recording additional changes.
        /// Once a transaction is recording, any additional changes will also be recorded.
        /// </summary>
        void EndRecordingTransaction();

        /// <summary>
        /// Starts the recording transaction and starts recording additional changes.
        /// Once a transaction is recording, any additional changes will also be recorded.
        /// </summary>
        bool StartRecordingTransaction();
    }
}
