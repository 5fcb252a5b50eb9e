using System;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainServices
{
    /// <summary>
    /// Plays melodies on one ear. It reports each melody played and changes in whether playing is
    /// possible.
    /// </summary>
    public interface IMelodyPlayingService
    {
        /// <summary>
        /// Fired when a melody feature is demoed
        /// </summary>
        event Action<string> FeaturePlayed;

        /// <summary>
        /// Fired when the possibility of playing melodies changes
        /// </summary>
        event Action<bool> PlayabilityChanged;

        /// <summary>
        /// Determines if melody playing is possible based on hearing instrument capabilities
        /// </summary>
        /// <returns>True if melody demoing possible: False otherwise</returns>
        bool IsPlayingPossible();

        /// <summary>
        /// Plays the indicated melody
        /// </summary>
        /// <param name="featureId">The specified melody to play - Cannot be null: Valid per the current hearing instrument profile</param>
        void Play(string featureId);

        /// <summary>
        /// Stops this melody service instance from playing a tone
        /// </summary>
        void Stop();

        /// <summary>
        /// Gets whether or not the melody service instance is playing a tone
        /// </summary>
        /// <returns>True if this service instance is playing a tone: False otherwise</returns>
        bool IsPlaying();

        /// <summary>
        /// Gets the feature that is currently playing
        /// </summary>
        /// <returns>The feature currently playing: Otherwise, null</returns>
        string GetPlayingFeature();
    }
}
