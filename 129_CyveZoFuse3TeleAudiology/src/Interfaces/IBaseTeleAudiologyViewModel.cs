/*
 * Declares the members shared by tele-audiology view models. They are navigation-aware through
 * Prism and expose the context, the OpenTok service aliased from another namespace, and the event
 * aggregator. They also declare an async session-event publish and UI-thread dispatch.
 */
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine;
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using IOpenTokService = CyveZo.Fuse2.OpenTokService.Interfaces.IOpenTokService;

namespace CyveZo.Fuse3.TeleAudiology.Interfaces;

public interface IBaseTeleAudiologyViewModel : IBaseViewModel, INavigationAware
{
    /// <summary>
    /// This will never be null [.]
    /// </summary>
    /// <value>The navigation context.</value>
    NavigationContext NavigationContext { get; }

    ITeleAudiologyContext Context { get; }

    IOpenTokService OpenTokService { get; }

    IEventAggregator EventAggregator { get; }

    Task PublishTeleAudiologySessionEvent();

    /// <summary>
    /// The default DispatcherPriority.Send is the highest WPF dispatcher priority, so by default
    /// the action runs ahead of other queued work.
    /// </summary>
    Task RunOnUIThreadAsync(Action action, DispatcherPriority priority = DispatcherPriority.Send);

    bool IsVisible { get; set; }
}
