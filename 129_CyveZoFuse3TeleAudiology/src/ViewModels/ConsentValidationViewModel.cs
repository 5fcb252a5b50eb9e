/*
 * Validates patient consent as soon as the step starts and reports the outcome to the state
 * machine context. Initialize puts the start button into a disabled, busy state. InitializeAsync
 * then chooses a country code, asks OpenTokService to validate consent for it, and raises the
 * action. An IsConsentValidated flag is sent only on success. A failed validation raises the
 * action with null parameters, so the receiver must treat a missing flag as failure.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class ConsentValidationViewModel : StartViewModel, IConsentValidationViewModel
    {
        private readonly IPreferenceService _PreferenceService;
        private readonly IConfigMan _ConfigMan;
        private readonly ICloudServices _CloudServices;

        public ConsentValidationViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IComponentFactory componentFactory, IBindableFactory bindableFactory, IPreferenceService preferenceService, IConfigMan configMan, ICloudServices cloudServices)
            : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, bindableFactory)
        {
            _PreferenceService = preferenceService;
            _ConfigMan = configMan;
            _CloudServices = cloudServices;
        }

        public override void Initialize()
        {
            // 1. base call
            base.Initialize();

            // 2. initialize start button: disables the start button and add a progress indicator
            StartButton.IsEnabled = false;
            SetStartButtonProgressVisibility(true);
        }

        public async override System.Threading.Tasks.Task InitializeAsync()
        {
            ParameterCollection parameters = null;

            // Prefers the country code from the cloud endpoints. If the cloud services, their
            // endpoints or the code itself is null, it falls back to the Market application
            // preference.
            string countryCode = _CloudServices?.CountrySpecificEndpoints?.CountryCode ?? _ConfigMan.GetApplicationPreference("Market");
            // ConfigureAwait(false) lets the rest of the method, including RaiseActionPerformed,
            // resume off the caller's synchronization context.
            bool isConsentValidated = await OpenTokService.ValidatePatientConsent(countryCode).ConfigureAwait(false);
            if (isConsentValidated)
            {
                parameters = new ParameterCollection { { "IsConsentValidated", true } };
            }

            await Context.RaiseActionPerformed(parameters);
        }
    }
}
