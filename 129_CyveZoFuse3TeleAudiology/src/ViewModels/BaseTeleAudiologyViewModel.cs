/*
 * Shared base for the tele-audiology view models. Navigation stores the NavigationContext, reads
 * its "Context" parameter as an ITeleAudiologyContext, and reads the OpenTok service from that
 * context's "OpenTokService" parameter. PublishTeleAudiologySessionEvent copies this object's
 * properties into a TeleAudiologyEventArgs and publishes it through the Prism event aggregator,
 * using RunOnUIThreadAsync so the publish happens on the dispatcher thread. Context and
 * OpenTokService stay null until OnNavigatedTo has run, so subclasses that use them depend on
 * navigation happening first.
 */
using CyveZo.Fuse2.OpenTokService.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using BaseViewModel = CyveZo.Fuse3.Presentation.BaseViewModel;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Models;
using CyveZo.Fuse3.TeleAudiology.MoveToDLL;
using CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine;
using Prism.Events;
using Prism.Regions;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public class BaseTeleAudiologyViewModel : BaseViewModel, IBaseTeleAudiologyViewModel
    {
        /// <summary>
        /// Assigned only in OnNavigatedTo; null before the first navigation.
        /// </summary>
        public NavigationContext NavigationContext { get; private set; }
        public ITeleAudiologyContext Context { get; private set; }
        public IOpenTokService OpenTokService { get; private set; }
        public IEventAggregator EventAggregator { get; }
        private bool _IsVisible;
        public bool IsVisible
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                SetProperty(ref _IsVisible, value);
            }
        }

        public BaseTeleAudiologyViewModel(
            IStringServiceViewModel stringServiceViewModel,
            ICyveZoDialogService cyvezoDialogService,
            IEventAggregator eventAggregator) : base(stringServiceViewModel, cyvezoDialogService)
        {
            EventAggregator = eventAggregator;
            IsVisible = true;
        }

        /// <summary>
        /// Returning true tells Prism region navigation to reuse this instance for every navigation
        /// request to this view, instead of creating a new one.
        /// </summary>
        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            this.NavigationContext = navigationContext;
            // The as-cast leaves Context null when the navigation context is null or when the
            // parameter is not an ITeleAudiologyContext.
            this.Context = navigationContext?.Parameters["Context"] as ITeleAudiologyContext;
            // OpenTokService becomes null when there is no context or the context holds no
            // "OpenTokService" value; otherwise the stored value is converted with GetValueAs.
            this.OpenTokService = (Context != null && Context.Parameters["OpenTokService"] != null) ? Context.Parameters["OpenTokService"].GetValueAs<IOpenTokService>() : null;
        }

        public Task PublishTeleAudiologySessionEvent()
        {
            var args = new TeleAudiologyEventArgs();
            // The event args are filled from this view model's current property values before the
            // publish is queued, so they hold the state at the moment of the call.
            MoveToDLL.ReflectionExtensions.CopyPropertiesFrom(args, this);
            return RunOnUIThreadAsync(() =>
            {
                // The null-conditional skips publishing if GetEvent returns null.
                EventAggregator.GetEvent<TeleaudiologySessionEvent>()?.Publish(args);
            });
        }

        /// <summary>
        /// On the dispatcher thread the action runs at once and the returned task is already
        /// complete. From another thread it is queued at the given priority, which defaults to
        /// Send, and awaited until it has run. A null action does nothing.
        /// </summary>
        public async Task RunOnUIThreadAsync(Action action, DispatcherPriority priority = DispatcherPriority.Send)
        {
            if (action != null)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    action();
                }
                else
                {
                    await Application.Current.Dispatcher.BeginInvoke(action, priority);
                }
            }
        }
    }
}
