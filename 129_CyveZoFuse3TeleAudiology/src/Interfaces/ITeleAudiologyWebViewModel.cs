/*
 * Joins the tele-audiology and CefSharp base view model contracts. It exposes the child view
 * models as read-only properties: the OpenTok JS wrapper, stats, call actions, chat, devices,
 * notifications and dialogs.
 */
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.OpenTok;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.XPlatform.OpenTok.Signals;

namespace CyveZo.Fuse3.TeleAudiology.Interfaces
{
    public interface ITeleAudiologyWebViewModel : ITeleAudiologyViewModel, ICefSharpBaseViewModel
    {
        IOpenTokJSWrapperViewModel OpenTokJSWrapperViewModel { get; }
        /// <summary>
        /// The stats view model's InitializeWrapper takes an IOpenTokJSWrapperViewModel, the same
        /// type exposed just above.
        /// </summary>
        IStatsViewModel StatsViewModel { get; }
        ICallActionsViewModel CallActionsViewModel { get; }
        IChatViewModel ChatViewModel { get; }
        IDevicesViewModel DevicesViewModel { get; }
        INotificationViewModel NotificationViewModel { get; }
        IDialogsViewModel DialogsViewModel { get; }
    }
}
