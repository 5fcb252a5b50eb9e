/*
 * Declares the tele-audiology state machine context. On top of IFuseContext it can be disposed,
 * starts tele-audiology and activates a fitting session as awaitable tasks, and declares its own
 * action-raising method, which uses new to hide the inherited one.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.Presentation.Interfaces;
using System;
using System.Threading.Tasks;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.CloudCommonData;
using DRANOZA.Fitting.Preferences;
using CyveZo.XPlatform.OpenTok.Signals;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.OpenTok;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.IconPack;

#nullable enable

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine
{
    public interface ITeleAudiologyContext : IFuseContext, IDisposable
    {
        /// <summary>
        /// Both methods return tasks, so callers can await each step before going on.
        /// </summary>
        Task InitiateTeleAudiology();
        Task ActivateFittingSession();

        /// <summary>
        /// Hands an action to the current state; the views raise it with or without parameters.
        /// </summary>
        new Task RaiseActionPerformed(ParameterCollection parameters = null);
    }
}
