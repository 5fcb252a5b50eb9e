/*
 * Backs the connect page by holding the connect-button and communication-interface child view
 * models and clearing its loading flags once the fitting host has loaded. Initialize registers the
 * runtime strings, subscribes to HostLoadCompletedEvent and then initializes both children.
 * Because the subscription comes before the IsHostLoaded check, a host that loaded earlier still
 * clears the flags at once. A host that loads later clears them through the event handler instead.
 * Dispose undoes the subscription and disposes both children, so it pairs with a prior Initialize.
 */
using System;
using Prism.Events;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    /// <summary>
    /// Logic Behind ConnectPage
    /// </summary>
    public class ConnectViewModel : Fuse3.Presentation.BaseViewModel, IConnectViewModel
    {
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPIHostHandler _HostHandler;
        public IConnectButtonViewModel ConnectButtonViewModel { get;  }

        public ICommunicationInterfaceViewModel CommunicationInterfaceViewModel { get;  }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectViewModel"/> class.
        /// </summary>
        public ConnectViewModel(IConnectButtonViewModel connectButtonViewModel,
                                ICommunicationInterfaceViewModel communicationInterfaceViewModel,
                                IStringServiceViewModel stringServiceViewModel,
                                IEventAggregator eventAggregator,
                                IFittingAPIHostHandler hostHandler) : base(stringServiceViewModel, null)
        {
            this.ConnectButtonViewModel = connectButtonViewModel;
            this.CommunicationInterfaceViewModel = communicationInterfaceViewModel;
            this._EventAggregator = eventAggregator;
            this._HostHandler = hostHandler;
        }

        /// <summary>
        /// Values are string-service identifiers passed to AddStrings, not display text.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Info = "9769";
            public const string Connect = "2182";
        }

        public override void Initialize()
        {
            AddStrings(typeof(RuntimeStrings));
            this._EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnHostLoadCompletedEvent);
            // The children are called with the null-conditional operator, so a missing child is
            // skipped rather than faulting.
            this.ConnectButtonViewModel?.Initialize();
            this.CommunicationInterfaceViewModel?.Initialize();

            // Covers a host that finished loading before the subscription, when
            // HostLoadCompletedEvent will not be received here.
            if (this._HostHandler.IsHostLoaded)
            {
                this.IsLoading = this.IsLoadingAsync = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribes the same handler Initialize registered, so the event aggregator no
            // longer calls into this instance after it is disposed.
            this._EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(OnHostLoadCompletedEvent);
            this.ConnectButtonViewModel?.Dispose();
            this.CommunicationInterfaceViewModel?.Dispose();
        }

        /// <summary>
        /// The event argument is ignored; reaching this handler is enough to end the loading state.
        /// </summary>
        private void OnHostLoadCompletedEvent(System.EventArgs obj)
        {
            this.IsLoading = this.IsLoadingAsync = false;
        }
    }
}
