/*
 * Declares an empty class with only a parameterless constructor; it holds no state and has no
 * behaviour in this code.
 */
#nullable disable
using CyveZo.Fuse2.StateMachineCore;
using FittingFramework = CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse2.HIFirmwareUpdate.ViewModels.Interfaces;

namespace CyveZo.Fuse2.HIFirmwareUpdate.ViewModels;

public class HIFirmwareUpdateMainViewModel
{
    public HIFirmwareUpdateMainViewModel()
    {
        
    }
}
