/*
 * Keeps the left and right sidebar instrument icons in step with session and connection state.
 * Initialize sets up the nested sidebar connection view model, sets both icons from current state,
 * then subscribes to five aggregator events. Each handler funnels into SetConnectionStatusIcon,
 * which splits an EarSide value into per-side updates. A side's status comes from the session
 * handler's active product side and the connection handler's connected side. Dispose disposes the
 * nested view model and removes the subscriptions.
 */
using System;
namespace CyveZo.Fuse2.Connection.ViewModels;

using Prism.Events;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

public class SideBarConnectionIconViewModel : CyveZo.Fuse3.Presentation.BaseViewModel, ISideBarConnectionIconViewModel
{
    private IEventAggregator _EventAggregator;

    private readonly IFittingAPIConnectionHandler _ConnectionHandler;

    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

    public IInstrumentIconViewModel LeftInstrumentIconViewModel { get; set; }

    public IInstrumentIconViewModel RightInstrumentIconViewModel { get; set; }

    public SideBarConnectionIconViewModel(
        IStringServiceManager stringServiceManager,
        IInstrumentIconViewModel leftInstrumentIconViewModel,
        IInstrumentIconViewModel rightInstrumentIconViewModel,
        ISideBarConnectionViewModel sidebarConnectionViewModel,
        IEventAggregator eventAggregator,
        IFittingAPIConnectionHandler connectionHandler,
        IFittingAPISessionPropertiesHandler sessionHandler)
        : base(stringServiceManager)
    {
        this._EventAggregator = eventAggregator;
        this._ConnectionHandler = connectionHandler;
        this._SessionHandler = sessionHandler;
        this.SideBarConnectionViewModel = sidebarConnectionViewModel;

        // A null icon view model is left unset. GetIconViewModel then returns null for that side,
        // and SetConnectionStatusIconFor skips it.
        if (leftInstrumentIconViewModel is not null)
        {
            this.LeftInstrumentIconViewModel = leftInstrumentIconViewModel;
            // Both parameters share one interface, so the constructor argument order alone decides
            // which instance becomes left and which becomes right.
            this.LeftInstrumentIconViewModel.Side = EarSide.Left;
        }

        if (rightInstrumentIconViewModel is not null)
        {
            this.RightInstrumentIconViewModel = rightInstrumentIconViewModel;
            this.RightInstrumentIconViewModel.Side = EarSide.Right;
        }
    }

    #region Lazy Initializable

    public override void Initialize()
    {
        base.Initialize();

        // This object initializes the nested view model here and disposes it in Dispose, so it
        // owns that view model's lifetime.
        this.SideBarConnectionViewModel.Initialize();

        // Icons are set from current state before subscribing, so they are correct even if no
        // event ever arrives.
        this.SetConnectionStatusIconFor(EarSide.Left);

        this.SetConnectionStatusIconFor(EarSide.Right);

        this.SubscribeToEvents();
    }

    public ISideBarConnectionViewModel SideBarConnectionViewModel { get; set; }

    #region Dispose
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        this.SideBarConnectionViewModel.Dispose();

        // Removing the handlers stops events from updating icons after disposal.
        this.UnsubscribeToEvents();
        }
    #endregion

    #endregion

    #region Notifications events setup
    private void SubscribeToEvents()
    {
        _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(this.HandleConnectionStatusChanged);
        _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(this.HandleProductActivated);
        _EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(this.HandleProductCleared);
        _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(this.HandleHostLoadCompleted);
        _EventAggregator.GetEvent<MuteChangedEvent>().Subscribe(this.HandleMuteChanged);
    }

    private void UnsubscribeToEvents()
    {
        this._EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(this.HandleConnectionStatusChanged);
        this._EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(this.HandleProductActivated);
        this._EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(this.HandleProductCleared);
        this._EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(this.HandleHostLoadCompleted);
        this._EventAggregator.GetEvent<MuteChangedEvent>().Unsubscribe(this.HandleMuteChanged);
    }
    #endregion

    #region Notifications events handles

    private void HandleMuteChanged(EventArgs<EarSide, bool> e)
    {
        this.SetConnectionStatusIcon(e.Value);
    }

    private void HandleProductCleared(EventArgs<EarSide> e)
    {
        this.SetConnectionStatusIcon(e.Value);
    }

    private void HandleProductActivated(EventArgs<EarSide> e)
    {
        this.SetConnectionStatusIcon(e.Value);
    }

    private void HandleConnectionStatusChanged(EarSide side)
    {
        this.SetConnectionStatusIcon(side);
    }

    private void HandleHostLoadCompleted(EventArgs e)
    {
        // This event carries no side, so both sides are refreshed.
        this.SetConnectionStatusIcon(EarSide.Both);
    }
    #endregion

    /// <summary>
    /// The two checks are independent, so Both updates left and then right, and a value containing
    /// neither side updates nothing.
    /// </summary>
    private void SetConnectionStatusIcon(EarSide side)
    {
        if (side.ContainsSide(EarSide.Left))
        {
            this.SetConnectionStatusIconFor(EarSide.Left);
        }

        if (side.ContainsSide(EarSide.Right))
        {
            this.SetConnectionStatusIconFor(EarSide.Right);
        }
    }

    private void SetConnectionStatusIconFor(EarSide side)
    {
        var viewModel = this.GetIconViewModel(side);

        if (viewModel is null)
        {
            return;
        }

        // For example, if the product is active on Left and Left is connected, Left becomes Good.
        // If it is active but not connected, Left becomes Progress. A side with no active product
        // becomes Waiting.
        if (this._SessionHandler.GetActiveProductSide().ContainsSide(side))
        {
            viewModel.Status = this.IsSideConnected(side) ? ProgressStates.Good : ProgressStates.Progress;

            viewModel.StatusIcon = IconTypes.CheckMarkInCircle;
        }
        else 
        {
            viewModel.Status = ProgressStates.Waiting;

            viewModel.StatusIcon = IconTypes.CheckMarkInCircle;
        }

        // Mute state is read only for a Good side. Any other status shows the outline VolumeOff
        // icon whatever the actual mute setting.
        if (viewModel.Status == ProgressStates.Good)
        {
            viewModel.MuteIcon = this._SessionHandler.GetIsMuted(side) ? IconTypes.VolumeOffFilled : IconTypes.VolumeOff;
        }
        else
        {
            viewModel.MuteIcon = IconTypes.VolumeOff;
        }
    }

    private IInstrumentIconViewModel GetIconViewModel(EarSide side)
    {
        // Any value other than Left maps to the right view model, so callers pass a single side
        // here.
        return side == EarSide.Left ? this.LeftInstrumentIconViewModel : this.RightInstrumentIconViewModel;
    }

    private bool IsSideConnected(EarSide side)
    {
        return this._ConnectionHandler.ConnectedSide.ContainsSide(side);
    }
}
