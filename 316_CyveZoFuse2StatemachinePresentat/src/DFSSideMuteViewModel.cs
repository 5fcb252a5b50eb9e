/*
 * Keeps the mute state of one ear side in step with the session handler. Initialize must run after
 * construction: it sets the side, picks the automation id, reads the starting mute state, and
 * enables muting and subscribes to MuteChangedEvent only when canMute is true. The mute command
 * writes the current IsMuted value to the session for the side it is given. Incoming events for
 * this side reload IsMuted from the session, and Dispose removes that subscription.
 */
namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    using System;
    using System.Windows.Input;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Mvvm;
    using CyveZo.Fuse3.Automation.Connection;
    using CyveZo.Fuse2.UICommon;
    using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
    using CyveZo.Fuse3.Shared.Common;
    using CyveZo.XPlatform.Common;

    public sealed class DFSSideMuteViewModel : BindableBase, IDFSSideMuteViewModel, IDisposable
    {
        private IFittingAPISessionPropertiesHandler _SessionHandler;

        private IEventAggregator _EventAggregator;

        private bool _IsMuted;
        public bool IsMuted
        {
            get => this._IsMuted;
            set => this.SetProperty(ref this._IsMuted, value);
        }

        private bool _CanMute;
        public bool CanMute
        {
            get => this._CanMute;
            set => this.SetProperty(ref this._CanMute, value);
        }

        public EarSide Side { get; private set; }

        public ICommand MuteCommand { get; }

        private string _AutomationId;
        public string AutomationId
        {
            get => this._AutomationId;
            private set => this.SetProperty(ref this._AutomationId, value);
        }

        public DFSSideMuteViewModel(IFittingAPISessionPropertiesHandler sessionHandler, IEventAggregator eventAggregator)
        {
            this._SessionHandler = sessionHandler;
            this._EventAggregator = eventAggregator;
            // The command can execute only while CanMute is true; ObservesProperty re-queries that
            // check whenever CanMute raises a change.
            this.MuteCommand = new DelegateCommand<EarSide?>(this.OnMuteRequested, (s) => this.CanMute)
                                                    .ObservesProperty(() => this.CanMute);
            this.AutomationId = string.Empty;
        }

        public void Initialize(EarSide side, bool canMute)
        {
            this.Side = side;

            // With canMute false, CanMute keeps its default of false and no event subscription is
            // made, so IsMuted keeps the value read at the end of Initialize.
            if (canMute == true)
            {
                this.CanMute = true;
                this._EventAggregator.GetEvent<MuteChangedEvent>()
                                    .Subscribe(this.OnMuteChanged);
            }

            // Any side other than Right or Left, such as Both, leaves AutomationId as the empty
            // string set in the constructor.
            if (this.Side == EarSide.Right)
            {
                this.AutomationId = DFSCalibrationAutomationIds.MuteRightAction;
            }
            else if (this.Side == EarSide.Left)
            {
                this.AutomationId = DFSCalibrationAutomationIds.MuteLeftAction;
            }

            this.IsMuted = this._SessionHandler.GetIsMuted(this.Side);
        }

        public void Dispose()
        {
            this._EventAggregator.GetEvent<MuteChangedEvent>()
                            .Unsubscribe(this.OnMuteChanged);
        }

        private void OnMuteRequested(EarSide? side)
        {
            // The command parameter must carry a side, because side.Value throws on a null
            // argument.
            this._SessionHandler.SetIsMuted(side.Value, this.IsMuted, notifyChange: false);
        }

        private void OnMuteChanged(EventArgs<EarSide, bool> e)
        {
            // e.Value holds the side that changed, so a change on the other ear is ignored.
            if (e.Value == this.Side)
            {
                this.IsMuted = this._SessionHandler.GetIsMuted(this.Side);
            }
        }
    }
}
