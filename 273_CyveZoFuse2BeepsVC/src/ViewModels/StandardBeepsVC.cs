/*
 * Declares two enums used by the beeps view models: an item type with Normal and Wireless values,
 * and VCMode with four modes. Neither enum sets explicit values, so their members number from zero
 * in declaration order.
 */
using CyveZo.Fuse2.BeepsVC.Models;
using CyveZo.Fuse2.BeepsVC.ViewModels.Common;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Pattern.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using Component = CyveZo.Fuse3.Component.Interfaces;
using CyveZoApCloudCommon = CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.Fuse2.BeepsVC.ViewModels
{
    public enum StandardBeepsItemType
    {
        Normal,
        Wireless
    }

    public enum VCMode
    {
        SingleButton,
        MultiButton,
        NormalPbVc,
        LongPush
    }
}
