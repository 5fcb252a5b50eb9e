/*
 * Drives a toggle switch that shows and sets whether the patient's remote service request is
 * applied. Initialize builds the switch and its text, subscribes to the remote-request-launched
 * event and copies the current state into the switch. A toggle writes the checked value back onto
 * the patient's request and publishes it as an IndicateRFTChangedEvent. Dispose unsubscribes and
 * clears IsInitialized, so a later Initialize builds the switch and subscribes again.
 */
using System;
using Prism.Events;
using Prism.Commands;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingInfrastructure.ViewModels
{
    public class IndicateRFTViewViewModel : BaseViewModel
    {
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPISessionPropertiesHandler _FittingAPISessionPropertiesHandler;
        private readonly ICyveZoLogger _Logger;
        private readonly IPresentationFactory _PresentationFactory;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;

        private IObjectToggleSwitchViewModel _ToggleSwitch;
        public IObjectToggleSwitchViewModel ToggleSwitch
        {
            get => _ToggleSwitch;
            set => SetProperty(ref _ToggleSwitch, value);
        }

        #region Constructor
        /// <summary>
        /// Passes null for every dependency; these nulls reach Initialize, OnOff and Dispose, which
        /// call the event aggregator, logger and factories.
        /// </summary>
        public IndicateRFTViewViewModel() : this (null, null, null, null, null, null)
        {
        }

        public IndicateRFTViewViewModel(IEventAggregator eventAggregator, 
                                 IStringServiceManager stringServiceManager,
                                 IFittingAPISessionPropertiesHandler fittingAPISessionPropertiesHandler, 
                                 ICyveZoLogger logger,
                                 IPresentationFactory presentationFactory, 
                                 IControlsExtendedFactory controlsExtendedFactory ) : base(stringServiceManager, null)
        {
            _EventAggregator = eventAggregator;
            _FittingAPISessionPropertiesHandler = fittingAPISessionPropertiesHandler;
            _Logger = logger;
            _PresentationFactory = presentationFactory;
            _ControlsExtendedFactory = controlsExtendedFactory;

            // Registers one of the two string tables below, depending on design mode, for
            // GetString to look up.
            if (IsInDesignMode)
                AddStrings(typeof(DesignTimeStringIDs));
            else
                AddStrings(typeof(RunTimeStringIDs));
        }
        #endregion Constructor

        public override void Initialize()
        {
            // Make sure we initialize once
            if (IsInitialized == false)
            {
                // Base initialization runs before the switch is built, as the tooltip and message
                // text come from GetString.
                base.Initialize();

                ToggleSwitch = _ControlsExtendedFactory.CreateObjectToggleSwitchViewModel();
                ToggleSwitch.Command = new DelegateCommand(OnOff);
                ToggleSwitch.ToolTip = GetString(RunTimeStringIDs.ToolTip);

                ITextViewModel message = _PresentationFactory.CreateTextViewModel();
                message.Text = GetString(RunTimeStringIDs.Message);
                message.FontForeground = PresentationBrush.Primary;
                ToggleSwitch.Content = message;

                // Kept until Dispose; without that unsubscribe, each initialize and dispose cycle
                // would rely on this single subscription being removed.
                _EventAggregator.GetEvent<RemoteServiceRequestLaunched>().Subscribe(OnRemoteServiceRequestLaunched);

                RefreshRemoteServiceFlag();

                _Logger.Log($"Indicate RFT Initialized");

            }
            // Set on every call, also when initialization was skipped.
            IsInitialized = true;
        }

        private void OnOff()
        {
            // With no patient or no request the value is not stored, but the event below is still
            // published with the switch state.
            if (_FittingAPISessionPropertiesHandler?.Patient?.RemoteServiceRequest != null)
            {
                _FittingAPISessionPropertiesHandler.Patient.RemoteServiceRequest.IsApplied = ToggleSwitch.IsChecked;
            }

            _EventAggregator?.GetEvent<IndicateRFTChangedEvent>().Publish(new EventArgs<bool>(ToggleSwitch.IsChecked));
            _Logger.Log($"Indicate RFT Executed: {ToggleSwitch.IsChecked}");
        }

        private void RefreshRemoteServiceFlag()
        {
            var requestModel = _FittingAPISessionPropertiesHandler?.GetRemoteServiceRequestModel();

            // The switch is shown only when the session handler returns a remote service request
            // model.
            ToggleSwitch!.IsVisible = requestModel != null;
            if (ToggleSwitch!.IsVisible && ToggleSwitch != null)
            {
                // Falls back to unchecked when the patient, the request or the handler is missing.
                ToggleSwitch.IsChecked = _FittingAPISessionPropertiesHandler?.Patient?.RemoteServiceRequest?.IsApplied ?? false;
            }
        }

        private void OnRemoteServiceRequestLaunched(RemoteServiceRequestModel remoteRequestModel)
        {
            // The event payload is not used; the state is read again from the session handler.
            RefreshRemoteServiceFlag();
        }

        public override void Dispose()
        {
            // Undoes the subscription made in Initialize.
            _EventAggregator.GetEvent<RemoteServiceRequestLaunched>().Unsubscribe(OnRemoteServiceRequestLaunched);

            _Logger.Log($"Indicate RFT Disposed");

            IsInitialized = false;
        }

        /// <summary>
        /// Fixed text with id -1 shown at design time in place of looked-up strings.
        /// </summary>
        private static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> Off = new Tuple<string, ObjectName>(@"Off", new ObjectName(-1, @"Off"));
            public static readonly Tuple<string, ObjectName> On = new Tuple<string, ObjectName>(@"On", new ObjectName(-1, @"On"));
            public static readonly Tuple<string, ObjectName> Message = new Tuple<string, ObjectName>(@"Message", new ObjectName(-1, @"View Patient Settings"));
            public static readonly Tuple<string, ObjectName> ToolTip = new Tuple<string, ObjectName>(@"ToolTip", new ObjectName(-1, @"The switch allows you to see if your patient has changed their settings using their smartphone. If there is a difference - you will see those settings in gray"));
        }

        private static class RunTimeStringIDs
        {
            /// <summary>
            /// String ids passed to GetString at run time for the switch text and tooltip.
            /// </summary>
            public const string Message = "9401";
            public const string ToolTip = "9402";
        }
    }
}
