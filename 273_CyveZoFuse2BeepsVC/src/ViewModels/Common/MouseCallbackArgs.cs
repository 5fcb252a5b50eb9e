/*
 * Pairs an ear side with a feature ID; both are set by the constructor and can be changed
 * afterwards.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.BeepsVC.ViewModels.Common
{
    public class MouseCallbackArgs
    {
        public EarSide EarSide { get; set; }
        public string FeatureID { get; set; }

        public MouseCallbackArgs(EarSide side, string featureID)
        {
            EarSide = side;
            FeatureID = featureID;
        }
    }
}
