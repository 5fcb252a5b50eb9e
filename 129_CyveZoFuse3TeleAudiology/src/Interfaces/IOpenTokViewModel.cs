/*
 * Extends the shared CefSharp base view model with one more member, a set of actions exposed as an
 * object-items view model.
 */
using CyveZo.Fuse2.OpenTokService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.OpenTok;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.XPlatform.OpenTok.Signals;
using CyveZo.XPlatform.RemoteCommunication.Contracts;

namespace CyveZo.Fuse3.TeleAudiology.Interfaces
{
    public interface IOpenTokViewModel : ICefSharpBaseViewModel
    {
        /// <summary>
        /// Holds the actions as object items.
        /// </summary>
        IObjectItemsViewModel Actions { get; }
    }
}
