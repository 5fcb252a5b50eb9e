/*
 * Adapts the shared mute view model to one sidebar ear: Initialize(side) stores the side as the
 * region context, runs the base initialization, then picks the left or right sidebar automation
 * id.
 */
namespace CyveZo.Fuse2.Connection.ViewModels;

using Prism.Events;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Automation;
using CyveZo.Fuse3.Automation.Sidebar;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

public class SideBarMuteViewModel : MuteViewModel, ISideBarMuteViewModel
{
    private readonly IEventAggregator _EventAggregator;
    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

    public SideBarMuteViewModel(
        IStringServiceManager stringServiceManager,
        IEventAggregator eventAggregator,
        IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
        ILogger logger) :
        base(stringServiceManager, eventAggregator, sessionPropertiesHandler, logger)
    {
        this._EventAggregator = eventAggregator;
        this._SessionHandler = sessionPropertiesHandler;
    }

    public void Initialize(EarSide side)
    {
        // The side is set first, so it is already in place when the parameterless Initialize runs.
        this.RegionContext = side;

        this.Initialize();

        // Any side other than Left or Right, such as Both, leaves AutomationId unchanged.
        if (side == EarSide.Right)
        {
            this.AutomationId = SidebarAutomationIds.MuteRightAction;
        }
        else if (side == EarSide.Left)
        {
            this.AutomationId = SidebarAutomationIds.MuteLeftAction;
        }
    }
        }
