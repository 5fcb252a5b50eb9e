using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.OpenTokService.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Common;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine
{
    /// <summary>
    /// Context of a remote session: each start begins afresh with itself, the OpenTok service and
    /// the browser's OpenTok wrapper as the parameters its views are navigated with.
    /// </summary>
    public class TeleAudiologyContext : FuseContext, ITeleAudiologyContext
    {
        private readonly IOpenTokService _OpenTokService;
        private readonly IOpenTokJSWrapperViewModel _OpenTokJSWrapperViewModel;
        private readonly ISystemStateService _SystemStateService;

        public TeleAudiologyContext(ICyveZoLogger logger, IAnalyticsLogger analyticsLogger, IOpenTokService openTokService,
            IOpenTokJSWrapperViewModel openTokJSWrapperViewModel, ISystemStateService systemStateService)
            : base(logger, analyticsLogger)
        {
            _OpenTokService = openTokService;
            _OpenTokJSWrapperViewModel = openTokJSWrapperViewModel;
            _SystemStateService = systemStateService;
        }

        public Task InitiateTeleAudiology()
        {
            Initialize();
            Parameters.Add(TeleAudiologyParameter.Context, this);
            Parameters.Add(TeleAudiologyParameter.OpenTokService, _OpenTokService);
            Parameters.Add(TeleAudiologyParameter.OpenTokJSWrapperViewModel, _OpenTokJSWrapperViewModel);

            return TransitionToState(new Transition
            {
                State = typeof(TeleAudiologySuperState),
                TrailLog = "Begin TeleAudiology"
            });
        }

        public Task ActivateFittingSession() => _SystemStateService.ActivateFittingSession();
    }
}
