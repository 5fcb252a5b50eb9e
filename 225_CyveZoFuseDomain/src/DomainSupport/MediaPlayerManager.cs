using System;
using System.Collections.Generic;

namespace CyveZo.Fuse.Domain.DomainSupport
{
    /// <summary>
    /// Registers objects with 'IMediaPlayerProvider' interface as response 
    /// to triggering 'StopPlaying' from those providers.
    /// Dispatches stop trigger to the provider registered with the sender ID.
    /// </summary>
    public class MediaPlayerManager
    {
        /// <summary>
        /// The _ media player providers.
        /// </summary>
        private Dictionary<int, IMediaPlayerProvider> _MediaPlayerProviders = new Dictionary<int, IMediaPlayerProvider>();

        /// <summary>
        /// Registers the provider for listening to discretionary controls.
        /// </summary>
        /// <param name="mediaPlayerProviderID">a unique ID</param>
        /// <param name="provider">provider that can respond to</param>
        /// <returns>true if the provider was registered</returns>
        public bool RegisterProvider(int mediaPlayerProviderID, IMediaPlayerProvider provider)
        {
            // A null provider or an id already in use returns false and leaves the registry
            // unchanged.
            bool retValue = false;
            if (provider != null)
            {
                try
                {
                    this._MediaPlayerProviders.Add(mediaPlayerProviderID, provider);
                    retValue = true;
                }
                catch (System.ArgumentException)
                {
                    retValue = false;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Unregisters the provider for listening to discretionary controls.
        /// </summary>
        /// <param name="mediaPlayerProviderID">The provider Id.</param>
        /// <returns>true if the provider was removed</returns>
        public bool UnRegisterProvider(int mediaPlayerProviderID)
        {
            return this._MediaPlayerProviders.Remove(mediaPlayerProviderID);
        }

        /// <summary>
        /// Stops the playing. The provider registered with the Id is stopped.
        /// </summary>
        /// <param name="mediaPlayerID">Id of media player that initiated stop</param>
        public void StopPlaying(int mediaPlayerID)
        {
            // An unknown id does nothing.
            IMediaPlayerProvider provider = this.FindUser(mediaPlayerID);

            if (provider != null)
            {
                provider.StopPlaying();
            }
        }

        /// <summary>
        /// Finds the provider registered with this Id.
        /// </summary>
        /// <param name="mediaPlayerProviderID">Id of provider</param>
        /// <returns>The provider registered with this Id, or null</returns>
        private IMediaPlayerProvider FindUser(int mediaPlayerProviderID)
        {
            IMediaPlayerProvider foundProvider = null;
            this._MediaPlayerProviders.TryGetValue(mediaPlayerProviderID, out foundProvider);
            return foundProvider;
        }
    }
}
