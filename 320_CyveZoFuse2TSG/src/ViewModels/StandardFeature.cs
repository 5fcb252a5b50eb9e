using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UI.FeaturesModels;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.TSG.ViewModels
{
    /// <summary>
    /// A TSG feature of an ear that has no control of its own on the TSG screen: an on/off feature
    /// as a toggle switch, one with values as a combo, the rest as a slider (the feature models
    /// write a change to the current program).
    /// </summary>
    public class StandardFeature
    {
        public StandardFeature(EarSide side, Feature feature, IFittingAPIFeaturesHandler featuresHandler, IFittingAPISessionPropertiesHandler sessionHandler,
            IStringServiceManager stringService, ICyveZoLogger logger, IControlsExtendedFactory controlsExtendedFactory)
        {
            if (feature.DataType == FeatureDataType.Boolean || feature.DataType == FeatureDataType.Bool)
                Feature = new SingleSideToggleSwitchFeature(side, feature, featuresHandler, sessionHandler, logger, stringService, controlsExtendedFactory);
            else if (feature.FeatureValues?.Count > 0)
                Feature = new SingleSideComboFeature(side, feature, featuresHandler, sessionHandler, logger, stringService);
            else
                Feature = new SingleSideSliderFeature(side, feature, featuresHandler, logger, stringService, sessionHandler);
        }

        public SingleSideFeature Feature { get; }
    }
}
