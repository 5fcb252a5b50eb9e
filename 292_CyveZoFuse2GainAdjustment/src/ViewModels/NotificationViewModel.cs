using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.FittingInfrastructure;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using System;
using System.Windows;
using System.Windows.Input;

namespace CyveZo.Fuse2.GainAdjustment.ViewModels
{
    /// <summary>
    /// Exposes notification messages to the notification panel
    /// </summary>
    public class NotificationViewModel : BaseViewModel
    {
        #region Private_Variables

        private IEventAggregator _EventAggregator;

        #endregion Private_Variables

        #region Public_Properties
        /// <summary>
        /// Property to hold the notification Content
        /// </summary>
        public ObjectName NotificationContent
        {
            get { return _NotificationContent; }
            set { SetProperty(ref _NotificationContent, value); }
        }
        private ObjectName _NotificationContent;

        /// <summary>
        /// Property to hold the visibility of notification
        /// </summary>
        public bool IsNotificationVisible
        {
            get { return _IsNotificationVisible; }
            set { SetProperty(ref _IsNotificationVisible, value); }
        }
        private bool _IsNotificationVisible;

        /// <summary>
        /// Command to close the notification panel
        /// </summary>
        public ICommand CloseNotificationCommand { get; set; }
        #endregion Public_Properties

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="eventAggregator">eventAggregator instance</param>
        /// <param name="stringService">StringService instance</param>
        public NotificationViewModel(IEventAggregator eventAggregator, IStringServiceManager stringService)
            : base(stringService)
        {
            _EventAggregator = eventAggregator;

            CloseNotificationCommand = new DelegateCommand(OnCloseNotification);
        }

        #endregion Constructors

        #region Override_Methods

        /// <summary>
        ///  Initialize method subscribes to the events
        /// </summary>
        public override async System.Threading.Tasks.Task InitializeAsync()
        {
            // ConfigureAwait(false) means the subscription below may run off the UI thread; the
            // handler copes by checking dispatcher access.
            await base.InitializeAsync().ConfigureAwait(false);

            //Subscription to Display Notification event
            _EventAggregator.GetEvent<DisplayFittingNotificationEvent>().Subscribe(OnDisplayNotificationRequested);
        }

        /// <summary>
        /// Dispose notification model
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            //Unsubscribe notification event
            _EventAggregator.GetEvent<DisplayFittingNotificationEvent>().Unsubscribe(OnDisplayNotificationRequested);
        }
        #endregion Override_Methods

        #region Event_Handlers
        /// <summary>
        /// Event handler for <b>DisplayNotificationRequested</b>
        /// </summary>
        /// <param name="stringID">String id for notification display</param>
        private void OnDisplayNotificationRequested(string stringID)
        {
            try
            {
                // Handlers can run on any thread, so property changes are raised only on the UI
                // dispatcher; from other threads the same call is queued there and returns at
                // once.
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    // Hiding first makes a second notification raise a visible change even when
                    // the panel is already shown, so a view bound to the flag can react to each
                    // new message.
                    IsNotificationVisible = false;
                    NotificationContent = GetString(stringID);
                    IsNotificationVisible = true;
                }
                else
                {
                    // BeginInvoke does not wait, so the exception handler below only covers the
                    // queueing step, not the queued call itself.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => { OnDisplayNotificationRequested(stringID); }));
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// Event handler for <b>CloseNotification</b>
        /// </summary>
        private void OnCloseNotification()
        {
            IsNotificationVisible = false;
        }
        #endregion Event_Handlers
    }
}
