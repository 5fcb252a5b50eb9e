namespace CyveZo.Ratatosk.Product
{
    using System;

    /// <summary>
    /// The synchronization types supported by ISynchronize::Synchronize
    /// </summary>
    [Serializable]
    public enum SynchronizationType
    {
        /// <summary>
        /// A full synchronization performs all registered synchronization stages regardless of their dirty state
        /// </summary>
        Full,

        /// <summary>
        /// An incremental synchronization only performs the synchronization stages that are registered at the channel completely ignoring their dirty state. 
        /// </summary>
        Incremental,

        /// <summary>
        /// A synchronization given for preset, it only performs the synchronization stages that are registered at the channel and true its CanBePersistedAsPreset. 
        /// </summary>
        ForPreset,

        /// <summary>
        /// A synchronization given for stated enabled standard feature, it only performs the synchronization stages that are registered at the channel and shows canApplyAsPartOfStandardFeature true in transform and processing layer configuration. 
        /// </summary>
        ForStandardFeature,

        /// <summary>
        /// A delta synchronization only performs the synchronization stages that are registered at the channel with a Dirty state. 
        /// </summary>
        Delta,

        /// <summary>
        /// A global properties synchronization only performs the synchronization stages that are registered as global properties
        /// </summary>
        Global,

        /// <summary>
        /// An incremental synchronization that also writes the gain and data logging values
        /// </summary>
        IncrementalGainAndDataLog,

        BinauralDynamic,
    }
}
