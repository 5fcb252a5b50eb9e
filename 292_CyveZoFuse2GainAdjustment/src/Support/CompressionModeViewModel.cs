using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.XPlatform.Common;
using System;

namespace CyveZo.Fuse2.GainAdjustment.Support
{
    /// <summary>
    /// Handles a gain adjustment curve compression mode value
    /// </summary>
    public class CompressionModeViewModel : FeatureValueViewModel
    {
        /// <summary>
        /// Gets the curve compression mode parsed from the feature value id
        /// </summary>
        public CurveCompressionMode CurveCompressionMode
        {
            get
            {
                // Returned unchanged when FeatureValue or its id is null, empty or whitespace.
                CurveCompressionMode compressionMode = default(CurveCompressionMode);
                string strValue = this.FeatureValue?.FeatureValueId;
                if (string.IsNullOrWhiteSpace(strValue) == false)
                {
                    // TryParse resets compressionMode to the default on failure, so an
                    // unrecognised id also yields the default mode. The name match is
                    // case-sensitive.
                    Enum.TryParse(strValue, out compressionMode);
                }
                return compressionMode;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stringService">the string services</param>
        /// <param name="featureValue">the value</param>
        public CompressionModeViewModel(IStringServiceManager stringService, FeatureValue featureValue)
            : base(stringService, featureValue, false)
        {
        }
    }
}
