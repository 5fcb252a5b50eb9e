using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainServices;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// The following class is used to determine the availability of the
    /// following features and UI components:
    ///     LED_PLAYBACK_ENABLE_STATE4
    /// </summary>
    public class LEDFeatureAvailabilityManager
    {
        #region Local Readonly Fields

        private readonly IFeatureService _FeatureService;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LEDFeatureAvailabilityManager" /> class.
        /// </summary>
        /// <param name="featureService">The feature service.</param>
        /// <exception cref="System.ArgumentNullException">Feature Service cannot be null.</exception>
        public LEDFeatureAvailabilityManager(IFeatureService featureService)
        {
            // The exception carries no parameter name.
            if (featureService == null)
            {
                throw new ArgumentNullException();
            }

            _FeatureService = featureService;
        }

        #endregion

        #region Local Public Methods

        /// <summary>
        /// Determines whether LED playback is enabled.
        /// </summary>
        /// <returns>true if LED playback is enabled; otherwise, false.</returns>
        public bool IsLEDPlaybackEnabled()
        {
            // Playback counts as enabled when either ear has it on. If neither side supports the
            // feature, the values are never read at all.
            var isLEDPlaybackEnable = false;

            if (DoesProductSupportLEDPlayback())
            {
                var leftSideEnabled = _FeatureService.GetFeatureValue<bool>("Os.IsLedPlayerEnabled", EarSide.LEFT_EAR);
                var rightSideEnabled = _FeatureService.GetFeatureValue<bool>("Os.IsLedPlayerEnabled", EarSide.RIGHT_EAR);

                if (leftSideEnabled || rightSideEnabled)
                {
                    isLEDPlaybackEnable = true;
                }
            }

            return isLEDPlaybackEnable;
        }

        /// <summary>
        /// Determines whether [Product supports a LED playback].
        /// </summary>
        /// <returns>true if product supports LED playback; otherwise, false.</returns>
        public bool DoesProductSupportLEDPlayback()
        {
            // The product supports LED playback if either ear side makes the feature available.
            return _FeatureService.IsFeatureAvailable("Os.IsLedPlayerEnabled", EarSide.LEFT_EAR) ||
                _FeatureService.IsFeatureAvailable("Os.IsLedPlayerEnabled", EarSide.RIGHT_EAR);
        }

        #endregion
    }
}
