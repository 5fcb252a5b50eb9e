/*
 * Static helpers that read or write one feature on the instrument for one ear side through the
 * fitting API features handler.
 */
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.BeepsVC
{
    public static class FeatureHelper
    {
        public static void SetFeatureValueOnInstrument(IFittingAPIFeaturesHandler fittingAPIFeaturesHandler, EarSide side,
            IFeature feature,
            object value)
        {
            // Only a monaural side with a non-null feature and a non-null handler gets through;
            // anything else makes the call a silent no-op.
            if (side.IsMonaural() && feature is not null && fittingAPIFeaturesHandler is not null)
            {
                fittingAPIFeaturesHandler.SetInstrumentFeature(
                    side, feature.FeatureID, value, true);
            }
        }

        public static T? GetFeatureValueOnInstrument<T>(IFittingAPIFeaturesHandler fittingAPIFeaturesHandler, EarSide side, IFeature feature)
        {
            T? value = default;
            if (side.IsMonaural() && feature is not null && fittingAPIFeaturesHandler is not null)
            {
                var result = fittingAPIFeaturesHandler.GetRatatoskInstrumentFeature(side, feature.FeatureID);
                if (result is not null)
                {
                    // This is a direct cast, so a non-null result of another type throws
                    // InvalidCastException, while a null result or a failed guard returns
                    // default(T).
                    value = (T)result;
                }

            }

            return value;
        }
        
    }
}
