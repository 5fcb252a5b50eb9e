using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;

namespace CyveZo.Fuse.DomainServices
{
    /// <summary>
    /// Defines the functionality of the Environment to Environment 'level' service.
    /// </summary>
    public interface IE2EService
    {
        /// <summary>
        /// Enables E2E.
        /// </summary>
        void EnableE2E();

        /// <summary>
        /// Disables E2E.
        /// </summary>
        void DisableE2E();

        /// <summary>
        /// Validates the E2E 'Auto Phone' environment. Ensures the Auto Phone program
        /// and its corresponding memory has a valid memory assigned.
        /// </summary>
        void ValidateAutoPhoneEnvironment();

        /// <summary>
        /// Gets the boolean feature retriever object from the service.
        /// </summary>
        BooleanFeatureRetriever GetBooleanFeatureRetriever();

        /// <summary>
        /// Gets a new E2E all program setting service.
        /// </summary>
        IProgramLevelFeatureService GetAllProgramSettingService();

        /// <summary>
        /// Gets a device options setting service (used to check for PTE and peds).
        /// </summary>
        IDeviceOptionsService GetDeviceOptionsService();

        /// <summary>
        /// Gets whether or not E2E is available on the current fitting session.
        /// </summary>
        /// <returns>True if E2E is available, else false.</returns>
        bool IsE2EAvailable();

        /// <summary>
        /// Gets whether or not the given feature is synced (applies to all environments).
        /// </summary>
        bool IsFeatureSynced(string featureId);

        /// <summary>
        /// Gets whether or not an AutoPhone environment exists.
        /// </summary>
        bool DoesAutoPhoneExists();

        /// <summary>
        /// Gets whether or not Soft Switching environment is currently set.
        /// </summary>
        bool IsSoftSwitchingEnvironmentSet();

        /// <summary>
        /// Determines whether TSG is enabled. Assumes it's enabled if at least one side is enabled.
        /// </summary>
        /// <returns>True if TSG is enabled, False otherwise.</returns>
        bool IsTsgEnabled();

        /// <summary>
        /// Determines whether Satisfy is enabled.
        /// </summary>
        /// <returns>True if Satisfy is enabled, False otherwise.</returns>
        bool IsSatisfyEnabled();

        /// <summary>
        /// Determines whether Spatial Hearing Lite is enabled.
        /// </summary>
        bool IsSpatialHearingLiteEnabled();

        /// <summary>
        /// Enables classifier sync on both sides .
        /// </summary>
        void EnableClassifierSync();
    }
}
