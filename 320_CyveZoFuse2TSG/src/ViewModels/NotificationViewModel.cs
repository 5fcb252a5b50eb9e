/*
 * Shows one notification message, looked up from a string ID published on
 * DisplayFittingNotificationEvent, and hides it on command. Initialize subscribes the handler and
 * Dispose unsubscribes it, so no message appears before Initialize. The handler always sets the
 * bound properties on the WPF dispatcher thread.
 */
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.FittingInfrastructure;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using System;
using System.Windows;
using System.Windows.Input;

namespace CyveZo.Fuse2.TSG.ViewModels
{
    public class NotificationViewModel : BaseViewModel
    {
        #region Data Members

        /// <summary>
        /// Used both for the subscription in Initialize and for the matching unsubscribe in
        /// Dispose.
        /// </summary>
        private IEventAggregator _EventAggregator;
        private ObjectName _NotificationContent;
        private bool _IsNotificationVisible;

        #endregion

        #region Properties

        public ObjectName NotificationContent
        {
            get { return _NotificationContent; }
            set { SetProperty(ref _NotificationContent, value); }
        }

        public bool IsNotificationVisible
        {
            get { return _IsNotificationVisible; }
            set { SetProperty(ref _IsNotificationVisible, value); }
        }

        #endregion

        #region Commands

        public ICommand CloseNotificationCommand { get; set; }

        #endregion

        #region Constructor

        public NotificationViewModel(IEventAggregator eventAggregator,
            IStringServiceManager stringService) : base(stringService)
        {
            _EventAggregator = eventAggregator;
            CloseNotificationCommand = new DelegateCommand(OnCloseNotification);
        }

        #endregion

        #region Methods

        #region Base class overrides

        public override void Initialize()
        {
            base.Initialize();
            _EventAggregator.GetEvent<DisplayFittingNotificationEvent>().Subscribe(OnDisplayNotificationRequested);
        }
        
        /// <summary>
        /// Any exception, including one from GetString, is logged rather than rethrown. Visibility
        /// is cleared first, so a failure leaves the notification hidden.
        /// </summary>
        private void OnDisplayNotificationRequested(string stringID)
        {
            try
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    // Hiding before setting the content makes the later true assignment a real
                    // change even when a notification is already open, so the view sees it shown
                    // again.
                    IsNotificationVisible = false;
                    NotificationContent = GetString(stringID);
                    IsNotificationVisible = true;
                }
                else
                {
                    // When called off the UI thread, the same method is queued on the dispatcher
                    // and runs again through the CheckAccess branch. The call returns before the
                    // update happens.
                    Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                         OnDisplayNotificationRequested(stringID);
                    });
                }
            }
            catch(Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// Bound to CloseNotificationCommand; it only hides the message and keeps
        /// NotificationContent.
        /// </summary>
        private void OnCloseNotification()
        {
            IsNotificationVisible = false;
        }

        /// <summary>
        /// Unsubscribes first so no new message arrives, then hides any open one before base
        /// cleanup.
        /// </summary>
        public override void Dispose()
        {
            _EventAggregator.GetEvent<DisplayFittingNotificationEvent>().Unsubscribe(OnDisplayNotificationRequested);
            OnCloseNotification();
            base.Dispose();
        }
        #endregion
        #endregion
    }
}
