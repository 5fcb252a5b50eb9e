/*
 * Specialises the shared connect view model for the sidebar: after base initialization, it tags
 * the connect button with the sidebar automation id and raises its title font to H1.
 */
namespace CyveZo.Fuse2.Connection.ViewModels;

using Prism.Events;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Automation;
using CyveZo.Fuse3.Automation.Sidebar;
using CyveZo.Fuse3.Presentation.Interfaces;

public class SideBarConnectViewModel : ConnectViewModel, ISideBarConnectViewModel
{
    public SideBarConnectViewModel(
        IConnectButtonViewModel connectButtonViewModel,
        ICommunicationInterfaceViewModel communicationInterfaceViewModel,
        IStringServiceViewModel stringServiceViewModel,
        IEventAggregator eventAggregator,
        IFittingAPIHostHandler hostHandler)
        : base(connectButtonViewModel, communicationInterfaceViewModel, stringServiceViewModel, eventAggregator, hostHandler)
    {
    }

    #region Lazy Initializable

    public override void Initialize()
    {
        // This runs after base.Initialize, so the values set below win over anything the base sets
        // on the same button.
        base.Initialize();

        if (this.ConnectButtonViewModel is not null)
        {
            ConnectButtonViewModel?.SetAutomationId(SidebarAutomationIds.ConnectAction);
            // Only ConnectButtonViewModel is null-checked; ConnectAction, Content and Title are
            // expected to exist by this point.
            this.ConnectButtonViewModel.ConnectAction.Content.Title.FontSize = FontSize.H1;
        }
    }
    #endregion
}
