/*
 * Decides whether patient consent must be checked before the web browser stage. Transition 1 goes
 * to ConsentValidationState when validation is needed. Transition 2 goes to ConsentFailedState
 * when the IsConsentValidated key is absent from the context parameters, and transition 3 always
 * leads to WebBrowserSuperState. ShouldValidateConsent writes that key itself when validation can
 * be skipped, so the skip decision and the failure check share state through Context.Parameters.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using DRANOZA.Fitting.Preferences;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    /// <summary>
    /// Milestone 40 follows CreateSessionSuperState (30), whose last transition leads here, and
    /// comes before WebBrowserSuperState (50).
    /// </summary>
    [Milestone(40)]
    public class ConsentSuperState : FuseState<ITeleAudiologyContext>
    {
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
        public ConsentSuperState(ITeleAudiologyContext context, 
                                CyveZo.Fuse3.Logging.Interfaces.ICyveZoLogger logger,
                                IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
                                IPreferenceService preferenceService)
            : base(context, logger)
        {
            _SessionPropertiesHandler = sessionPropertiesHandler;
        }


        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>()
            {
                new Transition(1)
                {
                    Condition = () => ShouldValidateConsent(),
                    State = typeof(ConsentValidationState),
                    TrailLog = $"Validate Consent"
                },
                new Transition(2)
                {
                    Condition = () => !IsConsentValidated(),
                    State = typeof(ConsentFailedState),
                    TrailLog = $"Consent Failed"
                },
                new Transition(3)
                {
                    Condition = Transition.Always,
                    State = typeof(WebBrowserSuperState),
                    TrailLog = $"Begin Launch Web Browser"
                }
            };
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);

            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        private bool ShouldValidateConsent()
        {
            // Validation is skipped only when IsRftServiceEnabled is true and the patient has a
            // non-empty PatientCloudId. A null Patient makes the id null, IsNullOrEmpty is then
            // true, and validation is required. Example: the service is enabled but PatientCloudId
            // is empty, so isNotNeeded is false and this returns true.
            var isNotNeeded = _SessionPropertiesHandler.IsRftServiceEnabled() && !string.IsNullOrEmpty(_SessionPropertiesHandler.Patient?.PatientCloudId);
            if (isNotNeeded)
            {
                // Once this key is recorded, transition 2's !IsConsentValidated() is false for the
                // skipped case; only the key's presence is checked, never the stored true.
                Context.Parameters.Add("IsConsentValidated", true);
            }

            return !isNotNeeded;
        }

        private bool IsConsentValidated() => Context.Parameters.Has("IsConsentValidated");
    }
}
